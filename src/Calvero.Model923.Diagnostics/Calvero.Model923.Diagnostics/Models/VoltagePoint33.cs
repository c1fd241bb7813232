/*
 * Stores one time-stamped ADC reading as an AnalogTag labelled "Voltage 3.3" in volts, together
 * with its warning and alarm limits.
 */
using System;
using System.ComponentModel;

namespace Calvero.Model923.Diagnostics.Models
{
    /*
     * This file provides the voltage information for the 3.3 voltage 
     * source on the module.
    */
    public class VoltagePoint33
    {
        public DateTime Date { get; set; }

        [DisplayName("Volts (V)"), Description("ADC Reading"), TypeConverter(typeof(ExpandableObjectConverter))]
        public AnalogTag voltage { get { return _voltage; } set { _voltage = value; } }
        private AnalogTag _voltage = new AnalogTag("Voltage 3.3", "V");

        /// <summary>
        /// Each instance gets its own tag from the field initializer, so setting the reading and
        /// limits here touches no other point.
        /// </summary>
        public VoltagePoint33(double Voltage, DateTime date, AlarmSet alarms)
        {
            Date = date;
            voltage.Measured = Voltage;
            voltage.HighAlarm = alarms.HighAlarm;
            voltage.HighWarning = alarms.HighWarning;
            voltage.LowWarning = alarms.LowWarning;
            voltage.LowAlarm = alarms.LowAlarm;
        }
    }
}
