/*
 * Computes the Mass Index from the high-low range of each bar and plots it against dashed
 * reference lines at 27 and 26.5. The range series is smoothed by an exponential moving average,
 * and that average is smoothed again with the same period. The ratio of the single EMA to the
 * double EMA is fed into a Summation sized by SumPeriod. MassIndexParameters supplies both periods
 * and the gap-fill setting, and its Delay reports the combined warm-up length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Logging;

namespace SelreVel.Studies
{
    [DataContract]
    public class MassIndex : Study
    {
        #region Constructor

        public MassIndex()
        {
            Parameters = new MassIndexParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.AddRange(new StudyLine[]
            {
                new StudyLine(Studies.Properties.Resources.MI, 1, ThemeColor.Dark4, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.UpperLimit, 27, ThemeColor.Dark11, DashStyles.Dash),
                new HorizontalLine(Studies.Properties.Resources.LowerLimit, 26.5, ThemeColor.Dark11, DashStyles.Dash)
            });
        }

        #endregion

        #region Method
        public override void Calculate(StudyCache cache)
        {
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;

            if (high == null || low == null)
            {
                Line.DataArray = null;
                return;
            }

            MassIndexParameters par = (MassIndexParameters)Parameters;


            // The output covers only the bars present in both the high and the low series.
            int minCnt = Math.Min(high.Count, low.Count);
            List<double> highLow = new List<double>(minCnt);
            for (int i = 0; i < minCnt; ++i)
            {
                double h = high[i];
                double l = low[i];
                // A NaN is kept in place of a missing range so that the list stays index-aligned
                // with the bars.
                if (!double.IsNaN(h) && !double.IsNaN(l))
                    highLow.Add(h - l);
                else
                    highLow.Add(double.NaN);
            }
            // The second average runs over the output of the first, so both averages use the same
            // period and gap-fill setting.
            IList<double> ema = MovingAverage.CalculateMovingAverage(highLow, MovingAverageType.Exponential,
                par.AveragePeriod, par.GapFill);
            IList<double> emaOfEma = MovingAverage.CalculateMovingAverage(ema, MovingAverageType.Exponential,
                par.AveragePeriod, par.GapFill);

            List<double> result = new List<double>(minCnt);
            Summation sum = new Summation(par.SumPeriod);
            for (int i = 0; i < minCnt; ++i)
            {
                double e = ema[i];
                double ee = emaOfEma[i];
                // A bar whose averages are NaN, or whose double average is zero, adds nothing to
                // the summation and outputs NaN.
                if (!double.IsNaN(e) && !double.IsNaN(ee) && ee != 0)
                {
                    double ratio = e / ee;
                    sum.Add(ratio);
                    // NaN is emitted until the Summation reports HasValue.
                    result.Add(sum.HasValue ? sum.Value : double.NaN);
                }
                else
                {
                    result.Add(double.NaN);
                }
            }

            Line.DataArray = result;
        }
        #endregion
    }

    [DataContract]
    public class MassIndexParameters : StudyParameters
    {
        #region Fields

        /// <summary>
        /// AveragePeriod is a double while SumPeriod is an int; neither setter checks its range.
        /// </summary>
        private double averagePeriod = 9;
        private int sumPeriod = 25;
        #endregion


        #region Properties

        [DataMember]
        public double AveragePeriod
        {
            get
            {
                return averagePeriod;
            }
            set
            {
                averagePeriod = value;
            }
        }

        [DataMember]
        public int SumPeriod
        {
            get
            {
                return sumPeriod;
            }
            set
            {
                sumPeriod = value;
            }
        }

        public override int Delay
        {
            get
            {
                // Warm-up is the sum period plus two exponential-average delays, one for each
                // smoothing pass. For example, 25 + 2 × CalculateDelay(Exponential, 9).
                return sumPeriod + (MovingAverage.CalculateDelay(MovingAverageType.Exponential, averagePeriod) * 2);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Produces a label such as "9,25", with the average period first and the sum period
        /// second.
        /// </summary>
        public override string GetParamValueLabel()
        {
            return string.Format("{0},{1}", AveragePeriod.ToString(), SumPeriod.ToString());
        }
        #endregion
    }
}
