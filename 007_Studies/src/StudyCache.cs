/*
 * Holds the bar, volume, time and tick series that studies read, filled by one of three Calculate
 * overloads: a realtime instrument update with data event args, time-and-sales line events, or
 * plain historical lists. The update and historical overloads, and the tick overload on Reset or
 * AddTicks, first wipe prior state through ClearData and then mostly adopt the incoming lists by
 * reference, so the cache shares those list objects with the caller. Derived series (average,
 * midpoint, true range, on-balance volume) are computed lazily from the cache on first read and
 * kept until a clear, or a high or low setter in StudyCacheDynamic, drops them. A cache built from
 * a master copies each series into a new list so a later clear on one cannot empty the other's.
 * StudyCacheDynamic adds setters that swap single series in, and StudyCacheManager holds one
 * shared delegate queue.
 */
using System;
using System.Collections.Generic;

using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeAndSales;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;

namespace SelreVel.Studies
{
	public class StudyCache
	{
		#region Private Data

		/// <summary>
		/// Bar layout and data rule settings come from DataEventArgs in the update overload;
		/// ClearData leaves them in place, and the copy constructor copies all of them except
		/// barDateCalc.
		/// </summary>
		private IInstrument inst;
		private IBarDateCalculator barDateCalc;
		private BarWidthVal barWidth;
		private BarWindowState barWindow;
		private DataRules dataRules;

		/// <summary>
		/// Change flags are taken from DataEventArgs and reset to false by ClearData and Release;
		/// only the window and rules flags have public setters.
		/// </summary>
		private bool barDateCalcChanged;
		private bool barWidthChanged;
		private bool barWindowChanged;
		private bool dataRulesChanged;
		/// <summary>
		/// Backing field of UpdatedBar, kept at zero or above by its setter.
		/// </summary>
		private int changedBar;
		private int refBar;

		/// <summary>
		/// Protected so StudyCacheDynamic can swap lists in; any series may be null before a
		/// Calculate call or after a clear.
		/// </summary>
		protected IList<DateTime> timeSeries;
		protected IList<double> highSeries;
		protected IList<double> lowSeries;
		protected IList<double> openSeries;
		protected IList<double> closeSeries;
		protected IList<double> volumeSeries;
		protected IList<double> openInterestSeries;
		protected IList<double> valueSeries;

		protected IList<double> buyVolumeSeries;
		protected IList<double> sellVolumeSeries;
		protected IList<double> atoVolumeSeries;

		/// <summary>
		/// Copied by tick count in the copy constructor and CloneAllSeries; no method here nulls or
		/// resets it, so it survives every clear.
		/// </summary>
		protected DateTime lastTimeUpdate;

		protected IList<MultiPrice> ticSeries;

		private IList<DirectionField> directionSeries;
		private IList<ScaledTSTick> tnsSeries;

		/// <summary>
		/// Lazily built derived studies; null means not yet computed or discarded, and the matching
		/// property rebuilds it on the next read.
		/// </summary>
		protected Average averageStudy;
		protected MidPoint midPointStudy;
		protected TrueRange trueRangeStudy;
		protected OnBalanceVolume onBalanceVolumeStudy;

		#endregion Private Data

		// This instance holds pointers to the first added study for the master cache.
		private Study firstStudy;

		private CoreMain coreMain;
		public DelegateTSSExtraSymbol StartWatchingTSSExtraSymbol;
		private InstrumentHandler instHandler;

		/// <summary>
		/// When true, the copy constructor also copies ValueSeries from the master.
		/// </summary>
		public bool EnableTSE;

		public DelegateOnCacheInsideStudyChange OnCacheInsideStudyChg;

		private DelegateQueue barQueue;

		/// <summary>
		/// Set in the copy constructor and publicly writable; ClearData and Release null it again,
		/// so any Calculate that clears detaches a copy from its master.
		/// </summary>
		public StudyCache MasterCache;

		public StudyCache()
		{
			coreMain = null;
			instHandler = null;
			OnCacheInsideStudyChg = null;
			MasterCache = null;
		}

