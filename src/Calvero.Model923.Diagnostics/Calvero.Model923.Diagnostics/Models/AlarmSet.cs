using System;
using System.ComponentModel;
using System.Globalization;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// The alarm and warning limits of one quantity: the limits in force, the previewed limits
    /// that an upload or an edit proposes, and the limits the set was created with.
    /// </summary>
    public class AlarmSet : INotifyPropertyChanged
    {
        #region Fields

        private double _highAlarm;
        private double _highWarning;
        private double _lowWarning;
        private double _lowAlarm;

        private double _previewedHighAlarm;
        private double _previewedHighWarning;
        private double _previewedLowWarning;
        private double _previewedLowAlarm;

        private double _defaultHighAlarm;
        private double _defaultHighWarning;
        private double _defaultLowWarning;
        private double _defaultLowAlarm;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmSet"/> class, whose limits in force,
        /// previewed limits and restored limits are the ones given.
        /// </summary>
        public AlarmSet(double highAlarm, double highWarning, double lowWarning, double lowAlarm)
        {
            // The creation limits are kept apart from the other two groups, so RestoreAlarms can
            // return to them after any number of uploads or edits.
            this._defaultHighAlarm = highAlarm;
            this._defaultHighWarning = highWarning;
            this._defaultLowWarning = lowWarning;
            this._defaultLowAlarm = lowAlarm;

            // This fills both the previewed limits and the limits in force from the creation
            // limits, so all three groups start equal.
            RestoreAlarms();
        }

        #endregion

        #region Limits

        public double HighAlarm
        {
            get { return this._highAlarm; }
            set
            {
                this._highAlarm = value;
                OnPropertyChanged("HighAlarm");
            }
        }

        public double HighWarning
        {
            get { return this._highWarning; }
            set
            {
                this._highWarning = value;
                OnPropertyChanged("HighWarning");
            }
        }

        public double LowWarning
        {
            get { return this._lowWarning; }
            set
            {
                this._lowWarning = value;
                OnPropertyChanged("LowWarning");
            }
        }

        public double LowAlarm
        {
            get { return this._lowAlarm; }
            set
            {
                this._lowAlarm = value;
                OnPropertyChanged("LowAlarm");
            }
        }

        public double PreviewedHighAlarm
        {
            get { return this._previewedHighAlarm; }
            set
            {
                this._previewedHighAlarm = value;
                OnPropertyChanged("PreviewedHighAlarm");
            }
        }

        public double PreviewedHighWarning
        {
            get { return this._previewedHighWarning; }
            set
            {
                this._previewedHighWarning = value;
                OnPropertyChanged("PreviewedHighWarning");
            }
        }

        public double PreviewedLowWarning
        {
            get { return this._previewedLowWarning; }
            set
            {
                this._previewedLowWarning = value;
                OnPropertyChanged("PreviewedLowWarning");
            }
        }

        public double PreviewedLowAlarm
        {
            get { return this._previewedLowAlarm; }
            set
            {
                this._previewedLowAlarm = value;
                OnPropertyChanged("PreviewedLowAlarm");
            }
        }

        /// <summary>
        /// Gets the limits in force as "HA,HW,LW,LA", as an alarm configuration file holds them
        /// (in the invariant culture, in which SensorData.SetPreviewedAlarms reads them).
        /// </summary>
        public string AlarmString
        {
            get
            {
                return this.HighAlarm.ToString(CultureInfo.InvariantCulture) + "," + this.HighWarning.ToString(CultureInfo.InvariantCulture) + "," +
                    this.LowWarning.ToString(CultureInfo.InvariantCulture) + "," + this.LowAlarm.ToString(CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Puts the previewed limits in force.
        /// </summary>
        public void UpdateAlarms()
        {
            // Each setter raises its own PropertyChanged, so bindings see four separate changes.
            this.HighAlarm = this.PreviewedHighAlarm;
            this.HighWarning = this.PreviewedHighWarning;
            this.LowWarning = this.PreviewedLowWarning;
            this.LowAlarm = this.PreviewedLowAlarm;
        }

        /// <summary>
        /// Puts back, in force and previewed, the limits the set was created with.
        /// </summary>
        public void RestoreAlarms()
        {
            // The previewed limits are set first because UpdateAlarms copies them into force. In
            // the other order, the old previews would go into force.
            this.PreviewedHighAlarm = this._defaultHighAlarm;
            this.PreviewedHighWarning = this._defaultHighWarning;
            this.PreviewedLowWarning = this._defaultLowWarning;
            this.PreviewedLowAlarm = this._defaultLowAlarm;

            UpdateAlarms();
        }

        /// <summary>
        /// Converts every limit from °C to °F, as TemperaturePoint converts a reading.
        /// </summary>
        public void ToFahrenheit()
        {
            // For example, 100 °C becomes 100 * 1.8 + 32 = 212 °F.
            ConvertAll(t => t * 1.8000 + 32);
        }

        /// <summary>
        /// Converts every limit from °F to °C, as TemperaturePoint converts a reading.
        /// </summary>
        public void ToCelsius()
        {
            // For example, 212 °F becomes (212 - 32) * 5/9 = 100 °C. 5.0 / 9.0 keeps the division
            // in floating point, whereas 5 / 9 would be 0.
            ConvertAll(t => (t - 32) * (5.0 / 9.0));
        }

        /// <summary>
        /// All three groups are converted, so a later RestoreAlarms or UpdateAlarms stays in the
        /// readings' unit. Nothing records the current unit, so two calls in the same direction
        /// convert twice.
        /// </summary>
        private void ConvertAll(Func<double, double> convert)
        {
            this._defaultHighAlarm = convert(this._defaultHighAlarm);
            this._defaultHighWarning = convert(this._defaultHighWarning);
            this._defaultLowWarning = convert(this._defaultLowWarning);
            this._defaultLowAlarm = convert(this._defaultLowAlarm);

            this.PreviewedHighAlarm = convert(this.PreviewedHighAlarm);
            this.PreviewedHighWarning = convert(this.PreviewedHighWarning);
            this.PreviewedLowWarning = convert(this.PreviewedLowWarning);
            this.PreviewedLowAlarm = convert(this.PreviewedLowAlarm);

            this.HighAlarm = convert(this.HighAlarm);
            this.HighWarning = convert(this.HighWarning);
            this.LowWarning = convert(this.LowWarning);
            this.LowAlarm = convert(this.LowAlarm);
        }

        #endregion

        #region Events

        /// <summary>
        /// If the set is serialized, this keeps the subscribers out of it.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
