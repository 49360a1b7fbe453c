/*
 * Computes Williams %R, which places each close within the highest-high to lowest-low range over
 * the period. The scale runs from -100 at the low to 0 at the high, with dashed guide lines at -20
 * and -80. The instance Calculate feeds the cache's high, low and close series and the period to
 * the static Calculate. The two-argument overload first stores new parameters, which lets the
 * signal study reuse an instance.
 */
using System.Collections.Generic;
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Williams % Range (%R) oscillator.
	/// </summary>
	[DataContract]
	public class WilliamsPercentRange : Study
	{
		public WilliamsPercentRange()
		{
			Parameters = new PeriodParameters(14);
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]{
				new StudyLine(Studies.Properties.Resources.PercR, 1, ThemeColor.Accent4, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.UpperLimit, -20, ThemeColor.BaseMedium, DashStyles.Dash),
				new HorizontalLine(Studies.Properties.Resources.LowerLimit, -80, ThemeColor.BaseMedium, DashStyles.Dash)});
		}

		public override void Calculate(StudyCache cache)
		{
            Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries, ((PeriodParameters)Parameters).Period);
        }

        /// <summary>
        /// Calculate with given parameters
        /// </summary>
        /// <param name="cache">Data</param>
        /// <param name="par">Parameters</param>
        public void Calculate(StudyCache cache, StudyParameters par)
        {
            // The passed parameters replace this instance's own and persist after the call; the
            // instance Calculate casts them to PeriodParameters.
            Parameters = par;
            Calculate(cache);
        }

		/// <summary>
		/// Williams Percent Range (%R) calculation.
		/// </summary>
		/// <param name="highs">High</param>
		/// <param name="lows">Low</param>
		/// <param name="closes">Close</param>
		/// <param name="period">Period</param>
		public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> closes, int period)
	    {
	        // Any missing series makes the whole result null.
	        if (highs == null || lows == null || closes == null)
	        {
	            return null;
	        }
			// The result length is the shortest of the three series.
			int inputLength = MathEx.Min(new int[] { highs.Count, lows.Count, closes.Count });
			var result = new List<double>(inputLength);
		    for (int i = 0; i < inputLength; i++)
				{
			    double close = closes[i];
			    // MathEx.FindMax and FindMin give the highest high and lowest low for index i and
			    // the period; a NaN from either makes the bar NaN.
			    double highs_max = MathEx.FindMax(highs, i, period);
			    double lows_min = MathEx.FindMin(lows, i, period);
				double value;
			    if (!double.IsNaN(close) && !double.IsNaN(highs_max) && !double.IsNaN(lows_min))
				    {
			        // A flat or inverted range would divide by zero or less, so the midpoint -50
			        // is used instead.
			        if (highs_max <= lows_min)
					{
					    value = -50;
					}
					else
					{
						// Example: highest 110, lowest 90, close 95 gives (95 − 110) / 20 × 100 =
						// -75.
						value = (close - highs_max) / (highs_max - lows_min) * 100;
					}
				    }
				else
				    {
					value = double.NaN;
				    }
			    result.Add(value);
                                      }
			return result;
		    }
	}
}
