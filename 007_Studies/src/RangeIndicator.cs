/*
 * Computes the range indicator. Each bar's true range is divided by the rise in close since the
 * last valid close. The resulting series goes through a stochastic over RangePeriod and is then
 * smoothed by the configured moving average.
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
	/// Range Indicator.
	/// </summary>
	[DataContract]
	public class RangeIndicator:Study
	{
		/// <summary>
		/// Range Indicator
		/// </summary>
		public RangeIndicator()
		{
			Parameters = new RangeParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.Add(new StudyLine(Resources.RI, 1, ThemeColor.StudyCandleLine0, PlotType.Line));
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			IList<double> trueRange = cache.TrueRangeSeries;
			IList<double> allCloses = cache.CloseSeries;
			if (trueRange == null || allCloses == null)
			{
				Line.DataArray = null;
				return;
			}

			int count = Math.Min(trueRange.Count, allCloses.Count);
			List<double> rangePercentageData = new List<double>(count);

			// lastClose changes only on bars where both values are valid, so a NaN bar is bridged
			// and the next valid bar compares with the close before it.
			double lastClose = double.NaN;
			for (int i = 0; i < count; i++)
			{
				double range = trueRange[i];
				double close = allCloses[i];

				double value;
				if (!double.IsNaN(range) && !double.IsNaN(close))
				{
					if (!double.IsNaN(lastClose))
					{
						// On a rise the ratio is used, so range 2 over a close up 0.5 gives 4. On
						// a flat or falling close the raw range is kept.
						if (close > lastClose)
						{
							value = range / (close - lastClose);
						}
						else
						{
							value = range;
						}
					}
					else
					{
						value = double.NaN;
					}
						
					lastClose = close;
				}
				else
				{
					value = double.NaN;
				}
				rangePercentageData.Add(value);
			}

			RangeParameters parms = (RangeParameters) Parameters;

			// The same list is passed as all three inputs of the stochastic.
			IList<double> srvp = ModifiedStochastic.CalculateStochastic(rangePercentageData, rangePercentageData, rangePercentageData, parms.RangePeriod);

			Line.DataArray = MovingAverage.CalculateMovingAverage(srvp, parms.AverageType, parms.AveragePeriod, parms.Delay, parms.GapFill);
		}
	}
}
