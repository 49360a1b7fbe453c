/*
 * Draws top and bottom bands over the price chart from highs, lows and their linear regression
 * slopes over a period. For each bar, the highs and lows of the last period bars are projected
 * forward to that bar along the current slope. The bands are the highest projected high and the
 * lowest projected low, including the bar's own values. The instance Calculate passes the cache's
 * high and low series and writes the two results into the first two lines, whose order the
 * constructor fixes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;

using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class ProjectionBands : Study
	{
		public ProjectionBands()
			: base()
		{
			// Create the parameter array
			Parameters = new PeriodParameters(14);

			Lines.AddRange(new StudyLine[] {
        new StudyLine(Studies.Properties.Resources.Top, 1.0,
          ThemeColor.GreenThick, PlotType.Line, DashStyles.Dash),
        new StudyLine(Studies.Properties.Resources.Btm, 1.0,
          ThemeColor.GreenThick, PlotType.Line, DashStyles.Dot),
      });
		}

		/// <summary>Get top band</summary>
		[Browsable(false)]
		public StudyLine Top
		{
			get { return Lines[0]; }
		}

		/// <summary>Get bottom band</summary>
		[Browsable(false)]
		public StudyLine Bottom
		{
			get { return Lines[1]; }
		}

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			IList<double> top, bottom;
			Calculate(
				cache.HighSeries, cache.LowSeries,
				((PeriodParameters)Parameters).Period,
				out top, out bottom);

			Top.DataArray = top;
			Bottom.DataArray = bottom;
		}

    public static void Calculate(IList<double> highs, IList<double> lows, int period, out IList<double> topBand, out IList<double> bottomBand)
    {
      if (highs == null || lows == null)
      {
        topBand = bottomBand = null;
        return;
      }

			IList<double> lrsHigh = LinearRegressionSlope.Calculate(highs, period);
			IList<double> lrsLow = LinearRegressionSlope.Calculate(lows, period);

			int density = Math.Min(lrsHigh.Count, lrsLow.Count);

			List<double> topList = new List<double>(density);
			List<double> bottomList = new List<double>(density);
			double top = 0.0;
			double bottom = 0;
			double checkHigh;
			double checkLow;
			double projectHigh;
			double projectLow;

			for (int current = 0; current < density; current++)
			{
				// The first period bars, and any bar with a NaN price or slope, get NaN in both
				// bands.
				if (
					double.IsNaN(highs[current]) ||
					double.IsNaN(lows[current]) ||
					double.IsNaN(lrsHigh[current]) ||
					double.IsNaN(lrsLow[current]) ||
					current < period)
				{
					topList.Add(double.NaN);
					bottomList.Add(double.NaN);
				}
				else
				{
					int j = 0;
					// Go back in series form the current price range is extended.
					for (int k = current; (k > current - period) && (k >= 0); k--)
					{
						// The current bar supplies the starting top and bottom, so extremes from
						// the previous bar never carry over.
						if (current == k)
						{
							top = highs[k];
							bottom = lows[k];
						}
						else
						{
							// When the sampled bar has a NaN high or low, the scan steps further
							// back until both are valid or index 0 is reached, and n counts those
							// extra steps.
							int i = 0;

							// Find non-NaN data
							do
							{
								checkHigh = highs[k - i];
								checkLow = lows[k - i];
								i++;
							} while (((double.IsNaN(checkHigh)) || (double.IsNaN(checkLow))) && (k - i >= 0));

							int n = i - 1;

							double high = LinearRegression.xSeriesDirectionPastToFuture ? -lrsHigh[current] : lrsHigh[current];
							double low = LinearRegression.xSeriesDirectionPastToFuture ? -lrsLow[current] : lrsLow[current];

							// Calculate an estimate for this bar
							projectHigh = checkHigh + (j - n) * high;
							projectLow = checkLow + (j - n) * low;

							// Save High and low price point for the next bar
							top = Math.Max(top, projectHigh);
							bottom = Math.Min(bottom, projectLow);
						}
						j--;
					}
					topList.Add(top);
					bottomList.Add(bottom);
				}
			}

      topBand = topList;
      bottomBand = bottomList;
    }
	}
}
