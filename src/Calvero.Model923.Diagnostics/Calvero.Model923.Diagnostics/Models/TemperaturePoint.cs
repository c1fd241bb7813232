/*
 * Holds one time-stamped temperature reading with alarm limits taken from an AlarmSet, and can
 * switch the reading between Celsius and Fahrenheit in place.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    public class TemperaturePoint
    {
        public DateTime Date { get; set; }

        [DisplayName("Temperature (°C)"), Description("Temperature Sensor Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag temp { get { return _temperature; } set { _temperature = value; } }
        private AnalogTag _temperature = new AnalogTag("Temperature", "°C");

        public TemperaturePoint(double Temperature, DateTime date, AlarmSet alarms)
        {
            Date = date;
            temp.Measured = Temperature;
            temp.HighAlarm = alarms.HighAlarm;
            temp.HighWarning = alarms.HighWarning;
            temp.LowWarning = alarms.LowWarning;
            temp.LowAlarm = alarms.LowAlarm;
        }

        /// <summary>
        /// Converts Measured without checking Units, so each call converts again: 20 becomes 68,
        /// and a second call gives 154.4; the alarm limits keep their values.
        /// </summary>
        public void ToFahrenheit()
        {
            // http://www.metric-conversions.org/temperature/celsius-to-fahrenheit.htm
            temp.Units = "°F";
            temp.Measured = temp.Measured * 1.8000 + 32;
        }

        /// <summary>
        /// Inverse of ToFahrenheit: 68 becomes (68 - 32) * 5/9 = 20.
        /// </summary>
        public void ToCelsius()
        {
            // http://www.metric-conversions.org/temperature/celsius-to-fahrenheit.htm
            temp.Units = "°C";
            temp.Measured = (temp.Measured - 32) * (5.0 / 9.0);
        }
    }
}
