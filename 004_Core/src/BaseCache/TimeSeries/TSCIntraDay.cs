/*
 * Keeps a minute-based time series cache for a set of instruments. RebuildAll sizes a bar window,
 * RebuildTime builds the time axis (timeMgr) from each watched instrument's VOCV lists, and
 * RequestData asks every instrument for bars over that axis, keeping each non-zero request id in
 * outstandingRqstIds. Bar cache events arrive through OnBarCacheChanged: REQUEST_SATISFIED removes
 * ids, and once none remain RebuildData refills every series and SendDataReplaceUpdate sends a
 * REPLACE event to tscParent. Live bar changes go to dataMgr.AddTick, and CheckNewBar emits an
 * UPDATE event when the reference bar index moves. Under the NoGap or CacheBar data rules the axis
 * and series are trimmed after each replace, and CheckForDataReRequest may widen the window, up to
 * 10000 bars each way, and request again.
 */
namespace SelreVel.Core.BaseCache.TimeSeries {
  using System;
  using System.Collections.Generic;
  using SelreVel.Core.API.BarCaches;
  using SelreVel.Core.API.Instruments;
  using SelreVel.Core.API.ServerConnection;
  using SelreVel.Core.API.TSC;
  using SelreVel.Core.API.Util;
  using SelreVel.Core.BaseCache.BarCacheHandler;
  using SelreVel.Core.BaseCache.Instruments;
  using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
  using SelreVel.Core.Util;
  using SelreVel.Logging;

  internal class TSCIntraDay : TSCBarTypeBase {
    /// <summary>
    /// Created only when enableTSE is true. When it is null every TSE path is skipped, and
    /// SaveExternalLastTSEBar returns false.
    /// </summary>
    internal TSEDataMgr tseDataMgr { get; private set; }

    /// <summary>
    /// Window used by the last time build, possibly enlarged by RebuildAll; CheckForDataReRequest
    /// widens from it rather than from BarWindow.
    /// </summary>
    private BarWindowState gapBarWindowState;
    /// <summary>
    /// Bar counts seen by the previous re-request check, and how many checks have run; RebuildAll
    /// resets all three to zero.
    /// </summary>
    private int gapPriorBackBars, gapPriorForwardBars, gapDataRequestCount;
    /// <summary>
    /// From the seventh check on, a side is widened again only if it gained bars or is still below
    /// the bar cap.
    /// </summary>
    private const int MAX_GAP_DATA_RQST_COUNT = 6;
    /// <summary>
    /// Upper bound for bars back and bars forward when CheckForDataReRequest widens the window.
    /// </summary>
    private const int MAX_REQUESTED_BARS_FORWARD_BACK = 10000;

    /// <summary>
    /// VOCV lists per watched instrument, cleared by each BuildVocvs call; AddVocvs fills an
    /// instrument at most once per build.
    /// </summary>
    internal IDictionary<BaseInst, List<VOCVBuilder.VOCV>> instToVOCVs;
    /// <summary>
    /// Bounds of the VOCV range from VocvRange; a live bar dated on or after maxVocvDate forces
    /// RebuildAll in OnBarCacheChanged.
    /// </summary>
    internal DateTime minVocvDate;
    internal DateTime maxVocvDate;
    /// <summary>
    /// Reference bar index last reported by CheckNewBar; CheckForNewBar compares it with the time
    /// manager's current one.
    /// </summary>
    internal int curRefBarIndex;
    /// <summary>
    /// Ids of bar requests not yet satisfied. While any remain, rebuilds, live ticks, new-bar
    /// updates and re-request checks are held back.
    /// </summary>
    internal List<int> outstandingRqstIds;
    internal TimeManagers.IntraDayTimeMgr timeMgr;
    private DataManagers.IntraDayDataMgr dataMgr;
    /// <summary>
    /// Index of the last time before now, as left by PruneTimeAndUpdates after its removals;
    /// CheckForNewBar uses it to spot a newly elapsed bar.
    /// </summary>
    private int curBarIndex;

    /// <summary>
    /// Increments TimeSeriesCache.TSCIntradayCounter, which Dispose decrements.
    /// </summary>
    internal TSCIntraDay(TimeSeriesCache tscParent, bool enableTSE)
      : base(tscParent) {
      this.enableTSE = enableTSE;
      if(enableTSE) {
        tseDataMgr = new TSEDataMgr(this);
      }
      instToVOCVs = new Dictionary<BaseInst, List<VOCVBuilder.VOCV>>();
      outstandingRqstIds = new List<int>();
      dataMgr = new DataManagers.IntraDayDataMgr(this);
      TimeSeriesCache.TSCIntradayCounter++;
    }

    /// <summary>
    /// Rebuilds only when the bar was saved and no requests of either kind are pending, so a
    /// partial data set is never published.
    /// </summary>
    internal override bool SaveExternalLastTSEBar(TSEExtendBar tseBar) {
      if(tseDataMgr != null) {
        bool tseSaved = tseDataMgr.SaveExternalLastTSEBar(tseBar);
        if(tseSaved && outstandingRqstIds.Count == 0 && !tseDataMgr.HasOutstandingRequest()) {
          RebuildData();
        }
        return tseSaved;
      }
      return false;
    }

