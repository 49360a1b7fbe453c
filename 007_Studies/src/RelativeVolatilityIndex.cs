/*
 * Computes a relative volatility index from highs and lows. Each series' standard deviation over
 * StdDevPeriod goes into an up list or a down list, depending on whether that price rose or fell
 * from its previous valid value. The lists are smoothed by the chosen moving average, and the up
 * share of each pair becomes a 0 to 100 reading. The result is the mean of the high-based and
 * low-based readings. The overload that takes parameters swaps them in first, so one instance can
 * compute with other settings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Volatility Index.
	/// </summary>
	[DataContract]
	public class RelativeVolatilityIndex : Study
	{
		/// <summary>
		/// Relative Volatility Index
		/// </summary>
		public RelativeVolatilityIndex()
		{
			Parameters = new RelativeVolatilityIndexParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Rvi, 1, ThemeColor.StudyCandleLine0, PlotType.Line),
				new HorizontalLine(Resources.UpperLimit, 80, ThemeColor.StudyGridLine, DashStyles.Dash),
				new HorizontalLine(Resources.LowerLimit, 20, ThemeColor.StudyGridLine, DashStyles.Dash)
			});
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, (RelativeVolatilityIndexParameters) Parameters);
		}

		/// <summary>
		/// Calculate overloand for use by PluginFunctions so that a new RelativeVolatilityIndex study doesn't have to be created to calculate the RVI
		/// with caluclation parameters that are different than those set in the parameters for the RelativeVolatilityIndex study.
		/// </summary>
		/// <param name="cache"></param>
		/// <param name="par"></param>
		public void Calculate(StudyCache cache, StudyParameters par)
		{
			// Parameters is replaced for good, and Calculate(cache) casts it to
			// RelativeVolatilityIndexParameters, so par must be of that type or derive from it.
			Parameters = par;
			Calculate(cache);
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="highs">The highs.</param>
		/// <param name="lows">The lows.</param>
		/// <param name="parms">The parms.</param>
		/// <returns></returns>
		private List<double> Calculate(IList<double> highs, IList<double> lows, RelativeVolatilityIndexParameters parms)
		{
			// Missing highs or lows give a null result, which Calculate(cache) writes to the line.
			if (highs == null || lows == null)
			{
				return null;
			}

			int count = System.Math.Min(highs.Count, lows.Count);
			
			List<double> raTop = new List<double>(count);
			List<double> raBottom = new List<double>(count);
			List<double> rvu = new List<double>(count);
			List<double> rvd = new List<double>(count);
			List<double> rvu2 = new List<double>(count);

			IList<double> stdDevHighs = StandardDeviation.Calculate(highs, parms.StdDevPeriod, 0, false);
			IList<double> stdDevLows = StandardDeviation.Calculate(lows, parms.StdDevPeriod, 0, false);

			double lastHigh = double.NaN;
			double lastLow = double.NaN;

			for (int i = 0; i < count; i++)
			{
				double high = highs[i];
				double low = lows[i];

				if (!double.IsNaN(high))
				{
					// The first bar has nothing to compare with and gets NaN. Later bars compare
					// with the last valid high. If no valid high exists yet, both comparisons with
					// NaN are false and both lists get 0.
					if (i > 0)
					{
						if (high > lastHigh)
						{
							raTop.Add(stdDevHighs[i]);
							raBottom.Add(0);
						}
						else if (high < lastHigh)
						{
							raBottom.Add(stdDevHighs[i]);
							raTop.Add(0);
						}
						else
						{
							raTop.Add(0);
							raBottom.Add(0);
						}
					}
					else
					{
						raTop.Add(double.NaN);
						raBottom.Add(double.NaN);
					}
					// lastHigh changes only on valid highs, so NaN bars are skipped over; lastLow
					// below follows the same rule.
					lastHigh = high;
				}
				else
				{
					raTop.Add(double.NaN);
					raBottom.Add(double.NaN);
				}

				if (!double.IsNaN(low))
				{
					if (i > 0)
					{
						if (low > lastLow)
						{
							rvu.Add(stdDevLows[i]);
							rvd.Add(0);
						}
						else if (low < lastLow)
						{
							rvd.Add(stdDevLows[i]);
							rvu.Add(0);
						}
						else
						{
							rvu.Add(0);
							rvd.Add(0);
						}
					}
					else
					{
						rvu.Add(double.NaN);
						rvd.Add(double.NaN);
					}
					lastLow = low;
				}
				else
				{
					rvu.Add(double.NaN);
					rvd.Add(double.NaN);
				}
			}

			MovingAverageType ma = parms.AverageType;
			double avgLen = parms.AveragePeriod;
			int moveDelay = parms.Delay;
			bool gapFill = parms.GapFill;

			IList<double> up = MovingAverage.CalculateMovingAverage(raTop, ma, avgLen, moveDelay, gapFill);
			IList<double> down = MovingAverage.CalculateMovingAverage(raBottom, ma, avgLen, moveDelay, gapFill);
			IList<double> up2 = MovingAverage.CalculateMovingAverage(rvu, ma, avgLen, moveDelay, gapFill);
			IList<double> down2 = MovingAverage.CalculateMovingAverage(rvd, ma, avgLen, moveDelay, gapFill);

			for (int i = 0; i < count; i++)
			{
				// Each pair gives the up share in percent. Up 3 and down 1 give 75, up2 1 and
				// down2 1 give 50, and the stored value is 62.5. NaN in any input carries through
				// to the result.
				double r1 = (up[i] / (up[i] + down[i])) * 100;
				double r2 = (up2[i] / (up2[i] + down2[i])) * 100;
				double rir = (r1 + r2) / 2;
				rvu2.Add(rir);
			}

			return rvu2;
		}
	}
}
