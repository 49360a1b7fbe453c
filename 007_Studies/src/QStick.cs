/*
 * Plots a moving average of close minus open as a histogram around a dashed zero line, with
 * separate up and down colours. The average type and period come from the parameters, and a
 * missing input series clears the line.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

using SelreVel.Core.API.Price;
using SelreVel.Windows;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <seealso cref="http://www.wisestocktrader.com/indicators/303338-qstick-of-japanese-candlestick-indicator"/>
	[DataContract]
	public class QStick : Study
	{
		public QStick()
			: base()
		{
			// Create parameters array
			Parameters = new QStickParameters();

			DefaultScale = AspenScale.AspenScaleDecimal4;

			Lines.AddRange(new StudyLine[] { 
        new StudyLine(Studies.Properties.Resources.QS, 1.0, ThemeColor.Blue, PlotType.Histogram),
        new HorizontalLine(Studies.Properties.Resources.Zero, 0.0, ThemeColor.Gray, DashStyles.Dash),
      });

			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.GreenMedium;
			Lines[0].DownColor = ThemeColor.RedThin;
		}

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			IList<double> closeSeries = cache.CloseSeries;
			IList<double> openSeries = cache.OpenSeries;

			// Without both open and close series there is nothing to subtract, so the line is
			// cleared rather than left showing older data.
			if (closeSeries == null || openSeries == null)
			{
				Line.DataArray = null;
				return;
			}
			QStickParameters param = (QStickParameters)Parameters;

			// Calculate the MA using differences in open and close prices
			Line.DataArray = 
        MovingAverage.CalculateMovingAverage(
          Function.Subtract(closeSeries, openSeries),
          param.AverageType, param.Period, param.Delay, param.GapFill);

			// No data - exit
			if (Line.DataArray == null)
				return;

			Function.SetDisplayColor(Line, true);
		}
	}
}
