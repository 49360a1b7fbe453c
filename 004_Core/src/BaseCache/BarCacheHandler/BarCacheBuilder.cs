/*
 * Keeps one instrument's historical bar caches (time and sales, zero-minute, one-minute, five- and
 * fifteen-minute intraday, and daily), fetches missing history through the core's message handler,
 * and grows the caches from live instrument updates. Callers first create the caches they need.
 * They then either check whether a time range or bar window is already cached (CheckHaveBars,
 * CheckHaveBarWindow) or ask for it (RequestBars, RequestBarWindow). Each outgoing request gets
 * message IDs built from a 16-bit request ID and tracked in requestIDMap; replies are merged by
 * SpliceBarCache, and BarRequestFulfilled removes answered message IDs until the request is
 * complete and REQUEST_SATISFIED is returned. BuildBarCaches turns new ticks and bar snapshots
 * into cache changes and per-width events, prunes oversized caches, and drops data the permission
 * byte no longer allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;
using SelreVel.Logging;
using System.Reflection;

namespace SelreVel.Core.BaseCache.BarCacheHandler {
    /// <summary>Class <c>BarCacheBuilder</c> is reponsible for creating, retrieving and caching historical market data.</summary>
    internal class BarCacheBuilder {    // Note:  This class is critical for UI performance (GetDateTimePairs)
        private static readonly ILog log =
              LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tick and intraday caches holding at least this many bars can be pruned by PruneBarCache,
        /// which then keeps about TS_BARS_PRUNE_VALUE of the newest bars, widened back to the start
        /// of the cut bar's minute.
        /// </summary>
        private static int TS_BARS_PRUNE_THRESHOLD = 50000;
        private static int TS_BARS_PRUNE_VALUE = 25000;

        private static readonly TimeSpan CACHE_DELETE_DELAY = new TimeSpan(0, 15, 0);

        /// <summary>
        /// Tracks one outstanding request: the message IDs not yet answered, and the bar width they
        /// were asked for. BarRequestFulfilled removes IDs from MessageIDs as replies arrive, and
        /// the request counts as complete only when that list becomes empty.
        /// </summary>
        class RequestIdSet {
            private List<int> messageIDs;
            private BaseInst.PrimitiveBarWidth requestedWidth;
            internal RequestIdSet(BaseInst.PrimitiveBarWidth requestedWidth, int dim) {
                this.messageIDs = new List<int>(dim);
                this.requestedWidth = requestedWidth;
            }
            internal List<int> MessageIDs {
               get { return this.messageIDs; }
            }
            internal BaseInst.PrimitiveBarWidth RequestedWidth {
               get { return this.requestedWidth; }
            }
            /// <summary>
            /// Reuses the set when a request ID is issued again while still in the map. Earlier
            /// message IDs are dropped and the width is replaced, so the new request is tracked
            /// from an empty list.
            /// </summary>
            internal void Reset(BaseInst.PrimitiveBarWidth requestedWidth) {
                this.messageIDs.Clear();
                this.requestedWidth = requestedWidth;
            }
            public override string ToString() {
                // Shows the request ID recovered from the first message ID, or 0 when no message
                // IDs remain.
                ushort key = (this.messageIDs.Count > 0) ? DeriveRequestID(this.messageIDs[0]) : (ushort)0;
                return String.Format("[{0}] {1} Count {2}", key, this.requestedWidth, this.messageIDs.Count);
            }
        }

        /// <summary>
        /// One cache per primitive width. Each stays null until CreateBarCache or CreateAllBarCache
        /// makes it, and the Build and Prune methods skip a null cache. Both the five- and
        /// fifteen-minute caches are kept, and IntradayCache picks one by the server's intraday
        /// width.
        /// </summary>
        private BarCache timeAndSalesCache = null;
        private BarCache zeroMinuteCache = null;
        private BarCache oneMinuteCache = null;
        private BarCache fifteenMinuteCache = null;
        private BarCache fiveMinuteCache = null;
        private BarCache dailyCache = null;

        /// <summary>
        /// Pending-delete times per cache group; the create methods set a group's time back to
        /// DateTime.MinValue whenever its cache is created or asked for again.
        /// </summary>
        private DateTime timeAndSalesPendingDeleteTime;
        private DateTime zeroMinutePendingDeleteTime;
        private DateTime oneMinutePendingDeleteTime;
        private DateTime intradayPendingDeleteTime;
        private DateTime dailyPendingDeleteTime;

        private CacheMsgHandler cacheMsgHandler;
        private CoreMain coreMain;
        /// <summary>
        /// Maps each 16-bit request ID to its outstanding message IDs. An entry is added when a
        /// request is sent and removed by BarRequestFulfilled once the last message ID of that
        /// request is answered.
        /// </summary>
        private ConcurrentDictionary<ushort, RequestIdSet> requestIDMap;
        private Instrument inst;

        /// <summary>
        /// The message handler is read from coreMain once here and kept in a field for all later
        /// historical requests. All caches start null and all pending-delete times start at
        /// DateTime.MinValue.
        /// </summary>
        internal BarCacheBuilder(CoreMain coreMain,
                                 Instrument inst) {
            this.coreMain = coreMain;
            this.inst = inst;
            this.cacheMsgHandler = coreMain.MyCacheMsgHandler;
            this.requestIDMap = new ConcurrentDictionary<ushort,RequestIdSet>();

            this.timeAndSalesPendingDeleteTime = DateTime.MinValue;
            this.zeroMinutePendingDeleteTime = DateTime.MinValue;
            this.oneMinutePendingDeleteTime = DateTime.MinValue;
            this.intradayPendingDeleteTime = DateTime.MinValue;
            this.dailyPendingDeleteTime = DateTime.MinValue;
        }

        internal BarCache TimeAndSalesCache {
            get { return this.timeAndSalesCache; }
        }

        internal BarCache ZeroMinuteCache {
           get { return this.zeroMinuteCache; }
        }


        internal BarCache OneMinuteCache {
            get { return this.oneMinuteCache; }
        }

        /// <summary>
        /// Returns the fifteen-minute cache when the server's intraday width is 15 and the
        /// five-minute cache for any other value. Changing ServerIntradayBarWidth therefore
        /// switches which cache every intraday method reads and writes.
        /// </summary>
        internal BarCache IntradayCache {
           get { return (coreMain.ServerIntradayBarWidth == 15) ? this.fifteenMinuteCache : this.fiveMinuteCache; }
        }

        internal BarCache DailyCache {
            get { return this.dailyCache; }
        }

        /// <summary>
        /// Joins each cache's text in the order time and sales, zero-minute, one-minute,
        /// five-minute, fifteen-minute, daily. A null cache leaves an empty slot, so the comma
        /// positions always identify the width.
        /// </summary>
        public override string ToString() {
            return ((this.timeAndSalesCache != null) ? this.timeAndSalesCache.ToString() : "")
                + ", " + ((this.zeroMinuteCache != null) ? this.zeroMinuteCache.ToString() : "")
                + ", " + ((this.oneMinuteCache != null) ? this.oneMinuteCache.ToString() : "")
                + ", " + ((this.fiveMinuteCache != null) ? this.fiveMinuteCache.ToString() : "")
                + ", " + ((this.fifteenMinuteCache != null) ? this.fifteenMinuteCache.ToString() : "")
                + ", " + ((this.dailyCache != null) ? this.dailyCache.ToString() : "");
        }


      /// <summary>
      /// Creates every cache that is still null and keeps existing caches with their bars. It
      /// clears all pending-delete times, including those of caches that already existed. Intraday
      /// gets both the five- and fifteen-minute caches, so IntradayCache has a target whatever the
      /// server width is.
      /// </summary>
      internal void CreateAllBarCache() {
         if (this.dailyCache == null) {
             this.dailyCache = new BarCache(coreMain,
                                            BarWidthVal.DailyBarWidth);
             
         }
         this.dailyPendingDeleteTime = DateTime.MinValue;
         if (this.fifteenMinuteCache == null) {
             this.fifteenMinuteCache = new BarCache(coreMain,
                                                    BarWidthVal.FifteenMinuteBarWidth);
             
         }
         if (this.fiveMinuteCache == null) {
             this.fiveMinuteCache = new BarCache(coreMain,
                                                 BarWidthVal.FiveMinuteBarWidth);
             
         }
         this.intradayPendingDeleteTime = DateTime.MinValue;
         if (this.oneMinuteCache == null) {
             this.oneMinuteCache = new BarCache(coreMain,
                                                BarWidthVal.OneMinuteBarWidth);
             
         }
         this.oneMinutePendingDeleteTime = DateTime.MinValue;
         if (this.zeroMinuteCache == null) {
             this.zeroMinuteCache = new BarCache(coreMain,
                                                 BarWidthVal.ZeroMinuteBarWidth);
             
         }
         this.zeroMinutePendingDeleteTime = DateTime.MinValue;
         if (this.timeAndSalesCache == null) {
             this.timeAndSalesCache = new BarCache(coreMain,
                                                   BarWidthVal.TimeAndSalesBarWidth);
             
         }
         this.timeAndSalesPendingDeleteTime = DateTime.MinValue;
      }

        /// <summary>
        /// Works like CreateAllBarCache but for one width. Calling it again for an existing cache
        /// only clears that width's pending-delete time. An unknown width is logged and nothing is
        /// created.
        /// </summary>
        internal void CreateBarCache(BaseInst.PrimitiveBarWidth barWidth) {
            switch (barWidth) {
                case BaseInst.PrimitiveBarWidth.DAILY:
                    if (this.dailyCache == null) {
                        this.dailyCache = new BarCache(coreMain,
                                                       BarWidthVal.DailyBarWidth);
                        
                    }
                    this.dailyPendingDeleteTime = DateTime.MinValue;
                    break;

                case BaseInst.PrimitiveBarWidth.INTRADAY:
                    if (this.fifteenMinuteCache == null) {
                        this.fifteenMinuteCache = new BarCache(coreMain,
                                                               BarWidthVal.FifteenMinuteBarWidth);
                        
                    }
                    if (this.fiveMinuteCache == null) {
                        this.fiveMinuteCache = new BarCache(coreMain,
                                                            BarWidthVal.FiveMinuteBarWidth);
                        
                    }
                    this.intradayPendingDeleteTime = DateTime.MinValue;
                    break;

                case BaseInst.PrimitiveBarWidth.ONE_MINUTE:
                    if (this.oneMinuteCache == null) {
                        this.oneMinuteCache = new BarCache(coreMain,
                                                           BarWidthVal.OneMinuteBarWidth);
                        
                    }
                    this.oneMinutePendingDeleteTime = DateTime.MinValue;
                    break;

                case BaseInst.PrimitiveBarWidth.ZERO_MINUTE:
                    if (this.zeroMinuteCache == null) {
                        this.zeroMinuteCache = new BarCache(coreMain,
                                                            BarWidthVal.ZeroMinuteBarWidth);
                        
                    }
                    this.zeroMinutePendingDeleteTime = DateTime.MinValue;
                    break;

                case BaseInst.PrimitiveBarWidth.TIME_AND_SALES:
                    if (this.timeAndSalesCache == null) {
                        this.timeAndSalesCache = new BarCache(coreMain,
                                                              BarWidthVal.TimeAndSalesBarWidth);
                        
                    }
                    this.timeAndSalesPendingDeleteTime = DateTime.MinValue;
                    break;

                default:
                    log.Error("Unknown PrimitiveBarWidth in CreateBarCache:" + barWidth.ToString());
                    break;
            }
        }

        /// <summary>
        /// Packs the request ID into the high 16 bits and msgIdx + 1 into the low 16 bits. The + 1
        /// keeps a built ID non-zero even for request ID 0 and index 0; this matters because
        /// BarRequestFulfilled ignores message ID 0 and ReRequest sends 0. Example: request ID 3
        /// and index 0 give (3 &lt;&lt; 16) | 1 = 196609. An index of 65535 wraps the low half to
        /// 0.
        /// </summary>
        private static int BuildMessageID(ushort requestID, int msgIdx) {
            return (int)((requestID << 16) | ((msgIdx + 1) & 0xffff));
        }
        
        /// <summary>
        /// Recovers the request ID from the high 16 bits. For request IDs of 0x8000 and above the
        /// packed int is negative and the shift keeps the sign. The cast to ushort keeps only the
        /// low 16 bits, so the ID still comes back: 32768 &lt;&lt; 16 is int.MinValue, which shifts
        /// back to -32768 and casts to 32768.
        /// </summary>
        internal static ushort DeriveRequestID(int msgID) {
            return (ushort)(msgID >> 16);
        }

        /// <summary>
        /// Maps a primitive width to its cache through the properties, so INTRADAY follows the
        /// server's intraday width. Returns null both for an unknown width, which is logged, and
        /// for a cache that has not been created yet.
        /// </summary>
        private BarCache BarCacheFromWidth(BaseInst.PrimitiveBarWidth barWidth) {
            switch (barWidth) {
                case BaseInst.PrimitiveBarWidth.TIME_AND_SALES:
                    return this.TimeAndSalesCache;

                case BaseInst.PrimitiveBarWidth.ZERO_MINUTE:
                    return this.ZeroMinuteCache;

                case BaseInst.PrimitiveBarWidth.ONE_MINUTE:
                    return this.OneMinuteCache;

                case BaseInst.PrimitiveBarWidth.INTRADAY:
                    return this.IntradayCache;

                case BaseInst.PrimitiveBarWidth.DAILY:
                    return this.DailyCache;

                default:
                    log.Error("Bad bar width " + barWidth.ToString());
                    break;
            }

            return null;
        }

        /// <summary>
        /// Shrinks a backward request by the bars already cached just before refBarTime. It finds
        /// the cached range containing refBarTime and counts, by index, the bars between that
        /// range's start and refBarTime. If they cover numBars, numBars becomes 0; otherwise they
        /// are subtracted and refBarTime moves to just before the range start. Example: refIndex
        /// 100, startIndex 40 and numBars 100 leave 40 bars to fetch. With no cache, or no range
        /// covering refBarTime, both values are left unchanged.
        /// </summary>
        private void AdjustBarsBack(ref DateTime refBarTime,
                                    ref int numBars,
                                    BaseInst.PrimitiveBarWidth barWidth) {
            BarCache barCache = BarCacheFromWidth(barWidth);
            if (barCache == null) {
                return;
            }

            DateTimePair cachedDTP = barCache.FindDateTimePair(refBarTime);
            if (cachedDTP == null) {
                return;
            }
            // A range start of DateTime.MinValue is taken as cached back without limit, so nothing
            // more is requested.
            if (cachedDTP.StartDate == DateTime.MinValue) {
                numBars = 0;
                return;
            }

            int refIndex = barCache.IndexClosestToDate(refBarTime);
            int startIndex = barCache.IndexClosestToDate(cachedDTP.StartDate);
            if (startIndex > refIndex) {
                log.Error("AdjustBarsBack - startIndex(" + startIndex + ") > refIndex(" + refIndex + ")");
            }

            int numCachedBarsBack = refIndex - startIndex;
            if (numCachedBarsBack >= numBars) {
                numBars = 0;
                return;
            }

            numBars -= numCachedBarsBack;
            // For intraday (15 or 5 minutes, by server width) and daily, the new reference is one
            // bar width before the cached start. For the tick and one-minute widths it is the
            // cached start itself.
            switch (barWidth) {
               case BaseInst.PrimitiveBarWidth.INTRADAY :
                  if (coreMain.ServerIntradayBarWidth == 15) {
                     refBarTime = cachedDTP.StartDate.AddMinutes(-15);
                  } else {
                     refBarTime = cachedDTP.StartDate.AddMinutes(-5);
                  }
                  break;
                case BaseInst.PrimitiveBarWidth.DAILY:
                    refBarTime = cachedDTP.StartDate.AddDays(-1);
                    break;
                default:
                    refBarTime = cachedDTP.StartDate;
                    break;
            }
        }

        /// <summary>
        /// Registers one message ID for the request, then trims the request against the cache. It
        /// then either sends a BarsBack historical request for the remaining bars or reports the
        /// message ID as fulfilled. The ID is recorded before the request is sent or reported, so
        /// BarRequestFulfilled can match it.
        /// </summary>
        private void RequestBarsBack(Instrument inst,
                                     DateTime refBarTime,
                                     int numBars,
                                     BaseInst.PrimitiveBarWidth barWidth,
                                     ushort requestID) {
            RequestIdSet requestIdSet = null;
            // A request ID still in the map is reused after a warning. Its old message IDs are
            // cleared, so only this request is tracked under it.
            if (this.requestIDMap.TryGetValue(requestID, out requestIdSet)) {
                log.Warn("Duplicated message request id " + requestIdSet);
                requestIdSet.Reset(barWidth);
            } else {
                requestIdSet = new RequestIdSet(barWidth, 1);
                if (log.IsDebugEnabled) {
                    log.Debug("Adding barWindow request " + requestID);
                }
                this.requestIDMap.TryAdd(requestID, requestIdSet);
            }

            // A bar-window request always sends a single message, so index 0 is used.
            int messageID = BuildMessageID(requestID, 0);
            if (log.IsDebugEnabled) {
                log.Debug("Adding barWindow msgID:" + messageID + ", requestId:" + requestID);
            }
            requestIdSet.MessageIDs.Add(messageID);

            AdjustBarsBack(ref refBarTime,
                           ref numBars,
                           barWidth);

            if (numBars > 0)
                {
                RequestBarArgs requestBarArgs =
                    new RequestBarArgs(inst,
                                       refBarTime,
                                       numBars,
                                       barWidth,
                                       messageID,
                                       RequestBarArgs.RqstType.BarsBack);
                this.cacheMsgHandler.RequestHistorical(requestBarArgs);
            } else {
                // When the cache already covers the window, nothing is sent and the instrument is
                // told at once that this message ID is fulfilled.
                inst.BarRequestFulfilled(messageID);
            }
        }

        /// <summary>
        /// Runs the same trimming as RequestBarsBack but registers and sends nothing. refBarTime
        /// and numBars are passed by value, so the trimming only decides the answer. Returns
        /// REQUEST_SATISFIED when the cache covers the window, and null when a request is still
        /// needed.
        /// </summary>
        private BarCacheEventArgs CheckBarsBack(Instrument inst,
                                                DateTime refBarTime,
                                                int numBars,
                                                BaseInst.PrimitiveBarWidth barWidth,
                                                ushort requestID) {
            AdjustBarsBack(ref refBarTime,
                           ref numBars,
                           barWidth);
            if (numBars > 0)
                {
                return null;
            } else {
                BarCache barCache = BarCacheFromWidth(barWidth);
                BarCacheEventArgs barCacheEventArgs = new BarCacheEventArgs(
                                                              int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED,
                                                              barCache,
                                                              requestID);
                return barCacheEventArgs;
            }
        }

        /// <summary>
        /// Mirror of AdjustBarsBack for bars after refBarTime. If the covering cached range ends
        /// after the TimeKeeper's current UTC time, the cache is taken to reach the present and
        /// numBars becomes 0. Otherwise the bars from refBarTime to the range end are subtracted.
        /// refBarTime then moves one bar width past the range end (15 or 5 minutes, or one day), or
        /// to the range end itself for the tick and one-minute widths. Example: refIndex 10,
        /// endIndex 30 and numBars 50 leave 30 bars to fetch.
        /// </summary>
        private void AdjustBarsForward(ref DateTime refBarTime,
                                       ref int numBars,
                                       BaseInst.PrimitiveBarWidth barWidth) {
            BarCache barCache = BarCacheFromWidth(barWidth);
            if (barCache == null) {
                return;
            }

            DateTimePair cachedDTP = barCache.FindDateTimePair(refBarTime);
            if (cachedDTP == null) {
                return;
            }
            if (cachedDTP.EndDate > coreMain.TimeKeeper.UtcNow) {
                numBars = 0;
                return;
            }
 
            int refIndex = barCache.IndexClosestToDate(refBarTime);
            int endIndex = barCache.IndexClosestToDate(cachedDTP.EndDate);
            if (endIndex < refIndex) {
                log.Error("AdjustBarsForward - endIndex(" + endIndex + ") < refIndex(" + refIndex + ")");
            }

            int numCachedBarsForward = endIndex - refIndex;
            if (numCachedBarsForward >= numBars) {
                numBars = 0;
                return;
            }

            numBars -= numCachedBarsForward;
            switch (barWidth) {
               case BaseInst.PrimitiveBarWidth.INTRADAY :
                  if (coreMain.ServerIntradayBarWidth == 15) {
                     refBarTime = cachedDTP.EndDate.AddMinutes(15);
                  } else {
                     refBarTime = cachedDTP.EndDate.AddMinutes(5);
                  }
                  break;
                case BaseInst.PrimitiveBarWidth.DAILY :
                    refBarTime = cachedDTP.EndDate.AddDays(1);
                    break;
                default:
                    refBarTime = cachedDTP.EndDate;
                    break;
            }
        }

        /// <summary>
        /// Forward counterpart of RequestBarsBack. It registers a single message ID in the same
        /// way, trims with AdjustBarsForward, and then either sends a BarsFwd request or reports
        /// the message ID as fulfilled at once.
        /// </summary>
        private void RequestBarsForward(Instrument inst,
                                        DateTime refBarTime,
                                        int numBars,
                                        BaseInst.PrimitiveBarWidth barWidth,
                                        ushort requestID) {
            RequestIdSet requestIdSet = null;
            if (this.requestIDMap.TryGetValue(requestID, out requestIdSet)) {
                log.Warn("Duplicated message request id " + requestIdSet);
                requestIdSet.Reset(barWidth);
            } else {
                requestIdSet = new RequestIdSet(barWidth, 1);
                if (log.IsDebugEnabled) {
                    log.Debug("Adding barWindow request " + requestID);
                }
                this.requestIDMap.TryAdd(requestID, requestIdSet);
            }

            int messageID = BuildMessageID(requestID, 0);
            if (log.IsDebugEnabled) {
                log.Debug("Adding barWindow msgID:" + messageID + ", requestId:" + requestID);
            }
            requestIdSet.MessageIDs.Add(messageID);

            AdjustBarsForward(ref refBarTime,
                              ref numBars,
                              barWidth);

            if (numBars > 0)
                {
                RequestBarArgs requestBarArgs =
                    new RequestBarArgs(inst,
                                       refBarTime,
                                       numBars,
                                       barWidth,
                                       messageID,
                                       RequestBarArgs.RqstType.BarsFwd);
                this.cacheMsgHandler.RequestHistorical(requestBarArgs);
            } else {
                inst.BarRequestFulfilled(messageID);
            }
        }

        /// <summary>
        /// Forward counterpart of CheckBarsBack. Returns REQUEST_SATISFIED when the cached bars
        /// cover the window, or when a cached range already reaches past the current time;
        /// otherwise returns null.
        /// </summary>
        private BarCacheEventArgs CheckBarsForward(Instrument inst,
                                                DateTime refBarTime,
                                                int numBars,
                                                BaseInst.PrimitiveBarWidth barWidth,
                                                ushort requestID) {
            AdjustBarsForward(ref refBarTime,
                              ref numBars,
                              barWidth);
            if (numBars > 0)
                {
                return null;
            } else {
                BarCache barCache = BarCacheFromWidth(barWidth);
                BarCacheEventArgs barCacheEventArgs = new BarCacheEventArgs(
                                                              int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED,
                                                              barCache,
                                                              requestID);
                return barCacheEventArgs;
            }
        }

        /// <summary>
        /// Picks the direction from the window state. A positive BarsForward makes a forward
        /// request and BarsBack is then ignored; otherwise a backward request for BarsBack is made.
        /// Always returns null, so completion is signalled through the message ID, not through this
        /// return value.
        /// </summary>
        internal BarCacheEventArgs RequestBarWindow(Instrument instrument,
                                                    BarWindowState barWindowState,
                                                    BaseInst.PrimitiveBarWidth barWidth,
                                                    ushort requestID) {

            if (barWindowState.BarsForward > 0) {
                this.RequestBarsForward(instrument,
                                        barWindowState.RefBarTime,
                                        barWindowState.BarsForward,
                                        barWidth,
                                        requestID);
            } else {
                this.RequestBarsBack(instrument,
                                     barWindowState.RefBarTime,
                                     barWindowState.BarsBack,
                                     barWidth,
                                     requestID);
            }
            return null;
        }

        /// <summary>
        /// Makes the same direction choice as RequestBarWindow but only consults the cache. A
        /// non-null result means the window is already cached and no request is needed.
        /// </summary>
        internal BarCacheEventArgs CheckHaveBarWindow(Instrument instrument,
                                                      BarWindowState barWindowState,
                                                      BaseInst.PrimitiveBarWidth barWidth,
                                                      ushort requestID) {
            if (barWindowState.BarsForward > 0) {
                BarCacheEventArgs barCacheEventArgs = this.CheckBarsForward(instrument,
                                                                            barWindowState.RefBarTime,
                                                                            barWindowState.BarsForward,
                                                                            barWidth,
                                                                            requestID);
                return barCacheEventArgs;
            } else {
                BarCacheEventArgs barCacheEventArgs = this.CheckBarsBack(instrument,
                                                                         barWindowState.RefBarTime,
                                                                         barWindowState.BarsBack,
                                                                         barWidth,
                                                                         requestID);
                return barCacheEventArgs;
            }
        }

        /// <summary>
        /// Asks the cache for the complement of [startTime, endTime], the parts not yet cached. An
        /// empty complement means the whole range is present, and REQUEST_SATISFIED is returned.
        /// Null is returned both when some part is missing and when no cache exists for the width.
        /// </summary>
        internal BarCacheEventArgs CheckHaveBars(Instrument instrument,
                                                 DateTime startTime,
                                                 DateTime endTime,
                                                 BaseInst.PrimitiveBarWidth barWidth,
                                                 ushort requestID) {
            if (log.IsDebugEnabled) {
                log.Debug("CheckHaveBars(" + startTime + ", " + endTime + ", " + barWidth
                          + ", " + requestID + ")");
            }

            BarCache barCache = this.BarCacheFromWidth(barWidth);
            if (barCache == null) {
                return null;
            }

            List<DateTimePair> requestDates = barCache.Complement(startTime, endTime);
            if (requestDates.Count == 0) {
                if (log.IsDebugEnabled) {
                    log.Debug("Found no requests needed " + requestID);
                }
                BarCacheEventArgs barCacheEventArgs = new BarCacheEventArgs(
                                                              int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED,
                                                              barCache,
                                                              requestID);
                return barCacheEventArgs;
            } else {
                return null;
            }
        }

        // IMPORTANT : both overlaps with CheckHaveBars !!!
        internal BarCacheEventArgs RequestBars(Instrument instrument,
                                               DateTime startTime,
                                               DateTime endTime,
                                               BaseInst.PrimitiveBarWidth barWidth,
                                               ushort requestID) {
            // RequestBars first repeats the CheckHaveBars test and returns REQUEST_SATISFIED when
            // nothing is missing. If any gap exists, it does not request only the gaps. It
            // replaces the complement with the full [startTime, endTime] range and sends one
            // StartEnd historical request for it, tracked under a single message ID, then returns
            // null.
            if (log.IsDebugEnabled) {
                string dbgPrint = String.Format("RequestBars {0} {1}-{2} {3} {4}",
                                                instrument.Symbol,
                                                startTime,
                                                endTime,
                                                barWidth.ToString(),
                                                requestID);
                log.Debug(dbgPrint);
            }

            List<DateTimePair> requestDates = null;
            BarCache barCache = this.BarCacheFromWidth(barWidth);
            // Without a cache for this width, the whole range counts as missing, so the request
            // always goes out.
            if (barCache == null) {
                requestDates = new List<DateTimePair>();
                requestDates.Add(new DateTimePair(startTime, endTime));
            } else {
                requestDates = barCache.Complement(startTime, endTime);
                if (log.IsDebugEnabled) {
                    log.Debug("RequestDates size : " + requestDates.Count);
                    foreach (DateTimePair dtp in requestDates) {
                        log.Debug(dtp);
                    }
                }
            }
            if (requestDates.Count == 0) {
                if (log.IsDebugEnabled) {
                    log.Debug("Found no requests needed " + requestID);
                }
                // barCache is non-null here, because a null cache always leaves one missing range.
                BarCacheEventArgs barCacheEventArgs = new BarCacheEventArgs(
                                                              int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED,
                                                              barCache,
                                                              requestID);
                return barCacheEventArgs;
            }

            requestDates = new List<DateTimePair>();
            requestDates.Add(new DateTimePair(startTime, endTime));

            // Assign reqeust on a per symbol basis
            RequestIdSet requestIdSet = null;
            if (this.requestIDMap.TryGetValue(requestID, out requestIdSet)) {
                log.Warn("Duplicated message request id " + requestIdSet);
                requestIdSet.Reset(barWidth);
            } else {
                requestIdSet = new RequestIdSet(barWidth, requestDates.Count);
                if (log.IsDebugEnabled) {
                    log.Debug("Adding request " + requestID + " count " + requestDates.Count);
                }
                this.requestIDMap.TryAdd(requestID, requestIdSet);
            }

            // set up data structures
            for (int i = 0; i < requestDates.Count; i++) {
                // Message indexes start at 0, so the single range gets BuildMessageID(requestID,
                // 0). Each ID is added to the set before its request is handed to the message
                // handler.
                int messageID = BuildMessageID(requestID, i);
                if (log.IsDebugEnabled) {
                    log.Debug("Adding msgID:" + messageID + ", requestId:" + requestID + ", indx:" + i);
                }
                requestIdSet.MessageIDs.Add(messageID);

                DateTimePair dtp = requestDates[i];
                if (log.IsDebugEnabled) {
                    log.Debug("calling SendGetBarsRqst reqId: " + requestID + ", dtp: " + dtp);
                }
                RequestBarArgs requestBarArgs =
                    new RequestBarArgs(instrument, dtp.StartDate, dtp.EndDate, barWidth, messageID, RequestBarArgs.RqstType.StartEnd);
                this.cacheMsgHandler.RequestHistorical(requestBarArgs); // tsc stream
            }
            return null;
        }

        /// <summary>
        /// Called with the message ID of an answered request. It recovers the request ID, reports
        /// the requested width through barWidth, and removes the message ID from that request's
        /// set. Only when that removal empties the set is the request dropped from the map and
        /// REQUEST_SATISFIED returned. Message ID 0, an unknown request ID, or a message ID not in
        /// the set return null; barWidth stays ZERO_MINUTE in the first two cases.
        /// </summary>
        internal BarCacheEventArgs BarRequestFulfilled(       
                                    int messageID,
                                    out BaseInst.PrimitiveBarWidth barWidth) {
            if (log.IsDebugEnabled) {
                log.Debug("Begin handling messageID " + messageID);
            }

            barWidth = BaseInst.PrimitiveBarWidth.ZERO_MINUTE;
            // Message ID 0 marks an untracked request, such as those sent by ReRequest, and is
            // never looked up.
            if (messageID != 0) {
                ushort requestID = DeriveRequestID(messageID);
                RequestIdSet requestIdSet = null;
                if (!this.requestIDMap.TryGetValue(requestID, out requestIdSet)) {
                    log.Warn("Unmatched message request id " + requestID + " message id " + messageID);
                } else if (requestIdSet != null) {
                    barWidth = requestIdSet.RequestedWidth;

                    int idx = requestIdSet.MessageIDs.IndexOf(messageID);
                    if (idx < 0) {
                        log.Warn("Bad message id " + messageID + " in request " + requestID);
                    } else {
                        requestIdSet.MessageIDs.RemoveAt(idx);
                        // The set leaves the map only after its last message ID is answered, so a
                        // request with several messages produces a single REQUEST_SATISFIED event.
                        if (requestIdSet.MessageIDs.Count == 0) {
                            this.requestIDMap.TryRemove(requestID,out requestIdSet);

                            BarCache barCache = BarCacheFromWidth(barWidth);
                            BarCacheEventArgs barCacheEventArgs = new BarCacheEventArgs(
                                                                          int.MinValue,
                                                                          BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED,
                                                                          barCache,
                                                                          requestID);
                            return barCacheEventArgs;
                        }
                    }
                }
            }

            return null;
        }

        internal BarCacheEventArgs[] SpliceBarCache(
                                         Instrument instrument,
                                         BarCache newBarCache,
                                         DateTime startTime,
                                         DateTime endTime,
                                         int requestID) {
            if (log.IsDebugEnabled) {
                log.Debug("SpliceBarCache(" + startTime + ", " + endTime + ", " + requestID + ")");
            }

            // One slot per width, indexed by the PrimitiveBarWidth value cast to int. A slot stays
            // null unless an event is produced for that width.
            var eventArgs = new BarCacheEventArgs[(int)BarCacheEventArgs.BarCacheIndex.Length];

            // The width comes from the reply cache itself, not from the tracked request.
            BaseInst.PrimitiveBarWidth barWidth = newBarCache.PBW;
            BarCache barCache = BarCacheFromWidth(barWidth);
            if (barCache != null) {
                // One-minute replies are read as time-and-sales ticks and rolled into one-minute
                // bars before splicing. Every other width is spliced as received.
                if (barWidth == BaseInst.PrimitiveBarWidth.ONE_MINUTE) {
                    // Build one minute from ticks
                    BarCache oneMinuteBarsFromTicks = this.BuildOneMinuteBarsFromTicks(instrument, newBarCache);
                    barCache.Splice(oneMinuteBarsFromTicks, startTime, endTime);
                } else {
                    barCache.Splice(newBarCache, startTime, endTime);
                }

                // Holds off PruneBarCache on this cache for 20 minutes of local time, so freshly
                // spliced history is not cut away by the next live update.
                barCache.EarliestPruneTime = System.DateTime.Now.AddMinutes(20);
            }

            // Only a request ID of 0, the ID ReRequest uses, produces a REPLACE event here. For
            // any other request ID the array is returned with every slot null.
            if (requestID == 0) {
                eventArgs[(int)barWidth] = new BarCacheEventArgs(int.MinValue,
                                                                    BarCacheEventArgs.ChangedVals.REPLACE,
                                                                    barCache,
                                                                    requestID);
            }
            return eventArgs;
        }

        /// <summary>
        /// Replaces an oversized cache with a new one holding only its newest bars; the ref
        /// parameter makes the field itself point to the new cache. It acts only when the cache
        /// holds at least TS_BARS_PRUNE_THRESHOLD bars and the local time is past
        /// EarliestPruneTime. Example: with 60000 bars the cut is at barCache[35000], truncated to
        /// its minute, so bars earlier in that same minute are kept too.
        /// </summary>
        private void PruneBarCache(ref BarCache barCache) {
            if (barCache != null) {
                int numBar = barCache.Count;
                if (numBar >= TS_BARS_PRUNE_THRESHOLD && System.DateTime.Now > barCache.EarliestPruneTime) {
                    DateTime pruneTime = AspenDate.TruncateToMinute(barCache[numBar - TS_BARS_PRUNE_VALUE].Time);
                    BarCache newBarCache = new BarCache(this.coreMain, barCache.BarWidth);
                    newBarCache.AppendRangeFromFullCache(barCache, pruneTime, barCache.NewestBar.Time);
                    barCache = newBarCache;
                }
            }
        }

        /// <summary>
        /// Removes bars from the oldest bar's time up to exclusiveEndPruneDate. It does nothing for
        /// a null or empty cache, or for one whose oldest bar is already at or after that date.
        /// Unlike PruneBarCache, it edits the cache in place and never reassigns the ref argument.
        /// </summary>
        private void PruneOlderBarCache(ref BarCache barCache, System.DateTime exclusiveEndPruneDate) {
            if (barCache != null) {
               if (barCache.OldestBar != null && barCache.OldestBar.Time < exclusiveEndPruneDate) {
                    barCache.RemoveBars(barCache.OldestBar.Time, exclusiveEndPruneDate);
                }
            }
        }

        /// <summary>
        /// Applies one live instrument update to the caches. On the first update nothing is built.
        /// After that, new ticks since oldData feed the time-and-sales, zero-minute and one-minute
        /// caches, and the intraday and daily bars are refreshed from newData, each only when the
        /// permission byte allows it. Each slot of the returned array carries that width's combined
        /// event for this update. lastChanged reports whether any new ticks arrived, even if
        /// permission blocked their use. Unauthorized data is pruned on every call, the first
        /// update included.
        /// </summary>
        internal BarCacheEventArgs[] BuildBarCaches(InstrumentData oldData,
                                                    InstrumentData newData,
                                                    bool firstUpdate, 
                                                    out bool lastChanged,
                                                    // permissions
                                                    byte permission) {
            var newEventArgs = new BarCacheEventArgs[(int)BarCacheEventArgs.BarCacheIndex.Length];
            lastChanged = false;

            // Both access flags are true when the matching permission bit is clear. With
            // PREMISSION_AUTHORIZED clear, daily bars are built; with PREMISSION_INTRADAY clear,
            // the tick caches and intraday bars are built.
            bool AccessIntraDayAndDaily =  (permission & InstrumentData.PREMISSION_AUTHORIZED) == 0 ? true : false; // Retrieve data instead of 5m and daily
            bool AccessIntraDay =  (permission & InstrumentData.PREMISSION_INTRADAY) == 0 ? true : false; // Retrieve data instead of 5m
            
            if (!firstUpdate) {
                // NewTicksSinceLastUpdate compares the two snapshots; an empty list leaves
                // lastChanged false and builds no tick-based bars.
                List<TimeAndSalesTick> tickList = newData.NewTicksSinceLastUpdate(oldData);
                lastChanged = tickList.Count > 0;
                if (lastChanged && AccessIntraDay)  {   // Retrieve data instead of 5m
                    InstEnums.TradeRules trule = newData.TradeRules;
                    foreach (TimeAndSalesTick tick in tickList) {
                        this.coreMain.TimeKeeper.SetDelta(tick.Time, false);

                        // The previous event for each width is passed back in. Several ticks in
                        // one update therefore merge into a single event per width, which usually
                        // ends as REPLACE when more than one tick lands.
                        newEventArgs[(int)BaseInst.PrimitiveBarWidth.TIME_AND_SALES]
                            = this.BuildTimeAndSales(tick,
                                                     newEventArgs[(int)BaseInst.PrimitiveBarWidth.TIME_AND_SALES]);

                        newEventArgs[(int)BaseInst.PrimitiveBarWidth.ZERO_MINUTE]
                            = this.BuildZeroMinuteBar(tick,
                                                      trule,
                                                      newEventArgs[(int)BaseInst.PrimitiveBarWidth.ZERO_MINUTE]);

                        newEventArgs[(int)BaseInst.PrimitiveBarWidth.ONE_MINUTE]
                            = this.BuildOneMinuteBar(newData.InstType,
                                                     tick,
                                                     trule,
                                                     newEventArgs[(int)BaseInst.PrimitiveBarWidth.ONE_MINUTE]);
                    }

                    // Pruning runs after all ticks of the update have been added, and only when at
                    // least one tick arrived with intraday access.
                    this.PruneBarCache(ref this.timeAndSalesCache);
                    this.PruneBarCache(ref this.zeroMinuteCache);
                    this.PruneBarCache(ref this.oneMinuteCache);
                }

                if (AccessIntraDay) {
                    newEventArgs[(int)BaseInst.PrimitiveBarWidth.INTRADAY]
                        = this.BuildIntraDayBar(newData);
                }
                if (AccessIntraDayAndDaily) {
                    newEventArgs[(int)BaseInst.PrimitiveBarWidth.DAILY]
                        = this.BuildDailyBar(newData);
                }
            }

            //Need to remove cache
            this.PruneUnauthorizedBarCache(permission);
            
            return newEventArgs;
        }
        
        /// <summary>
        /// Drops cached bars that the permission byte no longer allows, using the same inverted
        /// bits as BuildBarCaches. Full access prunes nothing. Daily access without intraday prunes
        /// every non-daily cache up to the end of today. Without daily access, the daily cache is
        /// pruned up to the end of today, and the other caches are pruned either before the start
        /// of today (intraday allowed) or up to the end of today (nothing allowed).
        /// </summary>
        internal void PruneUnauthorizedBarCache(byte permission) {
            bool AccessIntraDayAndDaily =  (permission & InstrumentData.PREMISSION_AUTHORIZED) == 0 ? true : false; // Retrieve data instead of 5m and daily
            bool AccessIntraDay =  (permission & InstrumentData.PREMISSION_INTRADAY) == 0 ? true : false; // Retrieve data instead of 5m

            // Both limits come from local DateTime.Now. Pruning to endToday, the next local
            // midnight, removes every bar stamped today or earlier; pruning to startToday keeps
            // today's bars.
            DateTime startToday = DateTime.Now.Date;
            DateTime endToday = DateTime.Now.Date.AddDays(1);

            if (AccessIntraDayAndDaily) {
                if (!AccessIntraDay) {
                    //have right to access daily but not intraday : delete intraday data
                    this.PruneOlderBarCache(ref this.timeAndSalesCache, endToday);
                    this.PruneOlderBarCache(ref this.zeroMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.oneMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.oneMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.fifteenMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.fiveMinuteCache, endToday);
                }
            } else {
                //have no right to access daily : delete daily data
                this.PruneOlderBarCache(ref this.dailyCache, endToday);

                if (AccessIntraDay) {
                    //have right to access intraday : keep today's intraday data only
                    this.PruneOlderBarCache(ref this.timeAndSalesCache, startToday);
                    this.PruneOlderBarCache(ref this.zeroMinuteCache, startToday);
                    this.PruneOlderBarCache(ref this.oneMinuteCache, startToday);
                    this.PruneOlderBarCache(ref this.fifteenMinuteCache, startToday);
                    this.PruneOlderBarCache(ref this.fiveMinuteCache, startToday);
                } else {
                    //have right to access nothing : delete everything
                    this.PruneOlderBarCache(ref this.timeAndSalesCache, endToday);
                    this.PruneOlderBarCache(ref this.zeroMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.oneMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.fifteenMinuteCache, endToday);
                    this.PruneOlderBarCache(ref this.fiveMinuteCache, endToday);
                }
            }
        }

        /// <summary>
        /// Keeps the newest daily bar in step with the instrument's session totals. A date later
        /// than the newest daily bar starts a new bar; otherwise the newest bar is updated field by
        /// field, and an event is returned only if some field changed. No bar is built without a
        /// daily cache, without a usable UpDOC date, or on a holiday for the instrument's holiday
        /// ID.
        /// </summary>
        private BarCacheEventArgs BuildDailyBar(InstrumentData newData) {
            BarCacheEventArgs eventArgs = null;

            if (this.dailyCache == null) {
                return null;
            }

            PlainBar cBar = (PlainBar) this.DailyCache.NewestBar;

            // An UpDOC date equal to DateTime.MinValue or to the date part of DateTime.MaxValue is
            // rejected and yields no event.
            DateTime upDOCDate = newData.UpDOC.Date;
            if (upDOCDate == DateTime.MinValue || upDOCDate == DateTime.MaxValue.Date) {
                return null;
            }
            if (HolidayCollection.Instance.isHoliday(newData.HolidayID, upDOCDate)) {
                return null;
            }

            // Volume is the full Volume when FlexLargeVol is on, and the lot volume otherwise. The
            // fourth value holds open interest for legacy derivatives and FlexMTab derivatives,
            // and the traded value for everything else.
            long cVol = UberMgr.Instance.CoreMain.FlexLargeVol ? newData.Volume : newData.LotVolume;
            long cValOI;
            if (newData is LegacyDerivative || (newData is FlexMTab && ((FlexMTab)newData).isDerivative()))
            {
                cValOI = newData.OI;
            }
            else
            {
                cValOI = newData.Value;
            }

            // Example: with the newest bar on day N, an UpDOC on day N+1 adds a bar for day N+1,
            // and a second update on day N+1 then edits that bar instead.
            if (cBar == null || upDOCDate > cBar.Time) {
                PlainBar newBar = new PlainBar(upDOCDate);
                // Zero prices and non-positive volume or open interest are stored as the type's
                // MinValue marker rather than as 0. The update branch compares against the same
                // mapping, so an empty field that stays empty does not count as a change.
                newBar.Open = (newData.Open == 0) ? int.MinValue : newData.Open;
                newBar.High = (newData.High == 0) ? int.MinValue : newData.High;
                newBar.Low = (newData.Low == 0) ? int.MinValue : newData.Low;
                newBar.Close = (newData.Trade == 0) ? int.MinValue : newData.Trade;
                newBar.TicksOrVol = (cVol <= 0) ? long.MinValue : cVol;
                newBar.OpenInterest = (cValOI <= 0) ? long.MinValue : cValOI;

                DailyCache.AddBar(newBar);
                eventArgs = new BarCacheEventArgs(DailyCache.NewestIndex,
                                                  BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED,
                                                  DailyCache);
            } else {
                bool uiUpdate = false;
                if (cBar.Open != (newData.Open == 0 ? int.MinValue : newData.Open)) {
                    cBar.Open = (newData.Open == 0) ? int.MinValue : newData.Open;
                    uiUpdate = true;
                }
                if (cBar.High != (newData.High == 0 ? int.MinValue : newData.High)) {
                    cBar.High = (newData.High == 0) ? int.MinValue : newData.High;
                    uiUpdate = true;
                }
                if (cBar.Low != (newData.Low == 0 ? int.MinValue : newData.Low)) {
                    cBar.Low = (newData.Low == 0) ? int.MinValue : newData.Low;
                    uiUpdate = true;
                }
                if (cBar.Close != (newData.Trade == 0 ? int.MinValue : newData.Trade)) {
                    cBar.Close = (newData.Trade == 0) ? int.MinValue : newData.Trade;
                    uiUpdate = true;
                }
                // Buy and sell volumes are copied only when total volume changed, and negative
                // values become 0. They do not, on their own, make the bar count as changed.
                if (cBar.TicksOrVol != (cVol <= 0 ? long.MinValue : cVol)) {
                    cBar.TicksOrVol = (cVol <= 0) ? long.MinValue : cVol;
                    cBar.ActualBuyVolume = (newData.BuyVol < 0) ? 0 : newData.BuyVol;
                    cBar.ActualSellVolume = (newData.SellVol < 0) ? 0 : newData.SellVol;
                    uiUpdate = true;
                }
                if (cBar.OpenInterest != (cValOI <= 0 ? long.MinValue : cValOI)) {
                    cBar.OpenInterest = (cValOI <= 0) ? long.MinValue : cValOI;
                    uiUpdate = true;
                }
                if (uiUpdate) {
                    eventArgs = new BarCacheEventArgs(DailyCache.NewestIndex,
                                                      BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED,
                                                      DailyCache);
                }
            }
            return eventArgs;
        }


        /// <summary>
        /// Copies open, high, low, close and tick count from the server's current bar into a cached
        /// bar, field by field, and returns true if any value differed. The tick count goes into
        /// TicksOrVol; the volume breakdown fields are not touched.
        /// </summary>
        private bool UpdateBar(PlainBar plainBar,
                               BarBuffer curBar) {
            bool updated = false;
            if (plainBar.Open != curBar.Open) {
                plainBar.Open = curBar.Open;
                updated = true;
            }
            if (plainBar.High != curBar.High) {
                plainBar.High = curBar.High;
                updated = true;
            }
            if (plainBar.Low != curBar.Low) {
                plainBar.Low = curBar.Low;
                updated = true;
            }
            if (plainBar.Close != curBar.Close) {
                plainBar.Close = curBar.Close;
                updated = true;
            }
            if (plainBar.TicksOrVol != curBar.Ticks) {
                plainBar.TicksOrVol = curBar.Ticks;
                updated = true;
            }
            return updated;
        }


        /// <summary>
        /// Merges the instrument's current intraday bar (CBar) into IntradayCache. If its time
        /// matches the newest cached bar, that bar is updated and CUR_BAR_CHANGED is returned when
        /// something changed. Otherwise a bar at exactly that time is looked up: a missing one is
        /// created and added, and an existing one is updated in place. Returns null when there is
        /// no cache, no current bar, an invalid time, or no change.
        /// </summary>
        private BarCacheEventArgs BuildIntraDayBar(InstrumentData newData) {
            if (this.IntradayCache == null || newData.CBar == null) {
                return null;
            }

            BarBuffer curBar = newData.CBar;
            // The bar time is converted from minutes since 1900; a result of DateTime.MinValue or
            // DateTime.MaxValue is rejected.
            DateTime curTime = AspenDate.minsSince1900Factory(curBar.Time);
            if (curTime == DateTime.MinValue || curTime == DateTime.MaxValue) {
                return null;
            }

            // Note : IntradayCache could be either 5m or 15m
            PlainBar newestBar = (PlainBar)this.IntradayCache.NewestBar;
            if ( newestBar == null || curTime != newestBar.Time) {
                PlainBar curPlainBar = (PlainBar) this.IntradayCache.BarExactlyOnDate(curTime);
                if (curPlainBar == null) {
                    // Bar correpsonding to curTime does not exist
                    PlainBar newPlainBar = new PlainBar(curTime);
                    this.UpdateBar(newPlainBar, curBar);
                    
                    IntradayCache.AddBar(newPlainBar);
                    // NEW_BAR_ADDED is returned only if, after AddBar, the newest bar has curTime.
                    // Otherwise the code falls through to a REPLACE event at the bar's own index.
                    if (this.IntradayCache.NewestBar.Time == curTime) {
                        // Both the fifteen- and five-minute caches are pruned, whichever one
                        // IntradayCache is currently using.
                        this.PruneBarCache(ref this.fifteenMinuteCache);
                        this.PruneBarCache(ref this.fiveMinuteCache);

                        // Only return event if the cache actually changed - as viewed at 5m resolution
                        return new BarCacheEventArgs(
                            this.IntradayCache.NewestIndex,
                            BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED,
                            this.IntradayCache);
                    } 
                } else {
                    // Found corresponding Bar - update in place
                    if (!this.UpdateBar(curPlainBar, curBar)) {
                        return null; // This point, nothing got updated !!
                    }
                }
                // REPLACE carries the index of the bar that changed, which here is a position
                // other than the newest.
                return new BarCacheEventArgs(this.IntradayCache.IndexExactlyOnDate(curTime),
                                             BarCacheEventArgs.ChangedVals.REPLACE,
                                             this.IntradayCache);
            }
            
            if (this.UpdateBar(newestBar, curBar)) {
                return new BarCacheEventArgs(this.IntradayCache.NewestIndex,
                                          BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED,
                                          this.IntradayCache);
            }
            // Shouldn't get here because update bar should be TRUE
            return null;
        }

        /// <summary>
        /// Rolls a cache of time-and-sales ticks into a fresh one-minute cache. It walks from
        /// OldestIndex to NewestIndex and starts a new bar whenever a tick's minute differs from
        /// the current bar's. Open is the first tick of the minute and close the last; bid and ask
        /// ticks move high and low only when the instrument's trade rules allow it. An empty tick
        /// cache yields an empty one-minute cache.
        /// </summary>
        private BarCache BuildOneMinuteBarsFromTicks(Instrument instrument, BarCache timeAndSalesTicks) {
            BarCache newOneMinBarCache = new BarCache(coreMain, BarWidthVal.OneMinuteBarWidth);
            if (timeAndSalesTicks.Count > 0) {
                
                InstEnums.TradeRules tradeRule = instrument.InstData.TradeRules;
                PlainBar lastBar = null;
                for (int i = timeAndSalesTicks.OldestIndex; i <= timeAndSalesTicks.NewestIndex; i++) {
                    TimeAndSalesTick tick = (TimeAndSalesTick)timeAndSalesTicks[i];
                    DateTime barTime = AspenDate.TruncateToMinute(tick.Time);

                    if (lastBar == null || lastBar.Time != barTime) {
                        lastBar = new PlainBar(barTime);
                        lastBar.Open = tick.Price;
                        newOneMinBarCache.AddBar(lastBar);
                    }
                    if (canMakeHigh(tick.Bate.MyBateCode, tradeRule) && tick.Price > lastBar.High) {
                        lastBar.High = tick.Price;
                    }
                    if (canMakeLow(tick.Bate.MyBateCode, tradeRule)) {
                        // A not-a-number low is always replaced, so the first tick allowed to make
                        // a low sets it.
                        if (tick.Price < lastBar.Low || InstEnums.IsNotANumber(lastBar.Low)) {
                            lastBar.Low = tick.Price;
                        }
                    }
                    lastBar.Close = tick.Price;

                    // For data that is not FlexMTab, stock sizes are multiplied by 100 and index
                    // sizes by 1000; a positive VolScale then divides by 10 to that power.
                    // Example: a stock tick of 5 with VolScale 2 gives 5 × 100 / 100 = 5.
                    if (!InstEnums.IsNotANumber(tick.Size)) {
                       double size = tick.Size;

                       // Old flex data never was converted by FBD
                       if (!(instrument.InstData is FlexMTab)) {
                          if (instrument.InstData.InstType == InstrumentType.STOCK) {
                              size = size * 100;
                          } else if (instrument.InstData.InstType == InstrumentType.IX) {
                              size = size * 1000;
                          }
                       }

                       if (instrument.InstData.VolScale > 0) {
                           size = size / Math.Pow(10.0, instrument.InstData.VolScale);
                       }

                        // TicksOrVol accumulates the tick's own size, while the Actual volume
                        // fields below accumulate the scaled size.
                        if (InstEnums.IsNotANumber(lastBar.TicksOrVol)) {
                            lastBar.TicksOrVol = tick.Size;
                        } else {
                            lastBar.TicksOrVol += tick.Size;
                        }

                        // NaN volume fields are set to 0 before the first addition, because adding
                        // to NaN would leave them NaN.
                        if (double.IsNaN(lastBar.ActualBuyVolume)) {
                            lastBar.ActualBuyVolume = 0;
                        }
                        if (double.IsNaN(lastBar.ActualSellVolume)) {
                            lastBar.ActualSellVolume = 0;
                        }
                        if (double.IsNaN(lastBar.ActualAtoVolume)) {
                            lastBar.ActualAtoVolume = 0;
                        }
                        if (double.IsNaN(lastBar.ActualTotVolume)) {
                            lastBar.ActualTotVolume = 0;
                        }
                        // A buy-side flag takes precedence over a sell-side flag. A tick with no
                        // extension at all counts toward ActualAtoVolume, and a tick with any
                        // other extension counts only in the total.
                        if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.BUYSIDE) == AspenBate.BateExtension.BUYSIDE) {
                            lastBar.ActualBuyVolume += size;
                        } else if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.SELLSIDE) == AspenBate.BateExtension.SELLSIDE) {
                            lastBar.ActualSellVolume += size;
                        } else if (tick.Bate.MyBateExtension == AspenBate.BateExtension.NONE) {
                            lastBar.ActualAtoVolume += size;
                        }
                        lastBar.ActualTotVolume += size;
                    }
                }
            }
            return newOneMinBarCache;
        }

        /// <summary>
        /// Adds one live tick to the one-minute cache, if the cache exists and the trade rules
        /// accept the tick's bate. It looks for a bar at exactly the tick's time: if none exists a
        /// new bar is started from the tick, otherwise high, low, close and volumes are updated.
        /// The first change in an update gives NEW_BAR_ADDED or CUR_BAR_CHANGED at the newest
        /// index. A later new bar in the same update, or a change to a bar that is not the newest,
        /// becomes REPLACE with index int.MinValue.
        /// </summary>
        private BarCacheEventArgs BuildOneMinuteBar(InstrumentType instType, TimeAndSalesTick tick, InstEnums.TradeRules trule, BarCacheEventArgs barCacheEventArgs) {
            if ((this.oneMinuteCache != null) && InstEnums.TRuleBate(tick.Bate, trule)) {
                DateTime tickTime = tick.Time;
                PlainBar plainBar = (PlainBar)this.OneMinuteCache.BarExactlyOnDate(tickTime);

                // size stays NaN when the tick has no size. Here the stock ×100 and index ×1000
                // scaling is skipped when FlexLargeVol is on, rather than for FlexMTab data as in
                // BuildOneMinuteBarsFromTicks, and VolScale is read from this builder's
                // instrument. Example: an index tick of 3 with FlexLargeVol off and VolScale 0
                // gives 3000.
                double size = Double.NaN;
                if (!InstEnums.IsNotANumber(tick.Size)) {
                    size = tick.Size;
                    if (!UberMgr.Instance.CoreMain.FlexLargeVol) {
                        if (instType == InstrumentType.STOCK) {
                            size = size * 100;
                        } else if (instType == InstrumentType.IX) {
                            size = size * 1000;
                        }
                    }
                    if (inst != null && inst.InstData != null) {
                        if (inst.InstData.VolScale > 0) {
                            size = size / Math.Pow(10.0, inst.InstData.VolScale);
                        }
                    }
                }

                // A new bar takes its high or low from the tick only when that bate may make them;
                // otherwise those fields keep whatever value PlainBar starts with.
                if (plainBar == null) {
                    PlainBar newPlainBar = new PlainBar(tickTime);
                    newPlainBar.Open = tick.Price;

                    if (canMakeHigh(tick.Bate.MyBateCode, trule)) {
                        newPlainBar.High = tick.Price;
                    }
                    if (canMakeLow(tick.Bate.MyBateCode, trule)) {
                        newPlainBar.Low = tick.Price;
                    }
                    newPlainBar.Close = tick.Price;

                    if (!InstEnums.IsNotANumber(tick.Size)) {
                        newPlainBar.TicksOrVol = tick.Size;
                        newPlainBar.ActualTotVolume = size;
                        if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.BUYSIDE) == AspenBate.BateExtension.BUYSIDE) {
                            newPlainBar.ActualBuyVolume = size;
                            newPlainBar.ActualSellVolume = 0;
                            newPlainBar.ActualAtoVolume = 0;
                        } else if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.SELLSIDE) == AspenBate.BateExtension.SELLSIDE) {
                            newPlainBar.ActualBuyVolume = 0;
                            newPlainBar.ActualSellVolume = size;
                            newPlainBar.ActualAtoVolume = 0;
                        } else if (tick.Bate.MyBateExtension == AspenBate.BateExtension.NONE) {
                            newPlainBar.ActualBuyVolume = 0;
                            newPlainBar.ActualSellVolume = 0;
                            newPlainBar.ActualAtoVolume = size;
                        }
                    }
                    OneMinuteCache.AddBar(newPlainBar);

                    if (barCacheEventArgs == null) {
                        barCacheEventArgs = new BarCacheEventArgs(OneMinuteCache.NewestIndex,
                                                                  BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED,
                                                                  OneMinuteCache);
                    } else if (barCacheEventArgs.ChangedVal != BarCacheEventArgs.ChangedVals.REPLACE) {
                        barCacheEventArgs = new BarCacheEventArgs(int.MinValue,
                                                                  BarCacheEventArgs.ChangedVals.REPLACE,
                                                                  OneMinuteCache);
                    }
                }
                else {
                    // A change to an older bar is reported as REPLACE and overrides any earlier
                    // event from this update; a change to the newest bar keeps an existing event.
                    if (plainBar != OneMinuteCache.NewestBar) {
                        barCacheEventArgs = new BarCacheEventArgs(int.MinValue,
                                                                  BarCacheEventArgs.ChangedVals.REPLACE,
                                                                  OneMinuteCache);
                    } else if (barCacheEventArgs == null) {
                        barCacheEventArgs = new BarCacheEventArgs(OneMinuteCache.NewestIndex,
                                                                  BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED,
                                                                  OneMinuteCache);
                    }

                    if (InstEnums.IsNotANumber(plainBar.High) || plainBar.High < tick.Price) {
                        if (canMakeHigh(tick.Bate.MyBateCode, trule)) {
                            plainBar.High = tick.Price;
                        }
                    }
                    if (InstEnums.IsNotANumber(plainBar.Low) || plainBar.Low > tick.Price) {
                        if (canMakeLow(tick.Bate.MyBateCode, trule)) {
                            plainBar.Low = tick.Price;
                        }
                    }
                    plainBar.Close = tick.Price;
                    
                    if (!InstEnums.IsNotANumber(tick.Size)) {
                        if (InstEnums.IsNotANumber(plainBar.TicksOrVol)) {
                            plainBar.TicksOrVol = tick.Size;
                        }
                        else {
                            plainBar.TicksOrVol += tick.Size;
                        }

                        if (double.IsNaN(plainBar.ActualTotVolume)) {
                            plainBar.ActualTotVolume = 0;
                        }
                        if (double.IsNaN(plainBar.ActualBuyVolume)) {
                            plainBar.ActualBuyVolume = 0;
                        }
                        if (double.IsNaN(plainBar.ActualSellVolume)) {
                            plainBar.ActualSellVolume = 0;
                        }
                        if (double.IsNaN(plainBar.ActualAtoVolume)) {
                            plainBar.ActualAtoVolume = 0;
                        }
                        // The volume breakdown grows only when a scaled size exists; TicksOrVol
                        // above uses the raw tick size.
                        if (!double.IsNaN(size)) {
                            plainBar.ActualTotVolume += size;

                            if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.BUYSIDE) == AspenBate.BateExtension.BUYSIDE) {
                                plainBar.ActualBuyVolume += size;
                            }
                            else if ((tick.Bate.MyBateExtension & AspenBate.BateExtension.SELLSIDE) == AspenBate.BateExtension.SELLSIDE) {
                                plainBar.ActualSellVolume += size;
                            }
                            else if (tick.Bate.MyBateExtension == AspenBate.BateExtension.NONE) {
                                plainBar.ActualAtoVolume += size;
                            }
                        }
                    }
                }


            }

            return barCacheEventArgs;
        }

        /// <summary>
        /// Appends a copy of every tick the trade rules accept to the zero-minute cache. The first
        /// accepted tick of an update gives NEW_BAR_ADDED at the newest index; any later accepted
        /// tick in the same update turns the event into REPLACE.
        /// </summary>
        private BarCacheEventArgs BuildZeroMinuteBar(TimeAndSalesTick tick, InstEnums.TradeRules trule, BarCacheEventArgs barCacheEventArgs) {
            if (this.zeroMinuteCache!= null && InstEnums.TRuleBate(tick.Bate, trule)) {
                this.zeroMinuteCache.AddBar(new TimeAndSalesTick(tick));

                if (barCacheEventArgs == null) {
                    barCacheEventArgs = new BarCacheEventArgs(ZeroMinuteCache.NewestIndex,
                                                              BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED,
                                                              ZeroMinuteCache);
                } else if (barCacheEventArgs.ChangedVal != BarCacheEventArgs.ChangedVals.REPLACE) {
                    barCacheEventArgs = new BarCacheEventArgs(int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REPLACE,
                                                              ZeroMinuteCache);
                }
            }

            return barCacheEventArgs;
        }


        /// <summary>
        /// Appends a copy of every tick to the time-and-sales cache, with no trade-rule filter.
        /// With no cache, the incoming event is returned unchanged.
        /// </summary>
        private BarCacheEventArgs BuildTimeAndSales(TimeAndSalesTick tick, BarCacheEventArgs barCacheEventArgs) {
            if (this.TimeAndSalesCache != null) {
                DateTime recentSecond = DateTime.MinValue;
                if (this.TimeAndSalesCache.NewestBar != null) {
                    recentSecond = this.TimeAndSalesCache.NewestBar.Time;
                }

                this.TimeAndSalesCache.AddBar(new TimeAndSalesTick(tick));

                // NEW_BAR_ADDED needs both no earlier event in this update and a change in the
                // newest time. Example: newest entry at 10:00:05 and a new tick at 10:00:05 gives
                // REPLACE, while a first tick at 10:00:06 gives NEW_BAR_ADDED.
                if (barCacheEventArgs == null && recentSecond != this.TimeAndSalesCache.NewestBar.Time) {
                    barCacheEventArgs = new BarCacheEventArgs(TimeAndSalesCache.NewestIndex,
                                                              BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED,
                                                              TimeAndSalesCache);
                } else {
                    barCacheEventArgs = new BarCacheEventArgs(int.MinValue,
                                                              BarCacheEventArgs.ChangedVals.REPLACE,
                                                              TimeAndSalesCache);
                }
            }
            return barCacheEventArgs;
        }


        /// <summary>
        /// Sends fresh StartEnd historical requests covering every range the cache already holds,
        /// or, for an empty cache, the last RequestDaysBack days up to now. Every piece goes out
        /// with message ID 0, which is not registered in requestIDMap and is skipped by
        /// BarRequestFulfilled. Nothing happens when the cache for the width does not exist.
        /// </summary>
        internal void ReRequest(Instrument instrument, BaseInst.PrimitiveBarWidth barWidth) {
            BarCache barCache = this.BarCacheFromWidth(barWidth);
            if (barCache != null) {
                List<DateTimePair> dtpList = barCache.GetDateTimePairs();
                if (dtpList.Count == 0) {
                    DateTime startTime = System.DateTime.Now;
                    TimeSpan tsBack = new TimeSpan(BaseInst.RequestDaysBack(barWidth), 0, 0, 0);
                    startTime = startTime.Subtract(tsBack);
                    DateTimePair dtp = new DateTimePair(startTime, System.DateTime.Now);
                    dtpList.Add(dtp);
                }
                // Ranges are split into pieces by the same day count used for the empty-cache
                // range, and each piece becomes its own request.
                dtpList = DateTimePairCache.BreakIntoSmallerPieces(dtpList, BaseInst.RequestDaysBack(barWidth));
                foreach (DateTimePair dtp in dtpList) {
                    RequestBarArgs requestBarArgs =
                        new RequestBarArgs(instrument, dtp.StartDate, dtp.EndDate, barWidth, 0, RequestBarArgs.RqstType.StartEnd);
                    this.cacheMsgHandler.RequestHistorical(requestBarArgs); // tsc
                }
            }
        }


        /// <summary>
        /// An ask or bid tick may set the high only if the trade rules allow that side; any other
        /// bate code always may.
        /// </summary>
        private bool canMakeHigh(AspenBate.BateCode bateCode, InstEnums.TradeRules trule) {
            return (bateCode == AspenBate.BateCode.ASK
                    ? InstEnums.AskCanMakeHigh(trule) : bateCode == AspenBate.BateCode.BID
                                                        ? InstEnums.BidCanMakeHigh(trule) 
                                                        : true);
        }

        /// <summary>
        /// Same rule for the low: ask and bid ticks follow the trade rules, and every other bate
        /// code may set the low.
        /// </summary>
        private bool canMakeLow(AspenBate.BateCode bateCode, InstEnums.TradeRules trule) {
            return (bateCode == AspenBate.BateCode.ASK
                    ? InstEnums.AskCanMakeLow(trule) : bateCode == AspenBate.BateCode.BID
                                                        ? InstEnums.BidCanMakeLow(trule) 
                                                        : true);
        }

        /// <summary>
        /// Runs AuditCache on every existing cache, with a prefix of the symbol and width, and
        /// returns false if any one fails. All caches are still audited after a failure.
        /// </summary>
        internal bool Audit(BaseInst inst) {
            bool rv = true;
            string prefix;

            if (this.timeAndSalesCache != null) {
                prefix = inst.Symbol + " T&S";
                if (!this.timeAndSalesCache.AuditCache(prefix)) {
                    rv = false;
                }
            }
            if (this.zeroMinuteCache != null) {
                prefix = inst.Symbol + " ZeroMinute";
                if (!this.zeroMinuteCache.AuditCache(prefix)) {
                    rv = false;
                }
            }
            if (this.oneMinuteCache != null) {
                prefix = inst.Symbol + " OneMinute";
                if (!this.oneMinuteCache.AuditCache(prefix)) {
                    rv = false;
                }
            }
            if (this.fifteenMinuteCache != null) {
                prefix = inst.Symbol + " FifteenMinute";
                if (!this.fifteenMinuteCache.AuditCache(prefix)) {
                    rv = false;
                }
            }
            if (this.fiveMinuteCache != null) {
                prefix = inst.Symbol + " FiveMinute";
                if (!this.fiveMinuteCache.AuditCache(prefix)) {
                    rv = false;
                }
            }
            if (this.dailyCache != null) {
                prefix = inst.Symbol + " Daily";
                if (!this.dailyCache.AuditCache(prefix)) {
                    rv = false;
                }
            }

            return rv;
        }
    }
}
