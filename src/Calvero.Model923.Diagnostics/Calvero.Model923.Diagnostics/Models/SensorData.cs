using Calvero.Model923.Diagnostics.Modbus;
using Calvero.Model923.Diagnostics.Utilities;
using Calvero.Model923.Diagnostics.Utilities.Unions;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using AccelerationPointCollection = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.AccelerationPoint>;
using HumidityPointCollection = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.HumidityPoint>;
using LightPointCollection = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.LightPoint>;
using Properties_Resources = Calvero.Model923.Diagnostics.Properties.Resources;
using SpeedPointCollection = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.SpeedPoint>;
using TemperaturePointCollection = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.TemperaturePoint>;
using VoltagePointCollection12 = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.VoltagePoint12>;
using VoltagePointCollection33 = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.VoltagePoint33>;
using VoltagePointCollection5 = Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<Calvero.Model923.Diagnostics.Models.VoltagePoint5>;

namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// Derives from FormattedData, which supplies _tagGroup, OnPropertyChanged and the
    /// Get...FromTags helpers that every reading below is built on.
    /// </summary>
    public class SensorData : FormattedData
    {
        /// <summary>
        /// Description that the constructor taking only a tag group passes down the constructor
        /// chain.
        /// </summary>
        private const string DefaultDescription = "Sensor Data";

        /// <summary>
        /// Captured from the constructing thread when the instance is created;
        /// Dispatcher.CurrentDispatcher creates a dispatcher for that thread if it has none.
        /// UpdateCollections marshals every add and trim through it, so the thread that builds this
        /// object is the one whose dispatcher runs those collection changes.
        /// </summary>
        public Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Storage capacity in bytes that RemainingBytes, RemainingMinutes and MemoryPercent
        /// measure MemPointerLocation against.
        /// </summary>
        private const int FULLSIZE = 32510000;

        /// <summary>
        /// True at start and set again by both unit conversions. The next UpdateCollections call
        /// that records a sample seeds every stored minimum and maximum from the current readings
        /// and then clears it.
        /// </summary>
        public bool FirstRefresh = true;

        /// <summary>
        /// Set by ConvertTempFormat and ConvertTCTempFormat when they convert at least one point.
        /// Whichever of MaxTemp, MinTemp, MaxTC1, MinTC1, MaxTC2 or MinTC2 is read first recomputes
        /// its extreme from its collection and clears the flag for all of them.
        /// </summary>
        public bool afterConvert = false;
        /// <summary>
        /// Counts reads of IsTimeDifferent that found the device clock outside the one-minute
        /// window. In-sync reads do not reset it; it goes back to 0 only when TimesDiffer fires.
        /// </summary>
        public int outSyncCounter = 0;

        /// <summary>
        /// Selects the temperature formula: any value containing "0203", this default included,
        /// uses the linear whole-word conversion in Temperature.
        /// </summary>
        public string assemblyNo = "923-0203-00";

        /// <summary>
        /// Raised through TimesDiffer on every fifth out-of-sync read of IsTimeDifferent.
        /// </summary>
        public event EventHandler TimeSyncNeeded;
        public event EventHandler LogIntvlChanged;

        private bool _tempTabOpen = false;
        private bool _humidTabOpen = false;
        private bool _lightTabOpen = false;
        private bool _speedTabOpen = false;
        private bool _accelTabOpen = false;
        private bool _voltTabOpen = false;
        private bool _tcTabOpen = false;

        private string _description;

        /// <summary>
        /// Running extremes for each series. UpdateCollections seeds each pair from the current
        /// reading on a first refresh, and the matching Max and Min getters only move them outward.
        /// As a result they outlast points trimmed from the 1000-point windows.
        /// </summary>
        private double _maxTemp;
        private double _minTemp;
        /// <summary>
        /// _maxVolt and _minVolt hold the 3.3 V series extremes read by MaxVolt33 and MinVolt33.
        /// </summary>
        private double _maxVolt;
        private double _minVolt;
        private double _maxVolt5;
        private double _minVolt5;
        private double _maxVolt12;
        private double _minVolt12;
        private double _maxHumid;
        private double _minHumid;
        private double _maxLight;
        private double _minLight;
        private double _maxSpeed;
        private double _minSpeed;
        private double _maxAccelX;
        private double _minAccelX;
        private double _maxAccelY;
        private double _minAccelY;
        private double _maxAccelZ;
        private double _minAccelZ;
        /// <summary>
        /// Thermocouple extremes are seeded only from valid readings, so they keep their previous
        /// value (0 at start) while a probe reports a fault.
        /// </summary>
        private double _maxTC1;
        private double _minTC1;
        private double _maxTC2;
        private double _minTC2;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorData"/> class.
        /// </summary>
        public SensorData() : this(new TagGroup())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorData"/> class using
        /// the specified tag group.
        /// </summary>
        /// <param name="tagGroup">The tag group that will be bound to this instance.</param>
        public SensorData(TagGroup tagGroup) : this(DefaultDescription, tagGroup)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorData"/> class
        /// with the specified description and tag group.
        /// </summary>
        public SensorData(String description, TagGroup tagGroup)
            : this(description, tagGroup, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorData"/> class
        /// with the specified description, tag group, and parent refresher.
        /// </summary>
        public SensorData(String description, TagGroup tagGroup, ITagGroupRefresher parent)
            : base(tagGroup, parent)
        {
        }
        #endregion

        #region Tag group accessors
        public string VerboseConfig
        {
            get
            {
                return GetStringFromTags(0, 1, 2);
            }
        }
        /// <remarks>MMDDYY format.</remarks>
        public string Day
        {
            // Shares tag 1 with Month; Date reads the same tag and byte to build its day
            // component.
            get
            {
                //Byte 1 [15:8]	Day Count (Binary Coded Decimal; Range = 01 to 31)
                return GetStringAsIsFromTags(1, 1, 1);
            }
        }

        public string Month
        {
            get
            {
                //Byte 0 [7:0]	Month Count (Binary Coded Decimal; Range = 01 to 12)
                return GetStringAsIsFromTags(1, 1, 0);
            }
        }

        public string Year
        {
            // Date reads this same tag and compares the text against "0000" to detect an unset
            // clock.
            get
            {
                //Byte 2-3 [15:0]	Year Count (Binary Coded Decimal; Range = 0001 to 9999)
                return GetStringAsIsFromTags(2, 1, 2);
            }
        }

        public string Seconds
        {
            // Shares tag 3 with Minutes; Date reads both from there.
            get
            {
                //Byte 1 [15:8]	Second Count (Binary Coded Decimal; Range = 0.0 to 59)
                return GetStringAsIsFromTags(3, 1, 1);
            }
        }

        public string Minutes
        {
            get
            {
                //Byte 0 [7:0]	Minute Count (Binary Coded Decimal; Range = 0.0 to 59)
                return GetStringAsIsFromTags(3, 1, 0);
            }
        }

        /// <remarks>24 hour time format.</remarks>
        public string Hours
        {
            // Date takes its hour from the same tag and byte.
            get
            {
                //Byte 1 [15:8]	Hour Count (Binary Coded Decimal; Range = 0.0 to 23)
                return GetStringAsIsFromTags(4, 1, 1);
            }
        }

        /// <summary>
        /// Gets the int32 representative of the log time.
        /// </summary>
        public int LogInterval
        {
            get
            {
                try
                {
                    // Parses the tag text as base 16 into a signed 16-bit value, so "000A" gives
                    // 10 and "FFFF" gives −1. Text that is not hex, or too long for 16 bits,
                    // throws, and the catch returns 0. A result of 0 makes RemainingMinutes 0.
                    return Convert.ToInt16(this.GetStringAsIsFromTags(5, 1, 2), 16);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Second copy of the clock fields in tags 71 to 74, laid out exactly as the primary fields
        /// are in tags 1 to 4 (offset by 70, same byte selectors). Date and IsTimeDifferent use
        /// only the primary set.
        /// </summary>
        public string Day_Secondary
        {
            get
            {
                //Byte 1 [15:8]	Day Count (Binary Coded Decimal; Range = 01 to 31)
                return GetStringAsIsFromTags(71, 1, 1);
            }
        }

        public string Month_Secondary
        {
            get
            {
                //Byte 0 [7:0]	Month Count (Binary Coded Decimal; Range = 01 to 12)
                return GetStringAsIsFromTags(71, 1, 0);
            }
        }

        public string Year_Secondary
        {
            get
            {
                //Byte 2-3 [15:0]	Year Count (Binary Coded Decimal; Range = 0001 to 9999)
                return GetStringAsIsFromTags(72, 1, 2);
            }
        }

        public string Seconds_Secondary
        {
            get
            {
                //Byte 1 [15:8]	Second Count (Binary Coded Decimal; Range = 0.0 to 59)
                return GetStringAsIsFromTags(73, 1, 1);
            }
        }

        public string Minutes_Secondary
        {
            get
            {
                //Byte 0 [7:0]	Minute Count (Binary Coded Decimal; Range = 0.0 to 59)
                return GetStringAsIsFromTags(73, 1, 0);
            }
        }

        public string Hours_Secondary
        {
            get
            {
                //Byte 1 [15:8]	Hour Count (Binary Coded Decimal; Range = 0.0 to 23)
                return GetStringAsIsFromTags(74, 1, 1);
            }
        }

        /// <summary>
        /// The tab flags are plain view state. Each setter stores the value and raises
        /// PropertyChanged on every assignment, even an unchanged one. Nothing else in this class
        /// reads them.
        /// </summary>
        public bool TempTabOpen
        {
            get { return this._tempTabOpen; }
            set
            {
                this._tempTabOpen = value;
                OnPropertyChanged("TempTabOpen");
            }
        }

        public bool HumidTabOpen
        {
            get { return this._humidTabOpen; }
            set
            {
                this._humidTabOpen = value;
                OnPropertyChanged("HumidTabOpen");
            }
        }

        public bool LightTabOpen
        {
            get { return this._lightTabOpen; }
            set
            {
                this._lightTabOpen = value;
                OnPropertyChanged("LightTabOpen");
            }
        }

        public bool SpeedTabOpen
        {
            get { return this._speedTabOpen; }
            set
            {
                this._speedTabOpen = value;
                OnPropertyChanged("SpeedTabOpen");
            }
        }

        public bool AccelTabOpen
        {
            get { return this._accelTabOpen; }
            set
            {
                this._accelTabOpen = value;
                OnPropertyChanged("AccelTabOpen");
            }
        }

        public bool VoltTabOpen
        {
            get { return this._voltTabOpen; }
            set
            {
                this._voltTabOpen = value;
                OnPropertyChanged("VoltTabOpen");
            }
        }

        public bool TCTabOpen
        {
            get { return this._tcTabOpen; }
            set
            {
                this._tcTabOpen = value;
                OnPropertyChanged("TCTabOpen");
            }
        }

        /// <summary>
        /// Gets the number of bytes remaining in the log data storage device.
        /// </summary>
        public uint RemainingBytes
        {
            get
            {
                // Computed in unsigned arithmetic. With the pointer at 1,000,000 the result is
                // 32,510,000 − 1,000,000 = 31,510,000.
                return FULLSIZE - MemPointerLocation;
            }
        }

        public double UsedMegaBytes
        {
            get
            {
                // Converts the pointer to mebibytes and adds one before rounding to two places,
                // matching the extra 1048576 bytes that MemoryPercent adds. A pointer of 2,097,152
                // reports 3.00.
                return Math.Round((((double)MemPointerLocation) / 1048576) + 1, 2);
            }
        }

        public double RemainingMinutes
        {
            get
            {
                // The uint division truncates before the cast. For example, 31,510,000 / 256 =
                // 123,085 whole records, and with LogInterval 5 that is 615,425 minutes. A
                // LogInterval of 0 from a failed parse gives 0.
                try
                {
                    // Each log takes 256 bytes, divide RemainingBytes by 256 and multiply by the log interval to get the remaining minutes.
                    return (double)(this.RemainingBytes / 256) * LogInterval;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MemoryPercent
        {
            get
            {
                // Adds the same one mebibyte as UsedMegaBytes before dividing by FULLSIZE. An
                // empty store (pointer 0) therefore already reads about 3.23 percent.
                return (((double)MemPointerLocation + 1048576) / FULLSIZE) * 100;
            }
        }

        public TimeSpan RemainingLife
        {
            get
            {
                try
                {
                    // TimeSpan.FromMinutes throws OverflowException when the minutes exceed what a
                    // TimeSpan can hold; the catch turns that into a zero span.
                    return TimeSpan.FromMinutes(RemainingMinutes);
                }
                catch (Exception)
                {
                    return TimeSpan.FromMinutes(0);
                }
            }
        }

        public string RemainingLifeFormatted
        {
            get
            {
                // Each of these four reads recomputes RemainingLife from scratch, re-reading the
                // tags each time, so the parts come from four separate evaluations.
                int iDays = RemainingLife.Days;
                int iHours = RemainingLife.Hours;
                int iMins = RemainingLife.Minutes;
                int iSecs = RemainingLife.Seconds;

                string strDateFormat = "";

                // Past one day the seconds are dropped; 615,425 minutes gives "427 days 9 hours 5
                // mins". Below a day the parts are joined without zero padding, so 3 hours 5
                // minutes reads "3:5:0".
                if (iDays > 0)
                {
                    strDateFormat = iDays.ToString() + " days " + iHours.ToString() + " hours " + iMins.ToString() + " mins";
                }
                else
                {
                    strDateFormat = iHours.ToString() + ":" + iMins.ToString() + ":" + iSecs.ToString();
                }

                return strDateFormat;
            }
        }

        public DateTime DropDeadDate
        {
            get
            {
                // AddMinutes throws ArgumentOutOfRangeException when the result falls outside the
                // DateTime range; the catch then returns the current time unchanged.
                try
                {
                    DateTime dropDeadDate = DateTime.Now;
                    dropDeadDate = dropDeadDate.AddMinutes(this.RemainingMinutes);
                    // Subtracting the seconds component trims the result to the whole minute.
                    // Milliseconds are left as they are.
                    dropDeadDate = dropDeadDate.AddSeconds(-1 * dropDeadDate.Second);
                    return dropDeadDate;
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
        }

        public string Description
        {
            get { return this._description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public DateTime CPUDate
        {
            get
            {
                // Local PC time, read fresh on every get; IsTimeDifferent compares Date against
                // it.
                return DateTime.Now;
            }
        }

        public DateTime Date
        {
            get
            {
                // Reads the same tags and bytes as Year, Month, Day, Hours, Minutes and Seconds,
                // again on every get. Every reading point constructed below calls Date, so each
                // point's timestamp is a fresh clock decode.
                string year = this.GetStringAsIsFromTags(2, 1, 2);
                string month = this.GetStringAsIsFromTags(1, 1, 0);
                string day = this.GetStringAsIsFromTags(1, 1, 1);
                string hour = this.GetStringAsIsFromTags(4, 1, 1);
                string min = this.GetStringAsIsFromTags(3, 1, 0);
                string sec = this.GetStringAsIsFromTags(3, 1, 1);
                // A year of "0000" marks an unset clock. All six fields are replaced so that the
                // conversion below yields the earliest valid year, first month and first day at
                // 12:00:00 rather than failing.
                if (year == "0000")
                {
                    year = "0001";
                    month = "01";
                    day = "01";
                    hour = "12";
                    min = "00";
                    sec = "00";
                }

                try
                {
                    // Each string is parsed as decimal digits, so the stored BCD digits are read
                    // as written: a minute field of "45" becomes 45. Non-digit text, or a
                    // combination DateTime rejects (such as month 13, or day 31 in a 30-day
                    // month), lands in the catch and yields DateTime.MinValue.
                    var year2 = Convert.ToInt16(year);
                    var month2 = Convert.ToInt16(month);
                    var day2 = Convert.ToInt16(day);
                    var hour2 = Convert.ToInt16(hour);
                    var min2 = Convert.ToInt16(min);
                    var sec2 = Convert.ToInt16(sec);

                    return new DateTime(year2, month2, day2, hour2, min2, sec2);
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }

            }
        }

        public bool IsTimeDifferent
        {
            get
            {
                // The device clock counts as out of sync when it is more than one minute ahead of
                // or behind the PC clock. Date and CPUDate are each evaluated twice in this test.
                if (Date < CPUDate.AddMinutes(-1) || Date > CPUDate.AddMinutes(1))
                {
                    // Trace: the first four out-of-sync reads take the counter from 0 to 4 and
                    // return true without firing. The fifth finds 4 > 3, raises TimeSyncNeeded and
                    // resets the counter to 0. Every out-of-sync read returns true whether or not
                    // the event fires.
                    if (outSyncCounter > 3)
                    {
                        TimesDiffer();
                        outSyncCounter = 0;
                        return true;
                    }
                    else
                        outSyncCounter++;
                    return true;
                }
                return false;
            }
        }

        #region Temperature
        bool _dispTempFahrenheit;
        public bool DispTempFahrenheit
        {
            get
            {
                return _dispTempFahrenheit;
            }
            set
            {
                // Only a real change converts, so assigning the same value twice does not convert
                // the stored points a second time.
                if (_dispTempFahrenheit != value)
                {
                    _dispTempFahrenheit = value;
                    // Conversion runs before the change notification, so listeners see the points
                    // and alarms already in the new unit.
                    ConvertTempFormat();
                    OnPropertyChanged("DispTempFahrenheit");
                }
            }
        }

        public double MaxTemp
        {
            get
            {
                try
                {
                    // After a unit change the stored extreme is in the old unit, so it is replaced
                    // outright by the converted collection's maximum instead of compared. An empty
                    // collection makes Max throw; the catch returns 0 and leaves _maxTemp
                    // unchanged.
                    if (afterConvert)
                    {
                        // Clearing here consumes the shared flag, so MinTemp and the thermocouple
                        // getters read after this take their normal branch.
                        afterConvert = false;
                        _maxTemp = TemperaturePointCollection.Max(m => m.temp.Measured);
                        return _maxTemp;
                    }
                    else
                    {
                        // Normal branch: the count check skips Max on an empty series, and the
                        // stored value only rises. A value seeded by UpdateCollections, or an
                        // older peak, therefore stays even after its point is trimmed.
                        if (TemperaturePointCollection.Count > 0)
                        {
                            double cur = TemperaturePointCollection.Max(m => m.temp.Measured);

                            if (cur > _maxTemp)
                                _maxTemp = cur;
                        }
                        return _maxTemp;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinTemp
        {
            get
            {
                try
                {
                    // Mirrors MaxTemp with Min and a stored value that only falls. It competes
                    // with MaxTemp and the thermocouple getters for the same afterConvert flag.
                    if (afterConvert)
                    {
                        afterConvert = false;
                        _minTemp = TemperaturePointCollection.Min(m => m.temp.Measured);
                        return _minTemp;
                    }
                    else
                    {
                        if (TemperaturePointCollection.Count > 0)
                        {
                            double cur = TemperaturePointCollection.Min(m => m.temp.Measured);

                            if (cur < _minTemp)
                                _minTemp = cur;
                        }
                        return _minTemp;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public TemperaturePoint Temperature
        {
            get
            {
                double LSB = GetDoubleFromTags(10, 1, 1);
                double MSB = GetDoubleFromTags(10, 1, 0);
                double temp = GetDoubleFromTags(10, 1, 2);

                double returnValue;

                if (this.assemblyNo.Contains("0203"))
                {
                    returnValue = temp * 0.0026812 - 46.5;
                }
                else if (LSB > 127)
                {
                    returnValue = ((((255 - LSB) + 1) * -1) + (MSB * (-0.25)));
                }
                else
                {
                    Convert.ToByte(MSB);
                    returnValue = LSB * 1 + (MSB * 0.25);
                }

                if (DispTempFahrenheit)
                {
                    TemperaturePoint TP = new TemperaturePoint(returnValue, this.Date, this.TemperatureAlarms);
                    TP.ToFahrenheit();
                    return TP;
                }
                else
                {
                    return new TemperaturePoint(returnValue, this.Date, this.TemperatureAlarms);
                }
            }
        }
        #endregion

        #region Voltage
        public double MaxVolt33
        {
            get
            {
                try
                {
                    // The voltage extremes use the same widen-only pattern with no afterConvert
                    // branch, since voltages have no unit toggle. An empty series returns the
                    // stored value, and any exception returns 0.
                    if (VoltagePoint33Collection.Count > 0)
                    {
                        double cur = VoltagePoint33Collection.Max(m => m.voltage.Measured);

                        if (cur > _maxVolt)
                            _maxVolt = cur;
                    }
                    return _maxVolt;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinVolt33
        {
            get
            {
                try
                {
                    if (VoltagePoint33Collection.Count > 0)
                    {
                        double cur = VoltagePoint33Collection.Min(m => m.voltage.Measured);

                        if (cur < _minVolt)
                            _minVolt = cur;
                    }
                    return _minVolt;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public VoltagePoint33 Voltage33
        {
            get
            {
                // Scales the raw word by 0.0058 per count: a raw 600 gives 3.48.
                return new VoltagePoint33(GetDoubleFromTags(6, 1, 2) * 0.0058, this.Date, this.Voltage33Alarms);
            }
        }

        public double MaxVolt5
        {
            get
            {
                try
                {
                    if (VoltagePoint5Collection.Count > 0)
                    {
                        double cur = VoltagePoint5Collection.Max(m => m.voltage.Measured);

                        if (cur > _maxVolt5)
                            _maxVolt5 = cur;
                    }
                    return _maxVolt5;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinVolt5
        {
            get
            {
                try
                {
                    if (VoltagePoint5Collection.Count > 0)
                    {
                        double cur = VoltagePoint5Collection.Min(m => m.voltage.Measured);

                        if (cur < _minVolt5)
                            _minVolt5 = cur;
                    }
                    return _minVolt5;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public VoltagePoint5 Voltage5
        {
            get
            {
                // Uses the same 0.0058 scale as Voltage33, applied to tag 7: a raw 862 gives about
                // 5.0.
                return new VoltagePoint5(GetDoubleFromTags(7, 1, 2) * 0.0058, this.Date, this.Voltage5Alarms);
            }
        }

        public double MaxVolt12
        {
            get
            {
                try
                {
                    if (VoltagePoint12Collection.Count > 0)
                    {
                        double cur = VoltagePoint12Collection.Max(m => m.voltage.Measured);

                        if (cur > _maxVolt12)
                            _maxVolt12 = cur;
                    }
                    return _maxVolt12;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinVolt12
        {
            get
            {
                try
                {
                    if (VoltagePoint12Collection.Count > 0)
                    {
                        double cur = VoltagePoint12Collection.Min(m => m.voltage.Measured);

                        if (cur < _minVolt12)
                            _minVolt12 = cur;
                    }
                    return _minVolt12;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public VoltagePoint12 Voltage12
        {
            get
            {
                // Scales tag 8 by 0.017578 per count: a raw 700 gives 12.3046.
                return new VoltagePoint12(GetDoubleFromTags(8, 1, 2) * 0.017578, this.Date, this.Voltage12Alarms);
            }
        }
        #endregion

        #region Humidity
        public double MaxHumidity
        {
            get
            {
                try
                {
                    // UpdateCollections never adds a −6 humidity sample, so these extremes cover
                    // recorded samples and the seeded value only.
                    if (HumidityPointCollection.Count > 0)
                    {
                        double cur = HumidityPointCollection.Max(m => m.humidity.Measured);

                        if (cur > _maxHumid)
                            _maxHumid = cur;
                    }
                    return _maxHumid;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinHumidity
        {
            get
            {
                try
                {
                    if (HumidityPointCollection.Count > 0)
                    {
                        double cur = HumidityPointCollection.Min(m => m.humidity.Measured);

                        if (cur < _minHumid)
                            _minHumid = cur;
                    }
                    return _minHumid;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public HumidityPoint Humidity
        {
            get
            {
                // Linear scale with a −6 offset: a raw 26214 gives about 43.998. A raw word of 0
                // gives exactly −6, the value UpdateCollections treats as no sample.
                return new HumidityPoint(GetDoubleFromTags(11, 1, 2) * 0.0019073 - 6, this.Date, this.HumidityAlarms);
            }
        }
        #endregion

        #region Light
        public double MaxLight
        {
            get
            {
                try
                {
                    // Light extremes can include the zero reported for out-of-range ratios,
                    // because those points are added like any other.
                    if (LightPointCollection.Count > 0)
                    {
                        double cur = LightPointCollection.Max(m => m.light.Measured);

                        if (cur > _maxLight)
                            _maxLight = cur;
                    }
                    return _maxLight;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinLight
        {
            get
            {
                try
                {
                    if (LightPointCollection.Count > 0)
                    {
                        double cur = LightPointCollection.Min(m => m.light.Measured);

                        if (cur < _minLight)
                            _minLight = cur;
                    }
                    return _minLight;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public LightPoint Light
        {
            get
            {


                // Two channel words, from tags 12 and 13, feed a piecewise formula chosen by their
                // ratio.
                double channel1 = GetDoubleFromTags(12, 1, 2);
                double channel2 = GetDoubleFromTags(13, 1, 2);

                // The two 0.1 factors cancel, so this is channel2 / channel1. With channel1 at 0
                // the division yields infinity or NaN. That value matches no range below and falls
                // through to a zero reading.
                float value = (float)((channel2 * 0.1) / (channel1 * 0.1));

                // Example: channel1 1000 and channel2 300 give a ratio of 0.3. The result is 1000
                // × 0.0315 − 0.0593 × 1000 × 0.3^1.4 ≈ 31.5 − 10.99 ≈ 20.51.
                if ((value >= 0) && (value < 0.52))
                {
                    return new LightPoint((float)(channel1 * 0.0315) - 0.0593 * channel1 * Math.Pow(value, 1.4), Date, LightAlarms);
                }
                else if ((value >= 0.52) && (value < 0.65))
                {
                    // Example for this band: channel1 1000 and channel2 600 give a ratio of 0.6
                    // and a result of 22.9 − 17.46 = 5.44.
                    return new LightPoint((float)(channel1 * 0.0229) - channel2 * 0.0291, Date, LightAlarms);
                }
                else if ((value >= 0.65) && (value < 0.8))
                {
                    return new LightPoint((float)(channel1 * 0.0157) - channel2 * 0.0180, Date, LightAlarms);
                }
                else if ((value >= 0.8) && (value < 1.3))
                {
                    return new LightPoint((float)(channel1 * 0.00338) - channel2 * 0.0026, Date, LightAlarms);
                }
                else
                {
                    // Ratios of 1.3 and above, negative ratios and NaN all report zero.
                    return new LightPoint(0, Date, LightAlarms);
                }
            }
        }
        #endregion

        #region Speed
        public double MaxSpeed
        {
            get
            {
                try
                {
                    // Speed extremes start from the RPM value seeded on the first refresh and then
                    // widen only.
                    if (SpeedPointCollection.Count > 0)
                    {
                        double cur = SpeedPointCollection.Max(m => m.speed.Measured);

                        if (cur > _maxSpeed)
                            _maxSpeed = cur;
                    }
                    return _maxSpeed;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinSpeed
        {
            get
            {
                try
                {
                    if (SpeedPointCollection.Count > 0)
                    {
                        double cur = SpeedPointCollection.Min(m => m.speed.Measured);

                        if (cur < _minSpeed)
                            _minSpeed = cur;
                    }

                    return _minSpeed;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public SpeedPoint RPM
        {
            get
            {
                // Takes the two-tag value starting at tag 14 as the speed sample, without scaling.
                return new SpeedPoint(GetLongFromTags(14, 2), this.Date, this.SpeedAlarms);
            }
        }

        public AnalogTag TotalRotations
        {
            get
            {
                uint rotations = GetLongFromTags(16, 2);

                // Combines the wrap count with the 32-bit counter into one total, then divides by
                // NumMagnets to turn pulses into turns. For example, overflow 1, counter 100 and 4
                // magnets give (4,294,967,296 + 100) / 4 = 1,073,741,849. With NumMagnets 0 the
                // double division gives infinity (or NaN for 0/0) instead of throwing.
                double retval = (((this.OverflowCounter * 4294967296.0) + rotations) / this.NumMagnets);

                // Fixed thresholds; the low thresholds of −1 sit below any non-negative count.
                return new AnalogTag("Total Rotations", "Rotations")
                {
                    HighAlarm = 1000000,
                    HighWarning = 900000,
                    Measured = retval,
                    LowWarning = -1,
                    LowAlarm = -1
                };
            }
        }

        public AnalogTag CWRotations
        {
            get
            {
                // The uint count is divided as a double, so 1000 pulses with 4 magnets gives 250.
                // Unlike TotalRotations, there is no overflow term here.
                double rotations = GetLongFromTags(18, 2) / this.NumMagnets;

                return new AnalogTag("ClockWise Rotations", "Rotations")
                {
                    HighAlarm = 1000000,
                    HighWarning = 900000,
                    Measured = rotations,
                    LowWarning = -1,
                    LowAlarm = -1
                };
            }
        }

        public AnalogTag CCWRotations
        {
            get
            {
                double rotations = GetLongFromTags(20, 2) / this.NumMagnets;

                return new AnalogTag("Counter ClockWise Rotations", "Rotations")
                {
                    HighAlarm = 1000000,
                    HighWarning = 900000,
                    Measured = rotations,
                    LowWarning = -1,
                    LowAlarm = -1
                };
            }
        }

        public String Direction
        {
            get
            {
                double direction = GetDoubleFromTags(22, 1, 2);

                // Truncates the word to int. 1 maps to CW and 2 to CCW; 0 and any other value map
                // to IDLE.
                switch ((int)direction)
                {
                    case 0:
                        return "IDLE";
                    case 1:
                        return "CW";
                    case 2:
                        return "CCW";
                    default:
                        return "IDLE";
                }
            }
        }
        #endregion

        #region Acceleration
        public double MaxAccelX
        {
            get
            {
                try
                {
                    // Each axis keeps its own pair of extremes; the Y and Z getters repeat this
                    // widen-only pattern over their own collections.
                    if (AccelerationPointCollectionX.Count > 0)
                    {
                        double cur = AccelerationPointCollectionX.Max(m => m.acceleration.Measured);

                        if (cur > _maxAccelX)
                            _maxAccelX = cur;
                    }
                    return _maxAccelX;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinAccelX
        {
            get
            {
                try
                {
                    if (AccelerationPointCollectionX.Count > 0)
                    {
                        double cur = AccelerationPointCollectionX.Min(m => m.acceleration.Measured);

                        if (cur < _minAccelX)
                            _minAccelX = cur;
                    }
                    return _minAccelX;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public AccelerationPoint AccelerationX
        {
            get
            {
                // Raw 16-bit reading for the X axis from tag 23. Y and Z decode tags 24 and 25 the
                // same way.
                ushort raw = GetUInt16FromTags(23, 1, 2);

                // Scaled by AccelScale (0.049 per count): raw 100 gives 4.9, while raw 65516 is
                // −20 counts and gives −0.98.
                return new AccelerationPoint(TwosComplimentToDouble(raw, 16, this.AccelScale), this.Date, this.AccelerationAlarms);
            }
        }

        public double MaxAccelY
        {
            get
            {
                try
                {
                    if (AccelerationPointCollectionY.Count > 0)
                    {
                        double cur = AccelerationPointCollectionY.Max(m => m.acceleration.Measured);

                        if (cur > _maxAccelY)
                            _maxAccelY = cur;
                    }
                    return _maxAccelY;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinAccelY
        { 
            get
            {
                try
                {
                    if (AccelerationPointCollectionY.Count > 0)
                    {
                        double cur = AccelerationPointCollectionY.Min(m => m.acceleration.Measured);

                        if (cur < _minAccelY)
                            _minAccelY = cur;
                    }
                    return _minAccelY;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public AccelerationPoint AccelerationY
        {
            get
            {
                ushort raw = GetUInt16FromTags(24, 1, 2);

                return new AccelerationPoint(TwosComplimentToDouble(raw, 16, this.AccelScale), this.Date, this.AccelerationAlarms);
            }
        }

        public double MaxAccelZ
        {
            get
            {
                try
                {
                    if (AccelerationPointCollectionZ.Count > 0)
                    {
                        double cur = AccelerationPointCollectionZ.Max(m => m.acceleration.Measured);

                        if (cur > _maxAccelZ)
                            _maxAccelZ = cur;
                    }
                    return _maxAccelZ;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinAccelZ
        {
            get
            {
                try
                {
                    if (AccelerationPointCollectionZ.Count > 0)
                    {
                        double cur = AccelerationPointCollectionZ.Min(m => m.acceleration.Measured);

                        if (cur < _minAccelZ)
                            _minAccelZ = cur;
                    }
                    return _minAccelZ;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public AccelerationPoint AccelerationZ
        {
            get
            {
                ushort raw = GetUInt16FromTags(25, 1, 2);

                return new AccelerationPoint(TwosComplimentToDouble(raw, 16, this.AccelScale), this.Date, this.AccelerationAlarms);
            }
        }
        #endregion

        public string FirmwareRevision
        {
            get
            {
                // Guards the direct index into Tags. With no tag group, or fewer than 27 tags, the
                // result is an empty string rather than an index error.
                if (this._tagGroup == null || this._tagGroup.Tags.Count() < 27)
                {
                    return "";
                }

                uint mask = 0xff;
                uint tag = this._tagGroup.Tags[26].Value;

                // Only the low byte is shown, in hex without padding: a tag value of 0x0312
                // reports "12", and 0x0305 reports "5".
                tag &= mask;

                return Convert.ToUInt16(tag).ToString("X");
            }
        }

        public ResetCause CauseOfLastMicroprocessorReset
        {
            get
            {
                // Needs index 27, so at least 28 tags; otherwise the cause is Unknown.
                if (this._tagGroup == null || this._tagGroup.Tags.Count() < 28)
                {
                    return ResetCause.Unknown;
                }

                ResetCause cause;

                // The tag's numeric value is parsed as text. Enum.TryParse accepts any integer
                // string, so a number with no named ResetCause member still succeeds and returns
                // that unnamed value rather than Unknown.
                if (Enum.TryParse<ResetCause>(this._tagGroup.Tags[27].Value.ToString(), out cause))
                {
                    return cause;
                }
                else
                {
                    return ResetCause.Unknown;
                }
            }
        }

        public double NumMagnets
        {
            get
            {
                // Divisor for all three rotation counts. It is returned as a double, so those
                // divisions are floating-point.
                return GetUInt16FromTags(28, 1, 2);
            }
        }

        public double AccelScale
        {
            get
            {
                // Counts-to-units factor shared by all three acceleration axes.
                return 0.049;
            }
        }

        public UInt32 MemPointerLocation
        {
            get
            {
                // Current write position in the log store, from the two tags starting at 30.
                // RemainingBytes, UsedMegaBytes, MemoryPercent and everything built on them derive
                // from it.
                return GetSpecialLongFromTags(30, 2);
            }
        }

        public string MemPointerLocationString
        {
            get
            {
                // Text form read from the same tags starting at 30.
                return GetStringAsIsFromTags(30, 2, 3);
            }
        }

        public UInt32 OverflowCounter
        {
            get
            {
                // Wrap count that TotalRotations multiplies by 2^32 before adding the 32-bit
                // counter.
                return GetLongFromTags(32, 2);
            }
        }

        public UInt16 I2CErrorCount
        {
            get
            {
                // Single-word count from tag 34.
                return GetUInt16FromTags(34, 1, 2);
            }
        }

        #region Thermocouple 1 & 2
        bool _tcdispTempFahrenheit;
        public bool TCDispTempFahrenheit
        {
            get
            {
                return _tcdispTempFahrenheit;
            }
            set
            {
                // Same change-only rule as DispTempFahrenheit, but it converts the thermocouple
                // series and TCAlarms instead.
                if (_tcdispTempFahrenheit != value)
                {
                    _tcdispTempFahrenheit = value;
                    ConvertTCTempFormat();
                    OnPropertyChanged("TCDispTempFahrenheit");
                }
            }
        }

        public AnalogTag ThermoCouple1
        {
            get
            {
                // Reports the raw float from tags 37 and 38 in Celsius with fixed thresholds. It
                // skips the range check, fault flag and unit toggle that TC1 applies to the same
                // tags.
                float tempReport = GetFloatFromTags(37, 2);
                return new AnalogTag("Termocouple 1", "°C")
                {
                    HighAlarm = 1000,
                    HighWarning = 950,
                    LowWarning = -150,
                    LowAlarm = -200,
                    Measured = tempReport
                };
            }
        }

        public AnalogTag ThermoCouple2
        {
            get
            {
                // Same as ThermoCouple1, for the float in tags 39 and 40.
                float tempReport = GetFloatFromTags(39, 2);

                return new AnalogTag("Termocouple 1", "°C")
                {
                    HighAlarm = 1000,
                    HighWarning = 950,
                    LowWarning = -150,
                    LowAlarm = -200,
                    Measured = tempReport
                };
            }
        }


        public double MaxTC1
        {
            get
            {
                try
                {
                    // Follows MaxTemp's pattern over TC1PointCollection and shares the same
                    // afterConvert flag.
                    if (afterConvert)
                    {
                        afterConvert = false;
                        _maxTC1 = TC1PointCollection.Max(m => m.temp.Measured);
                        return _maxTC1;
                    }
                    else
                    {
                        if (TC1PointCollection.Count > 0)
                        {
                            double cur = TC1PointCollection.Max(m => m.temp.Measured);

                            if (cur > _maxTC1)
                                _maxTC1 = cur;
                        }
                        return _maxTC1;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinTC1
        {
            get
            {
                try
                {
                    if (afterConvert)
                    {
                        afterConvert = false;
                        _minTC1 = TC1PointCollection.Min(m => m.temp.Measured);
                        return _minTC1;
                    }
                    else
                    {
                        if (TC1PointCollection.Count > 0)
                        {
                            double cur = TC1PointCollection.Min(m => m.temp.Measured);

                            if (cur < _minTC1)
                                _minTC1 = cur;
                        }
                        return _minTC1;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public TemperaturePoint TC1
        {
            get
            {
                float temp = GetFloatFromTags(37, 2);

                // Values above 2047 or below −2000 count as a probe fault. The reading becomes
                // negative infinity, which UpdateCollections uses to leave it out of the series
                // and out of min/max seeding.
                if (temp > 2047 || temp < -2000)
                {
                    temp = float.NegativeInfinity;
                    // Each read of TC1 sets TC1Fault and raises its change notification, so
                    // reading TC1 has this side effect even during UpdateCollections' checks.
                    TC1Fault = true;
                }
                else
                {
                    TC1Fault = false;
                }

                // Thermocouple readings follow TCDispTempFahrenheit, independently of the ambient
                // temperature toggle.
                if (TCDispTempFahrenheit)
                {
                    TemperaturePoint TP = new TemperaturePoint(temp, this.Date, this.TCAlarms);
                    TP.ToFahrenheit();
                    return TP;
                }
                else
                {
                    return new TemperaturePoint(temp, this.Date, this.TCAlarms);
                }
            }
        }

        public double MaxTC2
        {
            get
            {
                try
                {
                    if (afterConvert)
                    {
                        afterConvert = false;
                        _maxTC2 = TC2PointCollection.Max(m => m.temp.Measured);
                        return _maxTC2;
                    }
                    else
                    {
                        if (TC2PointCollection.Count > 0)
                        {
                            double cur = TC2PointCollection.Max(m => m.temp.Measured);

                            if (cur > _maxTC2)
                                _maxTC2 = cur;
                        }
                        return _maxTC2;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public double MinTC2
        {
            get
            {
                try
                {

                    if (afterConvert)
                    {
                        afterConvert = false;
                        _minTC2 = TC2PointCollection.Min(m => m.temp.Measured);
                        return _minTC2;
                    }
                    else
                    {
                        if (TC2PointCollection.Count > 0)
                        {
                            double cur = TC2PointCollection.Min(m => m.temp.Measured);

                            if (cur < _minTC2)
                                _minTC2 = cur;
                        }
                        return _minTC2;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public TemperaturePoint TC2
        {
            get
            {
                // Same range check and fault handling as TC1, applied to the float in tags 39 and
                // 40 and setting TC2Fault.
                float temp = GetFloatFromTags(39, 2);

                if (temp > 2047 || temp < -2000)
                {
                    temp = float.NegativeInfinity;
                    TC2Fault = true;
                }
                else
                {
                    TC2Fault = false;
                }

                if (TCDispTempFahrenheit)
                {
                    TemperaturePoint TP = new TemperaturePoint(temp, this.Date, this.TCAlarms);
                    TP.ToFahrenheit();
                    return TP;
                }
                else
                {
                    return new TemperaturePoint(temp, this.Date, this.TCAlarms);
                }
            }
        }

        /// <summary>
        /// The fault flags are written only by the TC1 and TC2 getters, so they reflect the most
        /// recent read of those properties.
        /// </summary>
        private bool _tc1Fault;
        public bool TC1Fault
        {
            get { return _tc1Fault; }
            set
            {
                _tc1Fault = value;
                OnPropertyChanged("TC1Fault");
            }
        }

        private bool _tc2Fault;
        public bool TC2Fault
        {
            get { return _tc2Fault; }
            set
            {
                _tc2Fault = value;
                OnPropertyChanged("TC2Fault");
            }
        }
        #endregion

        #region ADC (Equation alarm values)

        public AnalogTag ADC1
        {
            get
            {
                // The channel value is the raw word at this index times the float scalar stored in
                // the two tags after it: a raw 2000 with a scalar of 0.5 gives 1000.
                int index = 42;
                // Thresholds of plus and minus uint.MaxValue (4,294,967,295) keep the raw channel
                // out of alarm. EqAdjustedADC1 carries the user thresholds instead.
                return new AnalogTag("ADC1", "")
                {
                    HighAlarm =  uint.MaxValue,
                    HighWarning = uint.MaxValue,
                    LowWarning = -uint.MaxValue,
                    LowAlarm = -uint.MaxValue,
                    Measured = (GetDoubleFromTags(index, 1, 2) * GetFloatFromTags(index + 1, 2))
                };
            }
        }

        public AnalogTag ADC2
        {
            get
            {
                // Same layout as ADC1, starting at tag 45. ADC3 and ADC4 start at 48 and 51, using
                // three tags per channel.
                int index = 45;
                return new AnalogTag("ADC2", "")
                {
                    HighAlarm = uint.MaxValue,
                    HighWarning = uint.MaxValue,
                    LowWarning = -uint.MaxValue,
                    LowAlarm = -uint.MaxValue,
                    Measured = (GetDoubleFromTags(index, 1, 2) * GetFloatFromTags(index+1, 2))
                };
            }
        }

        public AnalogTag ADC3
        {
            get
            {
                int index = 48;
                return new AnalogTag("ADC3", "")
                {
                    HighAlarm = uint.MaxValue,
                    HighWarning = uint.MaxValue,
                    LowWarning = -uint.MaxValue,
                    LowAlarm = -uint.MaxValue,
                    Measured =(GetDoubleFromTags(index, 1, 2) * GetFloatFromTags(index+1, 2))
                };
            }
        }

        public AnalogTag ADC4
        {
            get
            {
                int index = 51;
                return new AnalogTag("ADC4", "")
                {
                    HighAlarm = uint.MaxValue,
                    HighWarning = uint.MaxValue,
                    LowWarning = -uint.MaxValue,
                    LowAlarm = -uint.MaxValue,
                    Measured = (GetDoubleFromTags(index, 1, 2) * GetFloatFromTags(index+1, 2))
                };
            }
        }

        public float ADC1Scalar
        {
            get
            {
                // Assembles the scalar from tags 43 and 44. The low byte of tag 43 goes to Byte0
                // and its high byte to Byte1, then tag 44 fills Byte2 and Byte3. The float is
                // whatever FloatUnion's Value gives for those four bytes.
                int index = 43;
                FloatUnion v = new FloatUnion();

                v.Byte0 = (byte)(this._tagGroup.Tags[index].Value & 0x00FF);
                v.Byte1 = (byte)((this._tagGroup.Tags[index].Value & 0xFF00) >> 8);
                v.Byte2 = (byte)(this._tagGroup.Tags[index + 1].Value & 0x00FF);
                v.Byte3 = (byte)((this._tagGroup.Tags[index + 1].Value & 0xFF00) >> 8);

                return v.Value;
            }
        }

        public float ADC2Scalar
        {
            get
            {
                // Same byte assembly, from tags 46 and 47.
                int index = 46;
                FloatUnion v = new FloatUnion();

                v.Byte0 = (byte)(this._tagGroup.Tags[index].Value & 0x00FF);
                v.Byte1 = (byte)((this._tagGroup.Tags[index].Value & 0xFF00) >> 8);
                v.Byte2 = (byte)(this._tagGroup.Tags[index + 1].Value & 0x00FF);
                v.Byte3 = (byte)((this._tagGroup.Tags[index + 1].Value & 0xFF00) >> 8);

                return v.Value;
            }
        }

        public float ADC3Scalar
        {
            get
            {
                // Same byte assembly, from tags 49 and 50.
                int index = 49;
                FloatUnion v = new FloatUnion();

                v.Byte0 = (byte)(this._tagGroup.Tags[index].Value & 0x00FF);
                v.Byte1 = (byte)((this._tagGroup.Tags[index].Value & 0xFF00) >> 8);
                v.Byte2 = (byte)(this._tagGroup.Tags[index + 1].Value & 0x00FF);
                v.Byte3 = (byte)((this._tagGroup.Tags[index + 1].Value & 0xFF00) >> 8);

                return v.Value;
            }
        }

        public float ADC4Scalar
        {
            get
            {
                // Same byte assembly, from tags 52 and 53.
                int index = 52;
                FloatUnion v = new FloatUnion();

                v.Byte0 = (byte)(this._tagGroup.Tags[index].Value & 0x00FF);
                v.Byte1 = (byte)((this._tagGroup.Tags[index].Value & 0xFF00) >> 8);
                v.Byte2 = (byte)(this._tagGroup.Tags[index + 1].Value & 0x00FF);
                v.Byte3 = (byte)((this._tagGroup.Tags[index + 1].Value & 0xFF00) >> 8);

                return v.Value;
            }
        }
        #endregion

        #region ADC Equation Strings
        /// <summary>
        /// Equation text for ADC1. EqAdjustedADC1 substitutes the channel value for each occurrence
        /// of "ADC" in it. It starts empty.
        /// </summary>
        string _adc1Equation = "";
        public string ADC1Equation
        {
            get { return _adc1Equation; }
            set
            {
                _adc1Equation = value;
                OnPropertyChanged("ADC1Equation");
            }
        }

        string _adc4Equation = "";
        public string ADC4Equation
        {
            get { return _adc4Equation; }
            set
            {
                _adc4Equation = value;
                OnPropertyChanged("ADC4Equation");
            }
        }

        string _adc2Equation = "";
        public string ADC2Equation
        {
            get { return _adc2Equation; }
            set
            {
                _adc2Equation = value;
                OnPropertyChanged("ADC2Equation");
            }
        }

        string _adc3Equation = "";
        public string ADC3Equation
        {
            get { return _adc3Equation; }
            set
            {
                _adc3Equation = value;
                OnPropertyChanged("ADC3Equation");
            }
        }

        string _adc4Units = "";
        public string ADC4Units
        {
            get { return _adc4Units; }
            set
            {
                _adc4Units = value;
                OnPropertyChanged("ADC4Units");
            }
        }

        /// <summary>
        /// Unit label copied into the adjusted tag that EqAdjustedADC1 builds; the other unit
        /// fields serve their own channels the same way.
        /// </summary>
        string _adc1Units = "";
        public string ADC1Units
        {
            get { return _adc1Units; }
            set
            {
                _adc1Units = value;
                OnPropertyChanged("ADC1Units");
            }
        }

        string _adc2Units = "";
        public string ADC2Units
        {
            get { return _adc2Units; }
            set
            {
                _adc2Units = value;
                OnPropertyChanged("ADC2Units");
            }
        }

        string _adc3Units = "";
        public string ADC3Units
        {
            get { return _adc3Units; }
            set
            {
                _adc3Units = value;
                OnPropertyChanged("ADC3Units");
            }
        }

        public AnalogTag EqAdjustedADC1
        {
            get
            {
                // Works on a local string, so the stored equation keeps its ADC placeholder for
                // the next read.
                string equ = this.ADC1Equation;
                // Every "ADC" substring is replaced with the measured value's ToString, which
                // follows the current culture's number format. For example, with 3.5 measured,
                // "ADC*2+1" becomes "3.5*2+1" before parsing.
                equ = equ.Replace("ADC", this.ADC1.Measured.ToString());

                // A new parser evaluates the substituted text on each get. Nothing in this getter
                // catches exceptions from it, so any exception reaches the caller.
                MathParser mp = new MathParser();
                double value = mp.Parse(equ, false);

                // Thresholds come from the AdjustedADC1 properties, which stay at 0 until set.
                var adc1 = new AnalogTag("Adjusted ADC1",this.ADC1Units)
                {
                    HighAlarm =         this.AdjustedADC1HighAlarm,
                    HighWarning =       this.AdjustedADC1HighWarning,
                    Measured =          value,
                    LowWarning =        this.AdjustedADC1LowWarning,
                    LowAlarm =          this.AdjustedADC1LowAlarm,
                };

                return adc1;
            }
        }
        public AnalogTag EqAdjustedADC2
        {
            get
            {
                string equ = this.ADC2Equation;
                // Same substitution and parse as EqAdjustedADC1, using ADC2's value, equation,
                // units and thresholds.
                equ = equ.Replace("ADC", this.ADC2.Measured.ToString());

                MathParser mp = new MathParser();
                double value = mp.Parse(equ, false);

                var adc2 = new AnalogTag("Adjusted ADC2", this.ADC2Units)
                {
                    HighAlarm = this.AdjustedADC2HighAlarm,
                    HighWarning = this.AdjustedADC2HighWarning,
                    Measured = value,
                    LowWarning = this.AdjustedADC2LowWarning,
                    LowAlarm = this.AdjustedADC2LowAlarm,
                };

                return adc2;
            }
        }
        public AnalogTag EqAdjustedADC3
        {
            get
            {
                string equ = this.ADC3Equation;
                // Same substitution and parse as EqAdjustedADC1, using ADC3's value, equation,
                // units and thresholds.
                equ = equ.Replace("ADC", this.ADC3.Measured.ToString());

                MathParser mp = new MathParser();
                double value = mp.Parse(equ, false);

                var adc3 = new AnalogTag("Adjusted ADC3", this.ADC3Units)
                {
                    HighAlarm = this.AdjustedADC3HighAlarm,
                    HighWarning = this.AdjustedADC3HighWarning,
                    Measured = value,
                    LowWarning = this.AdjustedADC3LowWarning,
                    LowAlarm = this.AdjustedADC3LowAlarm,
                };

                return adc3;
            }
        }
        public AnalogTag EqAdjustedADC4
        {
            get
            {
                string equ = this.ADC4Equation;
                // Same substitution and parse as EqAdjustedADC1, using ADC4's value, equation,
                // units and thresholds.
                equ = equ.Replace("ADC", this.ADC4.Measured.ToString());


                MathParser mp = new MathParser();
                double value = mp.Parse(equ, false);

                var adc4 = new AnalogTag("Adjusted ADC4", this.ADC4Units)
                {
                    HighAlarm = this.AdjustedADC4HighAlarm,
                    HighWarning = this.AdjustedADC4HighWarning,
                    Measured = value,
                    LowWarning = this.AdjustedADC4LowWarning,
                    LowAlarm = this.AdjustedADC4LowAlarm,
                };

                return adc4;
            }
        }

        /// <summary>
        /// Backing value for the adjusted channel's high alarm. All sixteen adjusted thresholds
        /// (four per channel) are plain stored values that raise PropertyChanged on every set, and
        /// only the EqAdjustedADC getters read them.
        /// </summary>
        double _adjustedADC1HighAlarm;
        public double AdjustedADC1HighAlarm
        {
            get { return this._adjustedADC1HighAlarm; }
            set
            {
                this._adjustedADC1HighAlarm = value;

                OnPropertyChanged("AdjustedADC1HighAlarm");
            }
        }

        double _adjustedADC1HighWarning;
        public double AdjustedADC1HighWarning
        {
            get { return this._adjustedADC1HighWarning; }
            set
            {
                this._adjustedADC1HighWarning = value;

                OnPropertyChanged("AdjustedADC1HighWarning");
            }
        }

        double _adjustedADC1LowAlarm;
        public double AdjustedADC1LowAlarm
        {
            get { return this._adjustedADC1LowAlarm; }
            set
            {
                this._adjustedADC1LowAlarm = value;

                OnPropertyChanged("AdjustedADC1LowAlarm");
            }
        }

        double _adjustedADC1LowWarning;
        public double AdjustedADC1LowWarning
        {
            get { return this._adjustedADC1LowWarning; }
            set
            {
                this._adjustedADC1LowWarning = value;

                OnPropertyChanged("AdjustedADC1LowWarning");
            }
        }

        double _adjustedADC2HighAlarm;
        public double AdjustedADC2HighAlarm
        {
            get { return this._adjustedADC2HighAlarm; }
            set
            {
                this._adjustedADC2HighAlarm = value;

                OnPropertyChanged("AdjustedADC2HighAlarm");
            }
        }

        double _adjustedADC2HighWarning;
        public double AdjustedADC2HighWarning
        {
            get { return this._adjustedADC2HighWarning; }
            set
            {
                this._adjustedADC2HighWarning = value;

                OnPropertyChanged("AdjustedADC2HighWarning");
            }
        }

        double _adjustedADC2LowAlarm;
        public double AdjustedADC2LowAlarm
        {
            get { return this._adjustedADC2LowAlarm; }
            set
            {
                this._adjustedADC2LowAlarm = value;

                OnPropertyChanged("AdjustedADC2LowAlarm");
            }
        }

        double _adjustedADC2LowWarning;
        public double AdjustedADC2LowWarning
        {
            get { return this._adjustedADC2LowWarning; }
            set
            {
                this._adjustedADC2LowWarning = value;

                OnPropertyChanged("AdjustedADC2LowWarning");
            }
        }

        double _adjustedADC3HighAlarm;
        public double AdjustedADC3HighAlarm
        {
            get { return this._adjustedADC3HighAlarm; }
            set
            {
                this._adjustedADC3HighAlarm = value;

                OnPropertyChanged("AdjustedADC3HighAlarm");
            }
        }

        double _adjustedADC3HighWarning;
        public double AdjustedADC3HighWarning
        {
            get { return this._adjustedADC3HighWarning; }
            set
            {
                this._adjustedADC3HighWarning = value;

                OnPropertyChanged("AdjustedADC3HighWarning");
            }
        }

        double _adjustedADC3LowAlarm;
        public double AdjustedADC3LowAlarm
        {
            get { return this._adjustedADC3LowAlarm; }
            set
            {
                this._adjustedADC3LowAlarm = value;

                OnPropertyChanged("AdjustedADC3LowAlarm");
            }
        }

        double _adjustedADC3LowWarning;
        public double AdjustedADC3LowWarning
        {
            get { return this._adjustedADC3LowWarning; }
            set
            {
                this._adjustedADC3LowWarning = value;

                OnPropertyChanged("AdjustedADC3LowWarning");
            }
        }

        double _adjustedADC4HighAlarm;
        public double AdjustedADC4HighAlarm
        {
            get { return this._adjustedADC4HighAlarm; }
            set
            {
                this._adjustedADC4HighAlarm = value;

                OnPropertyChanged("AdjustedADC4HighAlarm");
            }
        }

        double _adjustedADC4HighWarning;
        public double AdjustedADC4HighWarning
        {
            get { return this._adjustedADC4HighWarning; }
            set
            {
                this._adjustedADC4HighWarning = value;

                OnPropertyChanged("AdjustedADC4HighWarning");
            }
        }

        double _adjustedADC4LowAlarm;
        public double AdjustedADC4LowAlarm
        {
            get { return this._adjustedADC4LowAlarm; }
            set
            {
                this._adjustedADC4LowAlarm = value;

                OnPropertyChanged("AdjustedADC4LowAlarm");
            }
        }

        double _adjustedADC4LowWarning;
        public double AdjustedADC4LowWarning
        {
            get { return this._adjustedADC4LowWarning; }
            set
            {
                this._adjustedADC4LowWarning = value;

                OnPropertyChanged("AdjustedADC4LowWarning");
            }
        }
        #endregion

        #region errors
        public uint ErrorCount_Temp
        {
            get
            {
                // Error counters each occupy two tags, in consecutive pairs from 54 through 69.
                return GetLongFromTags(54, 2);
            }
        }
        public uint ErrorCount_Light
        {
            get
            {
                return GetLongFromTags(56, 2);
            }
        }
        public uint ErrorCount_Accel
        {
            get
            {
                return GetLongFromTags(58, 2);
            }
        }
        public uint ErrorCount_RTC
        {
            get
            {
                return GetLongFromTags(60, 2);
            }
        }
        public uint ErrorCount_Flash
        {
            get
            {
                return GetLongFromTags(62, 2);
            }
        }
        public uint ErrorCount_Scratch
        {
            get
            {
                return GetLongFromTags(64, 2);
            }
        }
        public uint ErrorCount_SPI_Write
        {
            get
            {
                return GetLongFromTags(66, 2);
            }
        }
        public uint ErrorCount_RW_Mismatch
        {
            get
            {
                return GetLongFromTags(68, 2);
            }
        }

        public string RTC_Stats
	    {
	        get 
	        { 
		        // Truncates the word to uint and prints at least four hex digits after a 0x
		        // prefix: 26 gives "0x001A". Values above 0xFFFF print more digits.
		        double temp = GetDoubleFromTags(70,1,2);
                return "0x" + ((uint)temp).ToString("X4");
	        }
        }
        #endregion

        public AnalogTag WaterIngressState
        {
            get
            {
                // Uses tag 75's raw value as the measurement, read directly without a tag-count
                // guard. The high thresholds sit at 2 and the low ones at 0.
                var result = this._tagGroup.Tags[75].Value;

                return new AnalogTag("Water Ingress Setection")
                {
                    HighAlarm = 2,
                    HighWarning = 2,
                    Measured = result,
                    LowWarning = 0,
                    LowAlarm = 0
                };
            }
        }


        /// <summary>
        /// Returns true if the filename string given contains path
        /// information in addition to the filename.
        /// </summary>
        private bool Isfilepathexist(string filename)
        {
            // Counts backslash-separated parts: "C:\data\a.csv" has three, so the result is true,
            // while a bare "a.csv" has one, so it is false. Forward slashes are not counted as
            // separators.
            return filename.Split('\\').Length > 1;
        }
        #endregion

        /// <summary>
        /// Interprets raw as a thres-bit two's complement number and scales it. Every acceleration
        /// axis calls it with thres 16 and AccelScale.
        /// </summary>
        public double TwosComplimentToDouble(ushort raw, int thres, double scalar)
        {
            // Values above 2^(thres−1) are negative: with thres 16, raw 65516 becomes (65536 −
            // 65516) × scalar × −1. The comparison is strict, so raw 32768 stays on the positive
            // side and gives 32768 × scalar.
            if (raw > Math.Pow(2, thres - 1))
            {
                return (Math.Pow(2, thres) - raw) * scalar * -1;
            }
            else
            {
                return raw * scalar;
            }
        }

        /// <summary>
        /// Takes one sample of every series per call. Each add and trim is marshalled synchronously
        /// through _dispatcher, so the samples are in the series when the call returns. Every
        /// property read here decodes the current tags again.
        /// </summary>
        public void UpdateCollections()
        {
            // A humidity of exactly −6 comes only from a raw word of 0 and is treated as no valid
            // sample. In that case nothing is added and first-refresh seeding waits, but the
            // trimming below still runs.
            if (Humidity.humidity.Measured != -6)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    // The getter runs inside the lambda on the dispatcher thread, so Light is
                    // decoded there at the moment of the add.
                    LightPointCollection.Add(Light);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    TemperaturePointCollection.Add(Temperature);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    SpeedPointCollection.Add(RPM);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    HumidityPointCollection.Add(Humidity);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionX.Add(AccelerationX);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionY.Add(AccelerationY);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionZ.Add(AccelerationZ);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint33Collection.Add(Voltage33);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint12Collection.Add(Voltage12);
                }));

                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint5Collection.Add(Voltage5);
                }));

                // TC1 is read once for this check and again inside the lambda. A faulted probe,
                // reported as negative infinity, is left out of its series.
                if (TC1.temp.Measured != float.NegativeInfinity)
                {
                    this._dispatcher.Invoke(new Action(() =>
                    {
                        TC1PointCollection.Add(TC1);
                    }));
                }

                if (TC2.temp.Measured != float.NegativeInfinity)
                {
                    this._dispatcher.Invoke(new Action(() =>
                    {
                        TC2PointCollection.Add(TC2);
                    }));
                }

                // Seeds both extremes of every series from the current readings, re-reading each
                // property. The widen-only Max and Min getters then start from a real value rather
                // than the field default of 0.
                if (FirstRefresh)
                {
                    this._minTemp = Temperature.temp.Measured;
                    this._minLight = Light.light.Measured;
                    this._minSpeed = RPM.speed.Measured;
                    this._minHumid = Humidity.humidity.Measured;
                    this._minAccelX = AccelerationX.acceleration.Measured;
                    this._minAccelY = AccelerationY.acceleration.Measured;
                    this._minAccelZ = AccelerationZ.acceleration.Measured;
                    this._minVolt = Voltage33.voltage.Measured;
                    this._minVolt12 = Voltage12.voltage.Measured;
                    this._minVolt5 = Voltage5.voltage.Measured;

                    // When a probe is faulted, its thermocouple extremes keep their old values.
                    if (TC1.temp.Measured != float.NegativeInfinity)
                        this._minTC1 = TC1.temp.Measured;
                    if (TC2.temp.Measured != float.NegativeInfinity)
                        this._minTC2 = TC2.temp.Measured;


                    this._maxTemp = Temperature.temp.Measured;
                    this._maxLight = Light.light.Measured;
                    this._maxSpeed = RPM.speed.Measured;
                    this._maxHumid = Humidity.humidity.Measured;
                    this._maxAccelX = AccelerationX.acceleration.Measured;
                    this._maxAccelY = AccelerationY.acceleration.Measured;
                    this._maxAccelZ = AccelerationZ.acceleration.Measured;
                    this._maxVolt = Voltage33.voltage.Measured;
                    this._maxVolt12 = Voltage12.voltage.Measured;
                    this._maxVolt5 = Voltage5.voltage.Measured;

                    if (TC1.temp.Measured != float.NegativeInfinity)
                        this._maxTC1 = TC1.temp.Measured;
                    if (TC2.temp.Measured != float.NegativeInfinity)
                        this._maxTC2 = TC2.temp.Measured;
                }

                // Cleared only when a sample was recorded, so seeding happens on the first refresh
                // that has valid humidity.
                FirstRefresh = false;

            }
            // At most one point is added per call, so removing at most one from the front keeps
            // each full series at 1000 points: 1001 after the add, back to 1000 here. The oldest
            // point is the one dropped.
            if (LightPointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    LightPointCollection.RemoveAt(0);
                }));
            }
            if (TemperaturePointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    TemperaturePointCollection.RemoveAt(0);
                }));
            }
            if (SpeedPointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    SpeedPointCollection.RemoveAt(0);
                }));
            }
            if (HumidityPointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    HumidityPointCollection.RemoveAt(0);
                }));
            }
            if (AccelerationPointCollectionX.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionX.RemoveAt(0);
                }));
            }
            if (AccelerationPointCollectionY.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionY.RemoveAt(0);
                }));
            }
            if (AccelerationPointCollectionZ.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    AccelerationPointCollectionZ.RemoveAt(0);
                }));
            }
            if (VoltagePoint33Collection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint33Collection.RemoveAt(0);
                }));
            }
            if (VoltagePoint12Collection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint12Collection.RemoveAt(0);
                }));
            }
            if (VoltagePoint5Collection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    VoltagePoint5Collection.RemoveAt(0);
                }));
            }
            if (TC1PointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    TC1PointCollection.RemoveAt(0);
                }));
            }
            if (TC2PointCollection.Count > 1000)
            {
                this._dispatcher.Invoke(new Action(() =>
                {
                    TC2PointCollection.RemoveAt(0);
                }));
            }
        }

        public void UpdateMaximums()
        {
        }

        public void UpdateMinimums()
        {
        }

        public void RestoreAlarms()
        {
            // Calls RestoreAlarms on all nine alarm sets, TCAlarms included. What each one
            // restores is defined by AlarmSet.
            TemperatureAlarms.RestoreAlarms();
            HumidityAlarms.RestoreAlarms();
            LightAlarms.RestoreAlarms();
            SpeedAlarms.RestoreAlarms();
            Voltage33Alarms.RestoreAlarms();
            Voltage12Alarms.RestoreAlarms();
            AccelerationAlarms.RestoreAlarms();
            Voltage5Alarms.RestoreAlarms();
            TCAlarms.RestoreAlarms();
        }

        public void SaveFileSelect()
        {
            string filePath = "";

            // Save dialog pre-filled with AlarmConfigurations.csv and filtered to .csv files.
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.FileName = "AlarmConfigurations.csv";
            fileDlg.Filter = "(*.csv)|*.csv";
            fileDlg.FilterIndex = 1;
            fileDlg.RestoreDirectory = true;

            bool? userClickedOK = fileDlg.ShowDialog();
            // ShowDialog returns true, false or null. This test accepts null along with true, so
            // only an explicit false takes the no-file branch.
            if (userClickedOK != false)
            {
                Stream fileStream;
                // OpenFile opens the chosen file, and the stream is closed right away because
                // SaveAlarmConfigs reopens it by path. The chosen name must also contain a
                // backslash to be accepted.
                if (((fileStream = fileDlg.OpenFile()) != null) && this.Isfilepathexist(fileDlg.FileName))
                {
                    filePath = fileDlg.FileName;
                    fileStream.Close();
                    // FilePath and ValidFile hand the result to the caller:
                    // SaveAlarmConfigsCommand writes only when ValidFile is true.
                    this.FilePath = filePath;
                    this.ValidFile = true;
                }
                else
                {
                    filePath = "";
                    this.FilePath = filePath;
                    this.ValidFile = false;
                    MessageBox.Show("File Not Selected\rPlease Select a Valid File");
                }
            }
            else
            {
                filePath = "";
                this.FilePath = filePath;
                this.ValidFile = false;
                MessageBox.Show("File Not Selected\rPlease Select a Valid File");
            }
        }

        public void SaveAlarmConfigs()
        {
            try
            {
                // FileMode.Create replaces any existing content, so the file ends up with exactly
                // the four lines below. Any failure opening FilePath, an empty path included, is
                // caught by the outer handler.
                using (StreamWriter sw = new StreamWriter(File.Open(FilePath, FileMode.Create)))
                {
                    try
                    {
                        // The loaders read thresholds only from the fourth line, so these first
                        // three lines are headers for people reading the file.
                        sw.WriteLine("Model 923 Alarm Configurations");
                        sw.WriteLine("HA-High Alarm, HW-High Warning, LW-Low Warning, LA-Low Alarm");

                        sw.WriteLine("Temperature HA, Temperature HW, Temperature LW, Temperature LA," +
                            "Humidity HA, Humidity HW, Humidity LW, Humidity LA," +
                            "Light HA, Light HW, Light LW, Light LA," +
                            "Speed HA, Speed HW, Speed LW, Speed LA," +
                            "Voltage33 HA, Voltage33 HW, Voltage33 LW, Voltage33 LA," +
                            "Voltage5 HA, Voltage5 HW, Voltage5 LW, Voltage5 LA," +
                            "Voltage12 HA, Voltage12 HW, Voltage12 LW, Voltage12 LA," +
                            "Acceleration HA, Acceleration HW, Acceleration LW, Acceleration LA," +
                            "Thermocouple HA, Thermocouple HW, Thermocouple LW, Thermocouple LA");

                        // The sensor order, temperature through thermocouple, must match the order
                        // SetPreviewedAlarms reads. The header above names four columns per set,
                        // 36 in all. The trailing comma adds an empty last field that the loader
                        // ignores.
                        sw.WriteLine(TemperatureAlarms.AlarmString + "," + HumidityAlarms.AlarmString + "," + LightAlarms.AlarmString + "," +
                            SpeedAlarms.AlarmString + "," + Voltage33Alarms.AlarmString + "," + Voltage5Alarms.AlarmString + "," +
                            Voltage12Alarms.AlarmString + "," + AccelerationAlarms.AlarmString + "," + TCAlarms.AlarmString + ",");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Failed to save configurations", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to save configurations", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void FileSelect()
        {
            // Open dialog starting at the root of drive C and filtered to .csv files.
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.InitialDirectory = "c:\\";
            fileDlg.Filter = "csv files (*.csv)|*.csv";
            fileDlg.FilterIndex = 1;
            bool? userClickedOK = fileDlg.ShowDialog();

            // Only an explicit true selects a file. The catch covers failures raised while setting
            // FilePath and ValidFile, such as an exception from a PropertyChanged handler.
            if (userClickedOK == true)
            {
                try
                {
                    FilePath = fileDlg.FileName;
                    ValidFile = true;
                }
                catch (Exception ex)
                {
                    ValidFile = false;
                    MessageBox.Show("An error occurred while attempting to open the specified file" + Environment.NewLine + Environment.NewLine + ex.ToString(), "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                ValidFile = false;
            }
        }


        public void UploadAlarmConfigs()
        {
            List<string> lines = new List<string>();

            try
            {
                // The whole file is read before any check. A read failure is shown with the
                // exception text, and no alarm value changes.
                using (StreamReader sr = new StreamReader(File.OpenRead(FilePath)))
                {
                    //split the file into lines
                    while (!sr.EndOfStream)
                    {
                        lines.Add(sr.ReadLine());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The thresholds sit on the fourth line, so a file with fewer than four lines is
            // rejected before ParseLines indexes lines[3].
            if (lines.Count < 4)
            {
                MessageBox.Show("File Data Incorrect (Line count)", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //there should only be 4 lines in the file
            string[] alarms = ParseLines(lines);

            // The 36 fields are the nine sets of four that SetPreviewedAlarms consumes. Extra
            // fields, such as the empty one after a trailing comma, are ignored.
            if (alarms.Count() < 36)
            {
                MessageBox.Show("File Data Incorrect (Alarm count)", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            SetPreviewedAlarms(alarms);
        }

        public void UploadDefaultAlarmConfigs()
        {
            List<string> lines = new List<string>();

            // The relative name resolves against the current directory, and FilePath is left
            // pointing at it afterward.
            FilePath = "DefaultAlarmConfigurations.csv";

            // If the file is missing, the text of the embedded DefaultAlarmConfigurations resource
            // is written to the current directory. A write failure is only logged to the console,
            // and the read below then reports the missing file.
            if (!File.Exists(FilePath))
            {
                try
                {
                    string result = Properties_Resources.DefaultAlarmConfigurations;
                    File.WriteAllText(Directory.GetCurrentDirectory() + @"\DefaultAlarmConfigurations.csv", result);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            try
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(FilePath)))
                {
                    //split the file into lines
                    while (!sr.EndOfStream)
                    {
                        lines.Add(sr.ReadLine());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (lines.Count < 4)
            {
                MessageBox.Show("File Data Incorrect (Line count)", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //there should only be 4 lines in the file
            string[] alarms = ParseLines(lines);

            // Unlike UploadAlarmConfigs, valid defaults are previewed and then applied through
            // UpdateAllAlarms.
            if (alarms.Count() >= 36)
            {
                SetPreviewedAlarms(alarms);
            }
            else
            {
                MessageBox.Show("File Data Incorrect (Alarm count)", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            UpdateAllAlarms();
        }

        public string[] ParseLines(List<string> lines)
        {
            return lines[3].Split(new char[] { ',' });
        }

        public void SetPreviewedAlarms(string[] alarms)
        {
            int arraypos = 0;

            // Consumes the fields in groups of four per set (high alarm, high warning, low
            // warning, low alarm), in the sensor order SaveAlarmConfigs writes. Fields 0–3 go to
            // temperature, 8–11 to light and 32–35 to the thermocouples. InvariantCulture means
            // the decimal separator is always a period.
            TemperatureAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TemperatureAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TemperatureAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TemperatureAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            HumidityAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            HumidityAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            HumidityAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            HumidityAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            LightAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            LightAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            LightAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            LightAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            SpeedAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            SpeedAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            SpeedAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            SpeedAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            Voltage33Alarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage33Alarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage33Alarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage33Alarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            Voltage5Alarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage5Alarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage5Alarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage5Alarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            Voltage12Alarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage12Alarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage12Alarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            Voltage12Alarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            AccelerationAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            AccelerationAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            AccelerationAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            AccelerationAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);

            TCAlarms.PreviewedHighAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TCAlarms.PreviewedHighWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TCAlarms.PreviewedLowWarning = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
            TCAlarms.PreviewedLowAlarm = Convert.ToDouble(alarms[arraypos++], CultureInfo.InvariantCulture);
        }

        public void UpdateAllAlarms()
        {
            // Calls UpdateAlarms on each of the nine sets, in the file's sensor order.
            // UploadDefaultAlarmConfigs and UpdateAllAlarmsCommand both use it.
            TemperatureAlarms.UpdateAlarms();
            HumidityAlarms.UpdateAlarms();
            LightAlarms.UpdateAlarms();
            SpeedAlarms.UpdateAlarms();
            Voltage33Alarms.UpdateAlarms();
            Voltage5Alarms.UpdateAlarms();
            Voltage12Alarms.UpdateAlarms();
            AccelerationAlarms.UpdateAlarms();
            TCAlarms.UpdateAlarms();
        }

        public void ClearCollections()
        {
            // Empties all twelve series in place, keeping the instances that the lazily built
            // chart sources were given. It does not go through _dispatcher, and it leaves the
            // stored extremes and FirstRefresh as they are.
            this.LightPointCollection.Clear();
            this.TemperaturePointCollection.Clear();
            this.SpeedPointCollection.Clear();
            this.HumidityPointCollection.Clear();
            this.AccelerationPointCollectionX.Clear();
            this.AccelerationPointCollectionY.Clear();
            this.AccelerationPointCollectionZ.Clear();
            this.VoltagePoint33Collection.Clear();
            this.VoltagePoint12Collection.Clear();
            this.VoltagePoint5Collection.Clear();
            this.TC1PointCollection.Clear();
            this.TC2PointCollection.Clear();
        }

        /// <summary>
        /// Twelve sample series, each capped at 1000 points by UpdateCollections. TC1 and TC2 reuse
        /// TemperaturePoint, so they share its Fahrenheit and Celsius conversion.
        /// </summary>
        public RangedObservableCollection<LightPoint> LightPointCollection = new RangedObservableCollection<LightPoint>();
        public RangedObservableCollection<TemperaturePoint> TemperaturePointCollection = new RangedObservableCollection<TemperaturePoint>();
        public RangedObservableCollection<SpeedPoint> SpeedPointCollection = new RangedObservableCollection<SpeedPoint>();
        public RangedObservableCollection<HumidityPoint> HumidityPointCollection = new RangedObservableCollection<HumidityPoint>();
        public RangedObservableCollection<AccelerationPoint> AccelerationPointCollectionX = new RangedObservableCollection<AccelerationPoint>();
        public RangedObservableCollection<AccelerationPoint> AccelerationPointCollectionY = new RangedObservableCollection<AccelerationPoint>();
        public RangedObservableCollection<AccelerationPoint> AccelerationPointCollectionZ = new RangedObservableCollection<AccelerationPoint>();
        public RangedObservableCollection<VoltagePoint33> VoltagePoint33Collection = new RangedObservableCollection<VoltagePoint33>();
        public RangedObservableCollection<VoltagePoint12> VoltagePoint12Collection = new RangedObservableCollection<VoltagePoint12>();
        public RangedObservableCollection<VoltagePoint5> VoltagePoint5Collection = new RangedObservableCollection<VoltagePoint5>();
        public RangedObservableCollection<TemperaturePoint> TC1PointCollection = new RangedObservableCollection<TemperaturePoint>();
        public RangedObservableCollection<TemperaturePoint> TC2PointCollection = new RangedObservableCollection<TemperaturePoint>();

        #region Invokeable Properites
        /// <summary>
        /// Default thresholds, each set built from four descending values. RestoreAlarms, the file
        /// loaders and the unit conversions all act on these objects through their properties.
        /// </summary>
        private AlarmSet _temperatureAlarms = new AlarmSet(100, 90, 0, -10);
        private AlarmSet _humidityAlarms = new AlarmSet(100, 90, 0, -10);
        private AlarmSet _lightAlarms = new AlarmSet(50, 40, 10, 5);
        private AlarmSet _speedAlarms = new AlarmSet(100, 90, -1, -1);
        private AlarmSet _voltage33Alarms = new AlarmSet(3.9, 3.7, 2.9, 2.7);
        private AlarmSet _voltage12Alarms = new AlarmSet(12.5, 12.4, 11.6, 11.5);
        private AlarmSet _accelerationAlarms = new AlarmSet(10, 9, -1, -1);
        private AlarmSet _voltage5Alarms = new AlarmSet(5.6, 5.5, 4.5, 4.4);
        private AlarmSet _tcAlarms = new AlarmSet(150, 90, 0, -10);

        /// <summary>
        /// Plain view flags like the tab flags; each setter notifies on every assignment.
        /// </summary>
        private bool _showVoltPoints = false;
        private bool _showTempPoints = false;
        private bool _showSpeedPoints = false;
        private bool _showHumidPoints = false;
        private bool _showLightPoints = false;
        private bool _showAccelPoints = false;

        public bool ShowVoltPoints
        {
            get { return this._showVoltPoints; }
            set
            {
                this._showVoltPoints = value;
                OnPropertyChanged("ShowVoltPoints");
            }
        }

        public bool ShowTempPoints
        {
            get { return this._showTempPoints; }
            set
            {
                this._showTempPoints = value;
                OnPropertyChanged("ShowTempPoints");
            }
        }

        public bool ShowSpeedPoints
        {
            get { return this._showSpeedPoints; }
            set
            {
                this._showSpeedPoints = value;
                OnPropertyChanged("ShowSpeedPoints");
            }
        }

        public bool ShowHumidPoints
        {
            get { return this._showHumidPoints; }
            set
            {
                this._showHumidPoints = value;
                OnPropertyChanged("ShowHumidPoints");
            }
        }

        public bool ShowLightPoints
        {
            get { return this._showLightPoints; }
            set
            {
                this._showLightPoints = value;
                OnPropertyChanged("ShowLightPoints");
            }
        }

        public bool ShowAccelPoints
        {
            get { return this._showAccelPoints; }
            set
            {
                this._showAccelPoints = value;
                OnPropertyChanged("ShowAccelPoints");
            }
        }

        LightPointCollection _lightData;
        public LightPointCollection LightData
        {
            get
            {
                // Built once on first read and cached. The data source is given
                // LightPointCollection, with X mapped to each point's Date ticks and Y to its
                // measured light.
                if (_lightData == null)
                {
                    LightPointCollection pointCollection = new LightPointCollection(LightPointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.light.Measured);
                    _lightData = pointCollection;
                }
                return _lightData;
            }
        }

        TemperaturePointCollection _temperatureData;
        public TemperaturePointCollection TemperatureData
        {
            get
            {
                // Same lazy construction for temperature, with Y mapped to temp.Measured; the
                // speed, humidity and voltage sources follow the same pattern with their own
                // measured values.
                if (_temperatureData == null)
                {
                    TemperaturePointCollection pointCollection = new TemperaturePointCollection(TemperaturePointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.temp.Measured);
                    _temperatureData = pointCollection;
                }
                return _temperatureData;
            }
        }

        SpeedPointCollection _speedData;
        public SpeedPointCollection SpeedData
        {
            get
            {
                if (_speedData == null)
                {
                    SpeedPointCollection pointCollection = new SpeedPointCollection(SpeedPointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.speed.Measured);
                    _speedData = pointCollection;
                }
                return _speedData;
            }
        }

        HumidityPointCollection _humidityData;
        public HumidityPointCollection HumidityData
        {
            get
            {
                if (_humidityData == null)
                {
                    HumidityPointCollection pointCollection = new HumidityPointCollection(HumidityPointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.humidity.Measured);
                    _humidityData = pointCollection;
                }
                return _humidityData;
            }
        }

        AccelerationPointCollection _xAccelData;
        public AccelerationPointCollection XAccelData
        {
            get
            {
                // Each acceleration axis gets its own source over its own collection, all mapping
                // Y to acceleration.Measured.
                if (_xAccelData == null)
                {
                    AccelerationPointCollection pointCollection = new AccelerationPointCollection(AccelerationPointCollectionX);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.acceleration.Measured);
                    _xAccelData = pointCollection;
                }
                return _xAccelData;
            }
        }

        AccelerationPointCollection _YAccelData;
        public AccelerationPointCollection YAccelData
        {
            get
            {
                if (_YAccelData == null)
                {
                    AccelerationPointCollection pointCollection = new AccelerationPointCollection(AccelerationPointCollectionY);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.acceleration.Measured);
                    _YAccelData = pointCollection;
                }
                return _YAccelData;
            }
        }

        AccelerationPointCollection _ZAccelData;
        public AccelerationPointCollection ZAccelData
        {
            get
            {
                if (_ZAccelData == null)
                {
                    AccelerationPointCollection pointCollection = new AccelerationPointCollection(AccelerationPointCollectionZ);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.acceleration.Measured);
                    _ZAccelData = pointCollection;
                }
                return _ZAccelData;
            }
        }

        VoltagePointCollection33 _volt33Data;
        public VoltagePointCollection33 Volt33Data
        {
            get
            {
                // The voltage sources use the voltage.Measured value of their series.
                if (_volt33Data == null)
                {
                    VoltagePointCollection33 pointCollection = new VoltagePointCollection33(VoltagePoint33Collection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.voltage.Measured);
                    _volt33Data = pointCollection;
                }
                return _volt33Data;
            }
        }

        VoltagePointCollection12 _volt12Data;
        public VoltagePointCollection12 Volt12Data
        {
            get
            {
                if (_volt12Data == null)
                {
                    VoltagePointCollection12 pointCollection = new VoltagePointCollection12(VoltagePoint12Collection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.voltage.Measured);
                    _volt12Data = pointCollection;
                }
                return _volt12Data;
            }
        }

        VoltagePointCollection5 _volt5Data;
        public VoltagePointCollection5 Volt5Data
        {
            get
            {
                if (_volt5Data == null)
                {
                    VoltagePointCollection5 pointCollection = new VoltagePointCollection5(VoltagePoint5Collection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.voltage.Measured);
                    _volt5Data = pointCollection;
                }
                return _volt5Data;
            }
        }

        TemperaturePointCollection _tc1Data;
        public TemperaturePointCollection TC1Data
        {
            get
            {
                // The thermocouple sources use the same Date and temp mapping as TemperatureData.
                if (_tc1Data == null)
                {
                    TemperaturePointCollection pointCollection = new TemperaturePointCollection(TC1PointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.temp.Measured);
                    _tc1Data = pointCollection;
                }
                return _tc1Data;
            }
        }

        TemperaturePointCollection _tc2Data;
        public TemperaturePointCollection TC2Data
        {
            get
            {
                if (_tc2Data == null)
                {
                    TemperaturePointCollection pointCollection = new TemperaturePointCollection(TC2PointCollection);
                    pointCollection.SetXMapping(x => x.Date.Ticks);
                    pointCollection.SetYMapping(y => y.temp.Measured);
                    _tc2Data = pointCollection;
                }
                return _tc2Data;
            }
        }

        public AlarmSet TemperatureAlarms
        {
            get { return _temperatureAlarms; }
            // Replacing a set raises PropertyChanged, but points already created keep the AlarmSet
            // they were given when constructed.
            set
            {
                _temperatureAlarms = value;

                OnPropertyChanged("TemperatureAlarms");
            }
        }

        public AlarmSet HumidityAlarms
        {
            get { return _humidityAlarms; }
            set
            {
                _humidityAlarms = value;

                OnPropertyChanged("HumidityAlarms");
            }
        }

        public AlarmSet LightAlarms
        {
            get { return _lightAlarms; }
            set
            {
                _lightAlarms = value;

                OnPropertyChanged("LightAlarms");
            }
        }

        public AlarmSet SpeedAlarms
        {
            get { return _speedAlarms; }
            set
            {
                _speedAlarms = value;

                OnPropertyChanged("SpeedAlarms");
            }
        }

        public AlarmSet Voltage33Alarms
        {
            get { return _voltage33Alarms; }
            set
            {
                _voltage33Alarms = value;

                OnPropertyChanged("Voltage33Alarms");
            }
        }

        public AlarmSet Voltage12Alarms
        {
            get { return _voltage12Alarms; }
            set
            {
                _voltage12Alarms = value;

                OnPropertyChanged("Voltage12Alarms");
            }
        }

        public AlarmSet AccelerationAlarms
        {
            get { return _accelerationAlarms; }
            set
            {
                _accelerationAlarms = value;

                OnPropertyChanged("AccelerationAlarms");
            }
        }

        public AlarmSet Voltage5Alarms
        {
            get { return _voltage5Alarms; }
            set
            {
                _voltage5Alarms = value;

                OnPropertyChanged("Voltage5Alarms");
            }
        }

        public AlarmSet TCAlarms
        {
            get { return _tcAlarms; }
            set
            {
                _tcAlarms = value;

                OnPropertyChanged("TCAlarms");
            }
        }

        /// <summary>
        /// Set by the file selection methods and by UploadDefaultAlarmConfigs; read by
        /// SaveAlarmConfigs and UploadAlarmConfigs.
        /// </summary>
        private string _filePath = "";
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;

                OnPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// Tells the commands whether the last selection produced a usable path.
        /// </summary>
        private bool _validFile = false;
        public bool ValidFile
        {
            get { return _validFile; }
            set
            {
                _validFile = value;

                OnPropertyChanged("ValidFile");
            }
        }
        #endregion

        public void ConvertTempFormat()
        {
            // Setting FirstRefresh makes the next recorded sample reseed the extremes of every
            // series, not only temperature.
            this.FirstRefresh = true;
            if (DispTempFahrenheit == true)
            {
                // Alarms and every stored point switch unit together, so thresholds and history
                // stay in the same unit.
                TemperatureAlarms.ToFahrenheit();
                foreach (TemperaturePoint p in this.TemperaturePointCollection)
                {
                    p.ToFahrenheit();
                    // The flag is set only inside the loop, so converting an empty series leaves
                    // afterConvert as it was.
                    this.afterConvert = true;
                }
            }
            else
            {
                TemperatureAlarms.ToCelsius();
                foreach (TemperaturePoint p in this.TemperaturePointCollection)
                {
                    p.ToCelsius();
                    this.afterConvert = true;
                }
            }
        }

        public void ConvertTCTempFormat()
        {
            this.FirstRefresh = true;
            if (TCDispTempFahrenheit == true)
            {
                // TCAlarms is shared by both thermocouples, so it is converted once while both
                // series are converted point by point.
                TCAlarms.ToFahrenheit();
                foreach (TemperaturePoint p in this.TC1PointCollection)
                {
                    p.ToFahrenheit();
                    this.afterConvert = true;
                }
                foreach (TemperaturePoint p in this.TC2PointCollection)
                {
                    p.ToFahrenheit();
                    this.afterConvert = true;
                }
            }
            else
            {
                TCAlarms.ToCelsius();
                foreach (TemperaturePoint p in this.TC1PointCollection)
                {
                    p.ToCelsius();
                    this.afterConvert = true;
                }
                foreach (TemperaturePoint p in this.TC2PointCollection)
                {
                    p.ToCelsius();
                    this.afterConvert = true;
                }
            }
        }



        #region Commands

        RelayCommand _restoreAlarmsCommand;
        public RelayCommand RestoreAlarmsCommand
        {
            get
            {
                // Each command is created on first read and the same instance is returned
                // afterward.
                if (_restoreAlarmsCommand == null)
                {
                    _restoreAlarmsCommand = new RelayCommand(() =>
                    {
                        RestoreAlarms();
                    });
                }

                return _restoreAlarmsCommand;
            }
        }

        RelayCommand _saveAlarmConfigsCommand;
        public RelayCommand SaveAlarmConfigsCommand
        {
            get
            {
                if (_saveAlarmConfigsCommand == null)
                {
                    _saveAlarmConfigsCommand = new RelayCommand(() =>
                    {
                        // Selection must come first: it sets FilePath and ValidFile, and the write
                        // runs only when that selection succeeded.
                        SaveFileSelect();
                        if (ValidFile)
                        {
                            SaveAlarmConfigs();
                        }
                    });
                }

                return _saveAlarmConfigsCommand;
            }
        }

        RelayCommand _uploadAlarmConfigsCommand;
        public RelayCommand UploadAlarmConfigsCommand
        {
            get
            {
                if (_uploadAlarmConfigsCommand == null)
                {
                    _uploadAlarmConfigsCommand = new RelayCommand(() =>
                    {
                        // Same order for loading: pick the file first, then read it only when
                        // ValidFile is true.
                        FileSelect();
                        if (ValidFile)
                        {
                            UploadAlarmConfigs();
                        }
                    });
                }

                return _uploadAlarmConfigsCommand;
            }
        }

        RelayCommand _updateAllAlarmsCommand;
        public RelayCommand UpdateAllAlarmsCommand
        {
            get
            {
                if (_updateAllAlarmsCommand == null)
                {
                    _updateAllAlarmsCommand = new RelayCommand(() =>
                    {
                        UpdateAllAlarms();
                    });
                }

                return _updateAllAlarmsCommand;
            }
        }

        public void TimesDiffer()
        {
            // Raises TimeSyncNeeded only when something has subscribed. IsTimeDifferent calls it
            // on every fifth out-of-sync read.
            if (TimeSyncNeeded != null)
            {
                TimeSyncNeeded(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
