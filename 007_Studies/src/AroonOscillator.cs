using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Aroon Oscllator
    /// </summary>
    [DataContract]
    public class AroonOscillator : Study
    {
        /// <summary>
        /// Aroon Oscillator Constructor 
        /// </summary>
        public AroonOscillator()
        {
            // Same default lookback as Aroon, 25 bars.
            Parameters = new PeriodParameters(25);
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.AddRange(new StudyLine[]{
                new StudyLine(Resources.AroonOsc, 1, ThemeColor.ThemeColorCurve, PlotType.Line),
                new HorizontalLine(Resources.Zero, 0, ThemeColor.ThemeColorCursor, SelreVel.Windows.Media.DashStyles.Dash)
            });
            // Up and down colors for the oscillator line; Calculate passes 0 to SetDisplayColor,
            // matching the zero line added above.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.ThemeColorUp;
            Lines[0].DownColor = ThemeColor.ThemeColorDown;
        }

        /// <summary>
        /// Calculates the data for this Aroon Oscillator.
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
            IList<double> up = null;
            IList<double> down = null;
            Aroon.Calculate(cache.HighSeries, cache.LowSeries, ((PeriodParameters)Parameters).Period, ref up, ref down);
            // Up and Down each lie between 0 and 100, so the difference stays between -100 and
            // 100: up 80 and down 20 give 60.
            Line.DataArray = Function.Subtract(up, down);
            Function.SetDisplayColor(Line, true, 0);
        }
    }
}
