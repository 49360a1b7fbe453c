/*
 * Computes a Fisher transform line and a signal line from a chosen price series and the high/low
 * ranges. Each bar's price is placed within the RMax/RMin results over Period and smoothed into a
 * value kept inside ±0.999. That value goes through 0.5·ln((1+F)/(1−F)) and is smoothed again.
 * Output starts at the bar where the count of valid bars reaches Period, which is seeded at 0;
 * earlier bars are NaN. The signal line is the Fisher result shifted by -1 through
 * Function.ShiftArray.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
    [DataContract]
    public class FisherTransform : Study
    {
        public FisherTransform()
        {
            Parameters = new FisherTransformParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;

            Lines.AddRange(new[] {
                new StudyLine(Studies.Properties.Resources.Fisher, 1, ThemeColors.Orange4, PlotType.Line),
                new StudyLine(Studies.Properties.Resources.Signal, 1, ThemeColors.Blue4, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColors.Gray1, DashStyles.Dash),
                new HorizontalLine(Studies.Properties.Resources.FisherTransformUpperLimit_Label, 1, ThemeColors.Gray1, DashStyles.Dash),
                new HorizontalLine(Studies.Properties.Resources.FisherTransformLowerLimit_Label, -1, ThemeColors.Gray1, DashStyles.Dash),
            });

            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColors.Orange4;
            Lines[0].DownColor = ThemeColors.Orange4;
        }

        [Browsable(false)]
        public StudyLine FisherLine { get { return Lines[0]; } }

        [Browsable(false)]
        public StudyLine SignalLine { get { return Lines[1]; } }

        public override void Calculate(StudyCache cache)
        {
            FisherTransformParameters parameters = (FisherTransformParameters)Parameters;

            IList<double> price = cache.GetDataSeries(this, parameters.Price);
            IList<double> highs = cache.HighSeries;
            IList<double> lows = cache.LowSeries;

            if (price == null || highs == null || lows == null)
            {
                FisherLine.DataArray = SignalLine.DataArray = null;
                return;
            }

            int priceCount = 0;
            // Only the shortest input length is processed; hPeriod and lPeriod are indexed by the
            // same i.
            int n = MathEx.Min(new int[] { price.Count, highs.Count, lows.Count });
            List<double> result = new List<double>(n);

            IList<double> hPeriod = Function.RMax(highs, parameters.Period);
            IList<double> lPeriod = Function.RMin(lows, parameters.Period);

            // Prev and fPrevOfPrev carry the previous valid F and transformed value; bars with
            // missing input leave them unchanged, so smoothing continues across gaps.
            double fPrevOfPrev = Double.NaN;
            double Prev = Double.NaN;
            double p = Double.NaN;
            double lp = Double.NaN;
            double hp = Double.NaN;
            double fTemp = Double.NaN;
            double F = Double.NaN;

            for (int i = 0; i < n; i++)
            {
                p = price[i];
                hp = hPeriod[i];
                lp = lPeriod[i];
                fTemp = double.NaN;
                F = double.NaN;

                if (!Double.IsNaN(p) && !Double.IsNaN(hp) && !Double.IsNaN(lp))
                {
                    priceCount++;
                    // hp == lp would make the range zero, so F is set to 0 instead of dividing;
                    // the bar where priceCount reaches Period also resets F to 0.
                    if (priceCount == parameters.Period || hp == lp)
                        F = 0.0;
                    else
                    {
                        // Example: a price three quarters of the way up the range with Prev 0
                        // gives F = 0.66 * 0.25 = 0.165, and then fTemp = 0.5 * ln(1.165 / 0.835)
                        // ≈ 0.167.
                        F = .66 * ((p - lp) / (hp - lp) - .5);
                        if (!Double.IsNaN(Prev))
                        {
                            F += 0.67 * Prev;
                        }
                    }

                    // Values past ±0.99 are pinned at ±0.999 so 1 - F and 1 + F stay positive and
                    // the log stays finite.
                    if (F > .99)
                        F = .999;
                    if (F < -.99)
                        F = -.999;

                    Prev = F;
                }
                else
                {
                    F = Double.NaN;
                }
                
                if (!double.IsNaN(F))
                {
                    if (priceCount == parameters.Period)
                        fTemp = 0.0;
                    else
                    {
                        fTemp = .5 * Math.Log((1 + F) / (1 - F));
                        if (!Double.IsNaN(fPrevOfPrev))
                        {
                            fTemp += .5 * fPrevOfPrev;
                        }
                    }

                    fPrevOfPrev = fTemp;
                }
                else
                {
                    fTemp = Double.NaN;
                }

                // Before Period valid bars the values are still computed to warm up Prev and
                // fPrevOfPrev, but NaN is output.
                if (priceCount < parameters.Period)
                    fTemp = Double.NaN;

                result.Add(fTemp);
            }
            
            FisherLine.DataArray = result;

            // SetDisplayColor
            Function.SetDisplayColor(FisherLine, true, 0);

            SignalLine.DataArray = Function.ShiftArray(result, -1);
        }
    }
}
