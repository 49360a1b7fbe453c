/*
 * Computes the Hull moving average of the chosen price series: twice a weighted average over
 * Period/2 minus a weighted average over Period, then a weighted average of that difference over
 * the square root of Period. All three averages use the parameters' delay and gap-fill settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Hull Moving Average
    /// </summary>
    [DataContract]
    #region Attributes

    [Overlay(true)]

    #endregion
    public class HullMovingAverage : Study
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:HullMovingAverage"/> class.
        /// </summary>
        public HullMovingAverage()
        {
            Parameters = new HullMovingAverageParameters();
            Lines.Add(new StudyLine(Resources.Avg, 1.0f, ThemeColors.Line, PlotType.Line));
        }

        /// <summary>
        /// Gets the HMA line.
        /// </summary>
        /// <value>The hma line.</value>
        [Browsable(false)]
        public StudyLine HMALine
        {
            get { return Lines[0]; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            HullMovingAverageParameters parms = (HullMovingAverageParameters)Parameters;
            // The price field comes from the parameters, shifted by the study's Shift.
            IList<double> series = GetDataSeries(cache, parms.Price, Shift);

            // check for valid data
            if (parms.Period < 0 || series == null)
            {
                // A negative period or missing data clears the line.
                HMALine.DataArray = null;
                return;
            }

            // The half period is passed as a double, so period 9 gives 4.5 rather than 4.
            IList<double> wmaHalf = MovingAverage.CalculateMovingAverage(series, MovingAverageType.Weighted, parms.Period / 2.0, parms.Delay, parms.GapFill);
            IList<double> wmaFull = MovingAverage.CalculateMovingAverage(series, MovingAverageType.Weighted, parms.Period, parms.Delay, parms.GapFill);
            int count = wmaHalf.Count;
            List<double> twma = new List<double>(count);

            for (int i = 0; i < count; i++)
            {
                // NaN in either average gives NaN here.
                twma.Add((2 * wmaHalf[i]) - wmaFull[i]);
            }

            // Period 10 gives a final smoothing length of about 3.162, passed unrounded.
            double sqrtPeriod = Math.Sqrt(parms.Period);

            HMALine.DataArray = MovingAverage.CalculateMovingAverage(twma, MovingAverageType.Weighted, sqrtPeriod, parms.Delay, parms.GapFill);
        }
    }
}