		/// <summary>
		/// Scalar settings and handlers are assigned directly, while each non-null series is copied
		/// into a new list, so ClearData on either cache, which calls Clear on the list objects it
		/// holds, cannot empty the other's data. barDateCalc and firstStudy are not copied here and
		/// start null.
		/// </summary>
		public StudyCache(StudyCache masterCache)
		{
			MasterCache = masterCache;

			// Copy all the props that just get assigned directly.
			inst = masterCache.Instrument;
			barWidth = masterCache.BarWidth;
			barWindow = masterCache.barWindow;
			barWindowChanged = masterCache.BarWindowChanged;
			dataRules = masterCache.DataRules;
			dataRulesChanged = masterCache.DataRulesChanged;
			CurBar = masterCache.CurBar;
			EnableTSE = masterCache.EnableTSE;

			// Copy all the series to the new one.
			if (masterCache.TimeSeries != null)
				timeSeries = new List<DateTime>(masterCache.TimeSeries);
			if (masterCache.HighSeries != null)
				highSeries = new List<double>(masterCache.HighSeries);
			if (masterCache.LowSeries != null)
				lowSeries = new List<double>(masterCache.LowSeries);
			if (masterCache.OpenSeries != null)
				openSeries = new List<double>(masterCache.OpenSeries);
			if (masterCache.CloseSeries != null)
				closeSeries = new List<double>(masterCache.CloseSeries);
			if (masterCache.VolumeSeries != null)
				volumeSeries = new List<double>(masterCache.VolumeSeries);
			if (masterCache.OpenInterestSeries != null)
				openInterestSeries = new List<double>(masterCache.OpenInterestSeries);
			if (masterCache.buyVolumeSeries != null)
				buyVolumeSeries = new List<double>(masterCache.buyVolumeSeries);
			if (masterCache.sellVolumeSeries != null)
				sellVolumeSeries = new List<double>(masterCache.sellVolumeSeries);
			if (masterCache.atoVolumeSeries != null)
				atoVolumeSeries = new List<double>(masterCache.atoVolumeSeries);

			// timeSeries and last time seem to be inseperable.
			// They are both copied because timeSeries may be null but LastTimeUpdate is not.
			lastTimeUpdate = new DateTime(masterCache.lastTimeUpdate.Ticks);

			// Depends on EnableTSE having already been copied from the master above; when false,
			// valueSeries stays null.
			if (EnableTSE)
			{
				if (masterCache.ValueSeries != null)
					valueSeries = new List<double>(masterCache.ValueSeries);
			}

			if (masterCache.TicSeries != null)
				ticSeries = new List<MultiPrice>(masterCache.TicSeries);

			if (masterCache.DirectionSeries != null)
				directionSeries = new List<DirectionField>(masterCache.DirectionSeries);

			if (masterCache.TnsSeries != null)
				tnsSeries = new List<ScaledTSTick>(masterCache.TnsSeries);

			refBar = masterCache.RefBar;

			// The copy shares the same core, queue, instrument handler and delegate instances as
			// the master.
			coreMain = masterCache.CoreMain;
			BarQueue = masterCache.BarQueue;
			instHandler = masterCache.InstHandler;
			OnCacheInsideStudyChg = masterCache.OnCacheInsideStudyChg;
			StartWatchingTSSExtraSymbol = masterCache.StartWatchingTSSExtraSymbol;
		}

		/// <summary>
		/// Only drops references; lists shared with other holders keep their contents.
		/// </summary>
		~StudyCache()
		{
			this.timeSeries = null;
			this.highSeries = null;
			this.lowSeries = null;
			this.openSeries = null;
			this.closeSeries = null;
			this.volumeSeries = null;
			this.openInterestSeries = null;
			this.buyVolumeSeries = null;
			this.sellVolumeSeries = null;
			this.atoVolumeSeries = null;
			this.ticSeries = null;
			this.directionSeries = null;
			this.tnsSeries = null;
		}

#region Property Gets

		public IInstrument Instrument
		{
			get { return inst; }
		}

		public IBarDateCalculator BarDateCalculator
		{
			get
			{
				return barDateCalc;
			}
		}

		public bool BarDateCalculatorChanged
		{
			get { return barDateCalcChanged; }
		}

		public BarWidthVal BarWidth
		{
			get { return barWidth; }
		}

		public bool BarWidthChanged
		{
			get { return barWidthChanged; }
		}

