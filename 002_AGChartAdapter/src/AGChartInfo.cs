/*
 * Returns the version of the assembly holding this code as text, or an empty string if reading it
 * throws.
 */
using System;

namespace ELNODOR.ChartAdapter
{
    public class AGChartInfo
    {
        public static string GetVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }
    }
}
