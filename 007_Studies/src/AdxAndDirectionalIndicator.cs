using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// ADX
    /// </summary>
    [DataContract]
    public class AdxAndDirectionalIndicator : Study
    {
        private AverageDirectionalMovementIndex _adx;
        private DirectionalMovementIndex _dx;
        private DirectionalMovementParameters _dxParam = new DirectionalMovementParameters();

        /// <summary>
        /// Directional Movement Index (+DI = Buy Power, -DI = Sell Power) Constructor 
        /// </summary>
        /// <remarks>
        /// This study was designed by J. Welles Wilder. 
        /// It is quantitative study that measures the strength of a trend, 
        /// rather than the direction of the trend.
        /// </remarks>
        public AdxAndDirectionalIndicator()
        {
            Parameters = new DirectionalMovementParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            // Calculate writes these lines by index, so this order (+DI, -DI, ADX) must match
            // Lines[0], Lines[1] and Lines[2] there.
            Lines.AddRange(new StudyLine[]{
                new StudyLine(Resources.DIPos, 1, ThemeColor.ThemeColorLine, PlotType.Line),
                new StudyLine(Resources.DINeg, 1, ThemeColor.ThemeColorCurve, PlotType.Line),
                new StudyLine(Resources.Adx, 1, ThemeColor.ThemeColorAverage, PlotType.Line)
            });
        }

        /// <summary>
        /// Calculates the data for this Welles Directional Movement Index.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for a 
        /// study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            // Both are out arguments, so these nulls are always replaced by the call.
            List<double> dip = null;
            List<double> din = null;
            //--------------------------------------------------
            // Calculate the PDI and NDI.
            // NOTE: calculates two outputs.
            //--------------------------------------------------
            DirectionalMovementIndex.Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries, 
                (DirectionalMovementParameters)Parameters, out dip, out din);
            Lines[0].DataArray = dip;
            Lines[1].DataArray = din;

            // The ADX is computed again from the raw high, low and close series with the same
            // parameters; dip and din are not passed to it.
            Lines[2].DataArray = AverageDirectionalMovementIndex.Calculate(cache.HighSeries, 
                cache.LowSeries, cache.CloseSeries, (DirectionalMovementParameters)Parameters);
        }
    }
}