		public BarWindowState BarWindow
		{
			get { return barWindow; }
		}

		public bool BarWindowChanged
		{
			get { return barWindowChanged; }
			set { barWindowChanged = value; }
		}

		public DataRules DataRules
		{
			get { return dataRules; }
		}

		public bool DataRulesChanged
		{
			get { return dataRulesChanged; }
			set { dataRulesChanged = value; }
		}

		public int RefBar
		{
			get { return refBar; }
		}

		public bool IsLessThanThirtyMinute
		{
			// The limit is inclusive: 30-minute bars give true, 31-minute bars false, and any
			// non-minute width false.
			get { return BarWidth.WidthType == BarWidthVal.BarWidthType.MINUTE && BarWidth.BarWidth <= 30; }
		}

		public int CurBar { get; set; }

		public int ActualBarBacks { get; set; }

		/// <summary>
		/// Set from update.CurBar; a negative value such as -3 is stored as 0.
		/// </summary>
		public int UpdatedBar
		{
			get { return changedBar; }
			private set
			{
				if (value < 0)
					value = 0;

				changedBar = value;
			}
		}

		public Study FirstStudy
		{
			get { return firstStudy; }
			set { firstStudy = value; }
		}

		public CoreMain CoreMain
		{
			get { return coreMain; }
			set { coreMain = value; }
		}

		public DelegateQueue BarQueue
		{
			get { return barQueue; }
			set { barQueue = value; }
		}

		public InstrumentHandler InstHandler
		{
			get { return instHandler; }
			set { instHandler = value; }
		}

		/// <summary>
		/// The base Set...Series methods are empty, so calling them on a plain StudyCache changes
		/// nothing; only StudyCacheDynamic stores the passed list.
		/// </summary>
		public IList<DateTime> TimeSeries
		{
			get { return timeSeries; }
		}

		// SET
		public virtual void SetTimeSeries(IList<DateTime> timeSeries)
		{ }

		// This function calls out to the first study regardless of console state or MTF.
		public IList<double> FirstStudySeries
		{
			get
			{
				// Falls back to closeSeries when no first study is registered, so callers get
				// either that study's Output or the raw closes.
				if (firstStudy != null)
					return firstStudy.Output;
				return closeSeries;
			}
		}

		public IList<double> HighSeries
		{
			get { return highSeries; }
		}

		// SET
		public virtual void SetHighSeries(IList<double> series)
		{ }

		public IList<double> LowSeries
		{
			get { return lowSeries; }
		}

		// SET
		public virtual void SetLowSeries(IList<double> series)
		{ }

		public IList<double> OpenSeries
		{
			get { return openSeries; }
		}

		// SET
		public virtual void SetOpenSeries(IList<double> series)
		{ }

		public IList<double> CloseSeries
		{
			get { return closeSeries; }
		}

		// SET
		public virtual void SetCloseSeries(IList<double> series)
		{ }

		public IList<double> VolumeSeries
		{
			get { return volumeSeries; }
		}

		// SET
		public virtual void SetVolumeSeries(IList<double> series)
		{ }

		public IList<double> OpenInterestSeries
		{
			get { return openInterestSeries; }
		}

		// SET
		public virtual void SetOpenInterestSeries(IList<double> series)
		{ }

		public IList<double> BuyVolumeSeries
		{
			get { return buyVolumeSeries; }
		}

		public IList<double> SellVolumeSeries
		{
			get { return sellVolumeSeries; }
		}

		public IList<double> ATOVolumeSeries
		{
			get { return atoVolumeSeries; }
		}

		public DateTime LastTimeUpdate
		{
			get
			{
				return lastTimeUpdate;
			}
		}

		public IList<double> ValueSeries
		{
			get { return valueSeries; }
		}

		// SET
		public virtual void SetValueSeries(IList<double> series)
		{ }

		public IList<MultiPrice> TicSeries
		{
			get { return ticSeries; }
		}

		public IList<DirectionField> DirectionSeries
		{
			get { return directionSeries; }
		}

		public IList<ScaledTSTick> TnsSeries
		{
			get { return tnsSeries; }
		}

#region private Calculated Studies (accessed via public props)

