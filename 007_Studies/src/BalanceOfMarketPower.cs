using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// BalanceOfMarketPower
    /// </summary>
    /// <remarks>
    /// Equation: BMP = BullPower - BearPower
    /// </remarks>
    [DataContract]
    public class BalanceOfMarketPower : Study
    {
        /// <summary>
        /// Balance of Market Power Constructor 
        /// </summary>
        public BalanceOfMarketPower()
        {
            // Bear and bull power share this one parameter object.
            Parameters = new BearBullPowerParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            // Plotted as a histogram around the zero line.
            Lines.AddRange(new StudyLine[]{
                new StudyLine(Resources.Bmp, 1, ThemeColor.ThemeColorCurve, PlotType.Histogram),
                new HorizontalLine(Resources.Zero, 0, ThemeColor.ThemeColorCursor, SelreVel.Windows.Media.DashStyles.Dash)
            });
        }

        /// <summary>
        /// Calculates the data for this Balance of Market Power.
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
            BearBullPowerParameters parms = (BearBullPowerParameters)Parameters;
            IList<double> bear = BearPower.Calculate(cache, parms);
            IList<double> bull = BullPower.Calculate(cache, parms);
            // Argument order gives bull minus bear, per the equation in the remarks: bull 1.5 and
            // bear 0.5 give 1.0.
            Line.DataArray = Function.Subtract(bull, bear);
        }
    }
}
