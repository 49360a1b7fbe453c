/*
 * Computes the Stochastic Momentum Index. For each bar, the distance of the close from the
 * midpoint of the recent high-low range and that range itself are each smoothed twice by moving
 * averages. Their ratio, scaled by 200, becomes the main line, and a signal line is a further
 * moving average of that result. The constructor adds four lines in a fixed order: the SMI line,
 * the signal line, and horizontal guides at +40 and -40. SignalLine relies on the signal being at
 * index 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelreVel.Windows.Media;
using SelreVel.Studies.Properties;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Stochastic Momentum Index
    /// </summary>
    [DataContract]
    public class StochasticMomentumIndex : Study
    {
        public StochasticMomentumIndex()
        {
            this.Parameters = new StochasticMomentumIndexParameters();
            DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal3;
            this.Lines.AddRange(
                new StudyLine[]{
                new StudyLine(Resources.Smi, 1, ThemeColor.Orange, PlotType.Line),
                new StudyLine(Resources.Signal, 1, ThemeColor.Navy, PlotType.Line),
                new HorizontalLine(Resources.UpperLimit, 40, ThemeColor.Gray, DashStyles.Dash),
                new HorizontalLine(Resources.LowerLimit, -40, ThemeColor.Gray, DashStyles.Dash)
                });
            this.Lines[0].UseDownColor = true;
            this.Lines[0].Color = ThemeColor.Orange;
            this.Lines[0].DownColor = ThemeColor.Orange;
        }

        /// <summary>
        /// Gets the signal line.
        /// </summary>
        [Browsable(false)]
        public StudyLine SignalLine { get { return this.Lines[1]; } }

        public override void Calculate(StudyCache cache)
        {
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;
            IList<double> close = cache.CloseSeries;

            // If any of the three series is missing, both plotted lines are cleared and nothing is
            // computed.
            if (high == null || low == null || close == null)
            {
                this.Line.DataArray = null;
                this.SignalLine.DataArray = null;
                return;
            }
            StochasticMomentumIndexParameters parameters = (StochasticMomentumIndexParameters)this.Parameters;

            // Bars beyond the end of the shortest series are ignored.
            int count = MathEx.Min(high.Count, low.Count, close.Count);

            List<double> c = new List<double>(count);
            List<double> hl = new List<double>(count);
            int period = parameters.Period;

            for (int n = 0; n < count; ++n)
            {
                double highValue = high[n];
                double lowValue = low[n];
                double closeValue = close[n];

                // Bars with any NaN price get NaN in both working lists, so indexes stay aligned
                // with the bars and the later ratio yields NaN there.
                if (!double.IsNaN(highValue) && !double.IsNaN(lowValue) && !double.IsNaN(closeValue))
                {
                    // Highest high and lowest low over the Period-bar window that MathEx takes at
                    // index n.
                    double h = MathEx.FindMax(high, n, period);
                    double l = MathEx.FindMin(low, n, period);

                    double hl2 = h - l;
                    // Example: h 110, l 90 and close 105 give a range of 20 and a distance of 5
                    // from the midpoint 100.
                    double c2 = closeValue - (h + l) * 0.5;

                    hl.Add(hl2);
                    c.Add(c2);
                }
                else
                {
                    hl.Add(double.NaN);
                    c.Add(double.NaN);
                }
            }

            MovingAverageParameters firstK = new MovingAverageParameters(parameters.AverageType1, parameters.AveragePeriod1);
            MovingAverageParameters secondK = new MovingAverageParameters(parameters.AverageType2, parameters.AveragePeriod2);

            // NOTE: In the below calculation, we need to use IList parameters to avoid VM running out of memory on super-collection.
            IList<double> firstMA = MovingAverage.CalculateMovingAverage(MovingAverage.CalculateMovingAverage(c, firstK), secondK);
            // Both series pass through the same two averages, first AverageType1/AveragePeriod1
            // and then AverageType2/AveragePeriod2, so numerator and denominator are smoothed
            // alike.
            IList<double> secondMA = MovingAverage.CalculateMovingAverage(MovingAverage.CalculateMovingAverage(hl, firstK), secondK);

            List<double> data = new List<double>(count);
            for (int i = 0; i < count; ++i)
            {
                double first = firstMA[i];
                double second = secondMA[i];
                if (!double.IsNaN(first) && !double.IsNaN(second))
                {
                    // The distance is measured from the midpoint, which is half the range, so
                    // multiplying by 200 maps it to about -100..100. Smoothed values of 5 and 20
                    // give 5 / 20 * 200 = 50.
                    data.Add(first / second * 200);
                }
                else
                {
                    data.Add(double.NaN);
                }
            }

            this.Line.DataArray = data;
            Function.SetDisplayColor(this.Line, true, 0);

            // The signal line is computed from the SMI values, including their NaN entries.
            this.SignalLine.DataArray = MovingAverage.CalculateMovingAverage(data,
                parameters.SignalAverageType, parameters.SignalPeriod, parameters.GapFill);
        }
    }
}
