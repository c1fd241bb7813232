/*
 * Plain settable values with no checks: nothing compares Measured with the limits or keeps the
 * four limits in order, and every number starts at zero.
 */
namespace Calvero.Model923.Diagnostics.Models
{
    /// <summary>
    /// A measured value with its units and its alarm and warning limits.
    /// </summary>
    public class AnalogTag
    {
        /// <summary>
        /// Units becomes an empty string, not null.
        /// </summary>
        public AnalogTag(string name) : this(name, "")
        {
        }

        public AnalogTag(string name, string units)
        {
            this.Name = name;
            this.Units = units;
        }

        public string Name { get; set; }

        public string Units { get; set; }

        public double Measured { get; set; }

        public double HighAlarm { get; set; }

        public double HighWarning { get; set; }

        public double LowWarning { get; set; }

        public double LowAlarm { get; set; }

        public override string ToString()
        {
            return this.Measured.ToString();
        }
    }
}
