/*
 * Measures how far each bar's midpoint moves relative to its volume per unit of range, and plots
 * that series together with a moving average of it. The static Calculate walks highs, lows and
 * volumes together, comparing each complete bar's midpoint with the previous complete bar's
 * midpoint. The instance Calculate passes the parameters' Multiplier, then averages the result
 * with AverageType and AveragePeriod, using 0 for the delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Represents an Ease of Movement study
	/// </summary>
	[DataContract]
	public class EaseOfMovement : Study
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public EaseOfMovement()
		{
			Parameters = new EaseOfMovementParameters();

			DefaultScale = AspenScale.AspenScaleDecimal4;

			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Eom, 1, ThemeColor.DarkRed, PlotType.Line),
				new StudyLine(Resources.Avg, 1, ThemeColor.DarkBlue, PlotType.Line)
			});

			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.DarkRed;
			Lines[0].DownColor = ThemeColor.DarkRed;
		}

		/// <summary>
		/// Gets the moving average line StudyLine object
		/// </summary>
		[Browsable(false)]
		public StudyLine AverageLine
		{
			get { return Lines[1]; }
		}

		/// <summary>
		/// Calculates the Ease of Movement study, given a <see cref="StudyCache"/>
		/// </summary>
		public override void Calculate(StudyCache cache)
		{
			var parms = (EaseOfMovementParameters)Parameters;
			var result = Calculate(cache.HighSeries, cache.LowSeries, cache.VolumeSeries, parms.Multiplier);

			Line.DataArray = result;
			Function.SetDisplayColor(Line, true, 0);

			AverageLine.DataArray = MovingAverage.CalculateMovingAverage(result, parms.AverageType, parms.AveragePeriod, 0,
					parms.GapFill);
		}

		/// <summary>
		/// Calculates the Ease of Movement's results.
		/// </summary>
		public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> volumes, double multiplier)
		{
			if (highs == null || lows == null || volumes == null)
			{
				return null;
			}

			// Volumes are not part of count, so the volume series must be at least as long as the
			// shorter of highs and lows.
			var count = Math.Min(highs.Count, lows.Count);
			double lastDetrend = double.NaN;
			var returnData = new List<double>(count);

			for (int i = 0; i < count; i++)
			{
				double val;

				var high = highs[i];
				var low = lows[i];
				var volume = volumes[i];

				if (!double.IsNaN(high)
					&& !double.IsNaN(low)
					&& !double.IsNaN(volume))
				{
					var detrendDiff = high - low;
					var detrend = (high + low) / 2;

					// A bar with zero range gives NaN but still updates lastDetrend, and the first
					// complete bar gives NaN because it has no previous midpoint.
					if (!double.IsNaN(lastDetrend) && (detrendDiff != 0))
					{
						// Example with multiplier 1E-08: high 12, low 10 and volume 2E+08 give
						// boxRatio 2E+08 × 1E-08 / 2 = 1, so a midpoint of 11 after 10.5 gives
						// 0.5.
						var boxRatio = volume * multiplier / detrendDiff;

						val = (detrend - lastDetrend) / boxRatio;
					}
					else
					{
						val = double.NaN;
					}

					lastDetrend = detrend;
				}
				else
					val = double.NaN;

				returnData.Add(val);
			}

			return returnData;
		}
	}
}