    /// <summary>
    /// A bar window change first tries ResetBarWindowState on the existing time manager; a data
    /// rules change always rebuilds time.
    /// </summary>
    internal override void BarWindowChanged() {
      RebuildAll(true);
    }

    internal override void DataRulesChanged() {
      RebuildAll(false);
    }

    /// <summary>Called to release time mgr pointer to the time cache.</summary>
    protected override void ClearTimeManager() {
      timeMgr = null;
    }

    /// <summary>Called to re-calculate time bars and updates.</summary>
    protected override void RebuildAll() {
      RebuildAll(false);
    }

    /// <summary>Called to re-calculate updates without changing time - but might call RebuildAll() if time mgr needs to rebuild.</summary>
    protected override void RebuildData() {
      try {
        if(log.IsDebugEnabled) log.Debug("RebuildData called");
        // With no instruments, a CLEAR event is sent so studies drop what they hold.
        if(instToSeries.Count == 0) {
          DataEventArgs def = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
          tscParent.SendDataEventToStudiesAndParent(def);
          return;
        }
        if(timeMgr == null) return;
        // Example: refBarIndex 100 and BarsForward 20 give 120; with only 110 times this logs and
        // clamps to 109, and with no times it returns without sending.
        int refBarIndex = timeMgr.RefBarIndex;
        int maxTimeIndex = refBarIndex + timeMgr.BarsForward;
        if(maxTimeIndex >= timeMgr.TimeArray.Count && instToSeries.Count > 0) {
          if(timeMgr.TimeArray.Count > 0) { // should never happen, but it could
            log.Error("MaxTimeIndex:" + maxTimeIndex + " too big, refBarIndex:" + refBarIndex + ", timeCnt:" + timeMgr.TimeArray.Count + ", barsFwd:" + timeMgr.BarsForward + ", instCount:" + instToSeries.Count);
          }
          if(timeMgr.TimeArray.Count > 0) {
            maxTimeIndex = timeMgr.TimeArray.Count - 1;
          }
          else {
            return;
          }
        }
        // Each series is replaced by an empty one with the same descriptor, so instruments that
        // are not watching end up with empty series.
        foreach(BaseInst inst in instToSeries.Keys) {
          List<TSCSeries> seriesValues = instToSeries[inst];
          for(int i = 0; i < seriesValues.Count; i++) {
            seriesValues[i] = new TSCSeries(seriesValues[i].Descriptor);
          }
          if(inst.IsWatching) {
            dataMgr.BuildBarsFromInstrument(inst, maxTimeIndex);
            // Stores the cache modification counters the bars were built from, for the primitive
            // width in use and for zero-minute data when present.
            TSCBarTypeBase.BarTypeCounters btc = getBarTypeCounters(inst);
            if(IsIntradayWidth) {
              btc.IntraDayCounter = inst.IntradayCache.HistoricalModificationCounter;
            }
            else {
              btc.OneMinuteCounter = inst.OneMinuteCache.HistoricalModificationCounter;
            }
            if(inst.ZeroMinuteCache != null) {
              btc.ZeroMinuteCounter = inst.ZeroMinuteCache.HistoricalModificationCounter;
            }
          }
        }
        SendDataReplaceUpdate(refBarIndex);
      }
      catch(Exception ex) {
        // Exceptions are only logged; no event goes out for this rebuild.
        log.Warn(ex.StackTrace, ex);
      }
    }

    /// <summary>Called to issue DataReplace notice to appropriate parties after calling BuildBarsFromInstrument() and after ticks are added.</summary>
    protected override void SendDataReplaceUpdate() {
      SendDataReplaceUpdate(timeMgr.RefBarIndex);
    }

    /// <summary>
    /// Pruning and cache limiting can shift the reference index, so it is read again after each.
    /// TimeArray is copied, so later pruning cannot alter the list already sent.
    /// </summary>
    private void SendDataReplaceUpdate(int refBarIndex) {
      if(timeMgr == null || instToSeries.Count == 0) return;
      if(TSCDataRules.NoGap) {
        PruneTimeAndUpdates();
        refBarIndex = timeMgr.RefBarIndex;
      }
      if(TSCDataRules.CacheBar > 0) {
        LimitCacheBarTimeAndUpdates();
        refBarIndex = timeMgr.RefBarIndex;
      }
      List<DateTime> updateTimeList = new List<DateTime>(timeMgr.TimeArray);
      InstUpdateCollection updates = new InstUpdateCollection();
      foreach(BaseInst inst in instToSeries.Keys) {
        InstEntry[] instEntries = GetInstEntries(inst);
        InstUpdate instVal = new InstUpdate(inst, instEntries);
        foreach(TSCSeries ts in instToSeries[inst]) {
          SeriesUpdate su = new SeriesUpdate(inst, ts, -1, true, instEntries);
          instVal.Add(su);
        }
        updates.Add(instVal);
      }
      if(updates.Count > 0) {
        DataEventArgs de = new DataEventArgs(updateTimeList, updates, refBarIndex, DataEventArgs.DataEventType.REPLACE);
        tscParent.SendDataEventToStudiesAndParent(de);
      }
      // Only these rules can leave fewer bars than the window asks for, so only they trigger the
      // re-request check.
      if(TSCDataRules.NoGap || TSCDataRules.CacheBar > 0) {
        CheckForDataReRequest(refBarIndex);
      }
    }

