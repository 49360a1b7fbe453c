/*
 * Flags the last bar with both a valid high and low by whether it holds the highest high, the
 * lowest low, or both, over a lookback window; every other bar is NaN. Calculate(StudyCache)
 * passes the chart's highs, lows and the HHLLParameters period to the list overload, whose result
 * becomes the single plotted line.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// highest and lowest study
    /// </summary>
    [DataContract]
    public class HighestLowest : Study
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighestLowest"/> class.
        /// </summary>
        public HighestLowest()
        {
            Parameters = new HHLLParameters();
            Lines.Add(new StudyLine(Resources.HHLL, 1, ThemeColors.Line, PlotType.Line));
        }

        /// <summary>
        /// Gets the output line.
        /// </summary>
        [Browsable(false)]
        public StudyLine OutputLine
        {
            get { return Lines[0]; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            OutputLine.DataArray = Calculate(cache.HighSeries, cache.LowSeries, ((HHLLParameters)Parameters).Period);
        }

        /// <summary>
        /// Calculates the specified highs.
        /// </summary>
        /// <param name="highs">The highs.</param>
        /// <param name="lows">The lows.</param>
        /// <param name="period">The period.</param>
        /// <returns>IList&lt;System.Double&gt;.</returns>
        public IList<double> Calculate(IList<double> highs, IList<double> lows, int period)
        {
            // Missing input gives null; too few bars or unequal lengths give an all-NaN series as
            // long as the highs.
            if (highs == null || lows == null)
            {
                return null;
            }

            int count = highs.Count;
            List<double> outSeries = new List<double>(count);

            if (count < period || highs.Count != lows.Count)
            {
                for (int i = 0; i < count; i++)
                {
                    outSeries.Add(double.NaN);
                }

                return outSeries;
            }

            // Sentinels that the first valid high or low replaces.
            double minValue = double.MaxValue; // low
            double maxValue = double.MinValue; // high

            int f;
            int startLoop;
            int barsCounted = 0;

            // f ends as the last index where both high and low are valid, or -1 if there is none.
            for (f = count - 1; f >= 0; f--)
            {
                if (!double.IsNaN(highs[f]) && !double.IsNaN(lows[f]))
                {
                    break;
                }
            }

            for (startLoop = count - 1; startLoop >= 0; startLoop--)
            {
                double value = double.NaN;
                outSeries.Add(value);

                // Bars after f are always included because barsCounted only starts counting at f;
                // from f backwards exactly period bars are taken, NaN or not. outSeries is filled
                // with NaN in step, so every entry is NaN at this point.
                if (barsCounted < period)
                {
                    if (!double.IsNaN(highs[startLoop]) && highs[startLoop] > maxValue)
                    {
                        maxValue = highs[startLoop];
                    }

                    if (!double.IsNaN(lows[startLoop]) && lows[startLoop] < minValue)
                    {
                        minValue = lows[startLoop];
                    }
                }

                if (startLoop <= f)
                {
                    barsCounted++;
                }
            }

            // Codes: 2 for both extremes, 1 for lowest low only, 3 for highest high only,
            // otherwise NaN. With period 3, highs 5,7,6,8 and lows 4,3,5,6: f=3, the window is
            // bars 1-3, max 8, min 3, so bar 3 gets 3.
            if (f >= 0)
            {
                if (highs[f] == maxValue && lows[f] == minValue)
                {
                    outSeries[f] = 2;
                }
                else if (lows[f] == minValue)
                {
                    outSeries[f] = 1;
                }
                else if (highs[f] == maxValue)
                {
                    outSeries[f] = 3;
                }
            }

            return outSeries;
        }
    }
}
