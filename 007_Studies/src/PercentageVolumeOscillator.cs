/*
 * Measures how far one moving average of volume sits from a second one, as a percentage of the
 * second, plotted with a dashed zero line.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class PercentageVolumeOscillator : Study
	{
		public PercentageVolumeOscillator()
		{
			Parameters = new PercentageVolumeOscillatorParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[] {
				new StudyLine(Studies.Properties.Resources.Pvo, 1, ThemeColor.ApenDarkRed, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.BlueViolet, DashStyles.Dash)
			});
		}
		
		public override void Calculate(StudyCache cache)
		{
			IList<double> volumes = cache.VolumeSeries;
			if (volumes == null)
			{
				Line.DataArray = null;
				return;
			}
			PercentageVolumeOscillatorParameters p = (PercentageVolumeOscillatorParameters)Parameters;
			int delay = p.Delay;
			// Both averages use the larger of the two delays from the parameters, so their lead-in
			// matches.
			IList<double> ma1 = MovingAverage.CalculateMovingAverage(volumes, p.AverageType1,
				p.Period1, delay, p.GapFill),
				ma2 = MovingAverage.CalculateMovingAverage(volumes, p.AverageType2,
				p.Period2, delay, p.GapFill);
			int count = Math.Min(ma1.Count, ma2.Count);
			List<double> result = new List<double>(count);
			for (int i = 0; i < count; i++)
			{
				double value1 = ma1[i], value2 = ma2[i];
				// Example: averages 110 and 100 give (110 - 100) / 100 * 100 = 10; a NaN or a zero
				// second average yields NaN instead.
				if (!double.IsNaN(value1) && !double.IsNaN(value2) && value2 != 0)
				{
					result.Add((value1 - value2) / value2 * 100);
				}
				else
				{
					result.Add(double.NaN);
				}
			}
			Line.DataArray = result;
		}
	}
}
