/*
 * Prepares per-bar inputs for a volume profile overlay: a candle state series (1 up, -1 down, 0
 * unchanged, NaN when open or close is NaN), a copy of volume and a copy of close. All three
 * series are undrawn. Before computing, Calculate clamps NumberOfBar into ZONE_MIN..ZONE_MAX and
 * writes the clamped value back into the parameters. Null or empty open/close clears only the
 * volume and state lines, leaving CloseLine as it was.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Util;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class VolumeProfile : Study
	{
		/// <summary>
		/// Bounds and default for the number of price zones; Calculate enforces the bounds.
		/// </summary>
		public static int ZONE_MAX = 50;
		public static int ZONE_MIN = 1;
		public static int ZONE_DEFAULT = 10;
		/// <summary>
		/// Values written into the candle state series.
		/// </summary>
		protected const int STATE_UP = 1;
		protected const int STATE_DOWN = -1;
		protected const int STATE_UNCHANGED = 0;


		public VolumeProfile() : base()
		{
			this.DefaultScale = AspenScale.AspenScaleDecimal2;
			this.Parameters = new VolumeProfileParameters();
			this.Lines.AddRange(new StudyLine[]
		      	{
		      		new StudyLine(Studies.Properties.Resources.Vol, 1, Windows.Media.ThemeColor.ST_HistogramColor20, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.State, 1, Windows.Media.ThemeColor.ST_HistogramColor19, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.Close, 1, Windows.Media.ThemeColor.ST_SerieColor24, PlotType.NotDrawn)
		      	});
		}

		/// <summary>
		/// Performs no setup of its own, so a caller using it must add its own parameters and
		/// lines, as VolumeProfileRange does.
		/// </summary>
		public VolumeProfile(string closure)
		{}


		[System.ComponentModel.Browsable(false)]
		public StudyLine VolumeLine
		{
			get { return this.Lines[0]; }
		}

		public StudyLine CandleStateLine
		{
			get { return this.Lines[1]; }
		}

		public StudyLine CloseLine 
		{
			get { return this.Lines[2]; }
		}

		public override void Calculate(StudyCache cache)
		{
			IList<double> open = cache.OpenSeries;
			IList<double> close = cache.CloseSeries;
			if (open == null || close == null || open.Count == 0 || close.Count == 0)
			{
				this.VolumeLine.DataArray = this.CandleStateLine.DataArray = null;
				return;
			}

			var p = this.Parameters as VolumeProfileParameters;
			// Example: a stored 70 becomes 50 and a stored 0 becomes 1, and the parameters object
			// keeps the corrected value.
			if (p.NumberOfBar > VolumeProfile.ZONE_MAX)
			{
				p.NumberOfBar = VolumeProfile.ZONE_MAX;
			}
			else if (p.NumberOfBar < VolumeProfile.ZONE_MIN)
			{
				p.NumberOfBar = VolumeProfile.ZONE_MIN;
			}

			// The loop length comes from open, so close must be at least as long as open.
			var count = open.Count;
			var stateList = new List<double>();
			for (var i = 0; i < count; i++)
			{
				if (double.IsNaN(open[i]) || double.IsNaN(close[i]))
				{
					stateList.Add(double.NaN);
				}
				else
				{
					if (close[i] > open[i])
					{
						stateList.Add(STATE_UP);
					}
					else if (close[i] < open[i])
					{
						stateList.Add(STATE_DOWN);
					}
					else
					{
						stateList.Add(STATE_UNCHANGED);
					}
				}
			}

			this.CandleStateLine.DataArray = stateList;
			// ToList stores new lists rather than the cache's own series objects.
			this.VolumeLine.DataArray = cache.VolumeSeries.ToList();
			this.CloseLine.DataArray = cache.CloseSeries.ToList();
		}
	}
}