		/// <summary>
		/// Simple Moving Average of Series with Period
		/// </summary>
		public IList<double> AverageSeries
		{
			get
			{
				// Built and calculated once against this whole cache; later reads return the same
				// Output until ClearData, Release or a StudyCacheDynamic high or low setter nulls
				// averageStudy.
				if (averageStudy == null)
				{
					averageStudy = new Average();
					averageStudy.Calculate(this);
				}
				return averageStudy.Output;
			}
		}

		/// <summary>
		/// MidPoint of HiSeries and LoSeries
		/// </summary>
		public IList<double> MidPointSeries
		{
			get
			{
				if (midPointStudy == null)
				{
					midPointStudy = new MidPoint();
					midPointStudy.Calculate(this);
				}
				return midPointStudy.Output;
			}
		}

		/// <summary>
		/// True High of HiSeries and LoSeries
		/// </summary>
		public IList<double> TrueHighSeries
		{
			get
			{
				// TrueHigh, TrueLow and TrueRange share one TrueRange instance, so reading any of
				// them computes it once for all three.
				CalculateTrueRange();
				return trueRangeStudy.TrueHigh.DataArray;
			}
		}

		/// <summary>
		/// True Low of HiSeries and LoSeries
		/// </summary>
		public IList<double> TrueLowSeries
		{
			get
			{
				CalculateTrueRange();
				return trueRangeStudy.TrueLow.DataArray;
			}
		}

		/// <summary>
		/// TrueHigh - TrueLow
		/// </summary>
		public IList<double> TrueRangeSeries
		{
			get
			{
				CalculateTrueRange();

				return trueRangeStudy.Output;
			}
		}

		/// <summary>
		/// OnBalanceVolume Of The Close And Volume Series
		/// </summary>
		public IList<double> OnBalanceVolumeSeries
		{
			get
			{
				if (onBalanceVolumeStudy == null)
				{
					onBalanceVolumeStudy = new OnBalanceVolume();
					onBalanceVolumeStudy.Calculate(this);
				}
				return onBalanceVolumeStudy.Output;
			}
		}

#endregion private Calculated Studies (accessed via public props)

#endregion Property Gets

#region Public Functions

#region Calculate Overload

		/// <summary>
		/// Calculate(...) for realtime InstUpdate and Market (EventArgs)
		/// </summary>
		/// <param name="update"></param>
		/// <param name="e"></param>
		public void Calculate(InstUpdate update, DataEventArgs e)
		{
			// ClearData runs first: it empties and drops the lists held from the previous call,
			// resets derived studies, flags, instrument and MasterCache, and only then is the new
			// data assigned.
			ClearData();

			if (update != null)
			{
				// With no update, UpdatedBar goes back to 0 in the else branch.
				UpdatedBar = update.CurBar;

				inst = update.Instrument;
				// Taken by reference, not copied, so the next ClearData calls Clear on these same
				// list objects.
				highSeries = update.HighSeries;
				lowSeries = update.LowSeries;
				openSeries = update.OpenSeries;
				closeSeries = update.CloseSeries;
				buyVolumeSeries = update.BuyVolumeSeries;
				sellVolumeSeries = update.SellVolumeSeries;
				atoVolumeSeries = update.ATOVolumeSeries;
				volumeSeries = update.VolumeSeries;
				// Volume is rescaled only when FlexLargeVol is off and the instrument reports
				// volume in lots; the result is a new list, leaving update.VolumeSeries untouched.
				if (!UberMgr.Instance.CoreMain.FlexLargeVol
					&& update.VolumeSeries != null
					&& inst != null
					&& inst.InstData != null
					&& inst.InstData.IsVolumeInLot)
				{
					// STOCK values are multiplied by 100 (12 becomes 1200) and IX values by 1000
					// (12 becomes 12000); NaN entries stay NaN, so the new list has one entry per
					// input bar. Other types keep the update's own list.
					if (inst.InstData.InstType == InstrumentType.STOCK || inst.InstData.InstType == InstrumentType.IX)
					{
						List<double> newVolumeSeries = new List<double>();
						foreach (double vol in update.VolumeSeries)
						{
							if (double.IsNaN(vol))
							{
								newVolumeSeries.Add(double.NaN);
							}
							else
							{
								if (inst.InstData.InstType == InstrumentType.STOCK)
								{
									newVolumeSeries.Add(vol * 100);
								}else if(inst.InstData.InstType == InstrumentType.IX)
								{
									newVolumeSeries.Add(vol * 1000);
								}
							}
						}
						volumeSeries = newVolumeSeries;
					}
				}
			    openInterestSeries = update.OpenInterestSeries;
				ticSeries = update.TicSeries;
				directionSeries = update.DirectionSeries;
			}
			else
			{
				UpdatedBar = 0;
			}

			// With e null, timeSeries and the change flags stay as ClearData left them (null and
			// false), while bar width, window, rules, date calculator and refBar keep their
			// earlier values.
			if (e != null)
			{
				timeSeries = e.TimeArray;
				barDateCalc = e.BarDateCalc;
				barWidth = e.BarWidthVal;
				barWindow = e.BarWindow;
				dataRules = e.DataRules;
				refBar = e.RefBar;
				barDateCalcChanged = e.BarDateCalcChanged;
				barWidthChanged = e.BarWidthValChanged;
				barWindowChanged = e.BarWindowChanged;
				dataRulesChanged = e.DataRulesChanged;
			}
		    // Set on every call of this overload, whatever update and e hold.
		    CurBar = int.MaxValue;
		}

