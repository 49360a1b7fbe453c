/*
 * Computes the commodity channel index of the cache's average series. It takes a simple moving
 * average over the period, the mean absolute deviation around that average, and their scaled
 * difference. Dashed lines mark 0, 100 and -100.
 */
namespace SelreVel.Studies
{
	using System.Collections.Generic;

	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;

	using SelreVel.Studies;
	using SelreVel.Windows.Media;

	[DataContract]
	public class CommodityChannelIndex : Study
	{
		public CommodityChannelIndex()
		{
			Parameters = new PeriodParameters(20);
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Cci, 1, ThemeColor.Line1, PlotType.Line), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash), new HorizontalLine(SelreVel.Studies.Properties.Resources.Top, 100, ThemeColor.Line8, DashStyles.Dash), new HorizontalLine(SelreVel.Studies.Properties.Resources.Btm, -100, ThemeColor.Line8, DashStyles.Dash), });
		}

		public override int Delay
		{
			get
			{
				return MovingAverage.CalculateDelay(MovingAverageType.Simple, ((PeriodParameters)Parameters).Period);
			}
		}

		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = Calculate(cache.AverageSeries, ((PeriodParameters)Parameters).Period, Delay);
		}

		public static IList<double> Calculate(IList<double> input, int period, int delay)
		{
			if (input == null)
			{
				return null;
			}
			int count = input.Count;
			List<double> result = new List<double>(count);
			List<double> mdList = new List<double>(count);
			IList<double> maList = MovingAverage.CalculateMovingAverage(input, MovingAverageType.Simple, period, delay, false);
			double value, ma, mean, deviation, cci;
			for (int n = 0; n < count; n++)
			{
				ma = maList[n];
				if (!double.IsNaN(ma))
				{
					// Walks back from bar n, collecting period non-NaN values and summing their
					// distance from the current bar's average. NaN bars are skipped without
					// counting toward the period.
					deviation = 0;
					int bars = period;
					int k = n;
					while (bars > 0 && k >= 0)
					{
						value = input[k--];
						if (!double.IsNaN(value))
						{
							mean = value - ma;
							if (mean > 0)
							{
								deviation += mean;
							}
							else
							{
								deviation -= mean;
							}
							bars--;
						}
					}
					// If fewer than period valid values exist before the start, the deviation is
					// NaN.
					if (bars == 0)
					{
						mean = deviation / period;
					}
					else
					{
						mean = double.NaN;
					}
				}
				else
				{
					mean = double.NaN;
				}
				mdList.Add(mean);
			}
			for (int n = 0; n < count; n++)
			{
				mean = mdList[n];
				if (!double.IsNaN(mean))
				{
					if (mean == 0)
					{
						// A zero deviation gives 0 instead of dividing by zero.
						cci = 0;
					}
					else
					{
						value = input[n];
						ma = maList[n];
						// Example: value 105, average 100 and mean deviation 2 give 5 / 0.03 ≈
						// 166.7.
						cci = (value - ma) / (0.015 * mean);
					}
				}
				else
				{
					cci = double.NaN;
				}
				result.Add(cci);
			}
			return result;
		}
	}
}
