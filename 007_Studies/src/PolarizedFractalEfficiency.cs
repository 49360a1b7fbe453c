/*
 * Computes a polarized fractal efficiency line. For each valid price, it compares the
 * straight-line distance back to the price a period of valid prices earlier with the summed
 * step-by-step path between them. That ratio is signed by direction and then smoothed with the
 * chosen moving average. The nested parameters class supplies the period, the smoothing settings
 * and the delay. A dashed zero line is drawn alongside, and the main line is colored by direction.
 */
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// PFE (Polarized Fractal Efficiency Indicator) brings a new perspective to the tick-to-tick motion in a trending market. 
    /// By applying fractal mathematics and Pythagoras Theorem, this indicator provides a "probability" of how well the market is trending.
    /// </summary>
    [DataContract]
    public class PolarizedFractalEfficiency : Study
    {
        #region PolarizedFractalEfficiencyParameters
        [DataContract]
        public class PolarizedFractalEfficiencyParameters : StudyParameters
        {
            private DataSeries price = DataSeries.FirstStudy;
            private int pfePeriod = 10;
            private double averagePeriod = 5;
            private MovingAverageType averageType = MovingAverageType.Exponential;

            [DataMember]
            public DataSeries Price { get { return price; } set { price = value; } }
            [DataMember]
            public int PfePeriod { get { return pfePeriod; } set { pfePeriod = value; } }
            [DataMember]
            public double AveragePeriod { get { return averagePeriod; } set { averagePeriod = value; } }
            [DataMember]
            public MovingAverageType AverageType { get { return averageType; } set { averageType = value; } }

            /// <summary>
            /// Leading bars without output: the efficiency period plus whatever the moving average
            /// needs.
            /// </summary>
            public override int Delay { get { return (pfePeriod + MovingAverage.CalculateDelay(averageType, averagePeriod)); } }

            public override string GetParamValueLabel()
            {
                // With the default values the label reads 10,5.
                return string.Format("{0},{1}", PfePeriod.ToString(), AveragePeriod.ToString());
            }
        }
        #endregion

        public PolarizedFractalEfficiency()
        {
            Parameters = new PolarizedFractalEfficiencyParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.AddRange(new StudyLine[] {
                new StudyLine(Resources.Pfe, 1, ThemeColor.Black, PlotType.Line),
                new HorizontalLine(Resources.Zero, 0, ThemeColor.Indigo, DashStyles.Dash)
            });
            // Up values are drawn green and down values red.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.Green;
            Lines[0].DownColor = ThemeColor.Red;
        }

        public override void Calculate(StudyCache cache)
        {
            var param = (PolarizedFractalEfficiencyParameters)Parameters;
            IList<double> myPrice = cache.GetDataSeries(this, param.Price);

            if (myPrice == null)
            {
                Line.DataArray = null;
                return;
            }

            int period = param.PfePeriod;
            double dPeriod = period;
            int count = myPrice.Count;
            List<double> diffList = new List<double>(count);
            // ii counts the valid prices seen. jj points just past the oldest valid price of the
            // current window; each output moves it forward by one valid price, skipping NaN
            // entries.
            int ii = 0;
            int jj = 0;
            for (int cc = 0; cc < count; cc++)
            {
                double price = myPrice[cc];
                double diff;
                if (!double.IsNaN(price))
                {
                    // Output starts on the (period+1)-th valid price. NaN prices give NaN and
                    // advance neither counter.
                    if (ii++ >= period)
                    {
                        double old;
                        do
                        {
                            old = myPrice[jj++];
                        } while (double.IsNaN(old));
                        double path = 0;
                        double prev = old;
                        for (int kk = jj; kk <= cc; kk++)
                        {
                            if (double.IsNaN(myPrice[kk])) continue;
                            // Each step between consecutive valid prices adds the hypotenuse of
                            // its price change and a horizontal step of 1, however many NaN
                            // entries lie between them.
                            path += Math.Sqrt(Math.Pow(myPrice[kk] - prev, 2) + 1);
                            prev = myPrice[kk];
                        }
                        // Example with period 2 and prices 10, 11, 13: the path is
                        // sqrt(2)+sqrt(5), about 3.650, and the straight line is sqrt(9+4), about
                        // 3.606. The value is therefore about 98.8, and it would be negated had
                        // the price fallen.
                        diff = Math.Sqrt(Math.Pow(price - old, 2) + Math.Pow(dPeriod, 2)) / path * 100;
                        if (price < old) diff = -diff;
                    }
                    else
                        diff = double.NaN;
                }
                else
                    diff = double.NaN;

                diffList.Add(diff);
            }

            // Smoothing runs over the whole raw list, including its leading NaNs, with gap filling
            // taken from the parameters.
            Line.DataArray = MovingAverage.CalculateMovingAverage(diffList, param.AverageType, param.AveragePeriod, param.GapFill);

            Function.SetDisplayColor(Line, true, 0);
        }
    }
}
