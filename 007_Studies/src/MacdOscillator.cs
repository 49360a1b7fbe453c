/*
 * Draws the MACD oscillator as a histogram of the MACD line minus its signal line, with a dashed
 * zero reference line. Calculate reads two price series chosen by MacdParameters and passes them
 * to Macd.Calculate, which returns the MACD line and, through an out parameter, its signal line.
 * Function.Subtract then gives the histogram values. Each bar is then tagged with an up or down
 * color according to its sign.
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
    public class MacdOscillator : Study
    {
        #region Constructor

        public MacdOscillator()
        {
            // Parameters is set first because Calculate casts it to MacdParameters.
            Parameters = new MacdParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.AddRange(new StudyLine[] 
            {
                new StudyLine(Studies.Properties.Resources.MacdOsc, 1, ThemeColor.Dark4, PlotType.Histogram),
                new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.Dark11, DashStyles.Dash),
            });

            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.ChartDropDown1;
            Lines[0].DownColor = ThemeColor.ChartDropDown5;
        }
        #endregion

        #region Method

        public override void Calculate(StudyCache cache)
        {
            MacdParameters par = (MacdParameters)Parameters;
            IList<double> signal;
            IList<double> osc = Macd.Calculate(GetDataSeries(cache, par.Price1),
                GetDataSeries(cache, par.Price2), par, out signal);
            // Each histogram value is the MACD value minus the signal value on the same bar.
            Line.DataArray = Function.Subtract(osc, signal);

            if (Line.DataArray == null)
                return;

            // Seeds the list with one entry when it is empty; the loop below then overwrites that
            // entry for bar 0.
            if (Line.AltColors == null || Line.AltColors.Count == 0)
                Line.AddAltColor(StudyLineModel.AltColorType.COLOR_UP);

            for (int i = 0; i < Line.DataArray.Count; ++i)
            {
                StudyLineModel.AltColorType colorType = StudyLineModel.AltColorType.COLOR_UP;
                if (Line.DataArray[i] < 0)
                    colorType = StudyLineModel.AltColorType.COLOR_DOWN;


                // The color list is reused in place and only grows when it is shorter than the
                // data. Negative values get COLOR_DOWN, while zero and positive values get
                // COLOR_UP.
                if (i < Line.AltColors.Count)
                    Line.AltColors[i] = colorType;
                else
                    Line.AddAltColor(colorType);
            }
        }
        #endregion
    }
}
