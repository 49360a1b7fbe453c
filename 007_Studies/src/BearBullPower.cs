/*
 * Defines the parameters and study for a bear-power histogram that uses one of three formulas,
 * chosen by BearBullPowerParameters.Method. BearPower.Calculate calls the static Calculate, which
 * dispatches on the method to CalculateElderRay, CalculateLivshin or CalculateGimelfarb. The
 * result is then smoothed with a simple moving average when Smooth is above 1. The parameters'
 * Delay follows the same pipeline, so the warm-up length matches the series produced. After
 * computing, the study fills a per-point alternate-colour list so that negative values draw in the
 * down colour.
 */
using SelreVel;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Windows;
using SelreVel.Studies;

namespace SelreVel.Studies
{
	/// <summary>
	/// Class containing parameters for a Bear Bull Power study.
	/// </summary>
	[DataContract]
	public class BearBullPowerParameters : StudyParameters
	{
		private BearBullPowerType method;
		private int period = 13;
		private double smooth = 1;

		[DataMember]
		public BearBullPowerType Method
		{
			get { return this.method; }
			set { this.method = value; }
		}

		[DataMember]
		public int Period
		{
			get { return this.period; }
			set { this.period = value; }
		}

		[DataMember]
		public double Smooth
		{
			get { return this.smooth; }
			// Values of zero or below are ignored and the previous smoothing stays. The default of
			// 1 means no smoothing.
			set { if (value > 0) this.smooth = value; }
		}

		public override int Delay
		{
			get
			{
				int delay;
				// Only the Elder Ray path runs an exponential average over Period, so only it gets
				// that delay; the other formulas use one bar.
				if (this.method == BearBullPowerType.ElderRay)
				{
					delay = MovingAverage.CalculateDelay(MovingAverageType.Exponential, this.period);
				}
				else
				{
					delay = 1;
				}
				// Matches Calculate, which applies the simple average only when Smooth exceeds 1.
				// For example, Livshin with Smooth 3 gives 1 plus the delay MovingAverage reports
				// for a simple period of 3.
				if (this.smooth > 1)
				{
					delay += MovingAverage.CalculateDelay(MovingAverageType.Simple, this.smooth);
				}
				return delay;
			}
		}

		public override string GetParamValueLabel()
		{
			return String.Format("{0},{1}", this.Period.ToString(), this.Smooth.ToString());
		}
	}

