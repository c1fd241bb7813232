/*
 * A dated acceleration reading in g. The constructor copies the measured value and all four limits
 * of the given AlarmSet into the point's own AnalogTag as plain numbers, so later changes to that
 * set leave the point as it was. A null AlarmSet throws.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    public class AccelerationPoint
    {
        public DateTime Date { get; set; }

        [DisplayName("Acceleration (g)"), Description("Accelerometer Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag acceleration { get { return _acceleration; } set { _acceleration = value; } }
        private AnalogTag _acceleration = new AnalogTag("Acceleration", "g");

        public AccelerationPoint(double Acceleration, DateTime date, AlarmSet alarms)
        {
            Date = date;
            acceleration.Measured = Acceleration;
            acceleration.HighAlarm = alarms.HighAlarm;
            acceleration.HighWarning = alarms.HighWarning;
            acceleration.LowWarning = alarms.LowWarning;
            acceleration.LowAlarm = alarms.LowAlarm;
        }
    }
}