		/// <summary>
		/// Calculate(...) for realtime InstUpdate and TimeAndSales (TimeAndSalesEventArgs)
		/// </summary>
		/// <param name="inst"></param>
		/// <param name="e"></param>
		public void Calculate(IInstrument inst, TimeAndSalesEventArgs e)
		{
			// Reset and AddTicks rebuild the whole tick list: state is cleared, then each line is
			// scanned from its first tick up to MaxTicksPerLine, and scanning of a line stops at
			// its first null tick.
			if (e.ChangedVal.Equals(TimeAndSalesEventArgs.ChangedVals.Reset) || e.ChangedVal.Equals(TimeAndSalesEventArgs.ChangedVals.AddTicks))
			{
				ClearData();

				tnsSeries = new List<ScaledTSTick>();

				if (e.LinesList != null)
				{
					for (int index = 0; index < e.LineCount; index++)
					{
						for (int i = 0; i < e.LinesList.LineWindow.MaxTicksPerLine; i++)
						{
							ScaledTSTick tic = (ScaledTSTick)e.LinesList.GetTick(index, i);

							if (tic == null)
								break;
							// The inst tested here is the parameter, which shadows the field
							// ClearData just nulled. Matching stock ticks are copied and their
							// size multiplied by 100, minus 50 when the ODD_LOT bit is set: size 3
							// becomes 300, or 250 for an odd lot; the source tick is unchanged.
							if (!UberMgr.Instance.CoreMain.FlexLargeVol && inst != null && inst.InstData != null && inst.InstData.InstType == InstrumentType.STOCK && inst.InstData.IsVolumeInLot)
							{
								ScaledTSTick newTic = new ScaledTSTick(tic);
								newTic.Size = newTic.Size * 100;
								if ((tic.Bate.MyBateExtension & AspenBate.BateExtension.ODD_LOT) == AspenBate.BateExtension.ODD_LOT)
								{
									newTic.Size = newTic.Size - 50;
								}
								tnsSeries.Add(newTic);
							}
							else
							{
								tnsSeries.Add(tic);
							}
						}
					}
				}
			}
			else if (e.ChangedVal.Equals(TimeAndSalesEventArgs.ChangedVals.UpdateTick)
				|| e.ChangedVal.Equals(TimeAndSalesEventArgs.ChangedVals.AddTick))
			{
				// UpdateTick and AddTick both append the single tick at LineIndex and TickIndex to
				// the end without clearing; a null tick is ignored, and other ChangedVal values
				// leave the list as it is.
				if (e.LinesList != null)
				{
					ScaledTSTick updatedTick = (ScaledTSTick)e.LinesList.GetTick(e.LineIndex, e.TickIndex);
					if (updatedTick != null)
					{
						if (tnsSeries == null) // Stop throwing the updates away.
							tnsSeries = new List<ScaledTSTick>();
						if (!UberMgr.Instance.CoreMain.FlexLargeVol && inst != null && inst.InstData != null && inst.InstData.InstType == InstrumentType.STOCK && inst.InstData.IsVolumeInLot)
						{
							ScaledTSTick newTic = new ScaledTSTick(updatedTick);
							newTic.Size = newTic.Size * 100;
							if ((updatedTick.Bate.MyBateExtension & AspenBate.BateExtension.ODD_LOT) == AspenBate.BateExtension.ODD_LOT)
							{
								newTic.Size = newTic.Size - 50;
							}
							tnsSeries.Add(newTic);
						}
						else
						{
							tnsSeries.Add(updatedTick);
						}
					}
				}
			}

            // CurBar points at the last tick: 5 ticks give 4, and an empty or null list gives
            // int.MaxValue.
            if(tnsSeries != null && tnsSeries.Count > 0)
		        CurBar = tnsSeries.Count - 1;
		    else
		        CurBar = int.MaxValue;
		}

