/*
 * Plots six bands around a moving average of the chosen price series, spaced by percentages from
 * the TimeAndMoneyVolatility calculation. Calculate fetches the price series and runs both the
 * volatility and the moving average over it with the same parameters. It then builds each band bar
 * by bar and assigns the six lists to the lines in constructor order: three upper arms, then three
 * lower arms.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {
	[DataContract]

	[Overlay(true)] public class TimeAndMoneyArms : Study {

        #region Constructors

		public TimeAndMoneyArms() {
			Parameters = new TimeAndMoneyParameters();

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

		public override void Calculate(StudyCache cache) {
			TimeAndMoneyParameters parms = (TimeAndMoneyParameters)Parameters;

			IList<double> priceArray = cache.GetDataSeries(this, parms.Price);

			// With no price data, every line is cleared so no earlier values remain drawn.
			if (priceArray == null) {
				foreach (StudyLine line in Lines)
					line.DataArray = null;

				return;
			}

			int count = priceArray.Count;

			List<double> upperArm1Array = new List<double>(count);
			List<double> upperArm2Array = new List<double>(count);
			List<double> upperArm3Array = new List<double>(count);
			List<double> lowerArm1Array = new List<double>(count);
			List<double> lowerArm2Array = new List<double>(count);
			List<double> lowerArm3Array = new List<double>(count);

			IList<double> timeAndMoney = TimeAndMoneyVolatility.Calculate(priceArray, (TimeAndMoneyParameters)Parameters);

            IList<double> movingAverage = MovingAverage.CalculateMovingAverage(
                priceArray, parms.AverageType, parms.AveragePeriod, parms.GapFill);

			// Both computed series are indexed up to the price count, so each must be at least
			// that long.
			for (int i = 0; i < count; i++) {
				double ma = movingAverage[i];
				double tam = timeAndMoney[i];

				// The tam value is treated as a percent of the average. Worked example: tam 2 and
				// ma 100 give upper arms 106, 104 and 102 and lower arms 98, 96 and 94.
				if (!double.IsNaN(ma) && !double.IsNaN(tam)) {
					upperArm1Array.Add( (1.0D + 3.0D * (tam / 100.0D)) * ma);
					upperArm2Array.Add( (1.0D + 2.0D * (tam / 100.0D)) * ma);
					upperArm3Array.Add( (1.0D + 1.0D * (tam / 100.0D)) * ma);
					lowerArm1Array.Add( (1.0D - 1.0D * (tam / 100.0D)) * ma);
					lowerArm2Array.Add( (1.0D - 2.0D * (tam / 100.0D)) * ma);
					lowerArm3Array.Add( (1.0D - 3.0D * (tam / 100.0D)) * ma);
				} else {
					upperArm1Array.Add(double.NaN);
					upperArm2Array.Add(double.NaN);
					upperArm3Array.Add(double.NaN);
					lowerArm1Array.Add(double.NaN);
					lowerArm2Array.Add(double.NaN);
					lowerArm3Array.Add(double.NaN);
				}
			}

			Lines[0].DataArray = upperArm1Array;
			Lines[1].DataArray = upperArm2Array;
			Lines[2].DataArray = upperArm3Array;
			Lines[3].DataArray = lowerArm1Array;
			Lines[4].DataArray = lowerArm2Array;
			Lines[5].DataArray = lowerArm3Array;
		}
        #endregion
    }
}
