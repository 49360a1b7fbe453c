using System;
using System.Collections.Generic;
using SQLiteEntity.Models;

namespace SQLiteEntity
{
	/// <summary>
	/// Bars of a symbol and bar width read from the local db, as series for a study cache.
	/// TimeSeries holds the back gaps, the bars and then the forward times; the value series
	/// hold the back gaps and bars (NaN where no value).
	/// </summary>
	public class DbStudyCache
	{
		public List<double> OpenSeries = new List<double> ();
		public List<double> HighSeries = new List<double> ();
		public List<double> LowSeries = new List<double> ();
		public List<double> CloseSeries = new List<double> ();
		public List<double> VolumeSeries = new List<double> ();
		public List<double> ValueSeries = new List<double> ();
		public List<double> OpenInterestSeries = new List<double> ();
		public List<double> BuyVolumeSeries = new List<double> ();
		public List<double> SellVolumeSeries = new List<double> ();
		public List<double> ATOVolume = new List<double> ();
		public List<DateTime> TimeSeries = new List<DateTime> ();

		public int ActualBarBacks;
		public int DbBarCount;
		public bool Delay;
		public bool Snapshot;
		public DateTime LastTimeUpdate;

		public DbStudyCache (bool delay, bool snapshot)
		{
			Delay = delay;
			Snapshot = snapshot;
		}

		/// <summary>
		/// Value series get one entry per back gap and per bar; TimeSeries gets those plus one per
		/// forward gap. With 2 back gaps, 3 bars and 4 forward gaps, the value series hold 5 items
		/// and TimeSeries holds 9.
		/// </summary>
		public DbStudyCache (List<BarEntity> bars, List<DateEntity> backGaps, List<DateEntity> fwdGaps, int actualNumBack, int dbBarCount, bool delay, bool snapshot)
			: this (delay, snapshot)
		{
			foreach (DateEntity gap in backGaps) {
				// A gap is stored as a bar with only its time set, so every value series gets NaN
				// at that index.
				AddBar (new BarEntity { BarDateTime = gap.BarDateTime });
			}
			foreach (BarEntity bar in bars) {
				AddBar (bar);
			}
			foreach (DateEntity gap in fwdGaps) {
				// Forward times go into TimeSeries only. Past the last bar, an index into
				// TimeSeries has no matching value in the other series.
				TimeSeries.Add (DbUtilities.ToDateTime (gap.BarDateTime));
			}
			ActualBarBacks = actualNumBack;
			DbBarCount = dbBarCount;
		}

		/// <summary>
		/// Appends to every series at once, so index i in each value series refers to
		/// TimeSeries[i].
		/// </summary>
		void AddBar (BarEntity bar)
		{
			TimeSeries.Add (DbUtilities.ToDateTime (bar.BarDateTime));
			OpenSeries.Add (bar.Open ?? double.NaN);
			HighSeries.Add (bar.High ?? double.NaN);
			LowSeries.Add (bar.Low ?? double.NaN);
			CloseSeries.Add (bar.Close ?? double.NaN);
			VolumeSeries.Add (bar.Volume ?? double.NaN);
			ValueSeries.Add (bar.Value ?? double.NaN);
			OpenInterestSeries.Add (bar.OpenInterest ?? double.NaN);
			BuyVolumeSeries.Add (bar.BuyVolume ?? double.NaN);
			SellVolumeSeries.Add (bar.SellVolume ?? double.NaN);
			ATOVolume.Add (bar.ATOVolume ?? double.NaN);
		}
	}
}
