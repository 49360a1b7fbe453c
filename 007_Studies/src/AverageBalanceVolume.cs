using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// AverageBalanceVolume
    /// </summary>
    [DataContract]
    public class AverageBalanceVolume : Study
    {
        /// <summary>
        /// Average Balance Volume Constructor 
        /// </summary>
        public AverageBalanceVolume()
        {
            // Default lookback of 10 bars.
            Parameters = new PeriodParameters(10);
            DefaultScale = AspenScale.AspenScaleInteger;
            Lines.Add(new StudyLine(Resources.Abv, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Average Balance Volume.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for a study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            PeriodParameters parms = (PeriodParameters)Parameters;
            // A simple moving average of the on-balance volume series. Delay and GapFill are
            // passed through unchanged from the same PeriodParameters.
            Line.DataArray = MovingAverage.CalculateMovingAverage(cache.OnBalanceVolumeSeries, MovingAverageType.Simple, parms.Period, parms.Delay, parms.GapFill);
        }
    }
}
