/*
 * Plots six bands around a moving average of the chosen price series, each offset by a fixed
 * fraction of that average rather than by a computed volatility. Calculate reads the price series
 * named by the parameters and smooths it. It then builds the bands bar by bar, three above and
 * three below, and assigns them to the lines in the order the constructor added them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {
    [DataContract]
    [Overlay(true)]
    public class TimeAndMoneyChannels : Study
    {

        #region Constructors

        public TimeAndMoneyChannels()
        {
            Parameters = new TimeAndMoneyChannelsParameters();

            Lines.AddRange(new StudyLine[] {
            new StudyLine(Resources.Tam1, 1, ThemeColor.ChartLine1, PlotType.Line),
				new StudyLine(Resources.Tam2, 1, ThemeColor.ChartLine5, PlotType.Line),
				new StudyLine(Resources.Tam3, 1, ThemeColor.ChartLine7, PlotType.Line),
				new StudyLine(Resources.Tam4, 1, ThemeColor.ChartLine7, PlotType.Line),
				new StudyLine(Resources.Tam5, 1, ThemeColor.ChartLine5, PlotType.Line),
				new StudyLine(Resources.Tam6, 1, ThemeColor.ChartLine1, PlotType.Line)
			});
        }
        #endregion

        #region Script Methods

        public override void Calculate(StudyCache cache)
        {
            TimeAndMoneyChannelsParameters parms = (TimeAndMoneyChannelsParameters)Parameters;

            IList<double> priceArray = cache.GetDataSeries(this, parms.Price);

            // When the cache has no series for the chosen price, all six lines are nulled and
            // nothing is computed.
            if (priceArray == null)
            {
                StudyLine upperChannel1 = Lines[0];
                StudyLine upperChannel2 = Lines[1];
                StudyLine upperChannel3 = Lines[2];
                StudyLine lowerChannel1 = Lines[3];
                StudyLine lowerChannel2 = Lines[4];
                StudyLine lowerChannel3 = Lines[5];

                upperChannel1.DataArray =
                    upperChannel2.DataArray =
                    upperChannel3.DataArray =
                    lowerChannel1.DataArray =
                    lowerChannel2.DataArray =
                    lowerChannel3.DataArray = null;

                return;
            }

            IList<double> movingAverage = MovingAverage.CalculateMovingAverage(
                priceArray, parms.AverageType, parms.Period, parms.GapFill);

            // List lengths follow the moving average output, not the price series, so each band
            // has one entry per average value.
            int count = movingAverage.Count;
            // The multiplier is a plain fraction. The parameters keep it between 0.01 and 10, with
            // a default of 0.05.
            double multiplier = parms.Multiplier;
            List<double> upperArray1 = new List<double>(count);
            List<double> upperArray2 = new List<double>(count);
            List<double> upperArray3 = new List<double>(count);
            List<double> lowerArray1 = new List<double>(count);
            List<double> lowerArray2 = new List<double>(count);
            List<double> lowerArray3 = new List<double>(count);

            for (int i = 0; i < count; i++)
            {
                double ma = movingAverage[i];

                // With multiplier 0.05 and ma 200, the upper bands are 230, 220 and 210 and the
                // lower bands are 190, 180 and 170. A multiplier above one third makes the
                // outermost lower band negative.
                if (!double.IsNaN(ma))
                {
                    upperArray1.Add((1.0D + 3.0D * multiplier) * ma);
                    upperArray2.Add((1.0D + 2.0D * multiplier) * ma);
                    upperArray3.Add((1.0D + 1.0D * multiplier) * ma);
                    lowerArray1.Add((1.0D - 1.0D * multiplier) * ma);
                    lowerArray2.Add((1.0D - 2.0D * multiplier) * ma);
                    lowerArray3.Add((1.0D - 3.0D * multiplier) * ma);
                }
                else
                {
                    upperArray1.Add(double.NaN);
                    upperArray2.Add(double.NaN);
                    upperArray3.Add(double.NaN);
                    lowerArray1.Add(double.NaN);
                    lowerArray2.Add(double.NaN);
                    lowerArray3.Add(double.NaN);
                }
            }

            Lines[0].DataArray = upperArray1;
            Lines[1].DataArray = upperArray2;
            Lines[2].DataArray = upperArray3;
            Lines[3].DataArray = lowerArray1;
            Lines[4].DataArray = lowerArray2;
            Lines[5].DataArray = lowerArray3;
        }
        #endregion
    }
}
