/*
 * Computes a smoothed volatility series from a price series. It measures how far each price sits,
 * in percent, from the moving average look-back bars earlier, and turns that percent into a
 * non-negative value. It then smooths the result again with the same moving average settings.
 * TimeAndMoneyArms also calls the static Calculate, so any change here shifts those bands too.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {

	[DataContract]
    
	public class TimeAndMoneyVolatility : Study {

        #region Constructors

		public TimeAndMoneyVolatility() {
			Parameters = new TimeAndMoneyParameters();
			DefaultScale = AspenScale.AspenScaleDecimal3;

			Lines.Add(new StudyLine(Resources.Tsm, 1, ThemeColor.ForeColor, PlotType.Line, LineType.Connected));
		}
        #endregion

        #region Script Methods

		public override void Calculate(StudyCache cache) {
			TimeAndMoneyParameters parms = (TimeAndMoneyParameters)Parameters;
			Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms);
		}

		public static IList<double> Calculate(
			IList<double> input, 
			TimeAndMoneyParameters parms) {

			// Null input yields null, which the instance Calculate passes straight onto the line.
			if (input == null) return null;

			int count = input.Count;
			int i, backi;
			double value;

			IList<double> average = MovingAverage.CalculateMovingAverage(
                input, parms.AverageType, parms.AveragePeriod, parms.GapFill);

			List<double> percentArray = new List<double>(count);
			List<double> tsmArray = new List<double>(count);

			double percent = 0;

			int lookBack = parms.LookBack;

			for (i = 0; i < count; i++) {
				if (i >= lookBack) {
					value = input[i];

					if (!double.IsNaN(value)) {

						backi = i - lookBack;

						// Steps back past NaN averages to the nearest earlier value that is not
						// NaN, stopping at index 0.
						for (; backi > 0 && double.IsNaN(average[backi]); backi--);

						percent = 100 * ((value - average[backi]) / average[i - lookBack]);
						percentArray.Add(percent);
					} else {
						percentArray.Add(double.NaN);
					}
				} else {
					percentArray.Add(double.NaN);
				}
			}

			for (i = 0; i < count; i++) {
				double percentValue = percentArray[i];
				// For percent p the value is sqrt(|(p² + 50)/50 − ((p + 50)/50)²|). With p = 0
				// that is sqrt(|1 − 1|) = 0.
				double fraction = (percentValue + 50.0D) / 50.0D;
				double sqrt = Math.Sqrt(Math.Abs(
                    (percentValue*percentValue + 50.0D) / 50.0D - fraction*fraction));

				if (i >= lookBack) {
					backi = i - lookBack;

					for (; backi > 0 && double.IsNaN(sqrt); backi--);

					tsmArray.Add(sqrt);
				} else {
					tsmArray.Add(double.NaN);
				}
			}

			// The final smoothing also receives the parameters' combined Delay, along with the
			// same average type, period and gap fill.
			return MovingAverage.CalculateMovingAverage(
                tsmArray, parms.AverageType, parms.AveragePeriod, parms.Delay, parms.GapFill);
		}
        #endregion
    }
}
