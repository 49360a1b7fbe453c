/*
 * Accumulates on-balance volume. Each valid bar adds its volume when the close rises, subtracts it
 * when the close falls, and leaves the total unchanged on an equal close.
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
	public class OnBalanceVolume : Study
	{
		public OnBalanceVolume()
		{
		    DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleInteger;
			Lines.Add(new StudyLine(Studies.Properties.Resources.Obv, 1, ThemeColor.ApenDarkRed, PlotType.Line));
		}
		public override void Calculate(StudyCache cache)
		{
			// Cleared first so that a missing series leaves no stale values on the line.
			Line.DataArray = null;
			IList<double> closes = cache.CloseSeries;
			IList<double> volumes = cache.VolumeSeries;
			if (closes == null || volumes == null)
			{
				return;
			}
			int count = Math.Min(closes.Count, volumes.Count);
			List<double> result = new List<double>(count);
			double obv = 0;
			// Starting the previous close at 0 makes the first positive close count as a rise:
			// closes 10, 11, 11, 9 with volumes 100, 200, 300, 400 give 100, 300, 300, -100.
			double pc = 0;
			for (int i = 0; i < count; i++)
			{
				double c = closes[i], v = volumes[i];
				if (!double.IsNaN(c) && !double.IsNaN(v))
				{
					if (c > pc)
					{
						obv += v;
					}
					else if (c < pc)
					{
						obv -= v;
					}
					result.Add(obv);
					pc = c;
				}
				else
				{
					result.Add(double.NaN);
				}
			}
			Line.DataArray = result;
		}
	}
}
