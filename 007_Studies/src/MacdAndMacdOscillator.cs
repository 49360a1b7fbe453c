/*
 * Combines an internal Macd study with a histogram of the MACD line minus its signal line in one
 * panel. The constructor takes line objects from the internal Macd and MacdOscillator and adds
 * them to its own Lines. Calculate runs the Macd with this study's parameters, copies its two
 * outputs and subtracts them. Each histogram bar then gets an up or down alternate color depending
 * on its sign.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using SelreVel.Logging;

namespace SelreVel.Studies
{
    /// <summary>
    /// Moving Average Convergence/Divergence Oscillator.
    /// </summary>
    [DataContract]
    public class MacdAndMacdOscillator : Study
    {
        /// <summary>
        /// Internal study.
        /// </summary>
        private Macd _macd = new Macd();

        /// <summary>
        /// Internal study.
        /// </summary>
        private MacdOscillator _macdOsc = new MacdOscillator();
      
        /// <summary>
        /// Constructor.
        /// </summary>
        public MacdAndMacdOscillator()
        {
            Parameters = new MacdParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            // Only the oscillator's line object is used: it becomes Lines[0] and is redrawn as a
            // histogram, and the MacdOscillator study is not calculated here.
            _macdOsc.Line.PlotType = PlotType.Histogram;
            Lines.Add(_macdOsc.Line);
            Lines.Add(_macd.MacdLine);
            Lines.Add(_macd.SignalLine);
            Lines.Add(new HorizontalLine(Resources.Zero, 0, ThemeColor.LightGray, DashStyles.Dash));

            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.DarkGreen;
            Lines[0].DownColor = ThemeColor.Red;
        }

        /// <summary>
        /// MACD line.
        /// </summary>
        [Browsable(false)]
        public StudyLine MacdOscLine
        {
            get
            {
                return Lines[0];
            }
        }

        /// <summary>
        /// MACD line.
        /// </summary>
        [Browsable(false)]
        public StudyLine MacdLine
        {
            get
            {
                return Lines[1];
            }
        }

        /// <summary>
        /// Macd signal line.
        /// </summary>
        [Browsable(false)]
        public StudyLine SignalLine
        {
            get
            {
                return Lines[2];
            }
        }

        /// <summary>
        /// Perform calculations.
        /// </summary>
        /// <param name="cache">StudyCache</param>
        public override void Calculate(StudyCache cache)
        {
            if (_macd == null)
                _macd = new Macd();

            // The internal Macd shares this study's parameter object, so that object must be a
            // MacdParameters. Its outputs are copied into this study's lines, which keeps them
            // filled even after _macd was just recreated, because Lines still holds the earlier
            // instance's line objects.
            _macd.Parameters = Parameters;
            _macd.Calculate(cache);
            MacdLine.DataArray = _macd.MacdLine.DataArray;
            SignalLine.DataArray = _macd.SignalLine.DataArray;

            // Each histogram value is MACD minus signal at that bar; for example, MACD 0.8 and
            // signal 0.5 give 0.3, drawn as an up bar.
            MacdOscLine.DataArray = Function.Subtract(_macd.MacdLine.DataArray, _macd.SignalLine.DataArray);

            // Calculate colors

            if (MacdOscLine.DataArray == null)
                return;

            // An empty alternate color list is seeded with one up entry, and the loop below then
            // overwrites index 0 anyway.
            if (MacdOscLine.AltColors == null || MacdOscLine.AltColors.Count == 0)
                MacdOscLine.AddAltColor(StudyLineModel.AltColorType.COLOR_UP);

            for (int i = 0; i < MacdOscLine.DataArray.Count; i++)
            {
                StudyLineModel.AltColorType colorCode = StudyLineModel.AltColorType.COLOR_UP;
                // Only strictly negative values take the down color; zero and NaN stay up, since
                // NaN < 0 is false.
                if (MacdOscLine.DataArray[i] < 0)
                    colorCode = StudyLineModel.AltColorType.COLOR_DOWN;

                // Existing entries are overwritten and missing ones appended, so the color list
                // grows to match the data but is not trimmed when the data shrinks.
                if (i < MacdOscLine.AltColors.Count)
                    MacdOscLine.AltColors[i] = colorCode;
                else
                    MacdOscLine.AddAltColor(colorCode);
            }
        }
    }
}