		private void CalculateTrueRange()
		{
			// Creates and calculates the shared TrueRange study only when none is held.
			if (trueRangeStudy == null)
			{
				trueRangeStudy = new TrueRange();
				trueRangeStudy.Calculate(this);
			}
		}

#endregion Calculate Overload

		/// <summary>
		/// Calculate(...) for Historical Data
		/// </summary>
		/// <param name="dHighSeries"></param>
		/// <param name="dLowSeries"></param>
		/// <param name="dOpenSeries"></param>
		/// <param name="dCloseSeries"></param>
		/// <param name="dVolumeSeries"></param>
		/// <param name="dOpenInterestSeries"></param>
		public void Calculate(IList<double> dHighSeries, IList<double> dLowSeries, IList<double> dOpenSeries, IList<double> dCloseSeries, IList<double> dVolumeSeries, IList<double> dOpenInterestSeries)
		{
			// Everything is cleared first and the six lists are adopted by reference; time, buy,
			// sell and ATO volume and the tick series remain null afterwards.
			ClearData();

			highSeries = dHighSeries;
			lowSeries = dLowSeries;
			openSeries = dOpenSeries;
			closeSeries = dCloseSeries;
			volumeSeries = dVolumeSeries;
			openInterestSeries = dOpenInterestSeries;
		}

		//Magic for MTF cache -- doesnt work if we just set master list to other cache's lists
		//Because we use ClearData ~everywhere outside init which ends up clearing masters
		public void CloneAllSeries(
			List<double> dHighSeries,
			List<double> dLowSeries,
			List<double> dOpenSeries,
			List<double> dCloseSeries,
			List<double> dVolumeSeries,
			List<DateTime> dtTimeSeries,
			List<double> dValueSeries,
			List<double> dOpenInterestSeries,
			List<double> dBuyVolumeSeries,
			List<double> dSellVolumeSeries,
			List<double> dATOVolumeSeries,
			DateTime dLastTimeUpdate)
		{
			// Each argument is copied into a new list, so every argument must be non-null or the
			// List constructor throws; derived studies, flags and MasterCache are left as they
			// are.
			highSeries = new List<double>(dHighSeries);
			lowSeries = new List<double>(dLowSeries);
			openSeries = new List<double>(dOpenSeries);
			closeSeries = new List<double>(dCloseSeries);
			volumeSeries = new List<double>(dVolumeSeries);
			timeSeries = new List<DateTime>(dtTimeSeries);
			valueSeries = new List<double>(dValueSeries);
			openInterestSeries = new List<double>(dOpenInterestSeries);

			buyVolumeSeries = new List<double>(dBuyVolumeSeries);
			sellVolumeSeries = new List<double>(dSellVolumeSeries);
			atoVolumeSeries = new List<double>(dATOVolumeSeries);

			lastTimeUpdate = new DateTime(dLastTimeUpdate.Ticks);

		}

		/// <summary>
		/// Clear(...) -- Does not zero the instrument symbol or interval for Realtime and Historical
		/// </summary>
		public void Clear()
		{
			// Same as ClearData plus UpdatedBar reset to 0; bar settings, refBar, CurBar and
			// lastTimeUpdate are kept.
			ClearData();
			UpdatedBar = 0;
		}

