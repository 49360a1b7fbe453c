/*
 * Computes two random walk index lines from the high, low and true range series. For each bar, the
 * high line is the largest value of how far the current high sits above earlier lows. The low line
 * is the largest value of how far earlier highs sit above the current low. Both are scaled by
 * average true range times the square root of the lookback distance. Bars with NaN input, and the
 * first period valid bars, give NaN on both lines.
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
	/// Random Walk Index, a price channel derived indicator.
	/// </summary>
	[DataContract]
	public class RandomWalkIndex:Study
	{
		/// <summary>
		/// Random Walk Index
		/// </summary>
		public RandomWalkIndex()
		{
			Parameters = new PeriodParameters(13);
			DefaultScale = AspenScale.AspenScaleDecimal2;

			Lines.AddRange(new[]
			{
				new StudyLine(Resources.High, 1, ThemeColor.StudyCandleLine0, PlotType.Line),
				new StudyLine(Resources.Low, 1, ThemeColor.StudyCandleLine3, PlotType.Line)
			});
		}

		/// <summary>
		/// The high line.
		/// </summary>
		public StudyLine HighLine
		{
			get { return Lines[0]; }
		}

		/// <summary>
		/// The low line.
		/// </summary>
		public StudyLine LowLine
		{
			get { return Lines[1]; }
		}

		/// <summary>
		/// Delay.
		/// </summary>
		public override int Delay
		{
			// Reports twice the period as the delay, which is 26 bars with the default period of
			// 13.
			get
			{
				PeriodParameters parms = (PeriodParameters) Parameters;
				return parms.Period*2;
			}
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			int period = ((PeriodParameters) Parameters).Period;
			IList<double> highData = cache.HighSeries;
			IList<double> lowData = cache.LowSeries;
			IList<double> atrData = AverageTrueRange.Calculate(cache.TrueRangeSeries, period);
			if (highData == null || lowData == null || atrData == null)
			{
				HighLine.DataArray = LowLine.DataArray = null;
				return;
			}

			// The loop runs only over bars present in all three series.
			int count = Math.Min(highData.Count, Math.Min(lowData.Count, atrData.Count));
			List<double> hiList = new List<double>(count);
			List<double> loList = new List<double>(count);

			int barCount = 0;
			for (int i = 0; i < count; i++)
			{
				double curHigh = highData[i];
				double curLow = lowData[i];
				double curAtr = atrData[i];

				double hi = double.NaN;
				double lo = double.NaN;

				if (!double.IsNaN(curHigh) && !double.IsNaN(curLow) && !double.IsNaN(curAtr))
				{
					// barCount counts only valid bars, so the first period of them give NaN. With
					// period 13, the fourteenth valid bar is the first with values.
					if (barCount++ >= period)
					{
						for (int j = 2; j <= period; j++)
						{
							// prevInd looks back j+1 bars. With i = 20 and period 13, the loop
							// visits bars 17 down to 6, and indexes below zero are skipped near
							// the start of the data.
							int prevInd = i - j - 1;
							if (prevInd < 0)
							{
								continue;
							}

							double prevHigh = highData[prevInd];
							double prevLow = lowData[prevInd];
							double sqt = Math.Sqrt(j);

							double rwiVal;
							if (!double.IsNaN(prevLow))
							{
								rwiVal = (curHigh - prevLow)/(curAtr*sqt);
								// hi and lo each keep the largest value found across all lookback
								// distances, and the first valid value seeds them.
								if (double.IsNaN(hi))
								{
									hi = rwiVal;
								}
								else
								{
									if (rwiVal > hi)
										hi = rwiVal;
								}
							}

							if (!double.IsNaN(prevHigh))
							{
								rwiVal = (prevHigh - curLow)/(curAtr*sqt);

								// An infinite low value, such as one from a zero ATR, is turned
								// into NaN before the comparison.
								if (double.IsInfinity(rwiVal))
									rwiVal = double.NaN;

								if (double.IsNaN(lo))
								{
									lo = rwiVal;
								}
								else
								{
									if (rwiVal > lo)
										lo = rwiVal;
								}
							}
						}
					}
				}

				hiList.Add(hi);
				loList.Add(lo);
			}

			HighLine.DataArray = hiList;
			LowLine.DataArray = loList;
		}
	}
}
