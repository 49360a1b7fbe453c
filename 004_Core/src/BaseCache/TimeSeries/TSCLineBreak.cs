/*
 * Maintains line break price series (high, low, open, close and direction) for a set of
 * instruments, built from each instrument's daily or zero-minute bar cache depending on the bar
 * width's method. A rebuild issues bar requests sized by growing multipliers. When every
 * outstanding request id is satisfied, GetInitialData turns the cached bars into line break bars
 * through LineBreakMgr, RebuildTime builds a PriceUnitTimeMgr time axis from them, and RebuildData
 * lays the bars onto that axis and sends a REPLACE event. After each replace, CheckDataReRequest
 * compares the bars found with the bar window and may double the multipliers and request again, up
 * to a round limit. Live ticks then extend or change the last line break bar through AddTick and
 * go out as UPDATE events, with fullBarSet, instToSeries and the time manager shared by every
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.Util;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;

namespace SelreVel.Core.BaseCache.TimeSeries
{
    /// <summary>
    ///  Line break implementation of a time series cache, built from
    ///  either the daily or the 0_min bar cache.
    /// </summary>
    internal class TSCLineBreak : TSCBarTypeBase
    {
        /// <summary>
        /// Ids of bar requests still waiting for a REQUEST_SATISFIED event. Only nonzero ids are
        /// stored, and the list draining to empty is what triggers HandleDataResponse.
        /// </summary>
        internal List<int> outstandingRqstIds;
        /// <summary>
        /// Shared time axis built from fullBarSet in RebuildTime. It is null until the first data
        /// response and after ClearTimeManager; while it is null, ticks are dropped and RebuildData
        /// and replace sends return early.
        /// </summary>
        internal PriceUnitTimeMgr timeMgr;

        /// <summary>
        /// Turns primitive cache bars into line break bars, in bulk through BuildBarsFromCache and
        /// one tick at a time through AddTick.
        /// </summary>
        private LineBreakMgr tlbMgr;
        /// <summary>
        /// Scales the bar window's BarsBack when sizing requests. It starts at 5 in
        /// InitialDataRequest and doubles in CheckDataReRequest while the window is not filled: 5,
        /// 10, ..., 640, 1280. Doubling stops there, because 640 is below the cap of 1000 and 1280
        /// is not.
        /// </summary>
        private int barsBackMultiplier;
        private int barsForwardMultiplier;
        /// <summary>
        /// Request rounds since InitialDataRequest, compared with MaxRqstCount before being
        /// incremented.
        /// </summary>
        private int barRequestCount;
        /// <summary>
        /// Bar counts of the last zero-minute requests. GetInitialData reuses them to pick the
        /// cache index range, so they must match the round just satisfied.
        /// </summary>
        private int requestedBarsBack;
        private int requestedBarsForward;

        /// <summary>
        /// After this many rounds, a re-request also needs the last round to have found more bars:
        /// 30 rounds for zero-minute data and 3 for daily data.
        /// </summary>
        private const int MAX_TICK_DATA_RQST_COUNT = 30;
        private const int MAX_DAILY_DATA_RQST_COUNT = 3;
        /// <summary>
        /// Upper bound on both the back and the forward multiplier.
        /// </summary>
        private const int MAX_BARS_BACK_MULTIPLIER = 1000;
        private const int MAX_PREV_BARS = 3;
        /// <summary>
        /// Counts from the previous CheckDataReRequest, kept to tell whether the latest round found
        /// more bars back or forward than the one before.
        /// </summary>
        private int oldBarsBackFound;
        private int barsBackFound;
        private int oldBarsForwardFound;
        private int barsForwardFound;
        /// <summary>
        /// Selects date-range requests and DailyCache when true, or bar-window requests and
        /// ZeroMinuteCache when false.
        /// </summary>
        private bool useDaily;
        /// <summary>
        /// Date range of the latest daily request, read by GetInitialData to locate cache indexes.
        /// InitialDataRequest resets it to null, and RequestData sets it again in daily mode.
        /// </summary>
        private DateTimePair requestedDtp;
        /// <summary>
        /// Holds one entry per instrument, in instToSeries.Keys order, matching the positions
        /// GetInstIndex counts. An entry is null when the instrument had no usable bars, and
        /// AddTick replaces such a null with a new list.
        /// </summary>
        private List<List<PriceUnitBar>> fullBarSet;  // parallel to list of instruments


        /// <summary>
        /// Called from factory in TimeSeriesCache class
        /// </summary>
        ///
        internal TSCLineBreak(TimeSeriesCache tscParent)
            : base(tscParent)
        {
            this.outstandingRqstIds = new List<int>();
            this.tlbMgr = new LineBreakMgr();
            this.fullBarSet = new List<List<PriceUnitBar>>();
            // Set only here, so it keeps the method in effect at construction.
            this.useDaily = (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY);

            // Counts live instances. Dispose decrements it once per instance.
            TimeSeriesCache.TSCLineBreakCounter++;
        }//end TSCLineBreak

        internal override void BarWindowChanged()
        {
            // A window change throws away the request sizes reached so far and starts a fresh
            // request cycle.
            RebuildAll();
        }//end BarWindowChanged

        /// <summary>
        /// Data rule changes trigger no rebuild or request.
        /// </summary>
        internal override void DataRulesChanged()
        {

        }//end DataRulesChanged

        protected override void ClearTimeManager()
        {
            // Until the next data response rebuilds the axis, ticks, RebuildData and replace sends
            // all do nothing.
            this.timeMgr = null;
        }//end ClearTimeManager

        protected override void RebuildAll()
        {
            // The rebuilt data arrives later, through REQUEST_SATISFIED, not within this call.
            InitialDataRequest();
        }//end RebuildAll

        protected override void RebuildData()
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("RebuildData called");

                //just act on the clear
                if (this.instToSeries.Count == 0)
                {
                    // With no instruments, listeners get a CLEAR event with no time array or
                    // update collection, and nothing else is done.
                    DataEventArgs args = new DataEventArgs(null, null,
                                             0,
                                             DataEventArgs.DataEventType.CLEAR);
                    tscParent.SendDataEventToStudiesAndParent(args);
                    return;
                }//end if no data to advance on

                // Without a time axis there are no slots to fill, as happens before the first data
                // response.
                if (this.timeMgr == null)
                    return;


                //first clear all the outdated info from the data series objects
                //stuff added into the series list will get replaced too
                foreach (BaseInst inst in this.instToSeries.Keys)
                {
                    // Each series is swapped in place for an empty one with the same descriptor.
                    // The map keeps its list objects, and BuildBarsFromInstrument pads from zero
                    // length.
                    List<TSCSeries> oldList = this.instToSeries[inst];
                    for (int i = 0; i < oldList.Count; i++)
                    {
                        TSCSeries newSeries = new TSCSeries(oldList[i].Descriptor);
                        oldList[i] = newSeries;
                    }

                    // Instruments that are not being watched keep empty series; GetInitialData
                    // also stores null bars for them.
                    if (inst.IsWatching)
                        BuildBarsFromInstrument(inst);

                }//end foreach inst


                // Sends the full rebuilt set, then lets SendDataReplaceUpdate decide whether more
                // data must be requested.
                SendDataReplaceUpdate(this.timeMgr.RefBarIndex);

            }
            catch (Exception e)
            {
                // Failures are only logged as warnings and are not rethrown.
                log.Warn(e.StackTrace,e);
            }
        }//end RebuildData

        protected override void SendDataReplaceUpdate()
        {
            // Does nothing before the first time axis exists.
            if (this.timeMgr != null)
                SendDataReplaceUpdate(this.timeMgr.RefBarIndex);
        }

        private void InitialDataRequest()
        {
            // Both multipliers restart at 5 and the round count at 0, so a rebuild does not
            // inherit the request size of earlier rounds.
            this.barsBackMultiplier = 5;
            this.barsForwardMultiplier = 5;
            this.barRequestCount = 0;
            this.requestedDtp = null;
            RequestData();

        }//end InitialDataRequest

        private int MaxRqstCount
        {
            get
            {
                // Zero-minute data allows more rounds than daily data.
                if (!this.useDaily)
                    return MAX_TICK_DATA_RQST_COUNT;

                return MAX_DAILY_DATA_RQST_COUNT;
            }
        }//end MaxRqstCount

        private void CheckDataReRequest(int refBarIndex)
        {
            // Post-increment means the test uses the count before this round. With the daily limit
            // of 3, rounds 0, 1 and 2 are not giving up, and round 3 onward is.
            bool giveUp = (this.barRequestCount++ >= MaxRqstCount);
            // refBarIndex is zero-based, so index 99 means 100 bars up to and including the
            // reference bar. Everything after it counts as forward; for example, a time array of
            // 120 gives 20 forward bars.
            this.barsBackFound = refBarIndex + 1; //index vs count
            this.barsForwardFound = this.timeMgr.TimeArray.Count - refBarIndex - 1;
            // Before the limit both flags are true. After it, a retry needs this round to have
            // found more bars than the last one, so a source with no more data ends the loop.
            bool gotNewBack = (this.barsBackFound > this.oldBarsBackFound || !giveUp);
            bool gotNewForward = (this.barsForwardFound > this.oldBarsForwardFound || !giveUp);
            this.oldBarsBackFound = this.barsBackFound;
            this.oldBarsForwardFound = this.barsForwardFound;
            bool needsRefresh = false;


            // Example: BarsBack 200 with only 150 found raises the multiplier from 5 to 10, and
            // the next request covers twice the span.
            if (this.BarWindow.BarsBack > this.barsBackFound &&
                gotNewBack && this.barsBackMultiplier < MAX_BARS_BACK_MULTIPLIER)
            {
                this.barsBackMultiplier *= 2;
                needsRefresh = true;
            }//end if more bars back needed

            // Forward bars are sought only when the window is anchored at a reference time;
            // DateTime.MaxValue means the window ends at the latest data. The forward multiplier
            // shares the back multiplier's cap.
            if (this.BarWindow.RefBarTime != DateTime.MaxValue &&
                this.BarWindow.BarsForward > this.barsForwardFound &&
                gotNewForward && this.barsForwardMultiplier < MAX_BARS_BACK_MULTIPLIER)
            {
                this.barsForwardMultiplier *= 2;
                needsRefresh = true;
            }//end if more bars forward needed

            // One RequestData covers both directions, using the current value of both multipliers.
            if (needsRefresh)
                RequestData();
        }//end CheckDataReRequest

        private int DaysSanityCheck(int days)
        {
            // Keeps the day offsets passed to AddDays within plus or minus 54900; any larger
            // product of multiplier and bar count is cut to that bound.
            const int MAX_DAYS = 54900;

            if      (days < -MAX_DAYS) days = -MAX_DAYS;
            else if (days > MAX_DAYS)  days = MAX_DAYS;

            return days;

        }//end DaysSanityCheck

        private void RequestData()
        {
            if (log.IsDebugEnabled) log.Debug("RequestData called");
            if (this.instToSeries.Count > 0)
            {
                // Clearing the id list first means only this round's requests must be satisfied
                // before HandleDataResponse runs.
                this.outstandingRqstIds.Clear();

                //To speed processing, remove any server requests for this tsc
                //that are still there.
                foreach (BaseInst inst in this.instToSeries.Keys)
                {
                    inst.ClearPreviousBarRequests(this);

                }//end foreach inst

                if (this.useDaily)
                {
                    //for dates, we just take a huge chunk.
                    //1.4 times barsBack (compare 7days/5bars) for active period times the multiplier for the shift.
                    int calcDays;
                    DateTime today = TimeKeeper.UtcNow.Date;
                    // With no reference time, the range ends today and has no forward part.
                    if (this.BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                        // Integer math runs left to right. Multiplier 5 and BarsBack 100 give
                        // 5*7=35, 35/5=7 and 7*100=700, so the range starts 700 days before today.
                        calcDays = DaysSanityCheck(-1 * this.barsBackMultiplier * 7 / 5 * BarWindow.BarsBack);
                        DateTime start = today.AddDays(calcDays);
                        this.requestedDtp = new DateTimePair(start, today);
                    }
                    else
                    {
                        int daysBack = DaysSanityCheck( - 1 * this.barsBackMultiplier * 7 / 5 * BarWindow.BarsBack);
                        DateTime DTCrefBarTime = BarWindow.RefBarTime.Date;
                        DateTime start = DTCrefBarTime.AddDays(daysBack);
                        // The forward span uses the same formula from the reference date.
                        // Multiplier 10 and BarsForward 20 give 70/5=14 and 14*20=280 days after
                        // it.
                        int daysFwd = DaysSanityCheck(this.barsForwardMultiplier * 7 / 5 * BarWindow.BarsForward);
                         DTCrefBarTime = BarWindow.RefBarTime.Date;
                        DateTime end = DTCrefBarTime.AddDays(daysFwd);
                        this.requestedDtp = new DateTimePair(start, end);
                    }
                    RequestDailyCoreData();
                }
                else
                {
                    // Zero-minute data is requested as bar counts around the reference time rather
                    // than as dates.
                    RequestZeroCoreData();
                }


            }//end if there is data to ask for

        }//end RequestData

        private void RequestDailyCoreData()
        {
            foreach (BaseInst inst in this.instToSeries.Keys)
            {
                // Each instrument gets one daily request over the same range. An id of 0 is not
                // tracked, so that request never holds up HandleDataResponse.
                int id = inst.RequestBars(this, this.requestedDtp.StartDate, this.requestedDtp.EndDate,
                                   BaseInst.PrimitiveBarWidth.DAILY);
                if (id != 0)
                    this.outstandingRqstIds.Add(id);

            }//end foreach inst
        }//end RequestDailyCoreData

        private void RequestZeroCoreData()
        {
            foreach (BaseInst inst in this.instToSeries.Keys)
            {
                // Back and forward go out as separate requests, each only for a nonzero side of
                // the window, so one instrument adds 0, 1 or 2 ids.
                if (BarWindow.BarsBack != 0)
                {
                    // Example: BarsBack 200 with multiplier 10 asks for 2000 zero-minute bars back
                    // from RefBarTime. The field keeps this value for GetInitialData.
                    this.requestedBarsBack = BarWindow.BarsBack * this.barsBackMultiplier;
                    BarWindowState bws = new BarWindowState(BarWindow.RefBarTime,
                                                            this.requestedBarsBack, 0);
                    int id = inst.RequestBarWindow(this, bws,
                                        BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if (id != 0)
                        this.outstandingRqstIds.Add(id);
                }
                if (BarWindow.BarsForward != 0)
                {
                    this.requestedBarsForward = BarWindow.BarsForward * this.barsForwardMultiplier;
                    BarWindowState bws = new BarWindowState(BarWindow.RefBarTime,
                                                            0, this.requestedBarsForward);
                    int id = inst.RequestBarWindow(this, bws,
                                        BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if (id != 0)
                        this.outstandingRqstIds.Add(id);
                }


            }//end foreach inst
        }//end RequestZeroCoreData

        private void SendDataReplaceUpdate(int refBarIndex)
        {
            //check we are ready to send and exit if not
            if (this.timeMgr == null || this.instToSeries.Count == 0)
                return;

            //build n by m collection instid vs time
            InstUpdateCollection coll = new InstUpdateCollection();
            foreach (BaseInst inst in this.instToSeries.Keys)
            {
                // Entries are fetched once per instrument and shared by its InstUpdate and all of
                // its SeriesUpdates.
                InstEntry[] entries = GetInstEntries(inst);
                InstUpdate inUp = new InstUpdate(inst, entries);
                foreach (TSCSeries s in this.instToSeries[inst])
                {
                    // In a replace, every series is sent whole, with index -1 and the flag true,
                    // unlike the per-tick updates built in AddTick.
                    SeriesUpdate up = new SeriesUpdate(inst, s, -1, true, entries);
                    inUp.Add(up);
                }
                coll.Add(inUp);
            }
            // One entry is added per instrument, so this holds whenever any instrument exists.
            if (coll.Count > 0)
            {
                DataEventArgs args = new DataEventArgs(this.timeMgr.TimeArray, coll,
                                                       refBarIndex, DataEventArgs.DataEventType.REPLACE);
                tscParent.SendDataEventToStudiesAndParent(args);
            }//end if data available to send

            // Runs after every replace, including the ones resent for time zone changes or through
            // the parameterless override, so any of them can start another request round.
            CheckDataReRequest(refBarIndex);

        }//end SendDataReplaceUpdate

        private int GetInstIndex(BaseInst inst)
        {
            // Returns the instrument's position in the instToSeries.Keys enumeration, or -1 when
            // it is absent. fullBarSet is indexed by this position, so the two line up only while
            // the key set has not changed since GetInitialData filled fullBarSet.
            int instIx = -1;
            int curIx = 0;
            foreach (BaseInst inst2 in this.instToSeries.Keys)
            {
                if (inst2 == inst)
                {
                    instIx = curIx;
                    break;
                }
                curIx++;

            }//end foreach inst


            return instIx;
        }//end GetInstIndex

        private void BuildBarsFromInstrument(BaseInst inst)
        {
            int instIx = GetInstIndex(inst);
            if (instIx < 0)
            {
                log.Error("BaseInst not found " + inst);
                return;
            }

            // Instruments without line break bars return here before padding, so their series stay
            // empty rather than filled with gaps.
            List<PriceUnitBar> cachedBars = this.fullBarSet[instIx];
            if (cachedBars == null || cachedBars.Count == 0)
                return;

            //1st extend the series lists out to timeMgr.Count
            //and fill in with NaN or Direction.Gap.
            //then iterate over the bars and pick up all the data.
            foreach (TSCSeries series in this.instToSeries[inst])
            {
                // Every series is first sized to the time axis, with Gap for direction and NaN for
                // prices, so slots with no bar for this instrument read as missing.
                for (int t = 0; t < timeMgr.TimeArray.Count; t++)
                {
                    if (series.Descriptor == TSCDescriptor.PF_DIRECTION)
                    {
                        series.Vals.Add(DirectionField.Gap);
                    }
                    else
                    {
                        series.DoubleVals.Add(Double.NaN);
                    }
                }//end pad out series to length

                foreach (PriceUnitBar bar in cachedBars)
                {
                    // Finds the bar's slot on the shared axis with the AspenDate.DTC comparer. A
                    // negative result means the time is not on the axis, and the bar is skipped.
                    int index = timeMgr.TimeArray.BinarySearch(bar.Time, AspenDate.DTC);
                    if (index < 0)
                        continue;

                    // A found index whose time still differs from the bar's is logged and skipped,
                    // not written into that slot.
                    if(bar.Time != timeMgr.TimeArray[index])
                    {
                        log.Error("Internal error matching time: "
                            + bar.Time.ToString() + " vs " + timeMgr.TimeArray[index].ToString());
                        continue;
                    }

                    // Prices pass through ScalePrice with the instrument's scale and the series
                    // descriptor before being stored.
                    AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                    int descId = series.Descriptor.Id;
                    // Each series takes one field of the bar, chosen by descriptor id; any other
                    // descriptor keeps its padding.
                    if (descId == TSCDescriptor.PF_HIGH.Id)
                    {
                        series.DoubleVals[index] = ScalePrice(bar.High(1), series.Descriptor, scale);
                    }
                    else if (descId == TSCDescriptor.PF_LOW.Id)
                    {
                        series.DoubleVals[index] = ScalePrice(bar.Low(1), series.Descriptor, scale);
                    }
                    else if (descId == TSCDescriptor.PF_CLOSE.Id)
                    {
                        series.DoubleVals[index] = ScalePrice(bar.Close, series.Descriptor, scale);
                    }
                    else if (descId == TSCDescriptor.PF_OPEN.Id)
                    {
                        series.DoubleVals[index] = ScalePrice(bar.Open, series.Descriptor, scale);
                    }
                    else if (descId == TSCDescriptor.PF_DIRECTION.Id)
                    {
                        series.Vals[index] = new DirectionField(bar.Dir);
                    }
                }//end for each bar
            }//end for each series

        }//end BuildBarsFromInstrument

        private void GetInitialData()
        {
            // Rebuilt from scratch on each data response. Exactly one entry, possibly null, is
            // added per instrument to keep positions aligned with GetInstIndex.
            this.fullBarSet.Clear();
            if (this.useDaily)
            {
                foreach (BaseInst inst in this.instToSeries.Keys)
                {
                    // Unwatched instruments and empty caches still take a slot, holding null.
                    if (!inst.IsWatching || inst.DailyCache.Count == 0)
                    {
                        this.fullBarSet.Add(null);
                        continue;
                    }

                    // The requested dates are mapped to the nearest cache indexes. A range that
                    // collapses to one index, runs backwards or misses the cache yields null.
                    int startIx = inst.DailyCache.IndexClosestToDate(this.requestedDtp.StartDate);
                    int endIx = inst.DailyCache.IndexClosestToDate(this.requestedDtp.EndDate);
                    if (endIx <= startIx || endIx < 0 || startIx < 0)
                    {
                        this.fullBarSet.Add(null);
                        continue;
                    }

                    // Line break bars are built over the chosen index range, using the bar width's
                    // method and reversal count.
                    List<PriceUnitBar> bars 
                        = this.tlbMgr.BuildBarsFromCache
                        (inst.DailyCache, startIx, endIx,
                         BarWidth.PFMethod, BarWidth.PFReversal);
                    this.fullBarSet.Add(bars);



                }//end for each inst
            }//end if getting daily bars
            else
            {
                foreach (BaseInst inst in this.instToSeries.Keys)
                {
                    if (!inst.IsWatching || inst.ZeroMinuteCache.Count == 0)
                    {
                        this.fullBarSet.Add(null);
                        continue;
                    }

                    int startIx = 0;
                    int endIx = 0;
                    // With no reference time, the range ends at the newest cached bar. Example:
                    // NewestIndex 5000 and requestedBarsBack 2000 give a start of 3000, raised to
                    // OldestIndex if the cache holds less.
                    if (BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                        endIx = inst.ZeroMinuteCache.NewestIndex;
                        // An end index of 0 or below yields null for this instrument.
                        if (endIx <= 0)
                        {
                            this.fullBarSet.Add(null);
                            continue;
                        }
                        startIx = endIx - requestedBarsBack;
                        if (startIx < inst.ZeroMinuteCache.OldestIndex)
                            startIx = inst.ZeroMinuteCache.OldestIndex;
                    }
                    else
                    {
                        // When anchored, the range is centred on the cache index nearest the
                        // reference time.
                        endIx = inst.ZeroMinuteCache.IndexClosestToDate(BarWindow.RefBarTime);
                        if (endIx <= 0)
                        {
                            this.fullBarSet.Add(null);
                            continue;
                        }
                        startIx = endIx - requestedBarsBack;
                        if (startIx < inst.ZeroMinuteCache.OldestIndex)
                            startIx = inst.ZeroMinuteCache.OldestIndex;

                        // The end goes past the reference bar by the forward count plus one,
                        // capped at NewestIndex. Example: reference index 2000, back 500 and
                        // forward 50 give the range 1500 to 2051.
                        endIx = endIx + requestedBarsForward+1;
                        if (endIx > inst.ZeroMinuteCache.NewestIndex)
                            endIx = inst.ZeroMinuteCache.NewestIndex;

                    }

                    List<PriceUnitBar> bars
                        = this.tlbMgr.BuildBarsFromCache
                        (inst.ZeroMinuteCache, startIx, endIx,
                         BarWidth.PFMethod, BarWidth.PFReversal);


                    this.fullBarSet.Add(bars);

                }//end for each inst

            }//end if getting 0 min bars

        }//end GetInitialData

        private void RebuildTime()
        {
            // The count is 0 only when there are no instruments, since GetInitialData adds an
            // entry for each. All-null entries still produce a time manager.
            if (this.fullBarSet.Count == 0)
            {
                this.timeMgr = null;
                return;
            }

            // The axis and RefBarIndex come from every instrument's bars together with the window,
            // and Initialize must run before the manager is used.
            this.timeMgr = new PriceUnitTimeMgr(BarWindow, BarWidth, TimeKeeper, fullBarSet);
            this.timeMgr.Initialize();
        }//end RebuildTime

        private void HandleDataResponse()
        {
            // Order matters: bars first, then the axis built from them, then the series laid onto
            // that axis. RebuildData ends with the replace event and a possible re-request.
            GetInitialData();
            RebuildTime();
            RebuildData();
        }//end HandleDataResponse

        /// <summary>
        /// Add a tick to the cached line break bars of an instrument
        /// </summary>
        /// <remarks>
        /// Side Effect: May update or add to the Time Manager.
        /// </remarks>
        internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs eventArgs)
        {
            int instIx = GetInstIndex(inst);
            if (instIx < 0)
            {
                log.Error("BaseInst not found " + inst);
                return null;
            }

            // The primitive bar that changed sits at CurBar in the event's cache.
            BaseBar bar = eventArgs.CurBarCache[eventArgs.CurBar];
            List<PriceUnitBar> cachedBars = this.fullBarSet[instIx];
            if (cachedBars == null)
            {
                cachedBars = new List<PriceUnitBar>();
                this.fullBarSet[instIx] = cachedBars;
            }
            PriceUnitBar endBar = null;
            int reversal = this.BarWidth.PFReversal;
            //now the cachedBars object should be loaded with something in both
            //NEW_BAR and CUR_BAR_CHG cases.  Avoid call to ts mgr, since most of
            //the time the cached bar is a repeat instance anyway.
            if (cachedBars.Count > 0)
            {
                // endBar stays null when the instrument has no line break bars yet.
                endBar = cachedBars[cachedBars.Count - 1];
            }
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            // Computed from the bars already cached and the reversal count, then passed to
            // LineBreakMgr.AddTick with the tick's bar.
            int borderLine = LineBreakMgr.BorderLine(cachedBars, reversal);

            // endBar is passed by reference, so the manager can change it or hand back a different
            // bar. The returned flags say which fields changed.
            LineBreakMgr.ChangedVals chgVal = this.tlbMgr.AddTick(ref endBar, bar, BarWidth.PFMethod, borderLine);
            // No change or an error leaves nothing to report, and no event is built.
            if ((chgVal == LineBreakMgr.ChangedVals.ERROR) || (chgVal == LineBreakMgr.ChangedVals.NONE))
                return null;

            //got changes to report, if we got new bar
            //then append it to the original list
            //for cur bar and new vals, we got changed ref of end bar
            if (chgVal == LineBreakMgr.ChangedVals.NEW_BAR_ADDED)
                cachedBars.Add(endBar);

            // Places the bar's time on the axis, adding a slot if needed, and returns its index. A
            // not-a-number index means no slot was assigned, and the tick is dropped.
            int newIndex = timeMgr.InsertUpdateNewTick(endBar.Time);

            if (InstEnums.IsNotANumber(newIndex))
                return null;

            bool includeValues = true;
            //if newIndex is less than old refbarix - barsback, don't include
            int oldRefBarIndex = this.timeMgr.RefBarIndex;
            // Ticks that land before the window's first bar are stored but not reported. Example:
            // RefBarIndex 300 and BarsBack 100 give 200, so a tick at index 150 updates the series
            // yet returns null.
            int lastIndex = oldRefBarIndex - BarWindow.BarsBack;
            if (newIndex < lastIndex)
                includeValues = false;

            //send the bars out through the instrument, filling in other entries
            InstUpdateCollection coll = new InstUpdateCollection();

            // All instruments are visited so that each one's entries go out in the event. Only the
            // ticking instrument's series take new values.
            foreach (BaseInst inst2 in this.instToSeries.Keys)
            {
                InstEntry[] entries = null;
                InstUpdate inUp = null;
                if (includeValues)
                {
                    entries = GetInstEntries(inst2);
                    inUp = new InstUpdate(inst2, entries);
                }
                foreach (TSCSeries series in this.instToSeries[inst2])
                {
                    const int SORTED_INSERT_POINT = Int32.MinValue;
                    // Records whether this series grew on this tick; it stays false for other
                    // instruments.
                    bool doArraysAdd = false;
                    //only set the vals if it's our inst, but send values to all
                    //so watchers have accurate xformed high lows.
                    if (inst.Equals(inst2))
                    {
                        if (series.Descriptor == TSCDescriptor.PF_DIRECTION)
                        {
                            List<BaseFieldUpdate> myList = series.Vals;
                            // Gap or NaN fills every slot up to newIndex. For example, a series of
                            // length 10 with newIndex 12 gets slots 10, 11 and 12 added.
                            while (myList.Count <= newIndex)
                            {
                                //here is why a gap case causes us to update the
                                //tsman, the data is already available
                                myList.Add(DirectionField.Gap);
                                doArraysAdd = true;
                            }
                            // ChangedVals is tested as a bit set: a new bar writes every field,
                            // and otherwise only the fields whose flags are set are rewritten.
                            if ((chgVal & (LineBreakMgr.ChangedVals.NEW_BAR_ADDED |
                                           LineBreakMgr.ChangedVals.DIRECTION_CHANGED)) != 0)
                            {
                                myList[newIndex] = new DirectionField(endBar.Dir);
                            }
                        }
                        else
                        {
                            List<double> myList2 = series.DoubleVals;
                            while (myList2.Count <= newIndex)
                            {
                                myList2.Add(Double.NaN);
                                doArraysAdd = true;
                            }

                            int descId = series.Descriptor.Id;
                            if (descId == TSCDescriptor.PF_HIGH.Id)
                            {
                                if ((chgVal & (LineBreakMgr.ChangedVals.NEW_BAR_ADDED |
                                               LineBreakMgr.ChangedVals.HIGH_CHANGED)) != 0)
                                {
                                    myList2[newIndex] = ScalePrice(endBar.High(1),
                                                            series.Descriptor, scale);
                                }
                            }
                            else if (descId == TSCDescriptor.PF_LOW.Id)
                            {
                                if ((chgVal & (LineBreakMgr.ChangedVals.NEW_BAR_ADDED |
                                               LineBreakMgr.ChangedVals.LOW_CHANGED)) != 0)
                                {
                                    myList2[newIndex] = ScalePrice(endBar.Low(1),
                                                            series.Descriptor, scale);
                                }
                            }
                            else if (descId == TSCDescriptor.PF_OPEN.Id)
                            {
                                if ((chgVal & (LineBreakMgr.ChangedVals.NEW_BAR_ADDED |
                                               LineBreakMgr.ChangedVals.OPEN_CHANGED)) != 0)
                                {
                                    myList2[newIndex] = ScalePrice(endBar.Open,
                                                            series.Descriptor, scale);
                                }
                            }
                            else if (descId == TSCDescriptor.PF_CLOSE.Id)
                            {
                                if ((chgVal & (LineBreakMgr.ChangedVals.NEW_BAR_ADDED |
                                               LineBreakMgr.ChangedVals.CLOSE_CHANGED)) != 0)
                                {
                                    myList2[newIndex] = ScalePrice(endBar.Close,
                                                            series.Descriptor, scale);
                                }
                            }
                        }
                    }

                    //collect up changes and apply them to the instrument
                    if (includeValues)
                    {
                        // Each series of each instrument gets a SeriesUpdate with the
                        // Int32.MinValue insert point and this tick's growth flag.
                        SeriesUpdate su = new SeriesUpdate(inst2, series, SORTED_INSERT_POINT, doArraysAdd, entries);
                        inUp.Add(su);
                    }
                }//end for each watched series
                if (includeValues)
                    coll.Add(inUp);
            }//end for each inst

            // Series changes stay in place even when no event is returned.
            if (!includeValues)
                return null;

            // Carries the reference index read before the insert; the caller is the one that sends
            // the event.
            DataEventArgs args = new DataEventArgs(this.timeMgr.TimeArray, coll,
                                                   oldRefBarIndex,
                                                   DataEventArgs.DataEventType.UPDATE);

            return args;

        }//end AddTick

        protected override DataEventArgs CheckNewBar()
        {
            //because of dependency on the tick prices, we process new bars
            //differently than generic bartype base
            return null;
        }//end CheckNewBar

        protected override bool RequiresZeroMinute
        {
            get
            {
                // Reported as false in both daily and zero-minute modes.
                return false;
            }
        }//end RequiresZeroMinute

        protected override bool WaitRequestOutstanding
        {
            get
            {
                // Reported as false; this class tracks its own pending ids in outstandingRqstIds.
                return false;
            }
        }//end WaitRequestOutstanding

        protected override BaseInst.PrimitiveBarWidth PrimitiveBW
        {
            get
            {
                // Same test as useDaily, but read from BarWidth on every call instead of once at
                // construction.
                if (this.BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY)
                    return BaseInst.PrimitiveBarWidth.DAILY;
                else
                    return BaseInst.PrimitiveBarWidth.ZERO_MINUTE;
            }
        }//end PrimitiveBW

        protected override void OnBarCacheChanged
            (IAspenDisposable sender, object parms)
        {
            try
            {
                if (this.isDisposed)
                    return;
                // parms must be a BarCacheEventArgs; any other type throws and ends in the warning
                // below.
                BarCacheEventArgs args = (BarCacheEventArgs)parms;

                if (log.IsDebugEnabled) log.Debug("OnBarCacheChanged called");

                // Entries are refreshed for every event kind before the switch.
                UpdateInstEntries((BaseInst)sender, args.InstList);

                switch (args.ChangedVal)
                {
                    case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
                    case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
                        {
                            DataEventArgs dataArgs = null;
                            //if your time manager has not been initialized,
                            //we don't want to do anything here.  Dump out any ticks that
                            //flow with this corner case.
                            if (this.timeMgr == null)
                                return;
                            // AddTick returns null when there is nothing to report.
                            dataArgs = AddTick((BaseInst)sender, args);

                            //fire on the extended version on tick updates, because
                            //instrument values have changed.
                            if (dataArgs != null)
                            {
                                tscParent.SendDataEventToStudiesAndParent(dataArgs);
                            }

                        }//end new/cur bars
                        break;
                    case BarCacheEventArgs.ChangedVals.REPLACE:
                        // Only a replace with request id 0 rebuilds here; a replace tagged with an
                        // id is not acted on in this case.
                        if (args.RequestID == 0)
                            RebuildData();
                        break;
                    case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
                        if (log.IsDebugEnabled) log.Debug("Got request satisfied: " + args);
                        // Removing an id that is not in the list changes nothing. Once the list is
                        // empty, even if it already was, the whole response is processed.
                        if (this.outstandingRqstIds.Count != 0)
                            this.outstandingRqstIds.Remove(args.RequestID);
                        if (this.outstandingRqstIds.Count == 0)
                            HandleDataResponse();
                        break;

                    case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
                        // Resets the instrument's bar date calculator, then restarts the request
                        // cycle from scratch.
                        InitBarDateCalculator(sender as BaseInst);
                        RebuildAll();
                        break;
                    default:
                        log.Error("Internal error: undefined changed val:" + args.ChangedVal);
                        break;

                }//end switch

            }
            catch (Exception exception)
            {
                // Exceptions are only logged, so the bar cache's notification continues.
                log.Warn("Sender:" + sender + ", parms:" + parms
                      + ", exception:" + exception,exception);
            }


        }//end OnBarCacheChanged

        protected override void OnHolidayInfoChanged
            (IAspenDisposable sender, object parms)
        {
            if (this.isDisposed)
                return;

            // Holiday changes are only logged and trigger no rebuild.
            if (log.IsDebugEnabled)
                log.Debug("OnHolidayInfoChanged called");

        }//end OnHolidayInfoChanged

        protected override void OnTimeZoneInfoChanged
            (IAspenDisposable sender, object parms)
        {
            if (this.isDisposed)
                return;
            if (log.IsDebugEnabled) log.Debug("OnTimeZoneInfoChanged called");

            //Time changes have been propogated to our instruments and other
            //objects, so we should just resend our replace data.
            if (this.timeMgr != null && this.instToSeries.Count > 0)
                SendDataReplaceUpdate(this.timeMgr.RefBarIndex);
            
        }//end OnTimeZoneInfoChanged

        protected override void OnConnectionInfoChanged
            (IAspenDisposable sender, object parms)
        {
            if (this.isDisposed)
                return;

            if (log.IsDebugEnabled) log.Debug("OnConnectionInfoChanged called");

            //consider re-requesting data when moving from not ready to ready.
            if ((ConnectionInfo.ConState)parms == ConnectionInfo.ConState.READY)
            {
                // Pending ids and server requests are dropped before the full re-request, so ids
                // from earlier rounds are no longer awaited.
                this.outstandingRqstIds.Clear();

                //To speed processing, remove any server requests for this tsc
                //that are still there.
                foreach (BaseInst inst in this.instToSeries.Keys)
                {
                    inst.ClearPreviousBarRequests(this);

                }//end foreach inst

                RebuildAll();
            }//end if ready

        }//end OnConnectionInfoChanged

        public override void Dispose()
        {
            // Returns at once when already marked disposed.
            if (this.isDisposed)
                return;

            foreach (BaseInst inst in this.instToSeries.Keys)
            {
                // Watchers are detached before the map is cleared, since the map is the list of
                // instruments to detach from.
                inst.RemoveBarCacheWatcher(this);
            }//end for each inst
            this.instToSeries.Clear();
            this.outstandingRqstIds.Clear();

            TimeSeriesCache.TSCLineBreakCounter--;

            // The base class is disposed last, after this class's own state is cleared.
            base.Dispose();

        }//end Dispose

    }//end class TSCLineBreak

}//end namespace SelreVel.Core.BaseCache.TimeSeries
