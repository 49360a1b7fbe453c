/*
 * Builds a running total to which each bar adds its percentage close change times its volume. The
 * total is plotted as a single line over the shorter of the close and volume series, and the line
 * is cleared when either series is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
	[DataContract]
	public class PriceVolumeTrendIndex : Study
	{
		public PriceVolumeTrendIndex()
			: base()
		{
			DefaultScale = AspenScale.AspenScaleInteger;
			Lines.Add(new StudyLine(Studies.Properties.Resources.Pvt, 1.0, ThemeColor.Blue, PlotType.Line));
		}

		/// <summary>Overrides Study.Delay</summary>
		public override int Delay
		{
			get { return 2; }
		}

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			IList<double> closeSeries = cache.CloseSeries;
			IList<double> volumeSeries = cache.VolumeSeries;

			if (closeSeries == null || volumeSeries == null)
			{
				Line.DataArray = null;
				return;
			}

			int density = Math.Min(closeSeries.Count, volumeSeries.Count);

			List<double> pvt = new List<double>(density);
			double now;
			double prev = 0.0f;
			double oldClose = double.NaN;

			for (int i = 0; i < density; i++)
			{
				double close = closeSeries[i];
				double volume = volumeSeries[i];
				// The base close is seeded from the first bar and moves only on bars where close
				// and volume are both valid, so a gap is bridged against the last valid close. The
				// first bar is always NaN. With closes 10 then 11 and volume 100, the second bar
				// adds (11 - 10) / 10 * 100 = 10.
				if (Double.IsNaN(oldClose))
					oldClose = close;
				if (!Double.IsNaN(close) && !Double.IsNaN(volume) && i > 0)
				{
					now = ((close - oldClose) / oldClose) * volume + prev;
					oldClose = close;
					prev = now;
					pvt.Add(now);
				}
				else
					pvt.Add(Double.NaN);
			}

			Line.DataArray = pvt;
		}
	}
}
