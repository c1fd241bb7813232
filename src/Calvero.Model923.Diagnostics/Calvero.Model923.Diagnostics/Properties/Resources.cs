using System.IO;

namespace Calvero.Model923.Diagnostics.Properties
{
    /// <summary>
    /// The resources shipped inside the program's assembly.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Gets the default alarm configuration file, as SaveAlarmConfigs writes one.
        /// </summary>
        public static string DefaultAlarmConfigurations
        {
            get
            {
                using (StreamReader reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("DefaultAlarmConfigurations.csv")))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
