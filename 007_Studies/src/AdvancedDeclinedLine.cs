using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Runtime.Serialization;
using System.Collections;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// AdvancedDeclinedLine
    /// </summary>
    /// <remarks>
    /// Equation: ADline(today) = ADline(yesterday) + CLOSE(today) 
    /// </remarks>
    [DataContract]
    public class AdvancedDeclinedLine : Study
    {
        /// <summary>
        /// AdvancedDeclinedLine Constructor 
        /// </summary>
        public AdvancedDeclinedLine()
        {
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Resources.ADLine, 1, ThemeColor.ThemeColorLine, PlotType.Line));
            Lines.Add(new StudyLine(Resources.Close, 1, ThemeColor.ThemeColorCurve, PlotType.NotDrawn));
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.ThemeColorUp;
            Lines[0].DownColor = ThemeColor.ThemeColorDown;
        }

        /// <summary>
        /// FirstBar 
        /// </summary>
        [Browsable(false)]
        public int FirstBar { get; set; }
        /// <summary>
        /// LastBar
        /// </summary>
        [Browsable(false)]
        public int LastBar { get; set; }
        /// <summary>
        /// RefTime
        /// </summary>
        [Browsable(false)]
        public DateTime RefTime { get; set; }
        /// <summary>
        /// TimeAxisAlignment 
        /// </summary>
        [Browsable(false)]
        public AlignmentX TimeAxisAlignment { get; set; }

        /// <summary>
        /// Calculates the data for this Advanced Declined Line.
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
            if (cache.CloseSeries != null && cache.CloseSeries.Count > 0)
            {
                if (Lines[0].DataArray == null || (Lines[0].DataArray.Count != cache.CloseSeries.Count))
                {
                    Lines[0].DataArray = Enumerable.Repeat(0.0, cache.CloseSeries.Count).ToList();
                    Function.SetDisplayColor(Lines[0], true, 0);
                }
            }
            // This runs even when the close series is null or empty, so the hidden line always
            // mirrors the cache.
            Lines[1].DataArray = cache.CloseSeries;
        }

        /// <summary>
        /// Calculates the data for this Advanced Declined Line.
        /// </summary>
        /// <param name="closes">Close Series data.</param>
        /// <param name="times">Times Series data.</param>
        /// <param name="firstBar"></param>
        /// <param name="lastBar"></param>
        /// <param name="RefTime"></param>
        /// <param name="alignment"></param>
        /// <param name="ADs">Result: running sum of the closes.</param>
        public static void Calculate(IList<double> closes, IList<DateTime> times, int firstBar, int lastBar, 
            DateTime RefTime, AlignmentX alignment, out List<double> ADs)
        {
            //---------------------------------------
            // Early Exit Tests.
            //---------------------------------------
            if (closes == null)
            {
                ADs = null;
                return;
            }

            //---------------------------------------
            // Initializations.
            //---------------------------------------
            int firstIndex;
            int lastIndex;
            // Both bars at zero means the whole series is used; both inner branches give the same
            // end index.
            if (firstBar == 0 && lastBar == 0)
            {
                firstIndex = 0;
                if (closes.Count < lastBar)
                {
                    lastIndex = closes.Count;
                }
                else
                {
                    lastIndex = closes.Count;
                }
            }
            else
            {
                firstIndex = firstBar;
                // An explicit lastBar is capped at the series length, so lastIndex is min(lastBar,
                // closes.Count).
                if (closes.Count < lastBar)
                {
                    lastIndex = closes.Count;
                }
                else
                {
                    lastIndex = lastBar;
                }
            }

            int count = closes.Count;
            List<double> outputADs = new List<double>(count);
            double close = double.NaN;
            double currentAD = double.NaN;
            double ad = double.NaN;

            //---------------------------------------
            // Calculate.
            //---------------------------------------
            for (int i = 0; i < count; ++i)
            {
                // Each bar starts as NaN, so bars outside the window and NaN closes plot as gaps,
                // while currentAD keeps its running total across them.
                ad = double.NaN;
                // Near alignment chooses bars by time, from RefTime up to lastIndex, and ignores
                // firstIndex; times must then have at least closes.Count entries.
                if (alignment == AlignmentX.Near)
                {
                    if (times[i] >= RefTime && i <= lastIndex)
                    {
                        close = closes[i];
                        if (!double.IsNaN(close))
                        {
                            // The first usable close seeds the sum instead of adding to NaN. For
                            // example, closes [2, NaN, 3, 5] over a full window give [2, NaN, 5,
                            // 10].
                            if (double.IsNaN(currentAD))
                            {
                                currentAD = close;
                            }
                            else
                            {
                                currentAD += close;
                            }
                            ad = currentAD;
                        }
                    }
                }
                else if (i >= firstIndex && i <= lastIndex)
                {
                    close = closes[i];
                    if (!double.IsNaN(close))
                    {
                        if (double.IsNaN(currentAD))
                        {
                            currentAD = close;
                        }
                        else
                        {
                            currentAD += close;
                        }
                        ad = currentAD;
                    }
                }
                outputADs.Add(ad);
            }

            ADs = outputADs;
        }
    }
}
