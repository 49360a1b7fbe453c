/*
 * Builds a negative volume index that starts at 1. It changes only on bars whose volume is below
 * the previous valid bar's volume, and then scales by that bar's percentage change in close.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class NegativeVolumeIndex : Study
	{
		public NegativeVolumeIndex()
		{
		    DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal2;
			Lines.Add(new StudyLine(Studies.Properties.Resources.Nvi, 1, ThemeColor.ApenDarkRed, PlotType.Line));
		}
		public override int Delay { get { return 1; } }
		public override void Calculate(StudyCache cache)
		{
			IList<double> volume = cache.VolumeSeries;
			IList<double> close = cache.CloseSeries;
			if (volume == null || close == null)
			{
				Line.DataArray = null;
				return;
			}
			int count = Math.Min(volume.Count, close.Count);
			List<double> result = new List<double>(count);
			double pv = 0;
			// A NaN previous close means no valid bar has been seen yet, so the first valid bar
			// keeps the starting value 1.
			double pc = double.NaN;
			double nvi = 1;
			double pn = double.NaN;
			for (int i = 0; i < count; i++)
			{
				double v = volume[i], c = close[i];
				if (!double.IsNaN(v) && !double.IsNaN(c))
				{
					if (v < pv)
					{
						if (!double.IsNaN(pc))
						{
							if (nvi == 0)
							{
								nvi = v;
							}
							else
							{
								// Example: previous index 1, previous close 100 and close 102 give
								// 1 + 0.02 * 1 = 1.02.
								nvi = pn + (c - pc) / pc * pn;
							}
						}
					}
					pc = c;
					pv = v;
					pn = nvi;
					result.Add(nvi);
				}
				else
				{
					// Invalid bars leave pv, pc and pn untouched, so the next valid bar compares
					// with the last valid one.
					result.Add(double.NaN);
				}
			}
			Line.DataArray = result;
		}
	}
}
