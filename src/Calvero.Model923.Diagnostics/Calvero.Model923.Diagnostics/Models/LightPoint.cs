/*
 * A dated light reading in lux. The constructor copies the value and the four AlarmSet limits into
 * the point's own AnalogTag as numbers taken at that moment. A null AlarmSet throws.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    public class LightPoint
    {
        public DateTime Date { get; set; }

        [DisplayName("Light (lux)"), Description("Ambient Light Sensor Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag light { get { return _light; } set { _light = value; } }
        private AnalogTag _light = new AnalogTag("Light", "lux");

        public LightPoint(double Light, DateTime date, AlarmSet alarms)
        {
            Date = date;
            light.Measured = Light;
            light.HighAlarm = alarms.HighAlarm;
            light.HighWarning = alarms.HighWarning;
            light.LowWarning = alarms.LowWarning;
            light.LowAlarm = alarms.LowAlarm;
        }
    }
}
