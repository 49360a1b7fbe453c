using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Aroon
    /// </summary>
    [DataContract]
    public class Aroon : Study
    {
        /// <summary>
        /// Aroon Constructor 
        /// </summary>
        public Aroon()
        {
            // Default lookback of 25 bars.
            Parameters = new PeriodParameters(25);
            DefaultScale = AspenScale.AspenScaleDecimal1;
            // UpLine and DownLine read Lines[0] and Lines[1], so the two study lines must stay
            // first; the horizontal lines at 70, 50 and 30 are fixed guides.
            Lines.AddRange(new StudyLine[]{
                new StudyLine(Resources.Up, 1, ThemeColor.ThemeColorLine, PlotType.Line),
                new StudyLine(Resources.Down, 1, ThemeColor.ThemeColorCurve, PlotType.Line),
                new HorizontalLine(Resources.UpperLimit, 70, ThemeColor.ThemeColorCursor, SelreVel.Windows.Media.DashStyles.Dash),
                new HorizontalLine(Resources.Zero, 50, ThemeColor.ThemeColorCursor, SelreVel.Windows.Media.DashStyles.Dash),
                new HorizontalLine(Resources.LowerLimit, 30, ThemeColor.ThemeColorCursor, SelreVel.Windows.Media.DashStyles.Dash)
            });
        }

        /// <summary>
        /// UpLine informational property - LineStyle
        /// </summary>
        [Browsable(false)]
        public StudyLine UpLine
        {
            get { return Lines[0]; }
        }

        /// <summary>
        /// DownLine informational property - Linestyle
        /// </summary>
        [Browsable(false)]
        public StudyLine DownLine
        {
            get { return Lines[1]; }
        }

        /// <summary>
        /// Calculates the data for this Aroon.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for 
        /// a study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            IList<double> up = null;
            IList<double> down = null;
            // Both ref results are always reassigned, either to null or to new lists.
            Calculate(cache.HighSeries, cache.LowSeries, ((PeriodParameters)Parameters).Period, ref up, ref down);
            UpLine.DataArray = up;
            DownLine.DataArray = down;
        }

        /// <summary>
        /// Calculates the data for this Aroon.
        /// </summary>
        /// <param name="highs">Highs Series data</param>
        /// <param name="lows">Lowss Series data</param>
        /// <param name="period">The lookback window.</param>
        /// <param name="up">Result.</param>
        /// <param name="down">Result.</param>
        public static void Calculate(IList<double> highs, IList<double> lows, int period, ref IList<double> up, ref IList<double> down)
        {
            //------------------------------------
            // Early Exit Test.
            //------------------------------------
            if (highs == null || lows == null)
            {
                up = null;
                down = null;
                return;
            }

            //------------------------------------
            // Initializations.
            //------------------------------------
            int i;  /* loop counter */
            int j;  /* loop counter */
            int k;  /* skip counter for NaNs */
            double high;
            double low;
            double highest;
            double lowest;
            int validCount = 0; /* count of valid samples for trimming */
            // Only bars present in both series are used; extra entries in the longer one are
            // ignored.
            int count = Math.Min(highs.Count, lows.Count);
            List<double> tempUp = new List<double>(count);
            List<double> tempDown = new List<double>(count);
            up = new List<double>(count);
            down = new List<double>(count);

            // Scans newest to oldest, so tempUp and tempDown are stored in reverse: index 0 holds
            // the last bar. The trim loop below restores chronological order.
            for (i = count - 1; i >= 0; --i)
            {
                if (double.IsNaN(highs[i]) || double.IsNaN(lows[i]))
                {
                    tempUp.Add(double.NaN);
                    tempDown.Add(double.NaN);
                }
                else
                {
                    int upCount = 0;    /* count for up */
                    int downCount = 0;  /* count for down */
                    int highInd = 1;    /* highest index, initialize to 1 to avoid division by zero */
                    int lowInd = 1;     /* lowest index, initialize to 1 to avoid division by zero */
                    highest = double.NaN;  /* highest value, initialized to NaN */
                    lowest = double.NaN;   /* lowest value, initialized to NaN */

                    // The window starts at bar i and holds up to period valid bars. Each NaN bar
                    // skipped raises k, which extends the window one bar further back. It stops at
                    // the start of the series, so early windows are shorter.
                    for (k = 0, j = i; j >= 0 && j > i - period - k; --j)
                    {
                        high = highs[j];
                        low = lows[j];
                        if (double.IsNaN(high) || double.IsNaN(low))
                        {   /* skip NaNs by adding these extra loops */
                            ++k;
                        }
                        else
                        {
                            //------------------------------------
                            // Calculate UP detecting NaN.
                            //------------------------------------
                            if (high > highest || double.IsNaN(highest))
                            {
                                // highInd counts valid bars back from i, so 0 means the current
                                // bar holds the highest high. Because the comparison is strict,
                                // the most recent bar wins on ties.
                                highest = high;
                                highInd = upCount;
                            }
                            ++upCount;

                            //------------------------------------
                            // Calculate DOWN, detecting NaN.
                            //------------------------------------
                            if (low < lowest || double.IsNaN(lowest))
                            {
                                // Same rule as for the high: lowInd 0 means the current bar holds
                                // the lowest low.
                                lowest = low;
                                lowInd = downCount;
                            }
                            ++downCount;
                        }
                    }
                    //------------------------------------------
                    // CALC: 100 * ((PERIODS - phIndex) / PERIODS)
                    // Calculate the output for the current
                    // sample point in the data.
                    //------------------------------------------
                    double period1 = period;
                    // period1 is a double so this is not integer division. With period 25 and the
                    // highest high 5 valid bars back: (25 - 5) / 25 * 100 = 80. A new high on the
                    // current bar gives 100.
                    tempUp.Add(((period - highInd) / period1) * 100);
                    tempDown.Add(((period - lowInd) / period1) * 100);
                }
            }

            //-----------------------------------
            // Trim the results before inserting  
            // them into the output array.
            // First sample needed per period.
            // Also, detect NaN.
            //-----------------------------------
            for (i = count - 1; i >= 0; --i)
            {
                //-----------------------------------
                // If the input is NaN we can skip
                // the test.
                //-----------------------------------
                if (double.IsNaN(tempUp[i]) || double.IsNaN(tempDown[i]))
                {
                    // NaN bars pass through as NaN and do not count toward the warm-up.
                    up.Add(tempUp[i]);
                    down.Add(tempDown[i]);
                }
                else
                {
                    // validCount counts valid bars from the oldest, so the first period - 1 valid
                    // bars output NaN; with period 25 the first value appears on the 25th valid
                    // bar.
                    ++validCount;
                    if (validCount < period)
                    {
                        up.Add(double.NaN);
                        down.Add(double.NaN);
                    }
                    else
                    {
                        up.Add(tempUp[i]);
                        down.Add(tempDown[i]);
                    }
                }
            }
        }
    }
}
