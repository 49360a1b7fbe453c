/*
 * Computes a momentum index like a relative strength index, but with a per-bar lookback that
 * shrinks as volatility rises above its average. The lookback val2 is DmiPeriod divided by the
 * ratio of the input's standard deviation to a moving average of that deviation. Up and down moves
 * between consecutive valid inputs are summed over that window and turned into 100 - 100/(1 +
 * up/down), drawn with dashed guides at 70 and 30.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Represents a DynamicMomentumIndex
	/// </summary>
	[DataContract]
	public class DynamicMomentumIndex : Study
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DynamicMomentumIndex()
		{
			Parameters = new DynamicMomentumIndexParameters();

			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Dmi, 1, ThemeColor.DarkRed, PlotType.Line),
				new HorizontalLine(Resources.UpperLimit, 70, ThemeColor.DarkGray, DashStyles.Dash),
				new HorizontalLine(Resources.LowerLimit, 30, ThemeColor.DarkGray, DashStyles.Dash)
			});
		}

		/// <summary>
		/// Calculates the Dynamic Momentum Index, given a <see cref="StudyCache"/>
		/// </summary>
		/// <param name="cache">
		/// The <see cref="StudyCache"/> object that provides each <see cref="DataSeries"/>
		/// the helps calculate the values used by this <see cref="Study"/>
		/// </param>
		public override void Calculate(StudyCache cache)
		{
			var parms = (DynamicMomentumIndexParameters)Parameters;
			Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms);
		}

		/// <summary>
		/// Performs the Dynamic Momentum index calculations
		/// </summary>
		public static IList<double> Calculate(IList<double> input, DynamicMomentumIndexParameters parms)
		{
			if (input == null)
			{
				return null;
			}

			var stdDev = StandardDeviation.Calculate(input, parms.StdDevPeriod, 0, true);
			var ma = MovingAverage.CalculateMovingAverage(stdDev, parms.AverageType, parms.AveragePeriod, parms.GapFill);
			var val2 = Function.Divide((double)parms.DmiPeriod, Function.Divide(stdDev, ma));

			// The output length follows val2, and input is read at the same positions, so input
			// must be at least that long.
			var count = val2.Count;


			var values = new List<double>(count);
			var ups = new List<double>(count);
			var dns = new List<double>(count);
			var upAvgs = new List<double>(count);
			var dnAvgs = new List<double>(count);

			double y1, upSum, dnSum, ratio;
			double last = double.NaN;
			int i, skipped;

			var range = (double)parms.DmiPeriod;

			for (int day = 0; day < count; day++)
			{
				y1 = input[day];
				if (double.IsNaN(y1))
				{
					ups.Add(double.NaN);
					dns.Add(double.NaN);
				}
				else
				{
					// On the first valid input last is NaN, so both comparisons are false and that
					// bar records no up or down move.
					if (y1 > last)
					{
						ups.Add(y1 - last);
						dns.Add(0);
					}
					else if (last > y1)
					{
						ups.Add(0);
						dns.Add(last - y1);
					}
					else
					{
						ups.Add(0);
						dns.Add(0);
					}

					last = y1;
				}
			}

			for (int day = 0; day < count; day++)
			{
				upSum = 0;
				dnSum = 0;
				skipped = 0;
				if (double.IsNaN(ups[day]) || double.IsNaN(dns[day]))
				{
					values.Add(double.NaN);
				}
				else
				{
					// Walks back from day to day minus val2 inclusive, widening the window by one
					// for each NaN bar it meets. With DmiPeriod 14 and a deviation twice its
					// average, val2 is 7 and 8 bars are summed; a NaN val2 sums nothing.
					for (i = day; i >= 0 && i >= (day - (val2[day] + skipped)); i--)
					{
						if (double.IsNaN(ups[i]) || double.IsNaN(dns[i]))
						{
							skipped += 1;
						}
						else
						{
							upSum += ups[i];
							dnSum += dns[i];
						}
					}

					upAvgs.Add(upSum / range);
					dnAvgs.Add(dnSum / range);
					// Dividing both sums by range cancels out, so ratio is upSum/dnSum: no down
					// moves gives 100, and no moves at all gives NaN.
					ratio = upSum / range / (dnSum / range);
					values.Add(100 - (100 / (1 + ratio)));
				}
			}

			return values;
		}
	}
}
