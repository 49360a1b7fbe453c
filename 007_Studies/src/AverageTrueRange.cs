using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// AverageTrueRange
    /// </summary>
    [DataContract]
    public class AverageTrueRange : Study
    {
        /// <summary>
        /// Average True Range Constructor 
        /// </summary>
        public AverageTrueRange()
        {
            // Default lookback of 14 bars.
            Parameters = new PeriodParameters(14);
            DefaultScale = AspenScale.AspenScaleDecimal3;
            Lines.Add(new StudyLine(Resources.Atr, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Average True Range.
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
            // Works on the precomputed true range series, not on high, low and close.
            Line.DataArray = Calculate(cache.TrueRangeSeries, ((PeriodParameters)Parameters).Period);
        }

        /// <summary>
        /// Prepares the data series for Average True Range study.
        /// </summary>
        /// <param name="input">Input data (single dimensional). </param>
        /// <param name="period">The lookback window</param>
        /// <returns>Output calculated data</returns>
        public static IList<double> Calculate(IList<double> input, int period)
        {
            //------------------------------------
            // Early Exit Test.
            //------------------------------------
            if (input == null)
            {
                return null;
            }

            //------------------------------------
            // Initializations.
            //------------------------------------
            int i;  /* loop counter */
            int count = input.Count;
            List<double> result = new List<double>(count);
            double atr = 0;
            double atr1 = 0;
            double input1 = double.NaN;
            bool first = true;
            int flag1 = 0;
            bool flag2 = true;
            
            //------------------------------------
            // Calculate the ATR.
            //------------------------------------
            for (i = 0; i < count; ++i)
            {
                // Leading NaN bars output NaN and do not start the warm-up; flag2 stays true until
                // the first number arrives.
                input1 = input[i];
                if (double.IsNaN(input1) && flag2)
                {
                    input1 = double.NaN;
                    result.Add(input1);
                    continue;
                }
                else
                {
                    if (flag2)
                    {
                        // flag1 is the index of the first output: the first valid bar plus period
                        // - 1. With period 14 and the first value at bar 3, the first ATR lands on
                        // bar 16.
                        flag1 = i + (period - 1);
                        flag2 = false;
                    }
                    //-----------------------------------------
                    // Calculate ATR.
                    // Each results depends on the previous ATR
                    // results. Therefore we need to keep track
                    // of atr1 (previous atr) and "atr" (current 
                    // atr)
                    // Calculation: ((ATR_N-1)*(PERIOD-1) + input) / PERIOD
                    //-----------------------------------------
                    if (i >= flag1)
                    {
                        // The first output completes the seed. atr already holds the earlier
                        // warm-up values and this adds the current one, so atr / period is their
                        // simple average.
                        if (first)
                        {
                            first = false;
                            atr += input[i];
                        }
                        else
                        {
                            // A NaN after the seed outputs NaN and leaves atr1 untouched, so
                            // smoothing resumes from the last value.
                            if (double.IsNaN(input[i]))
                            {
                                input1 = double.NaN;
                                result.Add(input1);
                                continue;
                            }
                            else
                            {
                                //-----------------------------------
                                // This is the CALC.
                                //-----------------------------------
                                atr = (atr1 * (period - 1)) + input[i];
                            }
                        }
                        // atr1 carries the previous ATR into the next bar: (prev * (period - 1) +
                        // input) / period. With period 3 and inputs 2, 4, 6, 8, the seed is (2 + 4
                        // + 6) / 3 = 4, then (4 * 2 + 8) / 3 ≈ 5.33.
                        atr1 = atr / period;
                        input1 = atr / period;
                        // An infinite result, as from a period of zero, is output as NaN.
                        if (double.IsInfinity(input1))
                        {
                            input1 = double.NaN;
                        }
                        result.Add(input1);
                    }
                    else if (double.IsNaN(input[i]))
                    {
                        // A NaN inside the warm-up moves the first output one bar later, so that
                        // NaN is not counted toward the warm-up.
                        flag1++;
                        input1 = double.NaN;
                        result.Add(input1);
                    }
                    else
                    {
                        //-----------------------------------
                        // This adds the data to be used in
                        // the average.
                        //-----------------------------------
                        atr = atr + input[i];
                        // Warm-up bars only add to the seed sum and output NaN.
                        input1 = double.NaN;
                        result.Add(input1);
                    }
                }
            }

            return result;
        }

    }
}
