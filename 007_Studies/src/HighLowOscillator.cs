/*
 * Plots each bar's high minus the last earlier non-NaN close, as a percentage of that bar's true
 * range, with down colouring; the static CalculateHiLoOsc holds the math so it can run without a
 * study instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class HighLowOscillator : Study
	{
		public HighLowOscillator()
		{
			Lines.Add(new StudyLine(Resources.HiLo, 1, ThemeColor.ColorBrush16, PlotType.Line));
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.ColorBrush9;
            Lines[0].DownColor = ThemeColor.ColorBrush13;
		}

        public override int Delay
        {
            get
            {
                return 1;
            }
        }

		public override void Calculate(StudyCache cache)
		{
            Line.DataArray = CalculateHiLoOsc(cache.HighSeries, cache.CloseSeries, cache.TrueRangeSeries);
			Function.SetDisplayColor(Line, true);
		}

        public static IList<double> CalculateHiLoOsc(IList<double> highs, IList<double> closes, IList<double> trueRanges)
		{
			if (highs == null ||
                closes == null ||
                trueRanges == null)
			{
				return null;
			}

			// Bars beyond the shortest input are dropped.
			int n = MathEx.Min(highs.Count, closes.Count, trueRanges.Count);
			var outArray = new List<double>(n);

			double lastHigh = double.NaN;
			for (int i=0; i<n; i++)
			{
				double h = highs[i];
			    double c = closes[i];
			    double tr = trueRanges[i];

				// The result is NaN when no earlier close exists yet, when the high or true range
				// is NaN, or when the true range is zero.
				if ((!double.IsNaN(h)) && 
					(!double.IsNaN(lastHigh)) && 
					(!double.IsNaN(tr)) &&
					tr != 0)
				{
					// Example: high 52, prior close 50 and true range 4 give (52-50)/4*100 = 50.
					outArray.Add((h - lastHigh) / tr * 100);
				}
				else
				{
					outArray.Add(double.NaN);
				}
				
				// Only a non-NaN close replaces the reference, so the last close carries across
				// gaps.
				if (!double.IsNaN(c))
				{
					lastHigh = c;
				}
			}

			return outArray;
		}
	}
}
