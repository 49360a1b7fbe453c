/*
 * Builds Renko-style price-unit bars for each watched instrument from either its daily cache or
 * its zero-minute tick cache, lays them on a shared time axis, and sends full replace or
 * incremental update events to studies and the parent cache. A rebuild starts in RequestData,
 * which issues bar requests and records their ids; OnBarCacheChanged removes ids as requests are
 * satisfied and, once none are left, runs HandleDataResponse: GetInitialData builds fullBarSet,
 * RebuildTime builds timeMgr, and RebuildData fills the series and sends a replace. That replace
 * ends in CheckDataReRequest, which may widen the request and start the cycle again. Live ticks
 * then go through AddTick, which continues from the per-instrument bars kept in lastBarSet.
 * fullBarSet and lastBarSet are indexed by each instrument's position in the enumeration of
 * instToSeries keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;
using SelreVel.Core.Util;

namespace SelreVel.Core.BaseCache.TimeSeries
{
    class TSCRenko : TSCBarTypeBase
    {
        /// <summary>
        /// Once barRequestCount reaches the limit for the data mode, CheckDataReRequest only widens
        /// a request if the previous pass found more bars than the one before it.
        /// </summary>
        private const int MAX_TICK_DATA_RQST_COUNT = 30;
        private const int MAX_DAILY_DATA_RQST_COUNT = 3;
        /// <summary>
        /// Caps both multipliers. Doubling from 5 gives 5, 10, 20, ..., 640, 1280, and stops once a
        /// multiplier is at least 1000, so 1280 is the largest value reached.
        /// </summary>
        private const int MAX_BARS_BACK_MULTIPLIER = 1000;

        /// <summary>
        /// Nonzero ids returned by the bar requests of the current cycle. It is cleared before
        /// every new request, and HandleDataResponse runs when it becomes empty.
        /// </summary>
        internal List<int> outstandingRqstIds;

        /// <summary>
        /// Null until the first data response has been processed; most update paths return early
        /// while it is null.
        /// </summary>
        internal PriceUnitTimeMgr timeMgr;
        private RenkoMgr renkoMgr;
        /// <summary>
        /// Fixed in the constructor from the P&amp;F method, so a later change to BarWidth does not
        /// switch data modes here.
        /// </summary>
        private bool useDaily;

        /// <summary>
        /// How many times BarsBack (or BarsForward) to request; both are reset to 5 in
        /// InitialDataRequest and doubled by CheckDataReRequest.
        /// </summary>
        private int barsBackMultiplier;
        private int barsForwardMultiplier;
        private int barRequestCount;
        private int requestedBarsBack;
        private int requestedBarsForward;
        /// <summary>
        /// The old values hold the counts from the previous CheckDataReRequest pass, so the next
        /// pass can tell whether the last re-request found anything new.
        /// </summary>
        private int oldBarsBackFound;
        private int barsBackFound;
        private int oldBarsForwardFound;
        private int barsForwardFound;
        /// <summary>
        /// Only set in daily mode; GetInitialData reads it to find the daily cache range to build
        /// from.
        /// </summary>
        private DateTimePair requestedDtp;


        /// <summary>
        /// One bar list per instrument, null where no bars could be built. An entry is set to null
        /// again after BuildBarsFromInstrument has copied its bars into the series.
        /// </summary>
        private List<List<PriceUnitBar>> fullBarSet;

        /// <summary>
        /// Last built bar per instrument, used by AddTick as the starting bar for live ticks.
        /// </summary>
        private List<PriceUnitBar> lastBarSet;

        internal TSCRenko(TimeSeriesCache tscParent) : base(tscParent)
        {
            outstandingRqstIds = new List<int>();
            renkoMgr = new RenkoMgr();
            fullBarSet = new List<List<PriceUnitBar>>();
            lastBarSet = new List<PriceUnitBar>();
            useDaily = BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY;
            // Matched by the decrement in Dispose.
            TimeSeriesCache.TSCRenkoCounter++;
        }

        internal override void BarWindowChanged()
        {
            // A window change restarts the request cycle rather than rebuilding from bars already
            // built.
            RebuildAll();
        }

        internal override void DataRulesChanged()
        {
        }

        protected override void ClearTimeManager()
        {
            timeMgr = null;
        }

        /// <summary>
        /// A full rebuild always goes back to the server through the request cycle; the cached bars
        /// are not reused.
        /// </summary>
        protected override void RebuildAll()
        {
            InitialDataRequest();
        }

        /// <summary>
        /// Refills every series from fullBarSet and sends a replace. It must follow GetInitialData
        /// and RebuildTime, because it reads timeMgr and the bar lists that those two produce.
        /// </summary>
        protected override void RebuildData()
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("RebuildData called");
                }
                // With no instruments left, studies and parent get a CLEAR event instead of an
                // empty replace.
                if (instToSeries.Count == 0)
                {
                    DataEventArgs eventArgs = new DataEventArgs(null, null, 0,
                        DataEventArgs.DataEventType.CLEAR);
                    tscParent.SendDataEventToStudiesAndParent(eventArgs);
                    return;
                }
                // Without a time axis there are no slots to fill.
                if (timeMgr ==  null)
                {
                    return;
                }
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    List<TSCSeries> tscSeriesList = instToSeries[inst];

                    // Each series is replaced in place by a fresh empty one with the same
                    // descriptor, so old values never mix with the rebuilt ones.
                    for (int i = 0; i < tscSeriesList.Count; i++)
                    {
                        tscSeriesList[i] = new TSCSeries(tscSeriesList[i].Descriptor);
                    }
                    if (inst.IsWatching)
                    {
                        BuildBarsFromInstrument(inst);
                    }
                }
                // This replace also runs CheckDataReRequest, which may start another, wider
                // request.
                SendDataReplaceUpdate(timeMgr.RefBarIndex);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so a failed rebuild leaves whatever the
                // series held.
                log.Warn(e.StackTrace, e);
            }
        }

        protected override void SendDataReplaceUpdate()
        {
            if (timeMgr != null)
            {
                SendDataReplaceUpdate(timeMgr.RefBarIndex);
            }
        }

        private void InitialDataRequest()
        {
            // Each new cycle starts from a window five times the requested one; only the request
            // counter and the multipliers are reset here.
            barsBackMultiplier = 5;
            barsForwardMultiplier = 5;
            barRequestCount = 0;
            requestedDtp = null;
            RequestData();
        }

        private int MaxRqstCount
        {
            get
            {
                if (useDaily)
                {
                    return MAX_DAILY_DATA_RQST_COUNT;
                }
                return MAX_TICK_DATA_RQST_COUNT;
            }
        }

        /// <summary>
        /// Measures how much of the window the current time axis covers and doubles a multiplier
        /// when more is needed. Example: refBarIndex 9 and 15 time slots give barsBackFound 10 and
        /// barsForwardFound 5; with BarsBack 50 and multiplier 5 the multiplier becomes 10 and
        /// RequestData runs again. Forward widening only applies when the window is anchored at a
        /// fixed RefBarTime, not at DateTime.MaxValue.
        /// </summary>
        private void CheckDataReRequest(int refBarIndex)
        {
            // Post-increment: the count is compared before it grows, so with the tick limit of 30
            // the 31st call is the first one that requires growth.
            bool resend = barRequestCount++ >= MaxRqstCount;
            barsBackFound = refBarIndex + 1;                    // refBarIndex = (num bars in timeMgr) - 1
            barsForwardFound = timeMgr.TimeArray.Count - refBarIndex - 1;
            // Before the limit is reached these are always true; after it, only an increase over
            // the last pass keeps the doubling going.
            bool newBarsBackFound = ((barsBackFound > oldBarsBackFound) || !resend);
            bool newBarsForwardFound = ((barsForwardFound > oldBarsForwardFound) || !resend);
            oldBarsBackFound = barsBackFound;
            oldBarsForwardFound = barsForwardFound;
            bool resendNeeded = false;
            if (BarWindow.BarsBack > barsBackFound && newBarsBackFound &&
                barsBackMultiplier < MAX_BARS_BACK_MULTIPLIER)
            {
                barsBackMultiplier *= 2;
                resendNeeded = true;
            }
            if (BarWindow.RefBarTime != DateTime.MaxValue && BarWindow.BarsForward > barsForwardFound &&
                newBarsForwardFound && barsForwardMultiplier < MAX_BARS_BACK_MULTIPLIER)
            {
                barsForwardMultiplier *= 2;
                resendNeeded = true;
            }
            if (resendNeeded)
            {
                RequestData();
            }
        }

        /// <summary>
        /// Clamps a day offset to plus or minus 54900 days before it is passed to AddDays.
        /// </summary>
        private int DaysSanityCheck(int days)
        {
            if (days < -54900)
            {
                days = -54900;
            }
            else if (days > 54900)
            {
                days = 54900;
            }
            return days;
        }

        /// <summary>
        /// Starts one request round. It drops the tracked ids and each instrument's earlier
        /// requests first, so responses from an older round cannot complete this one.
        /// </summary>
        private void RequestData()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("RequestData called");
            }
            if (instToSeries.Count > 0)
            {
                outstandingRqstIds.Clear();
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    inst.ClearPreviousBarRequests(this);
                }
                if (useDaily)
                {
                    DateTime now, startDate, now2;
                    int barWindowBarsBack;
                    if (BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                            now = TimeKeeper.UtcNow;
                            now = now.Date;
                            // Integer arithmetic from left to right. With multiplier 5 and
                            // BarsBack 100: -1*5*7 = -35, /5 = -7, *100 = -700 days before today's
                            // UTC date.
                            barWindowBarsBack = DaysSanityCheck(-1 * barsBackMultiplier * 7 / 5 * BarWindow.BarsBack);
                            startDate = now.AddDays(barWindowBarsBack);
                            requestedDtp = new DateTimePair(startDate, now);
                    }
                    else
                    {
                        // The anchored window spans from backDays before the date of RefBarTime to
                        // forwardDays after it, using the same 7/5 scaling as the live case.
                        int backDays = DaysSanityCheck(-1 * barsBackMultiplier * 7 / 5 * BarWindow.BarsBack);
                        now = BarWindow.RefBarTime;
                        now = now.Date;
                        DateTime sDate = now.AddDays(backDays);
                        int forwardDays =
                            DaysSanityCheck(barsForwardMultiplier * 7 / 5 * BarWindow.BarsForward);
                        now = BarWindow.RefBarTime;
                        now = now.Date;
                        DateTime eDate = now.AddDays(forwardDays);
                        requestedDtp = new DateTimePair(sDate, eDate);
                    }
                    RequestDailyCoreData();
                }
                else
                {
                    RequestZeroCoreData();
                }
            }
        }

        /// <summary>
        /// Asks each instrument for daily bars over requestedDtp. A return of 0 is not tracked, so
        /// it never delays HandleDataResponse.
        /// </summary>
        private void RequestDailyCoreData()
        {
            foreach (BaseInst inst in instToSeries.Keys)
            {
                int ret = inst.RequestBars(this, requestedDtp.StartDate, requestedDtp.EndDate,
                    BaseInst.PrimitiveBarWidth.DAILY);
                if (ret != 0)
                {
                    outstandingRqstIds.Add(ret);
                }
            }
        }

        /// <summary>
        /// Issues separate back and forward zero-minute window requests around RefBarTime. Example:
        /// BarsBack 200 with multiplier 5 asks for 1000 primitive bars back. requestedBarsBack and
        /// requestedBarsForward are kept for GetInitialData, which uses them to slice the cache.
        /// </summary>
        private void RequestZeroCoreData()
        {
            foreach (BaseInst inst in instToSeries.Keys)
            {
                if (BarWindow.BarsBack != 0)
                {
                        requestedBarsBack = BarWindow.BarsBack * barsBackMultiplier;
                        BarWindowState barState = new BarWindowState(BarWindow.RefBarTime,
                            requestedBarsBack, 0);
                        int ret1 = inst.RequestBarWindow(this, barState, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                        if (ret1 != 0)
                        {
                            outstandingRqstIds.Add(ret1);
                        }
                }
                if (BarWindow.BarsForward != 0)
                {
                    requestedBarsForward = BarWindow.BarsForward * barsForwardMultiplier;
                    BarWindowState fwdRqstState = new BarWindowState(BarWindow.RefBarTime, 0,
                        requestedBarsForward);
                    int ret = inst.RequestBarWindow(this, fwdRqstState, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if (ret != 0)
                    {
                        outstandingRqstIds.Add(ret);
                    }
                }
            }
        }

        /// <summary>
        /// Sends every series as a full replace built on the current time axis, then checks whether
        /// the window still needs more data. The loop through CheckDataReRequest means a replace
        /// can start another request round.
        /// </summary>
        private void SendDataReplaceUpdate(int refBarIndex)
        {
            if (timeMgr == null || instToSeries.Count == 0)
            {
                return;
            }
            InstUpdateCollection instUpdateCol = new InstUpdateCollection();
            foreach (BaseInst inst in instToSeries.Keys)
            {
                InstEntry[] entries = GetInstEntries(inst);
                InstUpdate instUpdate = new InstUpdate(inst, entries);

                foreach (TSCSeries tscSeries in instToSeries[inst])
                {
                    // Each series is sent with index -1 and its flag set to true, unlike the
                    // updates sent by AddTick.
                    SeriesUpdate tscSeriesUpdate = new SeriesUpdate(inst, tscSeries, -1, true, entries);
                    instUpdate.Add(tscSeriesUpdate);
                }
                instUpdateCol.Add(instUpdate);
            }
            if (instUpdateCol.Count > 0)
            {
                DataEventArgs eventArgs = new DataEventArgs(timeMgr.TimeArray, instUpdateCol,
                    refBarIndex, DataEventArgs.DataEventType.REPLACE);
                tscParent.SendDataEventToStudiesAndParent(eventArgs);
            }
            CheckDataReRequest(refBarIndex);
        }

        /// <summary>
        /// Returns the position of inst in the enumeration of instToSeries keys, found by
        /// reference, or -1. This matches the fullBarSet and lastBarSet entries because
        /// GetInitialData adds one entry per key in the same order.
        /// </summary>
        private int GetInstIndex(BaseInst inst)
        {
            int instIndex = -1;
            int i = 0;
            foreach (BaseInst cachedInst in instToSeries.Keys)
            {
                if (ReferenceEquals(cachedInst, inst))
                {
                    instIndex = i;
                    break;
                }
                i++;
            }
            return instIndex;
        }

        /// <summary>
        /// Copies one instrument's built bars into its series. Every series is first padded to the
        /// length of TimeArray with a Gap or NaN, so each index lines up with a time slot. Each bar
        /// is then placed at the slot whose time matches it.
        /// </summary>
        private void BuildBarsFromInstrument(BaseInst inst)
        {
            int instIndex = GetInstIndex(inst);
            if (instIndex < 0)
            {
                log.Error("BaseInst not found " + inst);
                return;
            }
            List<PriceUnitBar> barList = fullBarSet[instIndex];
            if (barList == null || barList.Count == 0)
            {
                return;
            }
            foreach (TSCSeries tscSeries in instToSeries[inst])
            {
                for (int i = 0; i < timeMgr.TimeArray.Count; i++)
                {
                    // Direction series store DirectionField values in Vals; all other descriptors
                    // use DoubleVals. Descriptors not handled in the switch below keep their NaN
                    // padding.
                    if (ReferenceEquals(tscSeries.Descriptor, TSCDescriptor.PF_DIRECTION))
                    {
                        tscSeries.Vals.Add(DirectionField.Gap);
                    }
                    else
                    {
                        tscSeries.DoubleVals.Add(double.NaN);
                    }
                }

                foreach (PriceUnitBar bar in barList)
                {
                    // Bars whose time is not on the time axis get a negative index and are
                    // skipped.
                    int index = timeMgr.TimeArray.BinarySearch(bar.Time, AspenDate.DTC);
                    if (index >= 0)
                    {
                        if (bar.Time != timeMgr.TimeArray[index])
                        {
                            log.Error("Internal error matching time: " + bar.Time + " vs " +
                                timeMgr.TimeArray[index]);
                            continue;
                        }
                        AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                        // Box size in feed units, which High and Low need to give the bar's
                        // extremes.
                        int feedPrice = PriceUnitBar.ComputeFeedPrice(BarWidth.PFBoxSize, scale);
                        switch (tscSeries.Descriptor.Id)
                        {
                            case (int)TSCDescriptor.IdEnum.HIGH:
                                tscSeries.DoubleVals[index] = ScalePrice(bar.High(feedPrice), tscSeries.Descriptor,
                                    scale);
                                break;
                            case (int)TSCDescriptor.IdEnum.LOW:
                                tscSeries.DoubleVals[index] = ScalePrice(bar.Low(feedPrice), tscSeries.Descriptor,
                                    scale);
                                break;
                            case (int)TSCDescriptor.IdEnum.CLOSE:
                                tscSeries.DoubleVals[index] = ScalePrice(bar.Close, tscSeries.Descriptor, scale);
                                break;
                            case (int)TSCDescriptor.IdEnum.OPEN:
                                tscSeries.DoubleVals[index] = ScalePrice(bar.Open, tscSeries.Descriptor, scale);
                                break;
                            case (int) TSCDescriptor.IdEnum.PF_DIRECTION:
                                tscSeries.Vals[index] = new DirectionField(bar.Dir);
                                break;
                        }
                    }
                }
            }
            // The last bar seeds AddTick. Nulling the list means a later RebuildData without a new
            // GetInitialData leaves this instrument's series empty. A list with one bar is kept,
            // and lastBarSet stays null for it.
            if (barList.Count > 1)
            {
                lastBarSet[instIndex] = barList[barList.Count - 1];
                fullBarSet[instIndex] = null;
            }
        }

        /// <summary>
        /// Rebuilds fullBarSet and resets lastBarSet, adding exactly one entry to each for every
        /// instrument so the indexes stay aligned even when an instrument is skipped.
        /// </summary>
        private void GetInitialData()
        {
            lastBarSet.Clear();
            fullBarSet.Clear();
            if (useDaily)
            {
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    lastBarSet.Add(null);
                    if (!inst.IsWatching || inst.DailyCache.Count == 0)
                    {
                        fullBarSet.Add(null);
                        continue;
                    }
                    // Daily bars are cut to the range closest to requestedDtp; an empty or
                    // negative range yields no bars.
                    int start = inst.DailyCache.IndexClosestToDate(requestedDtp.StartDate);
                    int end = inst.DailyCache.IndexClosestToDate(requestedDtp.EndDate);
                    if (end <= start || end < 0 || start < 0)
                    {
                        fullBarSet.Add(null);
                        continue;
                    }
                    AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                    int boxSize = PointAndFigureMgr.ComputeFeedPrice(BarWidth.PFBoxSize, scale);
                    // Reversal and open offsets are percentages of the box. Example: box 25 with
                    // PFReversal 300 gives 75.
                    int reversal = boxSize * BarWidth.PFReversal / 100;
                    int openPct = boxSize * BarWidth.OpenPercent / 100;
                    fullBarSet.Add(renkoMgr.BuildBarsFromCache(inst.DailyCache, start, end,
                        BarWidth.PFMethod, boxSize, reversal, openPct));
                }
            }
            else
            {
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    lastBarSet.Add(null);
                    if (!inst.IsWatching || inst.ZeroMinuteCache.Count == 0)
                    {
                        fullBarSet.Add(null);
                        continue;
                    }
                    int start = 0;
                    int end = 0;
                    // Live window: it ends at the newest primitive bar and reaches
                    // requestedBarsBack bars back, clamped to the oldest one. An end index of 0 or
                    // less yields no bars.
                    if (BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                        end = inst.ZeroMinuteCache.NewestIndex;
                        if (end <= 0)
                        {
                            fullBarSet.Add(null);
                            continue;
                        }
                        start = end - requestedBarsBack;
                        if (start < inst.ZeroMinuteCache.OldestIndex)
                        {
                            start = inst.ZeroMinuteCache.OldestIndex;
                        }
                    }
                    else
                    {
                        // Anchored window: it is centred on the bar closest to RefBarTime.
                        // Example: closest index 5000, back 1000, forward 500 gives start 4000 and
                        // end 5501, with the end clamped to NewestIndex.
                        end = inst.ZeroMinuteCache.IndexClosestToDate(BarWindow.RefBarTime);
                        if (end <= 0)
                        {
                            fullBarSet.Add(null);
                            continue;
                        }
                        start = end - requestedBarsBack;
                        if (start < inst.ZeroMinuteCache.OldestIndex)
                        {
                            start = inst.ZeroMinuteCache.OldestIndex;
                        }
                        end += requestedBarsForward + 1;
                        if (end > inst.ZeroMinuteCache.NewestIndex)
                        {
                            end = inst.ZeroMinuteCache.NewestIndex;
                        }
                    }
                    AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                    int boxSize = PriceUnitBar.ComputeFeedPrice(BarWidth.PFBoxSize, scale);
                    int reversal = boxSize * BarWidth.PFReversal / 100;
                    int openPct = boxSize * BarWidth.OpenPercent / 100;
                    fullBarSet.Add(renkoMgr.BuildBarsFromCache(inst.ZeroMinuteCache, start, end, 
                        BarWidth.PFMethod, boxSize, reversal, openPct));
                }
            }
        }

        /// <summary>
        /// fullBarSet is only empty when there are no instruments; entries that are null still
        /// count, and PriceUnitTimeMgr builds the shared axis from all of them.
        /// </summary>
        private void RebuildTime()
        {
            if (fullBarSet.Count == 0)
            {
                timeMgr = null;
                return;
            }
            timeMgr = new PriceUnitTimeMgr(BarWindow, BarWidth, TimeKeeper, fullBarSet);
            timeMgr.Initialize();
        }

        /// <summary>
        /// The order matters: bars first, then the time axis built from them, then the series
        /// filled on that axis.
        /// </summary>
        private void HandleDataResponse()
        {
            GetInitialData();
            RebuildTime();
            RebuildData();
        }

        /// <summary>
        /// Applies the newest primitive bar of a cache event to the instrument's last Renko bar and
        /// updates only the fields that changed. It returns an UPDATE event, or null when nothing
        /// changed, on error, or when the change falls before the visible window.
        /// </summary>
        internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs eventArgs)
        {
            // insert tick
            int instIndex = GetInstIndex(inst);
            if (instIndex < 0)
            {
                log.Error("BaseInst not found " + inst);
                return null;
            }
            // The tick is the cache's current bar, not necessarily a newly added one.
            BaseBar tick = eventArgs.CurBarCache[eventArgs.CurBar];
            PriceUnitBar bar = lastBarSet[instIndex];
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            int boxSize = PointAndFigureMgr.ComputeFeedPrice(BarWidth.PFBoxSize, scale);
            int reversal = boxSize * BarWidth.PFReversal / 100;
            int openPct = boxSize * BarWidth.OpenPercent / 100;
            RenkoMgr.ChangedVals ret;
            // Captured once, so every bar produced by this tick is judged against the same
            // reference index.
            int refBarIndex = timeMgr.RefBarIndex;
            bool seriesAdded = false;
            bool refBarReached = true;
            do
            {
                // The same tick is fed again on each pass, so one large move can produce several
                // bars. bar is updated by reference, and the loop ends when the result is 0; ERROR
                // and NONE return null at once.
                ret = renkoMgr.AddTick(ref bar, tick, BarWidth.PFMethod, boxSize, reversal, openPct);
                if (ret ==  RenkoMgr.ChangedVals.ERROR || ret == RenkoMgr.ChangedVals.NONE)
                {
                    return null;
                }
                if (ret == RenkoMgr.ChangedVals.NEW_BAR_ADDED)
                {
                    lastBarSet[instIndex] = bar;
                }
                // Gets or creates the time slot for the bar; the index may lie past the current
                // end of the series.
                int futureIndex = timeMgr.InsertUpdateNewTick(bar.Time);
                if (InstEnums.IsNotANumber(futureIndex))    
                {
                    return null;
                }

                // is this PU bar outside the window?
                if (futureIndex < refBarIndex - BarWindow.BarsBack)
                {
                    refBarReached = false;
                }

                foreach (BaseInst cachedInst in instToSeries.Keys)
                {
                    foreach (TSCSeries tscSeries in instToSeries[cachedInst])
                    {
                        // Only the series of the instrument that sent the tick change; the other
                        // instruments are left as they are.
                        if (inst.Equals(cachedInst))
                        {
                            if (ReferenceEquals(tscSeries.Descriptor, TSCDescriptor.PF_DIRECTION))
                            {
                                List<BaseFieldUpdate> vals = tscSeries.Vals;
                                // Series are padded up to the new slot so the write below is in
                                // range; seriesAdded tells receivers the length grew.
                                while (vals.Count <= futureIndex)
                                {
                                    vals.Add(DirectionField.Gap);
                                    seriesAdded = true;
                                }
                                // ChangedVals is tested as bit flags; a new bar rewrites every
                                // field, while an update rewrites only the fields whose flag is
                                // set.
                                if ((ret & (RenkoMgr.ChangedVals.NEW_BAR_ADDED | RenkoMgr.ChangedVals.DIRECTION_CHANGED))
                                    != 0)
                                {
                                    vals[futureIndex] = new DirectionField(bar.Dir);
                                }
                                continue;
                            }
                            List<double> doubleVals = tscSeries.DoubleVals;
                            while (doubleVals.Count <= futureIndex)
                            {
                                doubleVals.Add(double.NaN);
                                seriesAdded = true;
                            }
                            switch (tscSeries.Descriptor.Id)
                            {
                                case (int) TSCDescriptor.IdEnum.HIGH:
                                    if ((ret & (RenkoMgr.ChangedVals.NEW_BAR_ADDED | 
                                                RenkoMgr.ChangedVals.HIGH_CHANGED)) == 0)
                                    {
                                        break;
                                    }
                                    doubleVals[futureIndex] = ScalePrice(bar.High(boxSize), tscSeries.Descriptor, scale);
                                    break;
                                case (int)TSCDescriptor.IdEnum.LOW:
                                    if ((ret & (RenkoMgr.ChangedVals.NEW_BAR_ADDED | 
                                                RenkoMgr.ChangedVals.LOW_CHANGED)) == 0)
                                    {
                                        break;
                                    }
                                    doubleVals[futureIndex] = ScalePrice(bar.Low(boxSize), tscSeries.Descriptor, scale);
                                    break;
                                case (int)TSCDescriptor.IdEnum.OPEN:
                                    if ((ret & (RenkoMgr.ChangedVals.NEW_BAR_ADDED |
                                                RenkoMgr.ChangedVals.OPEN_CHANGED)) == 0)
                                    {
                                        break;
                                    }
                                    doubleVals[futureIndex] = ScalePrice(bar.Open, tscSeries.Descriptor, scale);
                                    break;
                                case (int)TSCDescriptor.IdEnum.CLOSE:
                                    if ((ret & (RenkoMgr.ChangedVals.NEW_BAR_ADDED | 
                                                RenkoMgr.ChangedVals.CLOSE_CHANGED)) == 0)
                                    {
                                        break;
                                    }
                                    doubleVals[futureIndex] = ScalePrice(bar.Close, tscSeries.Descriptor, scale);
                                    break;
                            }
                        }
                    }
                }
            } while (ret != 0);
            if (!refBarReached)
            {
                return null;
            }
            InstUpdateCollection instUpdateCol = new InstUpdateCollection();
            foreach (BaseInst cachedInst in instToSeries.Keys)
            {
                InstEntry[] entries = GetInstEntries(cachedInst);
                InstUpdate instUpdate = new InstUpdate(cachedInst, entries);
                foreach (TSCSeries tscSeries in instToSeries[cachedInst])
                {
                    // Sent with index Int32.MinValue and seriesAdded, which is set when any series
                    // was lengthened during this tick.
                    SeriesUpdate tscSeriesUpdate = new SeriesUpdate(cachedInst, tscSeries,
                        Int32.MinValue, seriesAdded, entries);
                    instUpdate.Add(tscSeriesUpdate);
                }
                instUpdateCol.Add(instUpdate);
            }
            return new DataEventArgs(timeMgr.TimeArray, instUpdateCol, refBarIndex, 
                DataEventArgs.DataEventType.UPDATE);

        }


        /// <summary>
        /// No bars are made on a time basis; new bars come only from ticks through AddTick.
        /// </summary>
        protected override DataEventArgs CheckNewBar()
        {
            return null;
        }

        protected override bool RequiresZeroMinute
        {
            get { return false; }
        }

        protected override bool WaitRequestOutstanding
        {
            get { return false; }
        }

        /// <summary>
        /// Unlike useDaily, this reads BarWidth on every call.
        /// </summary>
        protected override BaseInst.PrimitiveBarWidth PrimitiveBW
        {
            get
            {
                if (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY)
                {
                    return BaseInst.PrimitiveBarWidth.DAILY;
                }
                return BaseInst.PrimitiveBarWidth.ZERO_MINUTE;
            }
        }

        /// <summary>
        /// Routes cache events into the request cycle and the live tick path. Exceptions are logged
        /// with the sender and parameters and then swallowed.
        /// </summary>
        protected override void OnBarCacheChanged(IAspenDisposable sender, Object parms)
        {
            try
            {
                if (isDisposed)
                {
                    return;
                }
                BarCacheEventArgs eventArgs = (BarCacheEventArgs)parms;
                if (log.IsDebugEnabled)
                {
                    log.Debug("OnBarCacheChanged called");
                }
                UpdateInstEntries((BaseInst)sender, eventArgs.InstList);
                switch (eventArgs.ChangedVal)
                {
                    case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
                    case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
                        DataEventArgs dataEventArgs = null;
                        // Ticks that arrive before the first data response has built a time axis
                        // are dropped.
                        if (timeMgr == null)
                        {
                            break;
                        }
                        dataEventArgs = AddTick((BaseInst) sender, eventArgs);
                        if (dataEventArgs != null)
                        {
                            tscParent.SendDataEventToStudiesAndParent(dataEventArgs);
                        }
                        break;
                    case BarCacheEventArgs.ChangedVals.REPLACE:
                        // Only a replace with no request id rebuilds from the caches; replaces
                        // that answer a request are handled when the request is satisfied.
                        if (eventArgs.RequestID == 0)
                        {
                            HandleDataResponse();
                        }
                        break;
                    case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Got request satisfied: " + eventArgs);
                        }
                        if (outstandingRqstIds.Count != 0)
                        {
                            outstandingRqstIds.Remove(eventArgs.RequestID);
                        }
                        // Also runs when no ids were tracked, for example when every request call
                        // returned 0.
                        if (outstandingRqstIds.Count == 0)
                        {
                            HandleDataResponse();
                        }
                        break;
                    case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
                        // The date calculator is reset before the request cycle restarts, so the
                        // new data is built with it.
                        InitBarDateCalculator(sender as BaseInst);
                        RebuildAll();
                        break;
                    default:
                        log.Error("Internal error: undefined changed val:" + eventArgs.ChangedVal);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Warn("Sender:" + sender + ", parms:" + parms + ", exception:" + e, e);
            }
        }

        /// <summary>
        /// Holiday changes are only logged; nothing is rebuilt.
        /// </summary>
        protected override void OnHolidayInfoChanged(IAspenDisposable sender, Object parms)
        {
            if (isDisposed)
            {
                return;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("OnHolidayInfoChanged called");
            }
        }

        protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, Object parms)
        {
            if (isDisposed)
            {
                return;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("OnTimeZoneInfoChanged called");
            }
            // Re-sends the existing data without rebuilding it; the replace also runs
            // CheckDataReRequest.
            if (timeMgr != null && instToSeries.Count > 0)
            {
                SendDataReplaceUpdate(timeMgr.RefBarIndex);
            }
        }

        protected override void OnConnectionInfoChanged(IAspenDisposable sender, Object parms)
        {
            if (isDisposed)
            {
                return;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("OnConnectionInfoChanged called");
            }
            // On reconnect, tracked ids and old requests are dropped and a new request cycle
            // starts from the initial multipliers.
            if (((ConnectionInfo.ConState)parms) == ConnectionInfo.ConState.READY)
            {
                outstandingRqstIds.Clear();
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    inst.ClearPreviousBarRequests(this);
                }
                RebuildAll();
            }
        }

        /// <summary>
        /// Stops watching every instrument cache before clearing the maps, so no further bar events
        /// reach this object. The instance counter is then decremented to match the constructor.
        /// </summary>
        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            foreach (BaseInst inst in instToSeries.Keys)
            {
                inst.RemoveBarCacheWatcher(this);
            }
            instToSeries.Clear();
            outstandingRqstIds.Clear();
            TimeSeriesCache.TSCRenkoCounter--;
            base.Dispose();
        }
    }
}
