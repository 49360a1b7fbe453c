/*
 * Computes a swing index from the open, high, low and close of consecutive bars, plotted as one
 * line with a zero reference line. The instance Calculate passes the cached price series and the
 * Limit parameter to the static Calculate and stores the result on the line. The static method can
 * also be called on its own; it yields one value per bar, with NaN where no value can be formed.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class SwingIndex : Study
    {
        public SwingIndex()
        {
            Parameters = new SwingIndexParameters();
            DefaultScale = AspenScale.AspenScaleDecimal3;
            Lines.AddRange(new[] {
                new StudyLine(Studies.Properties.Resources.SI, 1.0, ThemeColor.Green, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.Zero, 0.0, ThemeColor.Magenta, DashStyles.Dash)
            });
            // Color, DownColor and UseDownColor are set after construction because the line
            // constructors take only one colour.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.Plum;
            Lines[0].DownColor = ThemeColor.Red;
        }

        public override void Calculate(StudyCache cache)
        {
            Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, ((SwingIndexParameters)Parameters).Limit);
            Function.SetDisplayColor(Line, true, 0);
        }

        public static System.Collections.Generic.IList<double> Calculate(System.Collections.Generic.IList<double> highs, System.Collections.Generic.IList<double> lows, System.Collections.Generic.IList<double> opens, System.Collections.Generic.IList<double> closes, double limit)
        {
            // Null input or a zero limit returns null, since limit is a divisor below.
            if (highs == null || lows == null || opens == null || closes == null || limit == 0.0)
            {
                return null;
            }

            int length = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count);
            var swings = new System.Collections.Generic.List<double>(length);
            // These hold the last valid bar; bars with a NaN price are skipped without replacing
            // it.
            double lastClose = double.NaN;
            double lastOpen = double.NaN;

            for (int i = 0; i < length; i++)
            {
                double high = highs[i];
                double low = lows[i];
                double open = opens[i];
                double close = closes[i];
                double swing;

                if (!double.IsNaN(high) && !double.IsNaN(low) && !double.IsNaN(open) && !double.IsNaN(close))
                {
                    // The first valid bar has no previous bar and yields NaN, but it still becomes
                    // the previous bar for the next one.
                    if (!double.IsNaN(lastOpen) && !double.IsNaN(lastClose))
                    {
                        double absHighToPreviousClose = System.Math.Abs(high - lastClose);
                        double absLowToPreviousClose = System.Math.Abs(low - lastClose);
                        double absHighToLow = System.Math.Abs(high - low);
                        double absCloseToPreviousOpen = System.Math.Abs(lastClose - lastOpen);
                        double closeToPreviousClose = close - lastClose;
                        double closeToOpen = close - open;
                        double previousCloseToPreviousOpen = lastClose - lastOpen;

                        // Example: previous open 10 and close 11; current open 11, high 13, low
                        // 10, close 12, limit 3. Then r = 1 + 0.5 + 0.25 = 1.75, and R = max(2, 1)
                        // = 2.
                        double r = closeToPreviousClose + 0.5 * closeToOpen + 0.25 * previousCloseToPreviousOpen;
                        double R = System.Math.Max(absHighToPreviousClose, absLowToPreviousClose);
                        double H;

                        // In the example, the high distance of 2 does not exceed the range of 3,
                        // so the else branch gives H = 3 + 0.25 = 3.25. Ties between distances
                        // also fall through to that branch.
                        if (absHighToPreviousClose > absLowToPreviousClose && absHighToPreviousClose > absHighToLow)
                        {
                            H = absHighToPreviousClose - 0.5 * absLowToPreviousClose + 0.25 * absCloseToPreviousOpen;
                        }
                        else if (absLowToPreviousClose > absHighToPreviousClose && absLowToPreviousClose > absHighToLow)
                        {
                            H = absLowToPreviousClose - 0.5 * absHighToPreviousClose + 0.25 * absCloseToPreviousOpen;
                        }
                        else
                        {
                            H = absHighToLow + 0.25 * absCloseToPreviousOpen;
                        }

                        // H can be zero only in the else branch, when the bar has no range and the
                        // previous bar closed at its open; NaN is used instead of dividing by
                        // zero.
                        if (double.Equals(H, 0.0))
                        {
                            swing = double.NaN;
                        }
                        else
                        {
                            // Continuing the example: 50 * (1.75 / 3.25) * (2 / 3) is about 17.95.
                            swing = 50.0 * (r / H) * (R / limit);
                        }
                    }
                    else
                    {
                        swing = double.NaN;
                    }

                    lastClose = close;
                    lastOpen = open;
                }
                else
                {
                    swing = double.NaN;
                }

                swings.Add(swing);
            }

            return swings;
        }
    }
}
