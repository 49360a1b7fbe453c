/*
 * Static helpers for the chart adapter: a debug logger that prefixes each message with a
 * millisecond timestamp and a component name, and a generator of random GUID-based chart ids whose
 * prefix marks the chart type. The only shared state is the class's static logger, which
 * LogConsole writes to.
 */
using System;
using System.Text;
using System.Reflection;

using SelreVel.Core;
using SelreVel.Core.API.Instruments;
using SelreVel.Charts;
using SelreVel.Quotes;
using SelreVel.Logging;

namespace ELNODOR.ChartAdapter
{
    public class AGChartUtils
    {

        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void LogConsole(string component, params object [] textList)
        {
            // All formatting is skipped unless debug logging is on, so callers pay only for this
            // check.
            if (log.IsDebugEnabled)
            {
                StringBuilder sb = new StringBuilder();
                // The timestamp uses the local clock, giving a prefix such as
                // [14:05:09.123][Chart][LogConsole] before the texts.
                sb.AppendFormat("[{0}][{1}][LogConsole] ", DateTime.Now.ToString("HH:mm:ss.fff"), component);
                foreach (object text in textList)
                {
                    // Each element of textList must be non-null, since ToString is called on it;
                    // elements are joined with no separator.
                    sb.Append(text.ToString());
                }
                log.Debug(sb.ToString());
            }
        }

        public enum ChartType
        {
            NORMAL,
            CHART_TABLE,
            TIME_AND_SALES
        }

        /// <summary>
        /// NORMAL keeps the bare GUID string, while the other two types get a CHARTTABLE- or
        /// TIMEANDSALES- prefix.
        /// </summary>
        public static string GenerateChartId(ChartType type = ChartType.NORMAL)
        {
            string guid = Guid.NewGuid().ToString();

            switch (type)
            {
                case ChartType.CHART_TABLE:
                    guid = "CHARTTABLE-" + guid;
                    break;
                case ChartType.TIME_AND_SALES:
                    guid = "TIMEANDSALES-" + guid;
                    break;
            }

            return guid;
        }
    }
}
