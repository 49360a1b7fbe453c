/*
 * Computes Chaikin money flow as a histogram. For each bar, money-flow volume is summed over the
 * period and divided by the volume summed over the same window, and the line is coloured by sign.
 */
namespace SelreVel.Studies
{

	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies.Properties;
	using SelreVel.Windows.Media;

	[DataContract]
	public class ChaikinMoneyFlow : Study
	{
		public ChaikinMoneyFlow()
		{
			Parameters = new PeriodParameters(21);
			DefaultScale = AspenScale.AspenScaleDecimal4;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Cmf, 1, ThemeColor.Line1, PlotType.Histogram), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash)});
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Line2;
			Lines[0].DownColor = ThemeColor.Line6;
		}

		public override void Calculate(StudyCache cache)
		{
			IList<double> high = cache.HighSeries;
			IList<double> low = cache.LowSeries;
			IList<double> open = cache.OpenSeries;
			IList<double> close = cache.CloseSeries;
			IList<double> volume = cache.VolumeSeries;
			if (volume == null || high == null || low == null || open == null || close == null)
			{
				Line.DataArray = null;
				return;
			}
			int period = ((PeriodParameters)Parameters).Period;
			int count = MathEx.Min(new int[]{high.Count, low.Count, open.Count, close.Count, volume.Count});
			List<double> result = new List<double>(count);
			Summation sumADV = new Summation(period);
			Summation sumVol = new Summation(period);
			for (int n = 0; n < count; n++)
			{
				double h = high[n];
				double l = low[n];
				double o = open[n];
				double c = close[n];
				double v = volume[n];
				double adv;
				// A bar with a NaN input adds nothing to either sum, so each window spans only
				// complete bars, and that bar itself shows NaN.
				if (!double.IsNaN(h) && !double.IsNaN(l) && !double.IsNaN(o) && !double.IsNaN(c) && !double.IsNaN(v))
				{
					double range = h - l;
					// This is close location times volume: high 10, low 6, close 9 and volume 100
					// give ((3 - 1) / 4) * 100 = 50. A zero range contributes 0 instead of
					// dividing by zero.
					double adValue = (range != 0 ? (((c - l) - (h - c)) / range * v) : 0);
					sumADV.Add(adValue);
					sumVol.Add(v);
					// The output stays NaN until the summation reports a value.
					if (sumADV.HasValue)
					{
						adv = sumADV.Value / sumVol.Value;
					}
					else
					{
						adv = double.NaN;
					}
				}
				else
				{
					adv = double.NaN;
				}
				result.Add(adv);
			}
			Line.DataArray = result;
			Function.SetDisplayColor(Line, true);
		}
	}
}
