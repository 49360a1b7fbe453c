using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    /// <summary>
    /// MovingAverageCrossOover doc
    /// </summary>
    [DataContract]
    #region Attributes

    [Overlay(true)]

    #endregion
    public class MovingAverageCrossOver : Study
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MovingAverageCrossOver"/> class.
        /// </summary>
        public MovingAverageCrossOver()
        {
            Parameters = new MovingAverageCrossOverParameters();
            Lines.AddRange(new[]
            {
                new StudyLine(Resources.Avg1, 1, ThemeColors.Line, PlotType.Line),
                new StudyLine(Resources.Avg2, 1, ThemeColors.Line2, PlotType.Line),
            });
        }

        /// <summary>
        /// Gets the average line 1.
        /// </summary>
        /// <value>The average line 1.</value>
        public StudyLine AverageLine1
        {
            // Index 0 and index 1 depend on the order the constructor adds the lines.
            get { return Lines[0]; }
        }

        /// <summary>
        /// Gets the average line 2.
        /// </summary>
        /// <value>The average line 2.</value>
        public StudyLine AverageLine2
        {
            get { return Lines[1]; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            // Shift is set to each line's own value just before its series is fetched. A zero
            // shift keeps the cache's close series as is. When the method ends, Shift holds
            // Shift2.
            MovingAverageCrossOverParameters parms = (MovingAverageCrossOverParameters)Parameters;
            IList<double> series1 = cache.CloseSeries;
            IList<double> series2 = cache.CloseSeries;

            // get data series to use for calculating
            Shift = parms.Shift1;
            if (Shift != 0)
            {
                series1 = GetDataSeries(cache, DataSeries.Close);
            }

            Shift = parms.Shift2;
            if (Shift != 0)
            {
                series2 = GetDataSeries(cache, DataSeries.Close);
            }

            // Each line uses its own series, type and period, but both lines share one GapFill
            // setting.
            AverageLine1.DataArray = MovingAverage.CalculateMovingAverage(series1, parms.AverageType1, parms.Period1, parms.GapFill);
            AverageLine2.DataArray = MovingAverage.CalculateMovingAverage(series2, parms.AverageType2, parms.Period2, parms.GapFill);
            // The line label is the bare period, e.g. "10" for the default first line.
            AverageLine1.ParmString = parms.Period1.ToString();
            AverageLine2.ParmString = parms.Period2.ToString();
        }
    }
}