	/// <summary>
	/// Class representing Bear Power study.
	/// </summary>
	[DataContract]
	public class BearPower : Study
	{
		public BearPower()
		{
			this.Parameters = new BearBullPowerParameters();
			this.DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.Bear, 1, ThemeColor.Typ1Color15, PlotType.Histogram),
				new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.Typ1Color10, DashStyles.Dash)
			});

			this.Lines[0].UseDownColor = true;
			this.Lines[0].Color = ThemeColor.Typ1Color08;
			this.Lines[0].DownColor = ThemeColor.Typ1Color12;
		}

		public override void Calculate(StudyCache cache)
		{
			this.Line.DataArray = Calculate(cache, (BearBullPowerParameters)this.Parameters);
			if (this.Line.DataArray == null) return;
			// When the list is missing or empty, it gets one entry so the loop below can index
			// into it. The loop then overwrites the entry at each index and appends any that are
			// missing. Entries past the data count are left as they are.
			if (this.Line.AltColors == null || this.Line.AltColors.Count == 0)
				this.Line.AddAltColor(StudyLineModel.AltColorType.COLOR_UP);
			for (int i = 0; i < this.Line.DataArray.Count; i++)
			{
				StudyLineModel.AltColorType altColor = StudyLineModel.AltColorType.COLOR_UP;
				// Negative values draw in the down colour. Zero and NaN count as up, since NaN < 0
				// is false.
				if (this.Line.DataArray[i] < 0d)
				{
					altColor = StudyLineModel.AltColorType.COLOR_DOWN;
				}
				if (i < this.Line.AltColors.Count)
				{
					this.Line.AltColors[i] = altColor;
				}
				else
				{
					this.Line.AddAltColor(altColor);
				}
			}
		}

        public static System.Collections.Generic.IList<double> Calculate(StudyCache cache, BearBullPowerParameters parms)
		{
            System.Collections.Generic.IList<double> output;
			switch (parms.Method)
			{
				case BearBullPowerType.ElderRay:
					output = CalculateElderRay(cache.LowSeries, cache.CloseSeries, parms.Period);
					break;
				case BearBullPowerType.Livshin:
					output = CalculateLivshin(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, parms.Period);
					break;
				case BearBullPowerType.Gimelfarb:
					output = CalculateGimelfarb(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, parms.Period);
					break;
				// An unknown method yields null, and the study's Calculate then stops before
				// touching colours.
				default:
					output = null;
					break;
			}

			double smooth = parms.Smooth;
			// Smoothing runs on whatever the formula returned, with GapFill passed through to the
			// moving average.
			if (smooth > 1)
			{
				output = MovingAverage.CalculateMovingAverage(output, MovingAverageType.Simple, smooth, parms.GapFill);
			}
			return output;
		}

        /// <summary>
        /// Elder Ray bear power is the low minus an exponential average of closes over the period.
        /// For example, a low of 48 against an average of 50 gives -2. Only the low series is
        /// null-checked before the average is taken.
        /// </summary>
        private static System.Collections.Generic.IList<double> CalculateElderRay(System.Collections.Generic.IList<double> input, System.Collections.Generic.IList<double> closeSeries, int period)
		{
			if (input == null) return null;
            System.Collections.Generic.IList<double> exponentialOutput = MovingAverage.CalculateMovingAverage(closeSeries, MovingAverageType.Exponential, period, false);
			// Output length is the shorter of the low series and the average. A NaN in either
			// input gives NaN at that index.
			int minLen = Math.Min(input.Count, exponentialOutput.Count);
			System.Collections.Generic.List<double> outputSeries = new System.Collections.Generic.List<double>(minLen);
			for (int i = 0; i < minLen; i++)
			{
				double low = input[i];
				double expValue = exponentialOutput[i];
				if (!Double.IsNaN(low) && !Double.IsNaN(expValue))
				{
					outputSeries.Add(low - expValue);
				}
				else
				{
					outputSeries.Add(Double.NaN);
				}
			}
			return outputSeries;
		}

        private static System.Collections.Generic.IList<double> CalculateLivshin(
            System.Collections.Generic.IList<double> highs,
            System.Collections.Generic.IList<double> lows,
            System.Collections.Generic.IList<double> opens,
            System.Collections.Generic.IList<double> closes, int period)
		{
			if (highs == null || lows == null || opens == null || closes == null) return null;
			int minLen = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count);
			System.Collections.Generic.List<double> outputSeries = new System.Collections.Generic.List<double>(minLen);
			for (int i = 0; i < minLen; i++)
			{
				double high = highs[i];
				double low = lows[i];
				double open = opens[i];
				double close = closes[i];
				if (!(Double.IsNaN(high) || Double.IsNaN(low) || Double.IsNaN(open) || Double.IsNaN(close)))
				{
					// The extra term counts the candle body only on down bars, where open exceeds
					// close.
					double filter = open > close ? open - close : 0;
					// This is the average of three pressure terms. For example, open 10, high 12,
					// low 9, close 11 gives a filter of 0 and ((10-9)+(12-11)+0)/3 ≈ 0.667.
					outputSeries.Add(((open - low) + (high - close) + filter) / 3);
				}
				else
				{
					outputSeries.Add(Double.NaN);
				}
			}
			return outputSeries;
		}

        private static System.Collections.Generic.IList<double> CalculateGimelfarb(
            System.Collections.Generic.IList<double> highs,
            System.Collections.Generic.IList<double> lows,
            System.Collections.Generic.IList<double> opens,
			System.Collections.Generic.IList<double> closes, int period)
		{
			if (highs == null || lows == null || opens == null || closes == null) return null;
			int minLen = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count);
			System.Collections.Generic.List<double> outputSeries = new System.Collections.Generic.List<double>(minLen);
			// Starting with NaN makes the first bar NaN, because every formula below depends on
			// the previous close.
			double prevClose = Double.NaN;
			for (int i = 0; i < minLen; i++)
			{
				double high = highs[i];
				double low = lows[i];
				double open = opens[i];
				double close = closes[i];
				double item;
				if (!Double.IsNaN(high) && !Double.IsNaN(low) && !Double.IsNaN(open) && !Double.IsNaN(close) && !Double.IsNaN(prevClose))
				{
					// The branches split first on the bar's direction: down, up, or open equal to
					// close. They then split on whether the previous close sat above the open. The
					// equal case also splits on which side of the close has the longer wick.
					if (close < open)
					{
						if (prevClose > open)
						{
							item = Math.Max(prevClose - open, high - low);
						}
						else
						{
							item = high - low;
						}
					}
					else
					{
						if (close > open)
						{
							if (prevClose > open)
							{
								item = Math.Max(prevClose - low, high - close);
							}
							else
							{
								item = Math.Max(open - low, high - close);
							}
						}
						else
						{
							if (high - close > close - low)
							{
								if (prevClose > open)
								{
									item = Math.Max(close - open, high - low);
								}
								else
								{
									item = high - low;
								}
							}
							else if (high - close < close - low)
							{
								if (prevClose > open)
								{
									item = Math.Max(close - low, high - close);
								}
								else
								{
									item = open - low;
								}
							}
							else
							{
								if (prevClose > open)
								{
									item = Math.Max(prevClose - open, high - low);
								}
								else
								{
									if (prevClose < open)
									{
										item = Math.Max(open - low, high - close);
									}
									else
									{
										item = high - low;
									}
								}
							}
						}
					}
				}
				else
				{
					item = Double.NaN;
				}
				outputSeries.Add(item);
				// A NaN close does not reset prevClose, so the last valid close carries across
				// gaps. The bar after a gap still gets a value if its own prices are valid.
				if (!Double.IsNaN(close)) prevClose = close;
			}
			return outputSeries;
		}
	}
}