		/// <summary>
		/// Release All collections independent of ClearData(true) because in master and birddogstudies ClearData(true) but theres logic to reload instead of clear hollow cache
		/// </summary>
		public void Release()
		{
			// Lists are only dropped here, never emptied, so other holders of the same lists keep
			// their data; unlike ClearData this also drops valueSeries.
			timeSeries = null;
			highSeries = null;
			lowSeries = null;
			openSeries = null;
			closeSeries = null;
			volumeSeries = null;
			openInterestSeries = null;
			buyVolumeSeries = null;
			sellVolumeSeries = null;
			atoVolumeSeries = null;
			valueSeries = null;

			ticSeries = null;
			directionSeries = null;
			tnsSeries = null;

			firstStudy = null;
			averageStudy = null;
			midPointStudy = null;
			trueRangeStudy = null;
			onBalanceVolumeStudy = null;
			inst = null;

			barDateCalcChanged = false;
			barWidthChanged = false;
			barWindowChanged = false;
			dataRulesChanged = false;

			MasterCache = null;
		}

		/// <summary>
		/// Only clears study specific data and regurgitated data saved to study cache. Does not clear history data or prep for a binding recalc.
		/// </summary>
		private void ClearData()
		{
			// timeSeries is only dropped, so a time array shared with the event args keeps its
			// contents, whereas the price and volume lists below are emptied first, which empties
			// them for every holder. valueSeries, bar settings, refBar, CurBar and lastTimeUpdate
			// are not touched.
			if (timeSeries != null)
			{
				timeSeries = null;
			}

			if (highSeries != null)
			{
				highSeries.Clear();
				highSeries = null;
			}

			if (lowSeries != null)
			{
				lowSeries.Clear();
				lowSeries = null;
			}

			if (openSeries != null)
			{
				openSeries.Clear();
				openSeries = null;
			}

			if (closeSeries != null)
			{
				closeSeries.Clear();
				closeSeries = null;
			}

			if (volumeSeries != null)
			{
				volumeSeries.Clear();
				volumeSeries = null;
			}

			if (openInterestSeries != null)
			{
				openInterestSeries.Clear();
				openInterestSeries = null;
			}

			if (buyVolumeSeries != null)
			{
				buyVolumeSeries.Clear();
				buyVolumeSeries = null;
			}

			if (sellVolumeSeries != null)
			{
				sellVolumeSeries.Clear();
				sellVolumeSeries = null;
			}

			if (atoVolumeSeries != null)
			{
				atoVolumeSeries.Clear();
				atoVolumeSeries = null;
			}

			ticSeries = null;
				directionSeries = null;
				tnsSeries = null;

			// Dropping the derived studies makes the next property read recompute them from the
			// new series.
			firstStudy = null;
			averageStudy = null;
			midPointStudy = null;
			trueRangeStudy = null;
			onBalanceVolumeStudy = null;
			inst = null;

			barDateCalcChanged = false;
			barWidthChanged = false;
			barWindowChanged = false;
			dataRulesChanged = false;

			MasterCache = null;
		}

		public void ClearDataSeries()
		{
			// Empties and drops only the bar series, here including timeSeries; tick series,
			// derived studies, flags, instrument and MasterCache are kept.
			if (highSeries != null)
			{
				highSeries.Clear();
				highSeries = null;
			}

			if (lowSeries != null)
			{
				lowSeries.Clear();
				lowSeries = null;
			}

			if (openSeries != null)
			{
				openSeries.Clear();
				openSeries = null;
			}

			if (closeSeries != null)
			{
				closeSeries.Clear();
				closeSeries = null;
			}

			if (volumeSeries != null)
			{
				volumeSeries.Clear();
				volumeSeries = null;
			}

			if (openInterestSeries != null)
			{
				openInterestSeries.Clear();
				openInterestSeries = null;
			}

			if (buyVolumeSeries != null)
			{
				buyVolumeSeries.Clear();
				buyVolumeSeries = null;
			}

			if (sellVolumeSeries != null)
			{
				sellVolumeSeries.Clear();
				sellVolumeSeries = null;
			}

			if (atoVolumeSeries != null)
			{
				atoVolumeSeries.Clear();
				atoVolumeSeries = null;
			}

			if (timeSeries != null)
			{
				timeSeries.Clear();
				timeSeries = null;
			}
		}

