using System;
using System.Globalization;

namespace Calvero.Model923.Diagnostics.Tests
{
    /// <summary>
    /// Runs code under another culture, such as one whose decimal mark is a comma.
    /// </summary>
    public static class Cultures
    {
        public static void Run(string name, Action action)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // CurrentCulture is per thread, so only code run on this thread sees the new culture.
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing assertion cannot leave later tests running in
                // this culture.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
