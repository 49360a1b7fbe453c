/*
 * Overlays ten moving averages, each one averaging the line before it, starting from the chosen
 * price series, so later lines are smoother and lag further.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class RainbowBands : Study
	{
		public RainbowBands()
			: base()
		{
			// Create the parameter array
			Parameters = new RainbowParameters();

			Lines.AddRange(new StudyLine[] {
				new StudyLine(Studies.Properties.Resources.Avg1, 1.0, ThemeColor.RedThin, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg2, 1.0, ThemeColor.RedThin, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg3, 1.0, ThemeColor.Orange, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg4, 1.0, ThemeColor.Blue, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg5, 1.0, ThemeColor.GreenMedium, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg6, 1.0, ThemeColor.GreenMedium, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg7, 1.0, ThemeColor.GreenThin, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg8, 1.0, ThemeColor.Purple, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg9, 1.0, ThemeColor.Magenta, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg10, 1.0, ThemeColor.Magenta, PlotType.Line)
      });
		}

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			RainbowParameters param = (RainbowParameters)Parameters;

			IList<double> dataSeries = GetDataSeries(cache, param.Price);

			// A missing source clears every line, so none keeps data from an earlier calculation.
			if (dataSeries == null)
			{
				// Set all lines to null
				foreach (StudyLine line in Lines)
					line.DataArray = null;

				return;
			}

			double period = param.Period;
			MovingAverageType type = param.AverageType;
			int delay = param.Delay;
			bool gapfill = param.GapFill;

			// The chain follows the order of Lines. The first line averages the source and each
			// later one averages the previous result, all with the same type, period, delay and
			// gap fill. Adding or reordering lines changes the smoothing level each one shows.
			foreach (StudyLine line in Lines)
			{
				IList<double> result = MovingAverage.CalculateMovingAverage(dataSeries, type, period, delay, gapfill);
				line.DataArray = result;
				dataSeries = result;
			}
		}
	}
}
