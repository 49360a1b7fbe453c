/*
 * Plots the momentum of a moving average against a dashed zero line. Calculate averages the chosen
 * price series without delay and passes the result, with the momentum period, to
 * Momentum.Calculate. It then calls Function.SetDisplayColor on the line, which is set up with
 * blue as its normal color and red as its down color.
 */
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    using System.Runtime.Serialization;
    using Core.API.Price;

    [DataContract(IsReference=true)]
    public class MovingAverageMomentum : Study
    {
        public MovingAverageMomentum()
        {
            DefaultScale = AspenScale.AspenScaleDecimal3;
            Parameters = new MovingAverageMomentumParameters();

            Lines.AddRange(new StudyLine[]
                                {
                                    new StudyLine(Studies.Properties.Resources.AvgMtm, 1, ThemeColor.Purple, PlotType.Line),
                                    new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.Black, SelreVel.Windows.Media.DashStyles.Dash),
                                });
            // Turns on a separate down color for the momentum line.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.Blue;
            Lines[0].DownColor = ThemeColor.Red;
        }

        public override void Calculate(StudyCache cache)
        {
            var pars = (MovingAverageMomentumParameters)Parameters;
            // Delay is fixed at 0, so only the average's own warm-up NaN entries come before the
            // momentum input.
            IList<double> avgs = MovingAverage.CalculateMovingAverage(cache.GetDataSeries(this, pars.Price),
                                                                      pars.AverageType,
                                                                      pars.AveragePeriod,
                                                                      0,
                                                                      pars.GapFill);
            Line.DataArray = Momentum.Calculate(avgs, pars.MomentumPeriod);
            Function.SetDisplayColor(Line, true, 0);
        }
    }
}
