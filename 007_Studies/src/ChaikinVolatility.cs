/*
 * Measures Chaikin volatility by smoothing the high-low range with the configured moving average.
 * Each smoothed value is then compared with an earlier one as a percentage rate of change. A
 * missing high or low series clears the line.
 */
namespace SelreVel.Studies
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies.Properties;
	using SelreVel.Windows.Media;

	[DataContract]
	public class ChaikinVolatility : Study
	{
		public ChaikinVolatility()
		{
			Parameters = new ChaikinVolatilityParameters();
			DefaultScale = AspenScale.AspenScaleInteger;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Cvi, 1, ThemeColor.Line1, PlotType.Line), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash)});
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Line2;
			Lines[0].DownColor = ThemeColor.Line6;
		}

		public override void Calculate(StudyCache cache)
		{
			IList<double> high = cache.HighSeries;
			IList<double> low = cache.LowSeries;
			if (high == null || low == null)
			{
				Line.DataArray = null;
				return;
			}
			ChaikinVolatilityParameters parms = (ChaikinVolatilityParameters)Parameters;
			IList<double> average = MovingAverage.CalculateMovingAverage(Function.Subtract(high, low), parms.AverageType, parms.AveragePeriod, parms.GapFill);
			int count = average.Count;
			List<double> result = new List<double>(count);
			// gapPos walks forward through the averages and skips NaNs, so each comparison value
			// lies RateOfChangePeriod - 1 valid bars back. With period 10, the tenth valid average
			// is compared with the first.
			int gapPos = 0;
			int probeCount = parms.RateOfChangePeriod;
			int barCounter = 0;
			for (int n = 0; n < count; n++)
			{
				double s1 = average[n];
				double result1;
				if (!double.IsNaN(s1))
				{
					if (++barCounter >= probeCount)
					{
						double s2;
						do
						{
							s2 = average[gapPos++];
						}
						while (double.IsNaN(s2));
						if (s2 != 0)
						{
							// A current average of 12 against an earlier 10 gives 20. An earlier
							// value of 0 yields NaN.
							result1 = (s1 - s2) / s2 * 100;
						}
						else
						{
							result1 = double.NaN;
						}
					}
					else
					{
						result1 = double.NaN;
					}
				}
				else
				{
					result1 = double.NaN;
				}
				result.Add(result1);
			}
			Line.DataArray = result;
			Function.SetDisplayColor(Line, true);
		}
	}
}
