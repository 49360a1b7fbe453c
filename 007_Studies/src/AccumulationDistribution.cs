/*
 * Builds a running accumulation/distribution total from high, low, open, close and volume. Each
 * valid bar adds ((close - low) - (high - close)) / (high - low) * volume to the total. Any null
 * input gives null, and the output length is the shortest input's count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Util;

namespace SelreVel.Studies
{
	[DataContract]
	public class AccumulationDistribution : Study
	{
		public AccumulationDistribution() : base()
		{
			this.DefaultScale = AspenScale.AspenScaleInteger;

			this.Lines.Add(new StudyLine(Studies.Properties.Resources.AD, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.Line));
		}

		public override void Calculate(StudyCache cache)
		{
			this.Line.DataArray = AccumulationDistribution.Calculate(
				cache.HighSeries,
				cache.LowSeries,
				cache.OpenSeries,
				cache.CloseSeries,
				cache.VolumeSeries);
		}

		public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, IList<double> volumes)
		{
			if (highs == null || lows == null || opens == null || closes == null || volumes == null)
			{
				return null;
			}

			var count = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count, volumes.Count);

			var result = new List<double>(count);

			var tempAccumulation = 0.0;
			for (var i = 0; i < count; i++)
			{
				var candleClose = closes[i];
				var candleOpen = opens[i];
				var candleHigh = highs[i];
				var candleLow = lows[i];
				var currentVolume = volumes[i];
				// A bar with any NaN field outputs NaN but keeps the running total, so the next
				// valid bar continues from the last sum.
				if (!double.IsNaN(candleHigh) && !double.IsNaN(candleLow) && !double.IsNaN(candleOpen) && !double.IsNaN(candleClose) && !double.IsNaN(currentVolume))
				{
					var diff = candleHigh - candleLow;
					// A bar whose high equals its low adds nothing, which avoids a division by
					// zero, but it still outputs the current total.
					if (diff != 0)
					{
						// Example: high 10, low 8, close 9.5 and volume 100 give (1.5 - 0.5) / 2 *
						// 100 = 50 added.
						tempAccumulation += ((candleClose - candleLow) - (candleHigh - candleClose)) / diff * currentVolume;
					}

					result.Add(tempAccumulation);
				}
				else
				{
					result.Add(Double.NaN);
				}
			}

			return result;
		}
	}
}