		/// <summary>
		/// Returns The Specified DataSeries From The DataCache
		/// </summary>
		/// <param name="study"></param>
		/// <param name="descriptor"></param>
		/// <returns></returns>
		public IList<double> GetDataSeries(Study study, DataSeries descriptor)
		{
			// Raw series come back as held and may be null; derived ones go through the lazy
			// properties. PointAndFigureDirection, DotTick, AverageTick and any unlisted value
			// give null, and the study argument matters only for FirstStudy.
			switch (descriptor)
			{
				case DataSeries.Open:
					return openSeries;
				case DataSeries.High:
					return highSeries;
				case DataSeries.Low:
					return lowSeries;
				case DataSeries.Close:
					return closeSeries;
				case DataSeries.Volume:
					return volumeSeries;
				case DataSeries.OpenInterest:
					return openInterestSeries;
				case DataSeries.BuyVolume:
					return buyVolumeSeries;
				case DataSeries.SellVolume:
					return sellVolumeSeries;
				case DataSeries.ATOVolume:
					return atoVolumeSeries;
				case DataSeries.PointAndFigureDirection:
				case DataSeries.DotTick:
				case DataSeries.AverageTick:
					return null;
				case DataSeries.MidPoint:
					return MidPointSeries;
				case DataSeries.Average:
					return AverageSeries;
				case DataSeries.TrueHigh:
					return TrueHighSeries;
				case DataSeries.TrueLow:
					return TrueLowSeries;
				case DataSeries.TrueRange:
					return TrueRangeSeries;
				case DataSeries.FirstStudy:
					// The first study itself gets closeSeries instead of its own output; any other
					// study gets FirstStudySeries, which is also closeSeries when no first study
					// is set.
					if (study == firstStudy)
						return closeSeries;
					else
						return FirstStudySeries;
				case DataSeries.OnBalanceVolume:
					return OnBalanceVolumeSeries;
				default:
					return null;
			}
		}

		#endregion Public Functions
	}


	/// <summary>
	/// Adds setters that store a series by reference, plus extra symbol and realtime fields that
	/// are only kept here.
	/// </summary>
	public class StudyCacheDynamic : StudyCache
	{
		public StudyCacheDynamic() : base() { }

		public StudyCacheDynamic(StudyCache masterCache) : base(masterCache)
		{
			// ExtraSymbol starts null even when built from a master.
			ExtraSymbol = null;
		}

		public string ExtraSymbol { get; set; }

		public DateTime RealTimeDateTime { get; set; }

		public int RealtimeCurBar { get; set; }

		/// <summary>
		/// Replacing highs or lows drops all four cached studies so the next read recomputes them;
		/// the other setters keep whatever was computed from earlier data.
		/// </summary>
		public override void SetHighSeries(IList<double> series)
		{
			highSeries = series;

			// Clear calculateSeries
			ClearCalculateSeries();
		}

		public override void SetCloseSeries(IList<double> series)
		{
			closeSeries = series;
		}

		public override void SetLowSeries(IList<double> series)
		{
			lowSeries = series;
			ClearCalculateSeries();
		}

		public override void SetOpenSeries(IList<double> series)
		{
			openSeries = series;
		}

		public override void SetVolumeSeries(IList<double> series)
		{
			volumeSeries = series;
		}

		public override void SetTimeSeries(IList<DateTime> series)
		{
			timeSeries = series;
		}

		public override void SetOpenInterestSeries(IList<double> series)
		{
			openInterestSeries = series;
		}

		public override void SetValueSeries(IList<double> series)
		{
			valueSeries = series;
		}

		private void ClearCalculateSeries()
		{
			averageStudy = null;
			midPointStudy = null;
			trueRangeStudy = null;
			onBalanceVolumeStudy = null;
		}
	}

	/// <summary>
	/// Holds one static DelegateQueue named "StudyCache" at normal thread priority, created once by
	/// the static initializer and readable only inside the assembly.
	/// </summary>
	public class StudyCacheManager
	{
		internal static DelegateQueue StudyDelegateQueue
		{
			get { return studyDelegateQueue; }
		}

		static readonly DelegateQueue studyDelegateQueue = new DelegateQueue("StudyCache", System.Threading.ThreadPriority.Normal);
	}

}
