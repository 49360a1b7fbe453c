using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Macdc study
    /// </summary>
    [DataContract]
    public class Macdc : Study
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Macdc"/> class.
        /// </summary>
        public Macdc()
        {
            Parameters = new MacdcParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            // The order matters: MacdLine reads Lines[0] and SignalLine reads Lines[1]. The zero
            // reference line is Lines[2].
            Lines.AddRange(new StudyLine[] { new StudyLine(Resources.Macd, 1, ThemeColors.Line, PlotType.Histogram), new StudyLine(Resources.Signal, 1, ThemeColors.Line3, PlotType.Line), new HorizontalLine(Resources.Zero, 0, ThemeColors.Line4, DashStyles.Dash) });
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColors.Line;
            // The down and light color variants only apply because UseDownColor is set on the
            // histogram.
            Lines[0].DownColor = ThemeColors.Line2;
            Lines[0].LightColor = ThemeColors.Line5;
            Lines[0].DownLightColor = ThemeColors.Line6;
        }

        /// <summary>
        /// Gets the macd line.
        /// </summary>
        /// <value>The macd line.</value>
        [Browsable(false)]
        public StudyLine MacdLine
        {
            get { return Lines[0]; }
        }

        /// <summary>
        /// Gets the signal line.
        /// </summary>
        /// <value>The signal line.</value>
        [Browsable(false)]
        public StudyLine SignalLine
        {
            get { return Lines[1]; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            MacdcParameters parms = (MacdcParameters)Parameters;

            IList<double> sig;
            Line.DataArray = Calculate(GetDataSeries(cache, parms.Price1), GetDataSeries(cache, parms.Price2), parms, out sig);

            // set display color if histogram
            Function.SetDisplayColorRisingFalling(Line);

            // The signal line is filled from the out value of the same calculation as the
            // histogram.
            SignalLine.DataArray = sig;
        }

        /// <summary>
        /// Calculates the specified input1.
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="parms">The parms.</param>
        /// <param name="signal">The signal.</param>
        /// <returns>IList&lt;System.Double&gt;.</returns>
        public static IList<double> Calculate(IList<double> input1, IList<double> input2, MacdcParameters parms, out IList<double> signal)
        {
            // The oscillator combines two moving averages taken over two separate input series,
            // each with its own type and period.
            IList<double> series = MovingAverageOscillator.Calculate(input1, input2, parms.AverageType1, parms.AverageType2, parms.Period1, parms.Period2, parms.MaxDelay, parms.GapFill);

            // calculate the signal line using the oscillator as input
            signal = MovingAverage.CalculateMovingAverage(series, parms.SignalAverageType, parms.SignalPeriod, parms.GapFill);
            // The oscillator is returned, and its signal average is handed back through the out
            // parameter.
            return series;
        }
    }
}
