/*
 * Computes a bull-power histogram in one of three ways chosen by the parameters' Method,
 * optionally smoothed with a simple moving average, and colours each bar by its sign. The instance
 * Calculate passes the study cache to the static Calculate, which dispatches to ElderRay, Livshin
 * or Gimelfarb and then smooths. The result becomes the main line's data, and a per-bar alternate
 * colour list is rebuilt from it. A bar with any NaN input yields NaN, so gaps stay aligned with
 * the price series.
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
	public class BullPower : Study
	{
		public BullPower()
		{
			Parameters = new BearBullPowerParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Bull, 1, ThemeColor.Line1, PlotType.Histogram), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash)});
			// Index 0 is the histogram added just above, not the dashed zero line; it is drawn in
			// Line2 and, where the down colour applies, in Line6.
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Line2;
			Lines[0].DownColor = ThemeColor.Line6;
		}

		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = Calculate(cache, (BearBullPowerParameters)Parameters);
			// A null result leaves the data array null and the colour list untouched.
			if (Line.DataArray == null)
			{
				return;
			}
			// An empty or missing colour list is seeded here; the loop then overwrites existing
			// entries and appends past the end.
			if (Line.AltColors == null || Line.AltColors.Count == 0)
			{
				Line.AddAltColor(StudyLineModel.AltColorType.COLOR_UP);
			}
			for (int i = 0; i < Line.DataArray.Count; i++)
			{
				StudyLineModel.AltColorType colorType = StudyLineModel.AltColorType.COLOR_UP;
				// Only strictly negative values get COLOR_DOWN; zero and NaN compare false and
				// stay COLOR_UP.
				if (Line.DataArray[i] < 0)
				{
					colorType = StudyLineModel.AltColorType.COLOR_DOWN;
				}
				if (i < Line.AltColors.Count)
				{
					Line.AltColors[i] = colorType;
				}
				else
				{
					Line.AddAltColor(colorType);
				}
			}
		}

		public static IList<double> Calculate(StudyCache cache, BearBullPowerParameters parms)
		{
			IList<double> series;
			switch (parms.Method)
			{
				case BearBullPowerType.ElderRay:
				{
					series = CalculateElderRay(cache.HighSeries, cache.CloseSeries, parms.Period);
					break;
				}

				case BearBullPowerType.Livshin:
				{
					series = CalculateLivshin(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, parms.Period);
					break;
				}

				case BearBullPowerType.Gimelfarb:
				{
					series = CalculateGimelfarb(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, parms.Period);
					break;
				}

				default:
				{
					series = null;
					break;
				}
			}
			double smooth = parms.Smooth;
			// Smoothing happens only for a period above 1, so a smooth of 1 or less returns the
			// raw series.
			if (smooth > 1)
			{
				series = MovingAverage.CalculateMovingAverage(series, MovingAverageType.Simple, smooth, parms.GapFill);
			}
			return series;
		}

		/// <summary>
		/// Elder-ray bull power is each high minus the exponential average of close over period,
		/// e.g. high 52 against an average of 50 gives 2. The length is the shorter of the two
		/// series, and NaN in either operand gives NaN.
		/// </summary>
		private static IList<double> CalculateElderRay(IList<double> input, IList<double> closeSeries, int period)
		{
			if (input == null)
			{
				return null;
			}
			IList<double> average = MovingAverage.CalculateMovingAverage(closeSeries, MovingAverageType.Exponential, period, false);
			int count = Math.Min(input.Count, average.Count);
			List<double> result = new List<double>(count);
			for (int n = 0; n < count; n++)
			{
				double inValue = input[n];
				double avValue = average[n];
				if (!double.IsNaN(inValue) && !double.IsNaN(avValue))
				{
					result.Add(inValue - avValue);
				}
				else
				{
					result.Add(double.NaN);
				}
			}
			return result;
		}

		private static IList<double> CalculateLivshin(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, int period)
		{
			if (highs == null || lows == null || opens == null || closes == null)
			{
				return null;
			}
			int count = MathEx.Min(new int[]{highs.Count, lows.Count, opens.Count, closes.Count});
			List<double> result = new List<double>(count);
			for (int n = 0; n < count; n++)
			{
				double high = highs[n];
				double low = lows[n];
				double open = opens[n];
				double close = closes[n];
				double power;
				if (!double.IsNaN(high) && !double.IsNaN(low) && !double.IsNaN(open) && !double.IsNaN(close))
				{
					// Averages three distances: high above open, close above low, and the real
					// body on an up bar. Example: high 12, low 8, open 9, close 11 gives (3 + 3 +
					// 2) / 3 ≈ 2.67; with open 11 and close 9 the body term is 0.
					double bodyCorrectionTerm = close > open ? close - open : 0;
					power = ((high - open) + (close - low) + bodyCorrectionTerm) / 3;
				}
				else
				{
					power = double.NaN;
				}
				result.Add(power);
			}
			return result;
		}

		/// <summary>
		/// The first bar is always NaN because prevClose starts as NaN. After that each branch
		/// picks a range from the bar's direction, from where the previous close sits relative to
		/// the open, and, when open equals close, from which shadow is longer.
		/// </summary>
		private static IList<double> CalculateGimelfarb(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, int period)
		{
			if (highs == null || lows == null || opens == null || closes == null)
			{
				return null;
			}
			int count = MathEx.Min(new int[]{highs.Count, lows.Count, opens.Count, closes.Count});
			List<double> result = new List<double>(count);
			double prevClose = double.NaN;
			for (int n = 0; n < count; n++)
			{
				double high = highs[n];
				double low = lows[n];
				double open = opens[n];
				double close = closes[n];
				double power;
				if (!double.IsNaN(high) && !double.IsNaN(low) && !double.IsNaN(open) && !double.IsNaN(close) && !double.IsNaN(prevClose))
				{
					// Down-bar example: open 10, close 9, high 11, low 8 and previous close 9.5
					// below the open gives max(11 - 9.5, 9 - 8) = 1.5.
					if (close < open)
					{
						if (prevClose < open)
						{
							power = Math.Max(high - prevClose, close - low);
						}
						else
						{
							power = Math.Max(high - open, close - low);
						}
					}
					else if (close > open)
					{
						if (prevClose > open)
						{
							power = high - low;
						}
						else
						{
							power = Math.Max(open - prevClose, high - low);
						}
					}
					else if (((high - close) > (close - low)))
					{
						if (prevClose < open)
						{
							power = Math.Max(high - prevClose, close - low);
						}
						else
						{
							power = (high - open);
						}
					}
					else if (((high - close) < (close - low)))
					{
						if (prevClose > open)
						{
							power = (high - low);
						}
						else
						{
							power = Math.Max(open - prevClose, high - low);
						}
					}
					else
					{
						if (prevClose > open)
						{
							power = Math.Max(high - open, close - low);
						}
						else if (prevClose < open)
						{
							power = Math.Max(open - prevClose, high - low);
						}
						else
						{
							power = (high - low);
						}
					}
				}
				else
				{
					power = double.NaN;
				}
				result.Add(power);
				// A NaN close is not stored, so after a gap the next bar is compared with the last
				// valid close.
				if (!double.IsNaN(close))
				{
					prevClose = close;
				}
			}
			return result;
		}
	}
}