    /// <summary>
    /// Drops earlier request bookkeeping first so stale ids are never waited on. isCleared becomes
    /// false only if at least one request returned a non-zero id.
    /// </summary>
    private void RequestData(DateTimePair dtp) {
      if(log.IsDebugEnabled) log.Debug("RequestData called " + dtp);
      if(instToSeries.Count > 0) {
        outstandingRqstIds.Clear();
        if(tseDataMgr != null) tseDataMgr.ClearPreviousRequest();
        foreach(BaseInst inst in instToSeries.Keys) {
          inst.ClearPreviousBarRequests(this);
        }
        RequestCoreData(instToSeries.Keys, dtp);
        if(outstandingRqstIds.Count > 0) {
          isCleared = false;
        }
      }
    }

    /// <summary>
    /// True when any series of the instrument has the DOT_TICK descriptor; an instrument not in
    /// instToSeries gives false.
    /// </summary>
    private bool NeedsDotTick(BaseInst inst) {
      List<TSCSeries> seriesList = null;
      instToSeries.TryGetValue(inst, out seriesList);
      if(seriesList != null) {
        foreach(TSCSeries ts in seriesList) {
          if(ts.Descriptor == TSCDescriptor.DOT_TICK) return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Handles making multiple cache requests if too much data is requested.
    /// </summary>
    /// <param name="insts">The instruments to requst data for</param>
    private void RequestCoreData(ICollection<BaseInst> insts, DateTimePair origDtp) {
      // Chunk size comes from the primitive width, but one DOT_TICK series anywhere switches every
      // chunk to the zero-minute day limit.
      BaseInst.PrimitiveBarWidth requestBarWidth = BaseInst.PrimitiveBarWidth.ONE_MINUTE;
      if(IsIntradayWidth) requestBarWidth = BaseInst.PrimitiveBarWidth.INTRADAY;
      int maxDaysPerRequest = BaseInst.RequestDaysBack(requestBarWidth);
      foreach(BaseInst inst in insts) {
        if(NeedsDotTick(inst)) {
          maxDaysPerRequest = BaseInst.RequestDaysBack(BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
          break;
        }
      }
      DateTime now = DateTime.Now;
      DateTimePair tmpDtp = null;
      DateTimePair newOrigDtp = origDtp;
      if(timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0) {
        // When now lies inside the range, the range is split at the last time entry before today
        // (yesterday for intraday width), and that recent piece is requested first.
        if(now > origDtp.StartDate.AddDays(2) && now < origDtp.EndDate) {
          int refIndex = 0;
          if(IsIntradayWidth) {
            refIndex = timeMgr.TimeArray.BinarySearch(now.Date.AddDays(-1));
          }
          else {
            refIndex = timeMgr.TimeArray.BinarySearch(now.Date);
          }
          // A negative BinarySearch result is the complement of the insertion point, so ~r - 1 is
          // the last entry below the searched date. Example: times [d1 09:30, d1 10:00, d2 09:30],
          // searching d2 00:00 gives -3, then index 1.
          if(refIndex < 0) {
            refIndex = ~refIndex - 1;
          }
          // Index 0 or below leaves the range unsplit.
          if(refIndex > 0 && refIndex < timeMgr.TimeArray.Count) {
            newOrigDtp = new DateTimePair(origDtp.StartDate, timeMgr.TimeArray[refIndex].AddSeconds(-1));
            tmpDtp = new DateTimePair(timeMgr.TimeArray[refIndex], origDtp.EndDate);
          }
        }
      }
      List<DateTimePair> dtpList = DateTimePairCache.BreakIntoSmallerPieces(newOrigDtp, maxDaysPerRequest);
      if(tmpDtp != null) dtpList.Insert(0, tmpDtp);
      // Each chunk is requested for each instrument, plus a zero-minute request for DOT_TICK
      // instruments and a TSE one-minute request when tseDataMgr exists; only non-zero ids are
      // tracked.
      foreach(DateTimePair dtp in dtpList) {
        foreach(BaseInst inst in insts) {
          int eventID = inst.RequestBars(this, dtp.StartDate, dtp.EndDate, requestBarWidth);
          if(eventID != 0) outstandingRqstIds.Add(eventID);
          if(NeedsDotTick(inst)) {
            eventID = inst.RequestBars(this, dtp.StartDate, dtp.EndDate, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
            if(eventID != 0) outstandingRqstIds.Add(eventID);
          }
          if(tseDataMgr != null) tseDataMgr.RequestOneMinuteBars(inst, dtp.StartDate, dtp.EndDate);
        }
      }
    }

    /// <summary>
    /// Re-builds the current Time Series Cache.
    /// Typically called when BarCache cleared.
    /// </summary>
    private void RebuildAll(bool tryBarWindowReset) {
      gapPriorBackBars = gapPriorForwardBars = gapDataRequestCount = 0;
      if(log.IsDebugEnabled) log.Debug("RebuildAll called");
      BarWindowState bws = BarWindow;
      // If the existing time manager accepts the window reset, the time axis is kept and only data
      // is re-requested.
      if(timeMgr == null || !tryBarWindowReset || !timeMgr.ResetBarWindowState(BarWindow)) {
        int maxGapDays = 0;
        foreach(BaseInst inst in instToSeries.Keys) {
          // The last comma-separated field of an instrument description, in the form D followed by
          // a number, gives a day count; the largest across instruments is kept. Example: "...,
          // D30" gives 30.
          String[] instDescrSplit = (inst.Description == null ? new String[0] : inst.Description.Split(','));
          if(instDescrSplit.Length > 1) {
            String lb = instDescrSplit[instDescrSplit.Length - 1].Trim();
            Int32 holidayDays;
            if(lb.Length > 1 && lb[0] == 'D' && Int32.TryParse(lb.Substring(1), out holidayDays) && holidayDays > maxGapDays) {
              maxGapDays = holidayDays;
            }
          }
        }
        int largestGap = 1;
        if(maxGapDays > 0) {
          // Only for a live window (RefBarTime is MaxValue) on minute bars narrower than 15.
          // Example: 30 days at width 5 gives 30 / 5 + 1 = 7.
          if(bws.RefBarTime.Equals(DateTime.MaxValue) && BarWidth.WidthType == BarWidthVal.BarWidthType.MINUTE && BarWidth.BarWidth < 15) {
            largestGap = maxGapDays / BarWidth.BarWidth + 1;
          }
        }
        // NoGap enlarges bars back so that pruned gaps still leave enough bars: x2 for 60+
        // minutes, x3 for 15 to 59, otherwise x4 or largestGap if larger. Example: 500 bars at
        // width 5 with largestGap 7 becomes 3500.
        if(TSCDataRules.NoGap) {
          if(bws.RefBarTime.Equals(DateTime.MaxValue) && BarWidth.WidthType == BarWidthVal.BarWidthType.MINUTE) {
            if(BarWidth.BarWidth >= 60) {
              bws = new BarWindowState(bws.RefBarTime, bws.BarsBack * 2, bws.BarsForward);
            }
            else if(BarWidth.BarWidth >= 15) {
              bws = new BarWindowState(bws.RefBarTime, bws.BarsBack * 3, bws.BarsForward);
            }
            else {
              bws = new BarWindowState(bws.RefBarTime, bws.BarsBack * (largestGap > 4 ? largestGap : 4), bws.BarsForward);
            }
          }
        }
        else {
          if(largestGap > 1) {
            bws = new BarWindowState(bws.RefBarTime, bws.BarsBack * largestGap, bws.BarsForward);
          }
        }
        RebuildTime(bws);
      }
      // Records the window in effect; after a successful reset this is BarWindow unchanged.
      gapBarWindowState = bws;
      // Requests the whole time axis. An empty axis with instruments present sends nothing.
      if(timeMgr != null && timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0) {
        DateTimePair dtp = new DateTimePair(timeMgr.TimeArray[0], timeMgr.TimeArray[timeMgr.TimeArray.Count - 1]);
        RequestData(dtp);
      }
      else if(instToSeries.Count == 0) {
        DataEventArgs de = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
        tscParent.SendDataEventToStudiesAndParent(de);
      }
    }

    private DateTimePair VocvRange(BarWindowState barWindow) {
      DateTime refT = barWindow.RefBarTime;
      if(refT == DateTime.MaxValue) refT = TimeKeeper.UtcNow;
      // Treats width as minutes: days spanned plus one, times 8. Example: width 5 and 1000 bars
      // back give (5000 / 1440 + 1) * 8 = 32 days; 0 bars forward still give 8 days.
      int numDaysPerBar = BarWidth.BarWidth * barWindow.BarsBack / 1440 + 1;
      int margin = numDaysPerBar * 8;
      int backDays = margin;
      int forDays = ((BarWidth.BarWidth * barWindow.BarsForward) / 1440 + 1) * 8;
      return new DateTimePair(refT.Date.AddDays(backDays * -1), refT.Date.AddDays(forDays));
    }

    /// <summary>
    /// minVocvDate and maxVocvDate are set before any AddVocvs call, which reads them. Instruments
    /// that are not watching add no list, so the result can be shorter than instToSeries.
    /// </summary>
    private List<List<VOCVBuilder.VOCV>> BuildVocvs(BarWindowState barWindow) {
      List<List<VOCVBuilder.VOCV>> vocvs = new List<List<VOCVBuilder.VOCV>>();
      instToVOCVs.Clear();
      DateTimePair vocvDtp = VocvRange(barWindow);
      minVocvDate = vocvDtp.StartDate;
      maxVocvDate = vocvDtp.EndDate;
      foreach(BaseInst inst in instToSeries.Keys) {
        AddVocvs(inst);
        List<VOCVBuilder.VOCV> instVOCVList;
        if(instToVOCVs.TryGetValue(inst, out instVOCVList)) {
          vocvs.Add(instVOCVList);
        }
      }
      return vocvs;
    }

    private void AddVocvs(BaseInst inst) {
      if(inst == null || !inst.IsWatching) return;
      // An instrument already built keeps its list; VOCV_CHANGED relies on this and does not
      // replace it.
      if(instToVOCVs.ContainsKey(inst)) {
        return;
      }
      VOCVBuilder vb = inst.VOCVBuild;
      // A user session replaces the instrument's own builder with one built from that single
      // session, keeping the instrument's holiday id and time zone.
      if(TSCDataRules.UserSession != null) {
        vb = new VOCVBuilder(TimeKeeper, new OpenCloseTime[] { TSCDataRules.UserSession }, inst.InstData.HolidayID, inst.InstData.TimeZone1);
      }
      List<VOCVBuilder.VOCV> vocvList = vb.GetVOCVs(minVocvDate, maxVocvDate);
      instToVOCVs.Add(inst, vocvList);
    }

    private void RebuildTime(BarWindowState barWindow) {
      try {
        if(log.IsDebugEnabled) log.Debug("RebuildTime called");
        // timeMgr is cleared first, so with no instruments, no VOCV lists or an exception it stays
        // null and most callers return early.
        timeMgr = null;
        zeroBarTypeCounters();
        if(instToSeries.Count == 0) {
          return;
        }
        List<List<VOCVBuilder.VOCV>> vocvs = BuildVocvs(barWindow);
        if(vocvs.Count > 0) {
          timeMgr = new TimeManagers.IntraDayTimeMgr(barWindow, BarWidth, TimeKeeper, vocvs, TSCDataRules);
          timeMgr.Initialize();
        }
      }
      catch(Exception ex) {
        log.Error(ex, ex);
      }
    }

    private void CheckForDataReRequest(int refBarIndex) {
      // don't do re-request until all outstanding are back
      if(outstandingRqstIds.Count > 0) {
        return;
      }
      // Post-increment: the first six checks see false and the seventh onward true.
      bool maxRqstCntReached = (gapDataRequestCount++ >= MAX_GAP_DATA_RQST_COUNT);
      int barsBack = gapBarWindowState.BarsBack;
      int barsForward = gapBarWindowState.BarsForward;
      bool maxBarsBackReached = barsBack >= MAX_REQUESTED_BARS_FORWARD_BACK;
      bool maxBarsForwardReached = barsForward >= MAX_REQUESTED_BARS_FORWARD_BACK;
      // Bars at or before the reference, and bars after it, on the axis as it stands after
      // pruning.
      int newBarsBack = refBarIndex + 1;
      int newBarsForward = timeMgr.TimeArray.Count - refBarIndex - 1;
      bool changedBackBars = (newBarsBack > gapPriorBackBars || (!maxRqstCntReached || !maxBarsBackReached));
      bool changedForwardBars = (newBarsForward > gapPriorForwardBars || (!maxRqstCntReached || !maxBarsForwardReached));
      gapPriorBackBars = newBarsBack;
      gapPriorForwardBars = newBarsForward;
      bool rqstNewData = false;
      // Bars back grow when the window or CacheBar wants more than is present. Default x3; if the
      // last request asked for more than arrived, 1.2 plus the shortfall ratio, rounded up and
      // capped at 4. Example: 1000 asked, 400 present gives 2.7, so x3; 1000 and 100 gives x4.
      if((BarWindow.BarsBack > newBarsBack || TSCDataRules.CacheBar > newBarsBack) && changedBackBars) {
        rqstNewData = true;
        int multiplier = 3;
        if(newBarsBack > 0 && barsBack > 0 && barsBack > newBarsBack) {
          double dc = 1.2 + (float)(barsBack - newBarsBack) / (float)newBarsBack;
          if(dc > 1) {
            multiplier = Math.Min(4, (int)Math.Ceiling(dc));
          }
        }
        barsBack *= multiplier;
      }
      // Forward bars only matter for a fixed reference time. Example: 200 requested, 100 wanted,
      // 50 present scales to 400; a result not above 200 doubles instead.
      if((BarWindow.BarsForward > newBarsForward && BarWindow.RefBarTime != DateTime.MaxValue) && changedForwardBars) {
        rqstNewData = true;
        int newerBarsFwd = (int)((float)barsForward * (float)BarWindow.BarsForward / (float)newBarsForward);
        if(newerBarsFwd > barsForward) {
          barsForward = newerBarsFwd;
        }
        else {
          barsForward *= 2;
        }
      }
      if(rqstNewData) {
        if(barsBack > MAX_REQUESTED_BARS_FORWARD_BACK) barsBack = MAX_REQUESTED_BARS_FORWARD_BACK;
        if(barsForward > MAX_REQUESTED_BARS_FORWARD_BACK) barsForward = MAX_REQUESTED_BARS_FORWARD_BACK;
        gapBarWindowState = new BarWindowState(gapBarWindowState.RefBarTime, barsBack, barsForward);
        // Tries to stretch the existing time manager and builds a new axis only if that fails,
        // then requests the whole axis again.
        if(!timeMgr.ResetBarWindowState(gapBarWindowState)) RebuildTime(gapBarWindowState);
        if(timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0) {
          DateTimePair dtp = new DateTimePair(timeMgr.TimeArray[0], timeMgr.TimeArray[timeMgr.TimeArray.Count - 1]);
          RequestData(dtp);
        }
      }
    }

    internal void PruneTimeAndUpdates() {
      // Called before TimeArray is edited; callers re-read RefBarIndex afterwards.
      timeMgr.ClearRefBarCache();
      int lastTimeIndex = timeMgr.TimeArray.Count;
      // Finds the last time before now, or -1 when none is; only elapsed times are pruned.
      while(lastTimeIndex-- > 0) {
        if(timeMgr.TimeArray[lastTimeIndex] < TimeKeeper.UtcNow) {
          break;
        }
      }
      bool hasValues = false; // first make sure they are all gap vals
      int startIndex = 0;
      while(startIndex < timeMgr.TimeArray.Count) {
        if(startIndex >= lastTimeIndex) {
          break;
        }
        // For minute bars, stops at the first bar that has not finished yet.
        if(BarWidth.WidthType == BarWidthVal.BarWidthType.MINUTE && BarWidth.BarWidth > 0) {
          DateTime dt = timeMgr.TimeArray[startIndex];
          if(dt.AddMinutes(BarWidth.BarWidth) > TimeKeeper.UtcNow) {
            break;
          }
        }
        // Leading entries before the first value in any series are skipped, not removed.
        if(!hasValues) {
          foreach(BaseInst inst in instToSeries.Keys) {
            foreach(TSCSeries ts in instToSeries[inst]) {
              if(ts.DoubleVals.Count > startIndex) {
                if(!Double.IsNaN(ts.DoubleVals[startIndex])) {
                  hasValues = true;
                  break;
                }
              }
              else if(ts.Vals.Count > startIndex && !ts.Vals[startIndex].IsGap) {
                hasValues = true;
                break;
              }
            }
            if(hasValues) break;
          }
          if(!hasValues) {
            startIndex++;
            continue;
          }
        }
        // Finds a run of entries where every series is gap (NaN or IsGap, or too short to reach
        // it), starting at startIndex, and removes it from the axis and each series. startIndex
        // then points at the next entry. Example: values at t0, t1, t4 and gaps at t2, t3 remove
        // t2 and t3.
        int endingIndex = startIndex;
        int j = endingIndex - 1;
        bool gapRulePassed = false;
        while(++j < lastTimeIndex && j < timeMgr.TimeArray.Count) {
          bool allGaps = true;
          foreach(BaseInst inst in instToSeries.Keys) {
            foreach(TSCSeries ts in instToSeries[inst]) {
              if(ts.DoubleVals.Count > j) {
                if(!Double.IsNaN(ts.DoubleVals[j])) {
                  allGaps = false;
                  break;
                }
              }
              else if(ts.Vals.Count > j && !ts.Vals[j].IsGap) {
                allGaps = false;
                break;
              }
            }
          }
          if(!allGaps) break;
          if(!gapRulePassed) {
            endingIndex = j;
            gapRulePassed = true;
          }
        }
        if(gapRulePassed) {
          int removeLen = j - endingIndex;
          timeMgr.TimeArray.RemoveRange(endingIndex, removeLen);
          lastTimeIndex -= removeLen;
          foreach(BaseInst inst in instToSeries.Keys) {
            foreach(TSCSeries ts in instToSeries[inst]) {
              // A series is trimmed in DoubleVals when that list reaches the index, otherwise in
              // Vals, never both.
              if(ts.DoubleVals.Count > endingIndex) {
                int tmpLen = ts.DoubleVals.Count - endingIndex;
                if(tmpLen > removeLen) tmpLen = removeLen;
                ts.DoubleVals.RemoveRange(endingIndex, tmpLen);
              }
              else if(ts.Vals.Count > endingIndex) {
                int tmpLen = ts.Vals.Count - endingIndex;
                if(tmpLen > removeLen) tmpLen = removeLen;
                ts.Vals.RemoveRange(endingIndex, tmpLen);
              }
            }
          }
        }
        else {
          startIndex++;
        }
      }
      curBarIndex = lastTimeIndex;
    }

    private void LimitCacheBarTimeAndUpdates() {
      // Keeps CacheBar bars up to and including the reference. Example: RefBarIndex 120 and
      // CacheBar 100 remove 21, leaving the reference at index 99.
      int removeCnt = timeMgr.RefBarIndex - TSCDataRules.CacheBar + 1;
      if(removeCnt > 0) {
        timeMgr.TimeArray.RemoveRange(0, removeCnt);
        foreach(BaseInst inst in instToSeries.Keys) {
          foreach(TSCSeries ts in instToSeries[inst]) {
            if(ts.DoubleVals.Count > 0) {
              // Series shorter than the removal count are cleared.
              if(removeCnt > ts.DoubleVals.Count) {
                ts.DoubleVals.Clear();
              }
              else {
                ts.DoubleVals.RemoveRange(0, removeCnt);
              }
            }
            else if(ts.Vals.Count > 0) {
              if(removeCnt > ts.Vals.Count) {
                ts.Vals.Clear();
              }
              else {
                ts.Vals.RemoveRange(0, removeCnt);
              }
            }
          }
        }
      }
    }

    protected override void CheckForNewBar() {
      if(timeMgr == null) return;
      // Under NoGap with an unchanged reference, a newly elapsed time triggers a full replace so
      // pruning runs again; other cases go to the base handling.
      if(TSCDataRules.NoGap && curRefBarIndex == timeMgr.RefBarIndex) {
        int lastTimeIndex = timeMgr.TimeArray.Count;
        while(lastTimeIndex-- > 0) {
          if(timeMgr.TimeArray[lastTimeIndex] < TimeKeeper.UtcNow) {
            break;
          }
        }
        if(curBarIndex != lastTimeIndex) {
          SendDataReplaceUpdate(timeMgr.RefBarIndex);
        }
      }
      else {
        base.CheckForNewBar();
      }
    }

    protected override DataEventArgs CheckNewBar() {
      // Needs a time axis, instruments and no pending requests. The update list is built before
      // NoGap pruning, while the event carries the live TimeArray and the reference index as read
      // after pruning.
      if(timeMgr != null && timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0 && instToSeries != null && instToSeries.Count > 0 && outstandingRqstIds.Count == 0) {
        int newRefBarIndex = timeMgr.RefBarIndex;
        if(curRefBarIndex != newRefBarIndex) {
          curRefBarIndex = newRefBarIndex;
          InstUpdateCollection updates = new InstUpdateCollection();
          foreach(BaseInst inst in instToSeries.Keys) {
            InstEntry[] instEntries = GetInstEntries(inst);
            InstUpdate instVal = new InstUpdate(inst, instEntries);
            foreach(TSCSeries ts in instToSeries[inst]) {
              SeriesUpdate su = new SeriesUpdate(inst, ts, int.MinValue, false, instEntries);
              instVal.Add(su);
            }
            updates.Add(instVal);
          }
          if(TSCDataRules.NoGap) {
            PruneTimeAndUpdates();
          }
          return new DataEventArgs(timeMgr.TimeArray, updates, timeMgr.RefBarIndex, DataEventArgs.DataEventType.UPDATE);
        }
      }
      return null;
    }

    protected override bool RequiresZeroMinute {
      get {
        foreach(BaseInst inst in instToSeries.Keys) {
          if(NeedsDotTick(inst)) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// True while any bar request is pending.
    /// </summary>
    protected override bool WaitRequestOutstanding {
      get{ return (outstandingRqstIds.Count != 0); }
    }

    /// <summary>
    /// Same width choice RequestCoreData uses for its requests.
    /// </summary>
    protected override BaseInst.PrimitiveBarWidth PrimitiveBW {
      get {
        if(IsIntradayWidth) return BaseInst.PrimitiveBarWidth.INTRADAY;
        return BaseInst.PrimitiveBarWidth.ONE_MINUTE;
      }
    }

    protected override void OnBarCacheChanged(IAspenDisposable sender, object parms) {
      try {
        if(isDisposed) return;
        BaseInst inst = sender as BaseInst;
        if(inst == null) {
          log.Error("Sender isn't BaseInst: " + sender);
          return;
        }
        BarCacheEventArgs bce = parms as BarCacheEventArgs;
        // Clears the bar cache's queued flag before routing the event.
        if(bce.CurBarCache != null) bce.CurBarCache.InQueue = false;
        // Responses to TSE requests go to tseDataMgr; data is rebuilt only once both kinds of
        // requests are all back.
        if(tseDataMgr != null && tseDataMgr.IsOutstandingRequest(bce.RequestID, bce.ChangedVal)) {
          if(!tseDataMgr.HasOutstandingRequest() && outstandingRqstIds.Count == 0) {
            RebuildData();
          }
        }
        else {
          if(log.IsDebugEnabled) log.Debug("OnBarCacheChanged called");
          UpdateInstEntries(inst, bce.InstList);
          switch(bce.ChangedVal) {
            case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
            case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
              DataEventArgs de = null;
              // Live ticks are ignored until an axis exists, data has been requested and every
              // request has returned.
              if(timeMgr == null || timeMgr.TimeArray == null || timeMgr.TimeArray.Count == 0 || isCleared) {
                return;
              }
              if(outstandingRqstIds.Count != 0) {
                return;
              }
              DateTime barTime = bce.CurBarCache[bce.CurBar].Time;
              // A bar on or after maxVocvDate lies outside the range the axis was built for, so
              // time is rebuilt instead of adding a tick.
              if(barTime.Date >= this.maxVocvDate) {
                RebuildAll(false);
              }
              else {
                de = dataMgr.AddTick(inst, bce);
              }
              if(de != null) {
                tscParent.SendDataEventToStudiesAndParent(de);
              }
              break;
            case BarCacheEventArgs.ChangedVals.REPLACE:
              if(bce.RequestID == 0) { // don't replace on tse requests
                RebuildData();
              }
              break;
            case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
              if(log.IsDebugEnabled) log.Debug("Got request satisfied: " + bce);
              // When the last id is removed, all data is rebuilt; otherwise the rebuild waits.
              if(outstandingRqstIds.Count != 0) {
                outstandingRqstIds.Remove(bce.RequestID);
              }
              BarTypeCounters btc = getBarTypeCounters(inst);
              bool isHistChanged = false;
              if(IsIntradayWidth) {
                isHistChanged = (inst.IntradayCache != null && inst.IntradayCache.HistoricalModificationCounter != btc.IntraDayCounter);
              }
              else {
                isHistChanged = (inst.OneMinuteCache != null && inst.OneMinuteCache.HistoricalModificationCounter != btc.OneMinuteCounter);
              }
              isHistChanged = isHistChanged || (NeedsDotTick(inst) && inst.ZeroMinuteCache != null && inst.ZeroMinuteCache.HistoricalModificationCounter != btc.ZeroMinuteCounter);
              if(outstandingRqstIds.Count == 0) {
                RebuildData();
              }
              else if(log.IsDebugEnabled) {
                log.Debug("Skipping rebuild:" + bce + ", intraCtr:" + btc.IntraDayCounter + ", oneCtr:" + btc.OneMinuteCounter + ", zeroCtr:" + btc.ZeroMinuteCounter + ", hc:" + GetHashCode());
              }
              break;
            case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
              // If InitBarDateCalculator returns true, time is rebuilt; otherwise only instruments
              // not yet cached get VOCV lists.
              if(InitBarDateCalculator(inst)) {
                if(log.IsDebugEnabled) log.Debug("VOCV_CHANGED causing BarDateCalculator re-init: calling ReBuildAll()");
                RebuildAll(false);
              }
              else {
                AddVocvs(inst);
              }
              break;
            default:
              log.Error("Internal error: undefined changed val:" + bce.ChangedVal);
              break;
          }
        }
      }
      catch(Exception ex) {
        // Exceptions are logged with the sender and parameters and not rethrown.
        log.Warn("Sender:" + sender + ", parms:" + parms + ", exception:" + ex, ex);
      }
    }

    protected override void OnHolidayInfoChanged(IAspenDisposable sender, object parms) {
      if(isDisposed) return;
      if(log.IsDebugEnabled) log.Debug("OnHolidayInfoChanged called");
      // Holiday changes alter the VOCV lists, so time is rebuilt.
      RebuildAll(false);
    }

    protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, object parms) {
      if(isDisposed) return;
      if(log.IsDebugEnabled) log.Debug("OnTimeZoneInfoChanged called");
      // A time zone change resends the current data without rebuilding time.
      if(timeMgr != null && instToSeries.Count > 0) {
        SendDataReplaceUpdate(timeMgr.RefBarIndex);
      }
    }

    protected override void OnConnectionInfoChanged(IAspenDisposable sender, object parms) {
      if(isDisposed) return;
      if(log.IsDebugEnabled) log.Debug("OnConnectionChanged, connected = " + parms);
      ConnectionInfo.ConState cs = (ConnectionInfo.ConState)parms;
      // Once the connection is READY, every pending request is dropped and everything is rebuilt;
      // other states are ignored.
      if(cs == ConnectionInfo.ConState.READY) {
        outstandingRqstIds.Clear();
        if(tseDataMgr != null) tseDataMgr.ClearPreviousRequest();
        foreach(BaseInst inst in instToSeries.Keys) {
          inst.ClearPreviousBarRequests(this);
        }
        RebuildAll(false);
      }
    }

    internal bool IsIntradayWidth {
      get {
        // True when the parent's bar width is a multiple of the server intraday width; this
        // selects intraday caches and counters over one-minute ones.
        return tscParent.BarWidth.IsMultiple(CoreMain.ServerIntradayBarWidth);
      }
    }

    public override void Dispose() {
      // Repeated calls do nothing. Each instrument drops this watcher before the maps are cleared,
      // and the instance counter is decremented once.
      if(isDisposed) return;
      foreach(BaseInst inst in instToSeries.Keys) {
        inst.RemoveBarCacheWatcher(this);
      }
      instToSeries.Clear();
      outstandingRqstIds.Clear();
      TimeSeriesCache.TSCIntradayCounter--;
      instToVOCVs.Clear();
      timeMgr = null;
      dataMgr = null;
      base.Dispose();
    }
  }
}
