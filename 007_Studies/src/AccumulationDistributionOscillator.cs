using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// AccumulationDistributionOscillator
    /// </summary>
    /// <remarks>
    /// Equation: AD = 50 * (1 + (Close - Open) / (High - Low))
    /// </remarks>
    [DataContract]
    public class AccumulationDistributionOscillator : Study
    {
        /// <summary>
        /// Accumulation Distribution Oscillator Constructor 
        /// </summary>
        public AccumulationDistributionOscillator()
        {
            // Two decimals is only the default scale; the study itself has a single line.
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Resources.Ado, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Accumulation Distribution Oscillator.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for a study 
        /// Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries);
        }

        /// <summary>
        /// Calculates the data for this Accumulation Distribution Oscillator.
        /// </summary>
        /// <param name="highs">High Series data.</param>
        /// <param name="lows">Low Series data.</param>
        /// <param name="opens">Open Series data.</param>
        /// <param name="closes">Close Series data.</param>
        public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes)
        {
            //---------------------------------------
            // Early Exit Tests.
            //---------------------------------------
            if (highs == null || lows == null || opens == null || closes == null)
            {
                // Null, not an empty list, when any input series is missing.
                return null;
            }

            //---------------------------------------
            // Initializations.
            //---------------------------------------
            int count = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count);
            // Only bars present in all four series are used; extra bars on a longer series are
            // ignored.
            List<double> outputAD = new List<double>(count);
            double currentClose = double.NaN;

            //---------------------------------------
            // Calculate the AD.
            //---------------------------------------
            for (int i = 0; i < count; ++i)
            {
                //-----------------------------------
                // Need to test for any NaN.
                // If any NaN present, previous 
                // calculation result must be used.
                //-----------------------------------
                double high = highs[i];
                double low = lows[i];
                double open = opens[i];
                double close = closes[i];
                double ad;
                if (!(double.IsNaN(high) || double.IsNaN(low) || double.IsNaN(open) || double.IsNaN(close)))
                {
                    // A previous valid close outside this bar's high-low stretches the range to
                    // reach it, so gaps count. Example: previous close 12, high 11, low 9, open
                    // 9.5, close 10.5 gives range 3 and AD 50 * (1 + 1/3) ≈ 66.67.
                    if (!double.IsNaN(currentClose))
                    {
                        if (currentClose > high)
                        {
                            high = currentClose;
                        }
                        else if (currentClose < low)
                        {
                            low = currentClose;
                        }
                    }
                    // Stored only after the range check, so the next bar compares against this
                    // bar's close.
                    currentClose = close;

                    double range = high - low;
                    // A flat bar has no range; NaN is emitted instead of dividing by zero.
                    if (range != 0)
                    {
                        ad = 50 * (1 + ((close - open) / range));
                    }
                    else
                    {
                        ad = double.NaN;
                    }
                }
                else
                {
                    // A valid close is still carried forward when another price is NaN, so the
                    // next bar's range can use it; this bar itself outputs NaN.
                    if (!double.IsNaN(close))
                    {
                        currentClose = close;
                    }

                    ad = double.NaN;
                }

                outputAD.Add(ad);
            }


            return outputAD;
        }
    }
}
