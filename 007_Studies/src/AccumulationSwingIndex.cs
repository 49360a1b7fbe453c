using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// AccumulationSwingIndex
    /// </summary>
    [DataContract]
    public class AccumulationSwingIndex : Study
    {
        /// <summary>
        /// Accumulation Swing Index Constructor 
        /// </summary>
        public AccumulationSwingIndex()
        {
            Parameters = new SwingIndexParameters();
            DefaultScale = AspenScale.AspenScaleDecimal3;
            Lines.Add(new StudyLine(Resources.Asi, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Accumulation Swing Index.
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
            // The cast requires Parameters to stay a SwingIndexParameters; any other parameter
            // type throws InvalidCastException here.
            Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, 
                cache.OpenSeries, cache.CloseSeries, ((SwingIndexParameters)Parameters).Limit);
        }

        /// <summary>
        /// Calculates the data for this Accumulation Swing Index.
        /// </summary>
        /// <param name="highs">High Series data.</param>
        /// <param name="lows">Low Series data.</param>
        /// <param name="opens">Open Series data.</param>
        /// <param name="closes">Close Series data.</param>
        /// <param name="limit">Limit</param>
        public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, double limit)
        {
            //--------------------------------------
            // Early Exit Test.
            //--------------------------------------
            if (highs == null || opens == null || closes == null)
            {   /* lows are not needed by Calculate function. */
                // Only highs, opens and closes are tested here; lows go straight through to
                // SwingIndex.Calculate.
                return null;
            }

            //--------------------------------------
            // Call the Swing Index Function.
            // Then Sum up the function.
            //--------------------------------------
            IList<double> si = SwingIndex.Calculate(highs, lows, opens, closes, limit);
            // One output per swing index value, so the result is as long as si, not as the input
            // series.
            List<double> asi = new List<double>(si.Count);
            double sum = 0;
            for (int i = 0; i < si.Count; ++i)
            {
                double siValue = si[i];
                if (!double.IsNaN(siValue))
                {
                    // The running total skips NaN entries without resetting, so a gap keeps the
                    // sum: si = [NaN, 2, NaN, -1] gives [NaN, 2, NaN, 1].
                    sum += siValue;
                    asi.Add(sum);
                }
                else
                {
                    asi.Add(double.NaN);
                }
            }


            return asi;
        }

    }
}
