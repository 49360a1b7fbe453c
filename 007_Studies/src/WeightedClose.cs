/*
 * Computes the weighted close, (2 × close + high + low) / 4, bar by bar from the cache's series
 * and draws it over the price chart.
 */
using System;
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Weighted close indicator.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class WeightedClose : Study
	{
		public WeightedClose()
            : base()
		{
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.Add(new StudyLine(Studies.Properties.Resources.WC, 1, ThemeColor.BaseHigh, PlotType.Line));
		}

		public override void Calculate(StudyCache cache)
		{
		    IList<double> closes = cache.CloseSeries;
		    IList<double> highs = cache.HighSeries;
		    IList<double> lows = cache.LowSeries;
		    // If any of the three series is missing, the line gets no data at all instead of a
		    // partial result.
		    if(closes == null || highs == null || lows == null)
		    {
		        Line.DataArray = null;
		        return;
		    }
		    // Walking only to the shortest series keeps every index valid in all three lists.
		    int inputLength = MathEx.Min(new int[] {closes.Count, highs.Count, lows.Count});
		    List<double> result = new List<double>(inputLength);
		    for (int i = 0; i < inputLength; i++)
		    {
		        double close = closes[i];
		        double high = highs[i];
		        double low = lows[i];
		        // A NaN in any input gives NaN at that bar, so the output keeps one entry per
		        // input index.
		        if(!double.IsNaN(close) && !double.IsNaN(high) && !double.IsNaN(low))
		        {
		            // Example: close 10, high 12, low 8 gives (20 + 12 + 8) / 4 = 10.
		            result.Add((2d*close + high + low) / 4d);continue;
		        }
		        result.Add(double.NaN);
		    }
		    Line.DataArray = result;
		}
	}
}
