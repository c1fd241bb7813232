/*
 * A dated humidity reading in percent. The constructor copies the value and the four limits of the
 * AlarmSet into the point's own AnalogTag as numbers taken at that moment. A null AlarmSet throws.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    public class HumidityPoint
    {
        public DateTime Date { get; set; }

        [DisplayName("Humidity (%)"), Description("Humidity Sensor Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag humidity { get { return _humidity; } set { _humidity = value; } }
        private AnalogTag _humidity = new AnalogTag("Humidity", "%");

        public HumidityPoint(double Humidity, DateTime date, AlarmSet alarms)
        {
            Date = date;
            humidity.Measured = Humidity;
            humidity.HighAlarm = alarms.HighAlarm;
            humidity.HighWarning = alarms.HighWarning;
            humidity.LowWarning = alarms.LowWarning;
            humidity.LowAlarm = alarms.LowAlarm;
        }
    }
}
