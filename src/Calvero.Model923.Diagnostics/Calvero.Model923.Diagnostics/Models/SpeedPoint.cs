/*
 * Holds one rotation speed reading in RPM with its time stamp and its warning and alarm limits.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    public class SpeedPoint
    {
        public DateTime Date { get; set; }

        [DisplayName("Speed (RPM)"), Description("Rotation Sensor Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag speed { get { return _speed; } set { _speed = value; } }
        private AnalogTag _speed = new AnalogTag("Speed", "RPM");

        /// <summary>
        /// Sets the reading and the tag's four limits from alarms, so each point carries the
        /// thresholds it was created with.
        /// </summary>
        public SpeedPoint(double Speed, DateTime date, AlarmSet alarms)
        {
            Date = date;
            speed.Measured = Speed;
            speed.HighAlarm = alarms.HighAlarm;
            speed.HighWarning = alarms.HighWarning;
            speed.LowWarning = alarms.LowWarning;
            speed.LowAlarm = alarms.LowAlarm;
        }
    }
}
