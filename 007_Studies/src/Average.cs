using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Average
    /// </summary>
    [DataContract, Overlay(true)]
    public class Average : Study
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Average()
        {
            Lines.Add(new StudyLine(Resources.Avg, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the average of High, Low and Close.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for a 
        /// study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            // Averages high, low and close bar by bar. The result is as long as the longest of the
            // three series.
            Line.DataArray = CalculateAverage(cache.HighSeries, cache.LowSeries, cache.CloseSeries);
        }

        /// <summary>
        /// Calculate Average
        /// </summary>
        /// <param name="inputs"></param>
        /// <returns></returns>
        public static IList<double> CalculateAverage(params IList<double>[] inputs)
        {
            //------------------------------------
            // Early Exit Test.
            //------------------------------------
            if (inputs == null)
            {
                // Only a null array exits here. Null lists inside it are treated as empty, and an
                // empty array gives an empty result.
                return null;
            }

            //------------------------------------
            // Initializations.
            //------------------------------------
            int n = inputs.Length;
            int[] counts = new int[n];
            int maxCount = 0;
            int i;  /* outer loop counter */
            int j;  /* inner loop counter */

            //------------------------------------
            // Determine the max count of the 
            // 'inputs' and store each count.
            //------------------------------------
            i = 0;
            // i advances for null lists too, which keeps counts[i] aligned with inputs[i]; a null
            // list keeps count 0 and is never indexed.
            foreach (IList<double> list in inputs)
            {
                if (list != null)
                {
                    int c = list.Count;
                    counts[i] = c;
                    if (c > maxCount)
                    {
                        maxCount = c;
                    }
                }
                ++i;
            }

            //------------------------------------
            // Calculate the average.
            //------------------------------------
            List<double> average = new List<double>(maxCount);
            for (i = 0; i < maxCount; ++i)
            {
                double sum = 0;
                int nonNANCount = 0;
                for (j = 0; j < n; ++j)
                {
                    // Shorter inputs simply drop out for bars past their end.
                    if (i < counts[j])
                    {
                        double val = inputs[j][i];
                        if (!double.IsNaN(val))
                        {
                            sum += val;
                            ++nonNANCount;
                        }
                    }
                }
                // Each bar divides only by the values that are present and not NaN: high 12, low
                // NaN, close 9 gives 10.5. A bar with no such values is NaN.
                if (nonNANCount > 0)
                {
                    average.Add(sum / nonNANCount);
                }
                else
                {
                    average.Add(double.NaN);
                }
            }


            return average;
        }
    }
}
