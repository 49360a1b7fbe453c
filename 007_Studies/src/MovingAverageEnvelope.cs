/*
 * Draws a moving average with bands at fixed percentages above and below it. Calculate averages
 * the selected price series with MovingAverage.CalculateMovingAverage, using the delay from the
 * parameters, then scales each average by the top and bottom factors. The three lists go to the
 * average, top and bottom lines, which the accessors read at positions 0, 1 and 2.
 */
namespace SelreVel.Studies
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Properties;

    [DataContract(IsReference=true)]
    [Overlay(true)]
    public class MovingAverageEnvelope : Study
    {

        public MovingAverageEnvelope()
        {
            Parameters = new MovingAverageEnvelopeParameters();

            // Line order matters because the accessors below fetch these lines by index.
            Lines.AddRange(new[] 
                            {
                                new StudyLine(Resources.Avg, 1, Windows.Media.ThemeColor.Orange, PlotType.Line),
                                new StudyLine(Resources.Top, 1, Windows.Media.ThemeColor.Cyan, PlotType.Line),
                                new StudyLine(Resources.Btm, 1, Windows.Media.ThemeColor.Green, PlotType.Line),
                            });
        }

        #region Properties

        public StudyLine AverageLine
        {
            get
            {
                return Lines[0];
            }
        }


        public StudyLine TopLine
        {
            get
            {
                return Lines[1];
            }
        }

        public StudyLine BottomLine
        {
            get
            {
                return Lines[2];
            }
        }
        #endregion

        #region Methods

        ///<summary>
        ///Calculate the moving average envelope using the study parameter.
        ///</summary>
        ///<param name="cache">Cache that contains all available price series.</param>
        public override void Calculate(StudyCache cache)
        {
            var pars = (MovingAverageEnvelopeParameters)Parameters;
            var values = cache.GetDataSeries(this, pars.Price);
            // A missing price series clears all three lines.
            if (values == null)
            {
                AverageLine.DataArray = null;
                TopLine.DataArray = null;
                BottomLine.DataArray = null;
                return;
            }
            int count = values.Count;
            var resultTop = new List<double>(count);
            var resultBtm = new List<double>(count);
            var avgs = MovingAverage.CalculateMovingAverage(values,
                                                            pars.AverageType,
                                                            pars.AveragePeriod,
                                                            pars.Delay,
                                                            pars.GapFill);
            double x, y;
            // Percentages become multipliers, e.g. 5 gives 1.05 and 0.95, so an average of 100
            // yields bands at 105 and 95.
            double top = 1.0 + pars.TopPercent / 100.0;
            double bottom = 1.0 - pars.BottomPercent / 100.0;
            foreach (var value in avgs)
            {
                // A NaN average gives NaN bands, keeping the three lists the same length.
                if (!double.IsNaN(value))
                {
                    x = value * top;
                    y = value * bottom;
                }
                else
                    x = y = double.NaN;
                resultTop.Add(x);
                resultBtm.Add(y);
            }
            AverageLine.DataArray = avgs;
            TopLine.DataArray = resultTop;
            BottomLine.DataArray = resultBtm;
        }
        #endregion
    }
}
