/*
 * Computes the Intraday Momentum Index. Each bar's open-to-close body is added to an up total or a
 * down total. The value is 100 × up / (up + down), and both totals decay by 1 − 1/period after
 * every output. Horizontal guide lines mark 80 and 20.
 */
namespace SelreVel.Studies
{
    using System.Collections.Generic;
    using Core.API.Price;
    using Properties;
    using System.Runtime.Serialization;
    using Windows.Media;

    [DataContract]
    public class IntradayMomentumIndex : Study
    {
        public IntradayMomentumIndex()
        {
            Parameters = new PeriodParameters(14);
            DefaultScale = AspenScale.AspenScaleDecimal2;

            Lines.AddRange(new StudyLine[]
            {
                new StudyLine(
                    Resources.Imi,
                    1,
                    ThemeColor.Line3,
                    PlotType.Line),

                new HorizontalLine(
                    Resources.UpperLimit,
                    80,
                    ThemeColor.Line1,
                    DashStyles.Dash),

                new HorizontalLine(
                    Resources.LowerLimit,
                    20,
                    ThemeColor.Line1,
                    DashStyles.Dash)
            });
        }

        public override void Calculate(StudyCache cache)
        {
            Line.DataArray = Calculate(cache.OpenSeries, cache.CloseSeries, ((PeriodParameters) Parameters).Period);
        }

        public static IList<double> Calculate(IList<double> opens, IList<double> closes, int period)
        {
            if (opens == null || closes == null)
            {
                return null;
            }

            int count = System.Math.Min(opens.Count, closes.Count);
            List<double> output = new List<double>(count);

            double totalUp;
            double totalDown;
            // With period 14 the totals keep about 92.9% of their weight per bar.
            double rateDecay = 1 - 1.0 / period;
            int day = 0;
            totalUp = totalDown = 0;
            for (int i = 0; i < count; ++i)
            {
                double open = opens[i];
                double close = closes[i];
                double value;

                if (!double.IsNaN(open) && !double.IsNaN(close))
                {
                    // The first valid bar only starts the count and its body is never added. Bars
                    // up to day = period add to the totals but output NaN. For example, with
                    // period 2, bar 2 adds +3 up, and bar 3 adds 1 down, giving 100 × 3/4 = 75.
                    // The totals then decay to 1.5 and 0.5.
                    if (day++ > 0)
                    {
                        if (close > open)
                        {
                            totalUp += (close - open);
                        }
                        else if (close < open)
                        {
                            totalDown += (open - close);
                        }

                        if (day > period)
                        {
                            value = totalUp + totalDown;
                            // If both totals are zero, the value stays 0 instead of dividing by
                            // zero.
                            if (value != 0)
                            {
                                value = (100 * totalUp / value);
                            }

                            // The decay is applied after the value, so the current bar counts at
                            // full weight.
                            totalUp *= rateDecay;
                            totalDown *= rateDecay;
                        }
                        else
                        {
                            value = double.NaN;
                        }
                    }
                    else
                    {
                        value = double.NaN;
                    }
                }
                else
                {
                    // A NaN open or close outputs NaN and does not advance day, so it does not
                    // count toward the warm-up.
                    value = double.NaN;
                }

                output.Add(value);
            }

            return output;
        }
    }
}
