/*
 * Keeps a time series of daily or longer bars for a set of instruments. DailyTimeMgr builds the
 * time axis, and the cache requests daily bars for that span in chunks. Once every tracked request
 * id is satisfied, it refills the series through DailyDataMgr and sends a REPLACE event to studies
 * and the parent. RebuildAll is the entry point for window, rule, holiday, bar-date and reconnect
 * changes. Pending ids in outstandingRqstIds hold back rebuilds, tick forwarding and new-bar
 * updates. With NoGap or CacheBar rules on, the replace path prunes or trims the arrays and may
 * widen the window and request again, up to a pass limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;
using SelreVel.Core.Util;

namespace SelreVel.Core.BaseCache.TimeSeries
{
  internal class TSCDaily : TSCBarTypeBase
  {
    /// <summary>
    /// Earliest start date any request may use; RequestCoreData moves earlier start dates up to
    /// this value before splitting the range.
    /// </summary>
    private static readonly DateTime MinBarRequestDate = new DateTime(1900, 01, 01);

    /// <summary>
    /// Working window for gap handling. RebuildAll seeds it from the bar window, possibly enlarged,
    /// and CheckForDataReRequest replaces it with a wider one each time it decides more bars are
    /// needed.
    /// </summary>
    private BarWindowState gapBarWindowState = null;
    /// <summary>
    /// Bars left of the ref bar on the previous CheckForDataReRequest pass. After the pass limit is
    /// reached, the back side is widened again only if its count grew past this.
    /// </summary>
    private int gapPriorBackBars = 0;
    /// <summary>
    /// Same as gapPriorBackBars, for the bars right of the ref bar.
    /// </summary>
    private int gapPriorForwardBars = 0;
    /// <summary>
    /// Passes of CheckForDataReRequest since the last RebuildAll, which zeroes it; compared against
    /// MAX_GAP_DATA_RQST_COUNT.
    /// </summary>
    private int gapDataRequestCount = 0;
    private const int MAX_GAP_DATA_RQST_COUNT = 300;

    internal DailyTimeMgr timeMgr = null;

    private DailyDataMgr dataMgr = null;

    /// <summary>
    /// Ref bar index last reported by CheckNewBar; an UPDATE is produced only when the time
    /// manager's index differs from it.
    /// </summary>
    internal int curRefBarIndex;
    internal TSEDataMgr tseDataMgr { get; private set; }
    /// <summary>
    /// Ids of history requests still pending. A nonzero count blocks RebuildData in the callbacks,
    /// tick forwarding, CheckNewBar and CheckForDataReRequest.
    /// </summary>
    internal List<int> outstandingRqstIds = null;

    internal TSCDaily(SelreVel.Core.API.TSC.TimeSeriesCache tscParent, bool enableTSE)
      : base(tscParent)
    {
      // The TSE manager exists only when enabled, so every TSE path below checks tseDataMgr for
      // null.
      this.enableTSE = enableTSE;
      if (enableTSE)
        tseDataMgr = new TSEDataMgr(this);

      outstandingRqstIds = new List<int>();
      dataMgr = new DailyDataMgr(this);

      // The static counter goes up once per construction and is decremented once in Dispose, which
      // returns early on a second call.
      TimeSeriesCache.TSCDailyCounter++;
    }

    /// <summary>
    /// Passes an externally supplied last TSE bar to the TSE manager. If the manager accepts it and
    /// no daily or TSE request is pending, the series is rebuilt at once. Returns false when TSE is
    /// disabled.
    /// </summary>
    internal override bool SaveExternalLastTSEBar(TSEExtendBar tseBar)
    {
      if (tseDataMgr != null)
      {
        bool result = tseDataMgr.SaveExternalLastTSEBar(tseBar);
        if (result)
        {
          if (outstandingRqstIds.Count == 0 && !tseDataMgr.HasOutstandingRequest())
            RebuildData();
        }

        return result;
      }

      return false;
    }

    internal override void BarWindowChanged()
    {
      if (log.IsDebugEnabled) log.Debug("BarWindowChanged called");
      RebuildAll();
    }

    internal override void DataRulesChanged()
    {
      if (log.IsDebugEnabled) log.Debug("DataRulesChanged called");
      RebuildAll();
    }

    protected override void ClearTimeManager()
    {
      timeMgr = null;
    }

    protected override void RebuildAll()
    {
      // Gap state is reset so a new window starts with a fresh pass limit and no prior bar counts.
      gapPriorBackBars = 0;
      gapPriorForwardBars = 0;
      gapDataRequestCount = 0;

      if (log.IsDebugEnabled) log.Debug("RebuildAll called");

      BarWindowState barWindow = BarWindow;
      if (TSCDataRules.NoGap)
      {
        if (barWindow.RefBarTime.Equals(DateTime.MaxValue))
        {
          // "NoGap" is ON and "All Data" is being displayed; 
          // We need to modify the BarWindowState to add additional bars
          barWindow = new BarWindowState(barWindow.RefBarTime,
            (int)Math.Round(barWindow.BarsBack * 1.2),
            barWindow.BarsForward);
        }
      }
      // Later re-requests grow from this window, not from BarWindow itself.
      gapBarWindowState = barWindow;  // init "gapBarWindowState"
      RebuildTime(barWindow);

      // Data is requested for the whole span of the new time axis. Without a time axis, a CLEAR is
      // sent only when no instruments remain; otherwise nothing happens until a later rebuild.
      if (timeMgr != null && timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0)
      {
        DateTimePair dtp = new DateTimePair(timeMgr.TimeArray[0], timeMgr.TimeArray[timeMgr.TimeArray.Count - 1]);
        RequestData(dtp);
      }
      else
      {
        if (this.instToSeries.Count == 0)
        {
          DataEventArgs noSegsArgs = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
          tscParent.SendDataEventToStudiesAndParent(noSegsArgs);
        }
        else
        {
          if (log.IsDebugEnabled) log.Debug("Daily RebuildAll doing nothing");
        }
      }
    }

    /// <summary>
    /// Replaces every series with an empty one of the same descriptor and refills the series of
    /// watched instruments up to maxTimeIndex. It then sends a REPLACE. Series of instruments that
    /// are not watched stay empty. Exceptions are logged as warnings and swallowed.
    /// </summary>
    protected override void RebuildData()
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("RebuildData called");

        if (instToSeries.Count == 0)
        {
          DataEventArgs noSegsArgs = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
          tscParent.SendDataEventToStudiesAndParent(noSegsArgs);
          return;
        }
        if (timeMgr == null)
          return;

        int refBarIndex = timeMgr.RefBarIndex;
        // Example: refBarIndex 99 with BarsForward 5 gives 104. If TimeArray holds 100 entries,
        // the index is clamped to 99; with an empty array the rebuild stops.
        int maxTimeIndex = refBarIndex + timeMgr.BarsForward;
        if (maxTimeIndex >= timeMgr.TimeArray.Count && instToSeries.Count > 0)
        {
          // WARN: This can happen if the server data speed is slower than the client rebuilding speed,
          //       the data file may not exist during the processing of this rebuild.  This condition
          //       should be self corrected during the next rebuild, hopefully not an endless loop
          if (timeMgr.TimeArray.Count > 0)
            log.Error("MaxTimeIndex:" + maxTimeIndex + " too big, refBarIndex:" + refBarIndex + ", timeCnt:" +
              timeMgr.TimeArray.Count + ", barsFwd:" + timeMgr.BarsForward + ", instCount:" + instToSeries.Count);
          if (timeMgr.TimeArray.Count > 0)
            maxTimeIndex = timeMgr.TimeArray.Count - 1;
          else
            return;
        }

        foreach (BaseInst inst in instToSeries.Keys)
        {
          List<TSCSeries> seriesList = instToSeries[inst];

          for (int i = 0; i < seriesList.Count; i++)
          {
            seriesList[i] = new TSCSeries(seriesList[i].Descriptor);
          }

          if (inst.IsWatching)
          {
            dataMgr.BuildBarsFromInstrument(inst, maxTimeIndex);
            // The stored modification counter lets the REQUEST_SATISFIED handler compare it with
            // the cache's current counter.
            getBarTypeCounters(inst).DailyCounter = inst.DailyCache.HistoricalModificationCounter;
          }
        }

        // Send a REPLACE, even if the cache was just cleared ( refBar = 0 ).
        SendDataReplaceUpdate(refBarIndex);
      }
      catch (Exception exc)
      {
        log.Warn(exc.StackTrace, exc);
      }
    }

    protected override void SendDataReplaceUpdate()
    {
      SendDataReplaceUpdate(timeMgr.RefBarIndex);
    }

    /// <summary>
    /// Pruning and trimming both change TimeArray in place and can move the ref bar, so refBarIndex
    /// is read again after each one.
    /// </summary>
    private void SendDataReplaceUpdate(int refBarIndex)
    {
      if (log.IsDebugEnabled) log.Debug("SendDataReplaceUpdate called");
      if (timeMgr == null || instToSeries.Count == 0)
        return;

      // if NoGap is on and the TimeArray has dates from 1900; we need to clip off the nulls so all the 
      // clients will show "no gap" properly
      if (TSCDataRules.NoGap)
      {
        PruneTimeAndUpdates();
        refBarIndex = timeMgr.RefBarIndex;
      }

      // Fixes DE17263: This limits the TimeArray to "CacheBars" number of bars before the RefBarIndex
      //      Need this condition because of "casting" trying to get the last N bars when the cursor
      //      is not refreshed to the last bar
      if (TSCDataRules.CacheBar > 0)
      {
        LimitCacheBarTimeAndUpdates();
        refBarIndex = timeMgr.RefBarIndex;
      }

      // A copy is sent so that later changes to the time manager's array do not alter what
      // listeners received.
      List<DateTime> copyTimeArray = new List<DateTime>(timeMgr.TimeArray);

      InstUpdateCollection instUpdateCollection = new InstUpdateCollection();
      foreach (BaseInst inst in instToSeries.Keys)
      {
        InstEntry[] entries = this.GetInstEntries(inst);

        InstUpdate instUpdate = new InstUpdate(inst, entries);
        foreach (TSCSeries series in instToSeries[inst])
        {
          SeriesUpdate seriesUpdate = new SeriesUpdate(inst, series, -1, true, entries);
          instUpdate.Add(seriesUpdate);
        }

        instUpdateCollection.Add(instUpdate);
      }

      // Only send an update if there are instrument updates - fixes SRC 17,304
      if (instUpdateCollection.Count > 0)
      {
        DataEventArgs args = new DataEventArgs(copyTimeArray, instUpdateCollection, refBarIndex, DataEventArgs.DataEventType.REPLACE);
        tscParent.SendDataEventToStudiesAndParent(args);
      }

      // CheckForDataReRequest may rebuild the time axis and issue new requests, which starts
      // another request-and-rebuild cycle.
      if (TSCDataRules.NoGap || TSCDataRules.CacheBar > 0)
      {
        // This code modifies the timeArray if there are gaps in the data and it refreshes
        CheckForDataReRequest(refBarIndex);
      }
    }

    /// <summary>
    /// Drops all earlier request ids, TSE requests and each instrument's previous bar requests for
    /// this cache before issuing new ones. isCleared is set to false only if at least one request
    /// returned a nonzero id.
    /// </summary>
    private void RequestData(DateTimePair dtp)
    {
      if (log.IsDebugEnabled) log.Debug("RequestData called " + (dtp == null ? null : dtp.ToString()));
      if (instToSeries.Count > 0)
      {
        outstandingRqstIds.Clear();
        if (tseDataMgr != null)
          tseDataMgr.ClearPreviousRequest();

        foreach (BaseInst inst in instToSeries.Keys)
        {
          inst.ClearPreviousBarRequests(this);
        }

        RequestCoreData(instToSeries.Keys, dtp);

        if (outstandingRqstIds.Count > 0)
          isCleared = false;
      }
    }

    private void RequestCoreData(ICollection<BaseInst> insts, DateTimePair origDtp)
    {
        // This changes StartDate on the caller's object, not on a copy.
        if (origDtp.StartDate.CompareTo(MinBarRequestDate) < 0)
            origDtp.StartDate = MinBarRequestDate;

        // RequestDaysBack() gives us number of non-zero extended days back 
        int timeCnt = BaseInst.RequestDaysBack(BaseInst.PrimitiveBarWidth.DAILY);
        if (BarWidth.WidthType == BarWidthVal.BarWidthType.WEEKLY)
            timeCnt *= 7;
        else if (BarWidth.WidthType == BarWidthVal.BarWidthType.MONTHLY)
            timeCnt *= 30;
        else if (BarWidth.WidthType == BarWidthVal.BarWidthType.QUARTERLY)
            timeCnt *= 4 * 30;
        else if (BarWidth.WidthType == BarWidthVal.BarWidthType.YEARLY)
            timeCnt *= 365;

        // Local date from DateTime.Now, while PruneTimeAndUpdates measures its limit from
        // TimeKeeper.UtcNow.
        DateTime today = DateTime.Now.Date;
        DateTimePair todayDtp = null;
        DateTimePair dtp = origDtp;
        // If this is an update and we've got data, see if we should construct a new range for "today" here
        if (timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0)
        {
            // If "Today" is after startDate old dtp.start and before endDate
            if (today > origDtp.StartDate.AddDays(5) && today < origDtp.EndDate)
            {
                // Find index of last old dt entry <= today
                int index = timeMgr.TimeArray.BinarySearch(today.AddDays(-1));
                // When no exact match is found, BinarySearch returns the complement of the
                // insertion point, so ~index - 1 is the last entry before yesterday. For entries
                // Mon, Tue, Thu and a search for Wed, ~index is 2 and index becomes 1 (Tue). The
                // following check rules out index 0 and -1, so the split into a history range and
                // a today range needs at least one earlier entry.
                if (index < 0)
                    index = ~index - 1;

                // We've got some data, we've got an index, make a new dtp, first normal
                // back in time from latest dtp end to index entry
                if (index > 0 && index < timeMgr.TimeArray.Count)
                {
                    // Make up to today minute, so no extra bar is generated...
                    dtp = new DateTimePair(origDtp.StartDate, timeMgr.TimeArray[index].AddMinutes(-1));
                    // Make today 'range' to be an update range
                    todayDtp = new DateTimePair(timeMgr.TimeArray[index], origDtp.EndDate);
                }
            }
        }

        // The range is cut into pieces of timeCnt. The today range, when present, goes first so it
        // is requested before the older pieces.
        List<DateTimePair> workDtpCol = BarCacheHandler.DateTimePairCache.BreakIntoSmallerPieces(dtp, timeCnt);

        // If there's a 'today' range, forcibly add it in
        if (todayDtp != null)
            workDtpCol.Insert(0, todayDtp);

        foreach (DateTimePair curDtp in workDtpCol)
        {
            foreach (BaseInst inst in insts)
            {
                // A zero id is not tracked, so such a request never holds up RebuildData.
                int reqId = inst.RequestBars(this, curDtp.StartDate, curDtp.EndDate, BaseInst.PrimitiveBarWidth.DAILY);
                if (reqId != 0)
                {
                    outstandingRqstIds.Add(reqId);
                    if (log.IsDebugEnabled) log.Debug("Daily RequestCoreData id: " + reqId + ", inst: " + inst.LookupSymbol + ", dtp: " + curDtp);
                }

                // TSE one-minute bars are requested for the same pieces. Their completion is
                // tracked by tseDataMgr, not by outstandingRqstIds.
                if (tseDataMgr != null)
                    tseDataMgr.RequestOneMinuteBars(inst, curDtp.StartDate, curDtp.EndDate);
            }
        }
    }

    /// <summary>
    /// Sets timeMgr to null and zeroes the bar-type counters first. If there are no instruments, or
    /// construction throws, timeMgr stays null and later steps skip their work.
    /// </summary>
    private void RebuildTime(BarWindowState barWindow)
    {
        try
        {
            if (log.IsDebugEnabled) log.Debug("RebuildTime called");

            timeMgr = null;
            zeroBarTypeCounters();

            if (instToSeries.Count == 0)
            {
                return;
            }

            // create a set of hols and trading dows from all watched instruments
            List<int> holIDList = new List<int>();
            int holDows = 0;
            foreach (BaseInst inst in this.instToSeries.Keys)
            {
                if (inst.IsWatching)
                {
                    // Holiday ids are collected once each across all watched instruments;
                    // instruments that are not watched add neither holidays nor trading days.
                    if (!holIDList.Contains(inst.InstData.HolidayID))
                        holIDList.Add(inst.InstData.HolidayID);
                    // 30 is any day of the week - 7 bits
                    // 62 is day - sa - 5 bits sort of bad really old value
                    holDows |= inst.InstData.TradingDOWs > 50 ? inst.InstData.TradingDOWs : 62;
                }
            }
            int[] holIDs = holIDList.Count > 0 ? holIDList.ToArray() : null;
            // With no watched instruments, holIDs is null and the mask falls back to the same
            // default used inside the loop.
            timeMgr = new DailyTimeMgr(barWindow, BarWidth, this.TimeKeeper, holIDs, this.TSCDataRules, (DayOfWeekMap)(holDows == 0 ? 62 : holDows));
            timeMgr.Initialize();
        }
        catch (Exception exc)
        {
            log.Error(exc, exc);
        }
    }

    /// <summary>
    /// Decides whether the last REPLACE left too few bars on either side of the ref bar. If so, it
    /// widens gapBarWindowState, rebuilds the time axis and requests the new span. It does nothing
    /// while any request is pending.
    /// </summary>
    private void CheckForDataReRequest(int refBarIndex)
    {
      // If we're waiting on a request, skip this step for now
      if (outstandingRqstIds.Count > 0)
        return;

      // Post-increment compares the count before adding one, so passes with count 0 through 299
      // give false and the limit takes effect from the 301st pass. After that, a side is widened
      // only while its bar count keeps growing.
      bool maxDataRequest = gapDataRequestCount++ >= MAX_GAP_DATA_RQST_COUNT;
      log.Debug("CheckForDataReRequest maxDataRequest " + maxDataRequest + ", count " + gapDataRequestCount);

      // Here we check if there is any material change in the data that we would need to change the
      // timearray for... if so try 2x the bars for now
      int backBars = gapBarWindowState.BarsBack;
      int forwardBars = gapBarWindowState.BarsForward;

      // Example: refBarIndex 49 in a 60-entry array gives back 50 and forward 10.
      int back = refBarIndex + 1;   //bar at the left
      int forward = timeMgr.TimeArray.Count - refBarIndex - 1;    //bars at the right

      bool validBack = back > this.gapPriorBackBars || !maxDataRequest;
      bool validForward = forward > this.gapPriorForwardBars || !maxDataRequest;
      this.gapPriorBackBars = back;
      this.gapPriorForwardBars = forward;
      bool changed = false;

      if ((BarWindow.BarsBack > back || TSCDataRules.CacheBar > back) && validBack)
      {
        changed = true;

        // Example: backBars 100, BarWindow.BarsBack 120 and back 50 give 100 + 140 = 240. When
        // only CacheBar triggered and BarsBack <= back, the added term is not positive, so the
        // count doubles from 100 to 200 instead.
        int newBarsBack = backBars + ((BarWindow.BarsBack - back) * 2);
        if (newBarsBack > backBars)
        {
          backBars = newBarsBack;
        }
        else
        {
          backBars *= 2;
        }
      }

      // Need to check BarWindow.RefBarTime.Equals(DateTime.MaxValue) since this is coming up positive
      // when this code was reached with "All Data" on the server; this means that an extra History 
      // request for All Data is being made; can probably prevent by tracking the "RefBarTime.Equals(DateTime.MaxValue)"
      // and gapDataRequestCount >= MAX_GAP_DATA_RQST_COUNT
      if ((BarWindow.BarsForward > forward && BarWindow.RefBarTime != DateTime.MaxValue) && validForward)
      {
        changed = true;

        // Same growth rule as the back side: backBars becomes forwardBars, and
        // BarWindow.BarsForward and forward replace the back counts.
        int newBarsForward = forwardBars + ((BarWindow.BarsForward - forward) * 2);
        if (newBarsForward > forwardBars)
        {
          forwardBars = newBarsForward;
        }
        else
        {
          forwardBars *= 2;
        }
      }

      if (changed)
      {
        log.Debug("ReRequest BarsBack " + gapBarWindowState.BarsBack + " -> " + backBars +
          " , BarsForward " + gapBarWindowState.BarsForward + " -> " + forwardBars);

        gapBarWindowState = new BarWindowState(gapBarWindowState.RefBarTime, backBars, forwardBars);
        // If the time manager cannot adopt the wider window in place, the time axis is rebuilt
        // from scratch.
        if (timeMgr.ResetBarWindowState(gapBarWindowState) == false)
        {
          this.RebuildTime(gapBarWindowState);
        }

        if (timeMgr.TimeArray != null && timeMgr.TimeArray.Count > 0)
        {
          // Try to back off in time a little
          DateTimePair rangeDtp = new DateTimePair(timeMgr.TimeArray[0], timeMgr.TimeArray[timeMgr.TimeArray.Count - 1]);
          // RequestData replaces the pending ids, so the next pass of this method waits until
          // these requests are satisfied.
          this.RequestData(rangeDtp);
        }
      }
    }

    /// <summary>
    /// Walks the time entries from the oldest. Once any bar with data has been seen, it removes
    /// each later entry where no series has a value, from TimeArray and from every series. Empty
    /// entries before the first data are kept. The walk stops at the first entry after limitTime,
    /// which is one bar width before today in UTC, so recent bars stay.
    /// </summary>
    internal void PruneTimeAndUpdates()
    {
      int cnt = timeMgr.TimeArray.Count;
      timeMgr.ClearRefBarCache();

      //this we want to remove contiguous time
      bool nonNull = false;

      DateTime limitTime;
      switch (BarWidth.WidthType)
      {
        case BarWidthVal.BarWidthType.WEEKLY:
          limitTime = TimeKeeper.UtcNow.Date.AddDays(-7 * BarWidth.BarWidth);
          break;
        case BarWidthVal.BarWidthType.MONTHLY:
          limitTime = TimeKeeper.UtcNow.Date.AddMonths(-BarWidth.BarWidth);
          break;
        case BarWidthVal.BarWidthType.QUARTERLY:
          limitTime = TimeKeeper.UtcNow.Date.AddMonths(-3 * BarWidth.BarWidth);
          break;
        case BarWidthVal.BarWidthType.YEARLY:
          limitTime = TimeKeeper.UtcNow.Date.AddYears(-BarWidth.BarWidth);
          break;
        default:
          limitTime = TimeKeeper.UtcNow.Date.AddDays(-BarWidth.BarWidth);
          break;
      }
      for (int i = 0; i < cnt; i++)
      {
        // Break when we've reach the end or back off to good data with the odd "empty" bar to 'limitTime'
        if (timeMgr.TimeArray.Count <= i || (BarWidth.BarWidth > 0 && timeMgr.TimeArray[i] > limitTime))
          break;

        bool currentBarNonNull = false;
        foreach (BaseInst inst in instToSeries.Keys)
        {
          foreach (TSCSeries series in instToSeries[inst])
          {
            // Series that hold doubles count a non-NaN value as data; other series count an entry
            // whose IsGap is false.
            if (series.DoubleVals.Count > i)
            {
              if (!Double.IsNaN(series.DoubleVals[i]))
              {
                nonNull = currentBarNonNull = true;
                break;
              }
            }
            else if (series.Vals.Count > i && !series.Vals[i].IsGap)
            {
              nonNull = currentBarNonNull = true;
              break;
            }
          }
        }

        // When an entry is removed, i and cnt are decremented so the entry that shifts into
        // position i is checked next.
        if (!currentBarNonNull && nonNull)
        {
          timeMgr.TimeArray.RemoveAt(i);
          foreach (BaseInst inst in instToSeries.Keys)
          {
            foreach (TSCSeries series in instToSeries[inst])
            {
              if (series.DoubleVals.Count > i)
                series.DoubleVals.RemoveAt(i);
              else if (series.Vals.Count > i)
                series.Vals.RemoveAt(i);
            }
          }
          i--;
          cnt--;
        }
      }
    }

    /// <summary>
    /// Drops the oldest entries so that at most CacheBar entries end at the ref bar. Example:
    /// RefBarIndex 149 and CacheBar 100 remove 50 entries. A series shorter than the removal count
    /// is cleared.
    /// </summary>
    private void LimitCacheBarTimeAndUpdates()
    {
      int removeCnt = timeMgr.RefBarIndex - TSCDataRules.CacheBar + 1;
      if (removeCnt > 0)
      {
        timeMgr.TimeArray.RemoveRange(0, removeCnt);

        foreach (BaseInst inst in instToSeries.Keys)
        {
          foreach (TSCSeries series in instToSeries[inst])
          {
            if (series.DoubleVals.Count > 0)
            {
              if (removeCnt > series.DoubleVals.Count)
                series.DoubleVals.Clear();
              else
                series.DoubleVals.RemoveRange(0, removeCnt);
            }
            else if (series.Vals.Count > 0)
            {
              if (removeCnt > series.Vals.Count)
                series.Vals.Clear();
              else
                series.Vals.RemoveRange(0, removeCnt);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds an UPDATE only when a time axis and instruments exist, no request is pending and the
    /// ref bar index has moved since the last call. Unlike SendDataReplaceUpdate, it passes the
    /// time manager's own array, not a copy.
    /// </summary>
    protected override DataEventArgs CheckNewBar()
    {
      if ((timeMgr != null) &&
        (timeMgr.TimeArray != null) &&
        (timeMgr.TimeArray.Count > 0) &&
        (instToSeries != null) &&
        (instToSeries.Count > 0) &&
        (outstandingRqstIds.Count == 0))
      {
        int refBarIndex = timeMgr.RefBarIndex;
        if (curRefBarIndex != refBarIndex)
        {
          curRefBarIndex = refBarIndex;
          InstUpdateCollection instUpdateCollection = new InstUpdateCollection();
          foreach (BaseInst inst in instToSeries.Keys)
          {
            InstEntry[] entries = this.GetInstEntries(inst);

            InstUpdate instUpdate = new InstUpdate(inst, entries);
            foreach (TSCSeries series in instToSeries[inst])
            {
              SeriesUpdate seriesUpdate = new SeriesUpdate(inst, series, int.MinValue, false, entries);
              instUpdate.Add(seriesUpdate);
            }

            instUpdateCollection.Add(instUpdate);
          }

          return new DataEventArgs(timeMgr.TimeArray, instUpdateCollection,
            timeMgr.RefBarIndex, DataEventArgs.DataEventType.UPDATE);
        }
      }

      return null;
    }

    protected override bool RequiresZeroMinute
    {
      get { return false; }
    }

    protected override bool WaitRequestOutstanding
    {
      // True while any history request id is pending.
      get { return outstandingRqstIds.Count != 0; }
    }

    protected override BaseInst.PrimitiveBarWidth PrimitiveBW
    {
      get { return BaseInst.PrimitiveBarWidth.DAILY; }
    }

    /// <summary>
    /// Handles bar cache events for one instrument. Events for TSE requests are handled here and
    /// trigger a rebuild only when neither tracker has pending requests. Other events update
    /// instrument entries and then forward ticks, rebuild or re-initialize, depending on the change
    /// kind. Exceptions are logged as warnings.
    /// </summary>
    protected override void OnBarCacheChanged(IAspenDisposable sender, object parms)
    {
      try
      {
        if (isDisposed)
          return;

        BaseInst inst = sender as BaseInst;

        if (inst == null)
        {
          log.Error("Sender isn't BaseInst: " + sender);
          return;
        }

        BarCacheEventArgs args = (BarCacheEventArgs)parms;
        // The current bar cache is marked as no longer queued before any early return below.
        if (args.CurBarCache != null)
          args.CurBarCache.InQueue = false;

        if (tseDataMgr != null && tseDataMgr.IsOutstandingRequest(args.RequestID, args.ChangedVal))
        {
          if (!tseDataMgr.HasOutstandingRequest() && outstandingRqstIds.Count == 0)
            RebuildData();

          return;
        }

        if (log.IsDebugEnabled) log.Debug("OnBarCacheChanged called");
        UpdateInstEntries(inst, args.InstList);

        switch (args.ChangedVal)
        {
          case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
          case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
            DataEventArgs dataEventArgs = null;
            // Ticks are ignored until a time axis exists and while the cache is cleared.
            if (timeMgr == null || timeMgr.TimeArray == null || timeMgr.TimeArray.Count == 0 || isCleared)
              return;

            // If history request outstanding, need to ignore updates
            if (outstandingRqstIds.Count != 0)
              return;

            // Add tick in the context of the current array
            dataEventArgs = dataMgr.AddTick(inst, args);
            if (dataEventArgs != null)
              tscParent.SendDataEventToStudiesAndParent(dataEventArgs);
            break;

          // Only a replace that is not tied to one of these requests, with RequestID 0, triggers a
          // rebuild here.
          case BarCacheEventArgs.ChangedVals.REPLACE:
            // Prepare to start gathering updates again
            if (args.RequestID == 0)
              RebuildData();
            break;

          case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
            if (log.IsDebugEnabled) log.Debug("Got request satisfied: " + args);
            // Removing an id that is not in the list does nothing. The last satisfied id triggers
            // RebuildData; the other branch only logs.
            if (outstandingRqstIds.Count != 0)
              outstandingRqstIds.Remove(args.RequestID);

            BarTypeCounters bcts = getBarTypeCounters(inst);

            if (outstandingRqstIds.Count == 0)
              RebuildData();
            else if (inst.DailyCache == null || inst.DailyCache.HistoricalModificationCounter == bcts.DailyCounter || TSCDataRules.NoGap)
            {
              if (log.IsDebugEnabled) log.Debug("Skipping rebuild:" + args + ", dailyCtr:" + bcts.DailyCounter + " hc:" + GetHashCode());
            }
            break;

          case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
            // A full rebuild happens only when InitBarDateCalculator reports a change for this
            // instrument.
            if (InitBarDateCalculator(inst))
            {
              if (log.IsDebugEnabled) log.Debug("VOCV_CHANGED causing BarDateCalculator re-init: calling ReBuildAll()");
              RebuildAll();
            }
            break;

          default:
            log.Error("Internal error: undefined changed val:" + args.ChangedVal);
            break;
        }
      }
      catch (Exception exc)
      {
        log.Warn("Sender:" + sender + ", parms:" + parms + ", exception:" + exc, exc);
      }
    }

    protected override void OnHolidayInfoChanged(IAspenDisposable sender, object parms)
    {
      if (isDisposed)
        return;

      if (log.IsDebugEnabled) log.Debug("OnHolidayInfoChanged called");
      RebuildAll();
    }

    protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, object parms)
    {
      if (isDisposed)
        return;

      if (log.IsDebugEnabled) log.Debug("OnTimeZoneInfoChanged called");
      // A time zone change sends the current data again with a fresh REPLACE and issues no new
      // requests.
      if (timeMgr != null && instToSeries.Count > 0)
        SendDataReplaceUpdate(timeMgr.RefBarIndex);
    }

    protected override void OnConnectionInfoChanged(IAspenDisposable sender, object parms)
    {
      if (isDisposed)
        return;

      if (log.IsDebugEnabled) log.Debug("OnConnectionChanged, connected = " + (parms != null ? parms.ToString() : null));
      // parms is cast to the connection state. On READY, every pending request is forgotten and
      // RebuildAll issues new ones against the new connection.
      if ((SelreVel.Core.API.ServerConnection.ConnectionInfo.ConState)parms == SelreVel.Core.API.ServerConnection.ConnectionInfo.ConState.READY)
      {
        outstandingRqstIds.Clear();
        if (tseDataMgr != null)
          tseDataMgr.ClearPreviousRequest();

        foreach (BaseInst inst in instToSeries.Keys)
          inst.ClearPreviousBarRequests(this);

        RebuildAll();
      }
    }

    public void PresetCurBarTime(DateTime dateTime)
    {
      // Has no effect before the time axis exists or after RebuildTime leaves timeMgr null.
      if (timeMgr != null)
        timeMgr.PresetCurBarTime(dateTime);
    }

    /// <summary>
    /// Unregisters this cache from every instrument before clearing the map, then decrements the
    /// static counter and releases the managers. It returns early when isDisposed is already set.
    /// </summary>
    public override void Dispose()
    {
      if (isDisposed)
        return;

      foreach (BaseInst inst in instToSeries.Keys)
        inst.RemoveBarCacheWatcher(this);

      instToSeries.Clear();
      outstandingRqstIds.Clear();


      TimeSeriesCache.TSCDailyCounter--;

      timeMgr = null;
      dataMgr = null;

      base.Dispose();
    }
  }
}
