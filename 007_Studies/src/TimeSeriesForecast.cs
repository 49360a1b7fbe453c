/*
 * Plots, for each bar, the sum of the linear regression intercept and slope computed over the
 * chosen period of the selected price series.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {
	[DataContract]
    
	[Overlay(true)] public class TimeSeriesForecast : Study {

        #region Constructors

		public TimeSeriesForecast() {
			Parameters = new TimeSeriesForecastParameters();

			Lines.Add(new StudyLine(Resources.Tsf, 1, ThemeColor.ChartLine3, PlotType.Line));
		}
        #endregion

        #region Script Methods

		public override void Calculate(StudyCache cache) {
			TimeSeriesForecastParameters parms = (TimeSeriesForecastParameters)Parameters;
			Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms.Period);
		}

		/// <summary>
		/// Null prices give null. Otherwise both regressions run over the same prices and period,
		/// and Function.Add combines their results. The instance Calculate assigns the result
		/// straight to its single line.
		/// </summary>
		public static IList<double> Calculate(IList<double> prices, int period) {
			if (prices == null) return null;

			List<double> linRegI = LinearRegressionIntercept.Calculate(prices, period);
			IList<double> linRegS = LinearRegressionSlope.Calculate(prices, period);

			return Function.Add(linRegI, linRegS);
		}
        #endregion


    }
}
