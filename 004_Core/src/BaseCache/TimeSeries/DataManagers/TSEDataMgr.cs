/*
 * Keeps per-symbol state for extending the current bar's volume figures by combining an externally
 * supplied last bar with one-minute bars from the instrument's cache. RequestOneMinuteBars asks
 * the instrument for recent one-minute bars and records the request id, and IsOutstandingRequest
 * drops that id once a REQUEST_SATISFIED event arrives. SaveExternalLastTSEBar stores the newest
 * external bar per symbol. MergeTSEBarWithOneMinutes then adds the buy, sell, ATO and total volume
 * of the one-minute bars after that bar's last update, reusing running totals kept in
 * AccumulatedState between calls. Locks are taken on the object before symbolToAccState on every
 * path that holds both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using System.Collections.Concurrent;
using System.Reflection;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    internal class TSEDataMgr
    {
        private static readonly Logging.ILog log = Logging.LogManager.GetLogger
         (MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Latest external bar per lookup symbol, replaced whenever a newer one is saved.
        /// </summary>
        private ConcurrentDictionary<string, TSEExtendBar> symbolToExtLastBar;        
        /// <summary>
        /// Per-symbol request window and running one-minute totals, cleared by
        /// ClearPreviousRequest.
        /// </summary>
        private ConcurrentDictionary<string, AccumulatedState> symbolToAccState;
        /// <summary>
        /// Only the keys matter; every value added here is false.
        /// </summary>
        internal ConcurrentDictionary<int, bool> outstandingRqstIds;
        private TSCBarTypeBase tsc;

        internal TSEDataMgr(TSCBarTypeBase tsc)
        {
            this.tsc = tsc;
            symbolToExtLastBar = new ConcurrentDictionary<string, TSEExtendBar>();
            symbolToAccState = new ConcurrentDictionary<string, AccumulatedState>();
            outstandingRqstIds = new ConcurrentDictionary<int, bool>();
        }

        /// <summary>
        /// Extension needs a non-IX instrument and a daily or intraday bar width; when it is
        /// unsupported, any stored external bar for the symbol is dropped as a side effect.
        /// </summary>
        internal bool IsSupportExtend(BaseInst inst)
        {
            lock (this)
            {
                var isSupport = (inst.InstData.InstType != API.Instruments.InstrumentType.IX) &&
                   (tsc.BarWidth.isDaily || tsc.BarWidth.IsIntraDay);

                if (!isSupport && symbolToExtLastBar.ContainsKey(inst.LookupSymbol))
                {
                    TSEExtendBar bar;
                    symbolToExtLastBar.TryRemove(inst.LookupSymbol, out bar);
                }
                return isSupport;
            }
        }

        /// <summary>
        /// An id of 0 is never outstanding. The id is removed only on REQUEST_SATISFIED, yet that
        /// same call still returns true.
        /// </summary>
        internal bool IsOutstandingRequest(int requestID, BarCacheEventArgs.ChangedVals eventArgs)
        {
            lock (this)
            {
                var isOutstanding = requestID != 0 &&
                   outstandingRqstIds.ContainsKey(requestID);

                if (isOutstanding && eventArgs == BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED)
                {
                    bool rtn;
                    outstandingRqstIds.TryRemove(requestID, out rtn);
                }
                return isOutstanding;
            }
        }

        internal bool HasOutstandingRequest()
        {
            lock (this)
            {
                return outstandingRqstIds.Count > 0;
            }
        }

        /// <summary>
        /// Leaves the stored external bars in place and clears only the request ids and
        /// accumulation state.
        /// </summary>
        internal void ClearPreviousRequest()
        {
            lock (this)
            {
                outstandingRqstIds.Clear();
                symbolToAccState.Clear();
            }
        }

        /// <summary>
        /// Any id not being tracked counts as complete, including 0, which is never added.
        /// </summary>
        internal bool IsRequestComplete(int requestId)
        {
            lock (this)
            {
                return !outstandingRqstIds.ContainsKey(requestId);
            }
        }

        /// <summary>
        /// Returns true only when a new one-minute request was issued or would have been issued;
        /// the result is still true if the instrument returns id 0.
        /// </summary>
        internal bool RequestOneMinuteBars(BaseInst inst, DateTime StartDate, DateTime EndDate)
        {
            if (inst == null || inst.InstData == null || !IsSupportExtend(inst))
            {
                return false;
            }

            lock (this)
            {
                // The window is anchored two minutes before now, or two minutes before the
                // instrument's last time when that is later.
                var updTime = DateTime.UtcNow;
                var lastTime = updTime.AddMinutes(-2); //UtcNow day if market open
                if (inst.InstData.LastTime > lastTime)
                {
                    updTime = inst.InstData.LastTime;
                    lastTime = updTime.AddMinutes(-2);
                }

                //Build from 1 minute bars
                //If bar request is for daily or intraday
                if ((tsc.BarWidth.isDaily && (EndDate - lastTime).TotalDays >= 1)
                   || (tsc.BarWidth.IsIntraDay && (EndDate - lastTime).TotalMinutes >= 2))
                {
                    // Daily widths need EndDate at least a day past lastTime, intraday widths two
                    // minutes; for example, at 10:30:45 UTC lastTime is 10:28:45 and startTime
                    // becomes 10:28:00.
                    var startTime = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, lastTime.Hour, lastTime.Minute, 0);
                    var endTime = DateTime.UtcNow;

                    var isNewReq = true;
                    // Nested inside the object lock, the same order MergeTSEBarWithOneMinutes uses
                    // through GetAccumulateOneMinuteBars.
                    lock (symbolToAccState)
                    {
                        AccumulatedState accState;
                        if (symbolToAccState.TryGetValue(inst.LookupSymbol, out accState))
                        {
                            // The window from startTime to now already lies inside the stored
                            // request window, so no request is sent and the running totals are
                            // kept.
                            if (startTime >= accState.StartRequestTime &&
                               endTime <= accState.EndRequestTime)
                            {
                                isNewReq = false;
                            }
                            else
                            {
                                //Reset
                                accState.RequestId = 0;
                                accState.StartRequestTime = startTime;
                                accState.EndRequestTime = EndDate;
                                accState.CurBarWidthTime = DateTime.MinValue;
                                accState.StartCombineBarTime = DateTime.MinValue;
                                accState.EndCombineBarTime = DateTime.MinValue;
                                accState.AccPrevBar = null;
                            }
                        }
                        else
                        {                            
                            // First request for the symbol: the combine times stay at MinValue and
                            // AccPrevBar stays null, so the first accumulation builds from
                            // scratch.
                            accState = new AccumulatedState()
                            {
                                StartRequestTime = startTime,
                                EndRequestTime = EndDate,
                            };

                            symbolToAccState.TryAdd(inst.LookupSymbol, accState);
                        }

                        if (isNewReq)
                        {
                            // The stored window ends at EndDate, even though the coverage check
                            // above compares against the current time.
                            var rqstId = inst.RequestBars(tsc, startTime, EndDate, BaseInst.PrimitiveBarWidth.ONE_MINUTE);
                            if (rqstId != 0)
                            {
                                accState.RequestId = rqstId;
                                if (!outstandingRqstIds.ContainsKey(rqstId))
                                {
                                    outstandingRqstIds.TryAdd(rqstId, false);
                                }
                            }
                        }
                    }

                    return isNewReq;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the bar even when it returns false. False means a one-minute request for the
        /// symbol is still outstanding and started at or before the bar's last update.
        /// </summary>
        internal bool SaveExternalLastTSEBar(TSEExtendBar tseBar)
        {
            if (tseBar == null)
            {
                return false;
            }

            lock (this)
            {
                symbolToExtLastBar.AddOrUpdate(tseBar.Symbol, tseBar, (key, oldValue) => tseBar);

                AccumulatedState accState;
                if (symbolToAccState.TryGetValue(tseBar.Symbol, out accState))
                {                    
                    if ((accState.StartRequestTime != DateTime.MinValue) &&
                       (accState.StartRequestTime <= tseBar.LastTimeUpdate) &&
                       outstandingRqstIds.ContainsKey(accState.RequestId))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sums the one-minute bars from just after lastUpdateTime up to the next bar boundary.
        /// Returns null when there is no state for the symbol or the cache is empty, or when the
        /// request is still pending and the cache does not yet reach back to the request start.
        /// </summary>
        private PlainBar GetAccumulateOneMinuteBars(BaseInst inst, DateTime barWidthTime, 
           DateTime nextBarWidthTime, DateTime lastUpdateTime)
        {
            lock (symbolToAccState)
            {
                AccumulatedState accState;
                if (symbolToAccState.TryGetValue(inst.LookupSymbol, out accState))
                {
                     if (inst.OneMinuteCache != null &&
                        inst.OneMinuteCache.NewestIndex >= 0)
                    {
                        var oneMinNewestTime = inst.OneMinuteCache.NewestBar.Time;

                        var oneMinOldestTime = inst.OneMinuteCache.OldestBar.Time;

                        // The cache is used once the request has completed, or as soon as its
                        // oldest bar already covers the requested start.
                        if (IsRequestComplete(accState.RequestId) ||
                           oneMinOldestTime <= accState.StartRequestTime)
                        {
                            // Accumulation starts at the minute after the last update, for example
                            // 09:59 gives 10:00.
                            var accStartTime = lastUpdateTime.AddMinutes(1);
                            accStartTime = new DateTime(accStartTime.Year, accStartTime.Month, accStartTime.Day, accStartTime.Hour, accStartTime.Minute, 0);
                            
                            // Caps the read at one second before the next boundary once the cache
                            // has reached it, or otherwise at the newest one-minute bar.
                            var nextWidthBarTemp = (oneMinNewestTime >= nextBarWidthTime) ? nextBarWidthTime.AddSeconds(-1) : oneMinNewestTime;

                            var curTime = DateTime.UtcNow.AddMinutes(-2);
                            curTime = new DateTime(curTime.Year, curTime.Month, curTime.Day, curTime.Hour, curTime.Minute, 0);                            
                            // The stored end of the totals is one minute before the newest bar
                            // when that bar is within the last two minutes, unless the cache has
                            // already reached the boundary. For example, with width 10:00 to
                            // 10:05, newest bar 10:03 and now 10:04:30, curTime is 10:02, so the
                            // totals are stored through 10:02 and the returned bar includes 10:03.
                            var accEndTime = (curTime >= nextWidthBarTemp) ? nextWidthBarTemp : nextWidthBarTemp.AddMinutes(-1);
                            accEndTime = (oneMinNewestTime >= nextBarWidthTime) ? nextWidthBarTemp : accEndTime;
                            
                            // Rebuilds from scratch when nothing was combined yet, the bar width
                            // time changed, or the start moved past the recorded start. Otherwise
                            // it fetches only the bars after EndCombineBarTime, such as from 10:03
                            // after a stored end of 10:02.
                            List<BaseBar> listOneMin = null;
                            var isFromScratch = false;
                            if (accState.StartCombineBarTime == DateTime.MinValue ||
                               accState.EndCombineBarTime == DateTime.MinValue ||
                               accState.AccPrevBar == null ||
                               accState.CurBarWidthTime != barWidthTime ||
                               accStartTime > accState.StartCombineBarTime)
                            {
                                //Build from scratch
                                listOneMin = inst.OneMinuteCache.GetBars(accStartTime, nextWidthBarTemp);
                                isFromScratch = true;
                            }
                            else if (oneMinNewestTime > accState.EndCombineBarTime)
                            {
                                //get new bars
                                accStartTime = accState.EndCombineBarTime.AddMinutes(1);
                                if (accStartTime <= nextWidthBarTemp)
                                {                                    
                                    listOneMin = inst.OneMinuteCache.GetBars(accStartTime, nextWidthBarTemp);
                                }
                            }

                            if (listOneMin != null && listOneMin.Count > 0)
                            {
                                // Incremental runs continue from the stored totals. NaN or
                                // non-positive starting volumes count as zero, so a fresh bar
                                // begins at zero.
                                var accBarToUse = isFromScratch ? new PlainBar(barWidthTime) : accState.AccPrevBar;
                                var totBuyVol = (double.IsNaN(accBarToUse.ActualBuyVolume) || accBarToUse.ActualBuyVolume <= 0) ? 0 : accBarToUse.ActualBuyVolume;
                                var totSellVol = (double.IsNaN(accBarToUse.ActualSellVolume) || accBarToUse.ActualSellVolume <= 0) ? 0 : accBarToUse.ActualSellVolume;
                                var totAtoVol = (double.IsNaN(accBarToUse.ActualAtoVolume) || accBarToUse.ActualAtoVolume <= 0) ? 0 : accBarToUse.ActualAtoVolume;
                                var totVol = (double.IsNaN(accBarToUse.ActualTotVolume) || accBarToUse.ActualTotVolume <= 0) ? 0 : accBarToUse.ActualTotVolume;

                                foreach (PlainBar bar in listOneMin)
                                {
                                    // Stops at the first bar at or after the next boundary, and
                                    // adds only bars inside this width that are not already in the
                                    // stored totals.
                                    if (bar.Time >= nextBarWidthTime)
                                        break;

                                    //Combine only
                                    if (bar.Time >= barWidthTime && (isFromScratch || bar.Time > accState.EndCombineBarTime))
                                    {     
                                        totBuyVol += bar.ActualBuyVolume;
                                        totSellVol += bar.ActualSellVolume;
                                        totAtoVol += bar.ActualAtoVolume;
                                        totVol += bar.ActualTotVolume;
                                    }

                                    // The stored bar takes the running totals only up to
                                    // accEndTime, so the newest, possibly incomplete, minute is
                                    // counted in the result but summed again on the next call.
                                    if (bar.Time <= accEndTime)
                                    {
                                        accBarToUse.ActualBuyVolume = totBuyVol;
                                        accBarToUse.ActualSellVolume = totSellVol;
                                        accBarToUse.ActualAtoVolume = totAtoVol;
                                        accBarToUse.ActualTotVolume = totVol;
                                    }
                                }

                                // Records the first fetched bar's time as the combine start, which
                                // later decides whether the next call can continue incrementally.
                                if (isFromScratch)
                                {
                                    accState.AccPrevBar = accBarToUse; //creating from scratch
                                    accState.CurBarWidthTime = barWidthTime;
                                    accState.StartCombineBarTime = listOneMin[0].Time;
                                }

                                accState.EndCombineBarTime = accEndTime;

                                //Just duplicate bar and return the needed values
                                return new PlainBar(barWidthTime)
                                {
                                    ActualBuyVolume = totBuyVol,
                                    ActualSellVolume = totSellVol,
                                    ActualAtoVolume = totAtoVol,
                                    ActualTotVolume = totVol
                                };
                            }

                            // With no new bars, the stored bar itself is returned, which can be
                            // null when nothing has been combined yet.
                            return accState.AccPrevBar;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns MinValue when extension is unsupported or no external bar is stored for the
        /// symbol.
        /// </summary>
        internal DateTime GetExpectBarTime(BaseInst inst)
        {
            if (inst == null || !IsSupportExtend(inst))
                return DateTime.MinValue;

            lock (this)
            {
                TSEExtendBar bar;
                if (symbolToExtLastBar.TryGetValue(inst.LookupSymbol, out bar) &&
                   bar != null)
                {
                    return bar.BarDateTime;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Uses the stored external bar only when it belongs to this bar time and to this
        /// collection's width type and value, and was updated at or after the bar time. Otherwise
        /// it falls back to the cache alone, passing one minute before curBarTime so that
        /// accumulation starts exactly at curBarTime.
        /// </summary>
        internal PlainBar MergeTSEBarWithOneMinutes(BaseInst inst, DateTime curBarTime, DateTime nextBarTime)
        {
            if (inst == null || !IsSupportExtend(inst))
                return null;

            lock (this)
            {
                TSEExtendBar bar;
                if (symbolToExtLastBar.TryGetValue(inst.LookupSymbol, out bar) &&
                   bar != null && bar.BarDateTime == curBarTime &&
                   bar.BarWidthType == (int)tsc.BarWidth.WidthType &&
                   bar.BarWidthVal == tsc.BarWidth.BarWidth &&
                   bar.LastTimeUpdate >= curBarTime)
                {
                    //validate the external extend bar                        
                    var plainBar = new PlainBar(bar.BarDateTime);
                    plainBar.ActualBuyVolume = bar.BuyVolume;
                    plainBar.ActualSellVolume = bar.SellVolume;
                    plainBar.ActualAtoVolume = bar.ATOVolume;
                    plainBar.ActualTotVolume = bar.Volume;

                    // For width type 3 with value 1, a bar whose last update equals its own time
                    // is returned from the external volumes alone.
                    if ((bar.BarWidthType == 3) &&
                       (bar.BarWidthVal == 1) && (curBarTime == bar.LastTimeUpdate))
                        return plainBar;

                    // Adds the one-minute volume after the external bar's last update; when none
                    // is available, the external volumes are returned unchanged.
                    var oneMinVol = GetAccumulateOneMinuteBars(inst, curBarTime, nextBarTime, bar.LastTimeUpdate);
                    if (oneMinVol != null)
                    {
                        plainBar.ActualBuyVolume += oneMinVol.ActualBuyVolume;
                        plainBar.ActualSellVolume += oneMinVol.ActualSellVolume;
                        plainBar.ActualAtoVolume += oneMinVol.ActualAtoVolume;
                        plainBar.ActualTotVolume += oneMinVol.ActualTotVolume;

                        return plainBar;
                    }
                        
                    return plainBar;
                }
                
                //Get From CacheOnly without incoming TSEBar
                return GetAccumulateOneMinuteBars(inst, curBarTime, nextBarTime, curBarTime.AddMinutes(-1));
            }
        }

        /// <summary>
        /// Per-symbol state: the window of the last one-minute request and its id, the bar width
        /// time being accumulated, the span of one-minute bars already combined, and the running
        /// totals up to EndCombineBarTime. MinValue and a null AccPrevBar mean nothing has been
        /// combined yet.
        /// </summary>
        internal class AccumulatedState
        {
            public DateTime StartRequestTime { get; set; } = DateTime.MinValue;
            public DateTime EndRequestTime { get; set; } = DateTime.MinValue;
            public DateTime CurBarWidthTime { get; set; } = DateTime.MinValue;
            public DateTime StartCombineBarTime { get; set; } = DateTime.MinValue;
            public DateTime EndCombineBarTime { get; set; } = DateTime.MinValue;
            public int RequestId { get; set; }
            public PlainBar AccPrevBar { get; set; }
        }
    }
}
