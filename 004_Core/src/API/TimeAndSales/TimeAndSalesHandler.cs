/*
 * Maintains a live time-and-sales tick display for one instrument and a separate search for a
 * traded price. Public calls only enqueue work on the core delegate queue, and the matching Do*
 * handlers then change the watched instrument, line window or filter and request tick windows from
 * the instrument's bar cache. Bar cache events return through OnBarCacheChanged. Satisfied display
 * requests rebuild the line list, which may widen the window again, while new ticks are appended
 * as they arrive. The find-price search uses the same callbacks but keeps its own request map and
 * widening loop, and all results go to the caller as TimeAndSalesEventArgs.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Logging;
using BarCacheEventArgs = SelreVel.Core.API.BarCaches.BarCacheEventArgs;

namespace SelreVel.Core.API.TimeAndSales {
    /// <summary>
    /// Watches only the TIME_AND_SALES bar width. Most state changes run inside delegates on
    /// CoreDQ, so they take effect in queue order rather than on the caller's thread.
    /// </summary>
    public class TimeAndSalesHandler : IBarCacheWatcher, IAspenDisposable, IDisposable {
        /// <summary>
        /// Minutes between prunes of the line list; the prune scheduling below uses the same
        /// five-minute span.
        /// </summary>
        private const int PRUNE_INTERVAL_MINUTES = 5;
        private const BaseInst.PrimitiveBarWidth PBW = BaseInst.PrimitiveBarWidth.TIME_AND_SALES;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CoreMain coreMain;
        /// <summary>
        /// The caller cast to Dispatcher. It is null when the caller is not a Dispatcher, and then
        /// events are raised directly rather than through BeginInvoke.
        /// </summary>
        private readonly Dispatcher objectToNotify;
        /// <summary>
        /// Built by RebuildTicks and extended by AddTick. It is null before the first build and
        /// after DoEndWatching.
        /// </summary>
        private LineList linesList;
        private BaseInst inst;
        private AspenScale aspenScale;
        private FilterState filterState;
        private LineWindowState lineWindow;
        /// <summary>
        /// Both stay at DateTime.MaxValue until SetLineWindowIntraday first runs.
        /// </summary>
        private DateTime intradayTradingDate;
        private DateTime intradayNextOpeningTime;
        /// <summary>
        /// Maps each request id returned by RequestBarWindow to the one-sided window it asked for.
        /// A rebuild runs only once this map has emptied.
        /// </summary>
        private readonly IDictionary<int, BarWindowState> outstandingRequests;
        /// <summary>
        /// The combined back-and-forward window of the latest display request. RebuildTicks and
        /// RequestMoreTicks size their work from it.
        /// </summary>
        private BarWindowState lastRequestMade;
        /// <summary>
        /// Find-price counterparts of the two fields above, plus the parameters of the search in
        /// progress.
        /// </summary>
        private readonly IDictionary<int, BarWindowState> findOutstandingRequests;
        private BarWindowState findLastRequestMade;
        private TimeAndSalesHandler.FindPriceParms findPriceParms;
        private readonly TimeAndSalesEventHandler tsEventHandler;
        private readonly DQDelegate barCacheDelegate;
        private readonly DQDelegate TimeZoneInfoDelegate;
        private readonly DQDelegate ConnectionInfoChangedDelegate;
        private readonly DQDelegate setLineWindowDelegate;
        private readonly DQDelegate instChangeDelegate;
        private readonly DQDelegate startWatchingDelegate;
        private readonly DQDelegate endWatchingDelegate;
        private readonly DQDelegate setFilterDelegate;
        private readonly DQDelegate sendReplaceEventDelegate;
        private readonly DQDelegate findPriceDelegate;
        /// <summary>
        /// When AddTick may next prune. It is pushed five minutes ahead after each rebuild or
        /// prune.
        /// </summary>
        private DateTime nextPruneTime;
        /// <summary>
        /// Assigned only by the constructor that takes a DelegateQueue and reported through
        /// IBarCacheWatcher.OwnQueue; otherwise it stays null.
        /// </summary>
        private DelegateQueue ownQueue;
        /// <summary>
        /// Start size, growth factor and growth limit of the find-price window. The search code
        /// uses these same values as literals.
        /// </summary>
        private const int FIND_PRICE_BARS_START = 1000;
        private const int FIND_PRICE_BARS_MULTIPLIER = 2;
        private const int FIND_PRICE_BARS_TERMINAL = 50000;
        private bool isDisposed;

        /// <summary>
        /// Uses the CoreMain from UberMgr.Instance.
        /// </summary>
        public TimeAndSalesHandler(TimeAndSalesEventHandler tsEventHandler, object caller) : this(UberMgr.Instance.CoreMain,tsEventHandler
            ,caller) {
        }

        public TimeAndSalesHandler(CoreMain coreMain, TimeAndSalesEventHandler tsEventHandler,
            DelegateQueue barQueue, object caller) : this(coreMain, tsEventHandler, caller) {
            this.ownQueue = barQueue;
        }

        /// <summary>
        /// Any exception is logged as a warning and swallowed, which can leave later fields
        /// unassigned. The timezone and connection registrations made here are undone by DoDispose
        /// through DeregisterAll.
        /// </summary>
        public TimeAndSalesHandler(CoreMain coreMain, TimeAndSalesEventHandler tsEventHandler, object caller) {
            try {
                this.coreMain = coreMain;
                this.tsEventHandler = tsEventHandler;
                // A caller of any other type yields null, which selects synchronous notification.
                this.objectToNotify = caller as Dispatcher;
                this.lineWindow = new LineWindowState();
                this.filterState = new FilterState();
                // MaxValue marks that no intraday session has been computed yet.
                this.intradayTradingDate = DateTime.MaxValue;
                this.intradayNextOpeningTime = DateTime.MaxValue;
                this.outstandingRequests = (IDictionary<int, BarWindowState>) new Dictionary<int, BarWindowState>();
                this.findOutstandingRequests = (IDictionary<int, BarWindowState>) new Dictionary<int, BarWindowState>();
                this.barCacheDelegate = new DQDelegate(this.OnBarCacheChanged);
                this.TimeZoneInfoDelegate = new DQDelegate(this.OnTimeZoneInfoChanged);
                this.coreMain.GlobalEvents.Register((object) this, GlobalEvents.EventVals.TIMEZONE,
                    this.TimeZoneInfoDelegate);
                this.ConnectionInfoChangedDelegate = new DQDelegate(this.OnConnectionChanged);
                this.coreMain.GlobalEvents.Register((object) this, GlobalEvents.EventVals.CONNECTION,
                    this.ConnectionInfoChangedDelegate);
                this.startWatchingDelegate = new DQDelegate(this.DoStartWatching);
                this.endWatchingDelegate = new DQDelegate(this.DoEndWatching);
                this.setFilterDelegate = new DQDelegate(this.DoSetFilters);
                this.setLineWindowDelegate = new DQDelegate(this.DoSetLineWindow);
                this.instChangeDelegate = new DQDelegate(this.DoInstChange);
                this.sendReplaceEventDelegate = new DQDelegate(this.DoSendReplaceEvent);
                this.findPriceDelegate = new DQDelegate(this.DoFindPrice);
                this.nextPruneTime = this.coreMain.TimeKeeper.UtcNow.AddMinutes(5.0);
            } catch (Exception ex) {
                log.Warn((object) ex, ex);
            }
        }

        public IInstrument CurInstrument {
            get { return (IInstrument) this.inst; }
        }

        public FilterState Filter {
            get { return this.filterState; }
        }

        public LineWindowState LineWindow {
            get { return this.lineWindow; }
        }

        public int NumOutstandingRequests {
            get { return this.outstandingRequests.Count; }
        }

        public DateTime IntradayTradingDate {
            get { return this.intradayTradingDate; }
        }

        public DateTime IntradayNextOpeningTime {
            get { return this.intradayNextOpeningTime; }
        }

        public void OnInstChange() {
            this.coreMain.CoreDQ.Enqueue(this.instChangeDelegate, (IAspenDisposable) this, (object) null);
        }

        /// <summary>
        /// Acts only when the line window has no reference time, meaning it follows the current
        /// session, and the instrument's data is known. It then recomputes the session start and
        /// requests ticks around it.
        /// </summary>
        private void DoInstChange(IAspenDisposable sender, object parms) {
            try {
                if (!this.lineWindow.RefBarTime.Equals(DateTime.MinValue) || this.inst == null ||
                    this.inst.InstData == null || this.inst.InstData.InstType == InstrumentType.UNKNOWN)
                    return;
                this.SetLineWindowIntraday();
                this.RequestTicks();
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        public void StartWatching(IInstrument inst) {
            if (log.IsDebugEnabled)
                log.Debug((object) ("StartWatching called:" + (object) inst));
            this.coreMain.CoreDQ.Enqueue(this.startWatchingDelegate, (IAspenDisposable) this, (object) inst);
        }

        /// <summary>
        /// Re-selecting the current instrument does nothing. Otherwise the old instrument is
        /// released, which clears the lines and sends CLEAR, before the new one is installed. A
        /// null instrument therefore just stops watching. A window with a MinValue reference is
        /// anchored to the current session first; a window with a fixed reference is requested as
        /// is.
        /// </summary>
        private void DoStartWatching(IAspenDisposable sender, object parms) {
            try {
                BaseInst baseInst = (BaseInst) parms;
                if (this.inst == baseInst)
                    return;
                this.DoEndWatching((IAspenDisposable) this, (object) null);
                this.inst = baseInst;
                this.aspenScale = (AspenScale) null;
                if (this.inst == null)
                    return;
                this.inst.AddBarCacheWatcher((IBarCacheWatcher) this);
                this.inst.StartWatching();
                if (this.lineWindow.RefBarTime.Equals(DateTime.MinValue)) {
                    if (this.inst.InstData == null ||
                        this.inst.InstData.InstType == InstrumentType.UNKNOWN)
                        return;
                    this.SetLineWindowIntraday();
                    this.RequestTicks();
                } else
                    this.RequestTicks();
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        public void EndWatching() {
            if (log.IsDebugEnabled)
                log.Debug((object) "EndWatching called");
            this.coreMain.CoreDQ.Enqueue(this.endWatchingDelegate, (IAspenDisposable) this, (object) null);
        }

        /// <summary>
        /// Resets the instrument, scale, both request maps, the lines and the last display request,
        /// then tells the parent to CLEAR. It does nothing if no instrument is watched.
        /// </summary>
        private void DoEndWatching(IAspenDisposable sender, object parms) {
            try {
                if (this.inst == null)
                    return;
                this.inst.RemoveBarCacheWatcher((IBarCacheWatcher) this);
                this.inst = (BaseInst) null;
                this.aspenScale = (AspenScale) null;
                this.outstandingRequests.Clear();
                this.findOutstandingRequests.Clear();
                this.linesList = (LineList) null;
                this.lastRequestMade = (BarWindowState) null;
                this.SendDataEventToParent(new TimeAndSalesEventArgs(TimeAndSalesEventArgs.ChangedVals.CLEAR,
                    (LineList) null, 0, 0, 0));
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        public void SetLineWindow(LineWindowState lineWindowState) {
            if (log.IsDebugEnabled)
                log.Debug((object) ("SetLineWindow called:" + (object) lineWindowState));
            this.coreMain.CoreDQ.Enqueue(this.setLineWindowDelegate, (IAspenDisposable) this, (object) lineWindowState);
        }

        /// <summary>
        /// A window whose reference is MinValue is re-anchored to the current session open. This
        /// needs instrument data, so without it the new window is stored but nothing is requested.
        /// </summary>
        private void DoSetLineWindow(IAspenDisposable sender, object parms) {
            try {
                this.lineWindow = parms as LineWindowState;
                if (this.lineWindow.RefBarTime.Equals(DateTime.MinValue)) {
                    if (this.inst == null || this.inst.InstData == null ||
                        this.inst.InstData.InstType == InstrumentType.UNKNOWN)
                        return;
                    this.SetLineWindowIntraday();
                    this.RequestTicks();
                } else
                    this.RequestTicks();
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        /// <summary>
        /// Converts the UTC time to the instrument's time zone and steps one day at a time, forward
        /// or back, while that day is a holiday, Saturday or Sunday. It returns the number of days
        /// stepped. For example, a Saturday stepped forward with a normal Monday returns 2, and a
        /// trading day returns 0.
        /// </summary>
        private int SkipHoliday(DateTime refTimeUTC, int timeZone, int holidayID, bool forward) {
            DateTime dateTime = AspenTimeZoneInfo.ConvertFromUTC(AspenTimeZoneInfo.GetAspenTimeZone(timeZone),
                refTimeUTC);
            int num = 0;
            int value = forward ? 1 : -1;
            while (HolidayCollection.Instance.isHoliday(holidayID, dateTime) ||
                dateTime.DayOfWeek.Equals(DayOfWeek.Saturday) || dateTime.DayOfWeek.Equals(DayOfWeek.Sunday)) {
                dateTime = dateTime.AddDays((double) value);
                ++num;
            }

            return num;
        }

        /// <summary>
        /// Finds the UTC instant of the latest session open at or before now, makes it the line
        /// window's reference, and derives the trading date and the next opening time from it.
        /// </summary>
        private void SetLineWindowIntraday() {
            DateTime utcNow = this.coreMain.TimeKeeper.UtcNow;
            // Truncates now to UTC midnight; 864000000000 ticks is one day.
            DateTime dateTime = new DateTime(utcNow.Ticks - utcNow.Ticks % 864000000000L, utcNow.Kind);
            int timeZone1 = this.inst.InstData.TimeZone1;
            int holidayId = this.inst.InstData.HolidayID;
            int openTime1 = this.inst.InstData.OpenTime1;
            int utcOffset1 = AspenTimeZoneInfo.GetUtcOffset(timeZone1, utcNow);
            // Open time in minutes from local midnight, less the UTC offset (treated as minutes),
            // gives minutes from UTC midnight. For example, an open of 570 with an offset of -300
            // gives 870, which is 14:30 UTC.
            int num1 = openTime1 -
                       utcOffset1;
            DateTime utc;
            // If today's open is still ahead, yesterday's is the latest one. If tomorrow's
            // computed open has already passed, which can happen when the minute value is
            // negative, that one is used instead. For example, with -60 and now at 23:30 UTC, the
            // candidate 23:00 of the previous day moves to 23:00 today.
            if (utcNow < (utc = dateTime.AddMinutes((double) num1)))
                utc = utc.AddDays(-1.0);
            else {
                DateTime dateTime1;
                if ((dateTime1 = utc.AddDays(1.0)) < utcNow)
                    utc = dateTime1;
            }

            // A negative open time puts the open before local midnight, so the open is moved back
            // past holidays and weekends.
            if (openTime1 < 0) {
                int num2 = this.SkipHoliday(utc, timeZone1, holidayId, false);
                if (num2 > 0)
                    utc = utc.AddDays((double) -num2);
            }

            // Keeps the caller's line counts and ticks per line and changes only the reference
            // time.
            this.lineWindow = new LineWindowState(utc, this.lineWindow.LinesBack, this.lineWindow.LinesForward,
                this.lineWindow.MaxTicksPerLine);
            // Subtracting the open minutes from the open gives local midnight of the trading day
            // in UTC. For example, an open of -60 at Sunday 23:00 gives Monday 00:00, which is
            // then moved forward past non-trading days.
            DateTime timeUtc = utc.AddMinutes((double) -openTime1);
            int num3 = this.SkipHoliday(timeUtc, timeZone1, holidayId, true);
            if (num3 > 0)
                timeUtc = timeUtc.AddDays((double) num3);
            this.intradayTradingDate = timeUtc;
            DateTime utc1;
            // The next opening is one day after this open, moved forward past holidays and
            // weekends.
            int num4 = this.SkipHoliday(utc1 = utc.AddDays(1.0), timeZone1, holidayId, true);
            if (num4 > 0)
                utc1 = utc1.AddDays((double) num4);
            this.intradayNextOpeningTime = utc1;
        }

        /// <summary>
        /// Only packages the request and queues it; the search runs in DoFindPrice.
        /// </summary>
        public void FindPrice(int feedPrice, DateTime startTime, DateTime endTime) {
            try {
                TimeAndSalesHandler.FindPriceParms parm =
                    new TimeAndSalesHandler.FindPriceParms(feedPrice, startTime, endTime);
                if (log.IsDebugEnabled)
                    log.Debug((object) ("FindPrice called: " + (object) parm));
                this.coreMain.CoreDQ.Enqueue(this.findPriceDelegate, (IAspenDisposable) this, (object) parm);
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        /// <summary>
        /// Discards any earlier search. An end time before the start time searches backward;
        /// otherwise the search runs forward. Both begin with a 1000-tick window anchored at the
        /// start time.
        /// </summary>
        private void DoFindPrice(IAspenDisposable sender, object parms) {
            try {
                this.findPriceParms = (TimeAndSalesHandler.FindPriceParms) parms;
                this.findLastRequestMade = (BarWindowState) null;
                this.findOutstandingRequests.Clear();
                if (this.findPriceParms.EndTime < this.findPriceParms.StartTime)
                    this.RequestBarsFromInstrumentForFindTick(this.findPriceParms.StartTime, 1000, 0);
                else
                    this.RequestBarsFromInstrumentForFindTick(this.findPriceParms.StartTime, 0, 1000);
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        /// <summary>
        /// Scans the window just returned, starting at the tick nearest the request's reference
        /// time. It reports the first tick that passes the filter and whose raw feed price matches.
        /// A MinValue pair means nothing was found, either because the scan passed EndTime or
        /// because the cache edge was reached.
        /// </summary>
        private void HandleFindTicksResponse(BarCache barCache) {
            if (this.findPriceParms.EndTime < this.findPriceParms.StartTime) {
                int timeBoundedCachePosition = barCache.IndexClosestToDate(this.findLastRequestMade.RefBarTime);
                int num1 = timeBoundedCachePosition - this.findLastRequestMade.BarsBack;
                bool flag = true;
                // Clamping to the oldest cached tick means the cache holds nothing older, so an
                // empty scan can end the search.
                if (num1 < barCache.OldestIndex) {
                    num1 = barCache.OldestIndex;
                    flag = false;
                }

                for (int index = timeBoundedCachePosition; index >= num1; --index) {
                    TimeAndSalesTick bar = (TimeAndSalesTick) barCache[index];
                    if (bar.Time < this.findPriceParms.EndTime) {
                        this.SendFoundEvent(DateTime.MinValue, DateTime.MinValue);
                        return;
                    }

                    if (this.Filter.BarPassesFilter((BaseBar) bar) && bar.Price == this.findPriceParms.FeedPrice) {
                        DateTime nextTime;
                        // Also reports the time of the next older tick as the other bound. At
                        // index 0 it uses one tick before the start of the match's minute instead.
                        if (index > 0)
                            nextTime = barCache[index - 1].Time;
                        else
                            nextTime = AspenDate.TruncateToMinute(bar.Time).AddTicks(-1L);
                        this.SendFoundEvent(bar.Time, nextTime);
                        return;
                    }
                }

                // While the cache may hold older ticks, the search asks again from the oldest tick
                // scanned with a doubled window. Because doubling applies only below 50000, the
                // size runs 1000, 2000 and so on up to 32000, then 64000, and stays at 64000.
                if (!flag) {
                    this.SendFoundEvent(DateTime.MinValue, DateTime.MinValue);
                } else {
                    TimeAndSalesTick timeAndSalesTick = (TimeAndSalesTick) barCache[num1];
                    int barsBack = this.findLastRequestMade.BarsBack;
                    if (barsBack < 50000)
                        barsBack *= 2;
                    this.RequestBarsFromInstrumentForFindTick(timeAndSalesTick.Time, barsBack, 0);
                }
            } else {
                // Forward mirror of the branch above. The window is clamped at the newest cached
                // tick, and the other bound is the next newer tick.
                int timeBoundedCachePosition = barCache.IndexClosestToDate(this.findLastRequestMade.RefBarTime);
                int timeBoundedCachePosition1 = timeBoundedCachePosition + this.findLastRequestMade.BarsForward;
                bool flag = true;
                if (timeBoundedCachePosition1 > barCache.NewestIndex) {
                    timeBoundedCachePosition1 = barCache.NewestIndex;
                    flag = false;
                }

                for (int index = timeBoundedCachePosition; index <= timeBoundedCachePosition1; ++index) {
                    TimeAndSalesTick bar = (TimeAndSalesTick) barCache[index];
                    if (bar.Time > this.findPriceParms.EndTime) {
                        this.SendFoundEvent(DateTime.MinValue, DateTime.MinValue);
                        return;
                    }

                    if (this.Filter.BarPassesFilter((BaseBar) bar) && bar.Price == this.findPriceParms.FeedPrice) {
                        DateTime dateTime;
                        // At the end of the scanned range it uses the start of the following
                        // minute instead of a neighbouring tick.
                        if (index < timeBoundedCachePosition1)
                            dateTime = barCache[index + 1].Time;
                        else
                            dateTime = AspenDate.TruncateToMinute(bar.Time).AddMinutes(1.0);
                        this.SendFoundEvent(bar.Time, dateTime);
                        return;
                    }
                }

                // Reaching the newest cached tick ends the search as not found. Otherwise it
                // continues from the last tick scanned with a doubled forward window, under the
                // same cap.
                if (!flag) {
                    this.SendFoundEvent(DateTime.MinValue, DateTime.MinValue);
                } else {
                    TimeAndSalesTick timeAndSalesTick = (TimeAndSalesTick) barCache[timeBoundedCachePosition1];
                    int barsForward = this.findLastRequestMade.BarsForward;
                    if (barsForward < 50000)
                        barsForward *= 2;
                    this.RequestBarsFromInstrumentForFindTick(timeAndSalesTick.Time, 0, barsForward);
                }
            }
        }

        /// <summary>
        /// Issues one one-sided window, and a backward count takes precedence over a forward one.
        /// findLastRequestMade is set before the request because HandleFindTicksResponse anchors
        /// its scan on it. An id of zero is not recorded, so no satisfied event will match it.
        /// </summary>
        private void RequestBarsFromInstrumentForFindTick(DateTime refBarTime, int barsBack, int barsForward) {
            if (barsBack <= 0 && barsForward <= 0)
                return;
            this.findOutstandingRequests.Clear();
            if (barsBack > 0) {
                BarWindowState barWindowState = new BarWindowState(refBarTime, barsBack, 0);
                this.findLastRequestMade = barWindowState;
                int key = this.inst.RequestBarWindow((IBarCacheWatcher) this, barWindowState,
                    BaseInst.PrimitiveBarWidth.TIME_AND_SALES);
                if (key == 0)
                    return;
                this.findOutstandingRequests[key] = barWindowState;
            } else {
                if (barsForward <= 0)
                    return;
                BarWindowState barWindowState = new BarWindowState(refBarTime, 0, barsForward);
                this.findLastRequestMade = barWindowState;
                int key = this.inst.RequestBarWindow((IBarCacheWatcher) this, barWindowState,
                    BaseInst.PrimitiveBarWidth.TIME_AND_SALES);
                if (key == 0)
                    return;
                this.findOutstandingRequests[key] = barWindowState;
            }
        }

        /// <summary>
        /// Clears the search state before notifying, so late satisfied events for this search fall
        /// through to the "unneeded request" branch.
        /// </summary>
        private void SendFoundEvent(DateTime time, DateTime nextTime) {
            TimeAndSalesEventArgs args = new TimeAndSalesEventArgs(time, nextTime);
            this.findLastRequestMade = (BarWindowState) null;
            this.findOutstandingRequests.Clear();
            this.SendDataEventToParent(args);
        }

        public void RequestReplaceEvent() {
            if (log.IsDebugEnabled)
                log.Debug((object) "RequestReplaceEvent called");
            this.coreMain.CoreDQ.Enqueue(this.sendReplaceEventDelegate, (IAspenDisposable) this, (object) null);
        }

        /// <summary>
        /// Resends the current lines without touching the cache.
        /// </summary>
        private void DoSendReplaceEvent(IAspenDisposable sender, object parms) {
            this.SendReplaceEvent();
        }

        public void SetFilters(FilterState filterState) {
            if (log.IsDebugEnabled)
                log.Debug((object) ("SetFilters called:" + (object) filterState));
            this.coreMain.CoreDQ.Enqueue(this.setFilterDelegate, (IAspenDisposable) this, (object) filterState);
        }

        /// <summary>
        /// An equal filter is ignored. A changed one forces a fresh request, because filtering
        /// changes both which ticks count and how many RequestTicks asks for.
        /// </summary>
        private void DoSetFilters(IAspenDisposable sender, object parms) {
            try {
                FilterState o = (FilterState) parms;
                if (this.filterState.Equals((object) o))
                    return;
                this.filterState = o;
                this.RequestTicks();
            } catch (Exception ex) {
                log.Error((object) ex, ex);
            }
        }

        /// <summary>
        /// Moves back BarsBack ticks from the reference index. If that passes the oldest cached
        /// tick, it clamps and reports that nothing older exists. Otherwise it widens back to the
        /// first tick of that minute, so the first line holds a whole minute. For example, with
        /// reference 5000 and 1200 back, it starts at the first index in the minute of tick 3800.
        /// An empty cache returns 0.
        /// </summary>
        private int FindStartIndex(BarCache barCache, BarWindowState lastRequest, int refIndex,
            out bool olderTicksMayBeAvailable) {
            olderTicksMayBeAvailable = true;
            if (barCache.Count == 0)
                return 0;
            int barIndex = refIndex - lastRequest.BarsBack;
            if (barIndex < barCache.OldestIndex) {
                barIndex = barCache.OldestIndex;
                olderTicksMayBeAvailable = false;
            } else
                barIndex = barCache.FirstBarIndexInMinute(barCache[barIndex].Time);

            return barIndex;
        }

        /// <summary>
        /// Forward counterpart of FindStartIndex. It widens to the last tick of the minute, and an
        /// index equal to the newest also counts as exhausted.
        /// </summary>
        private int FindEndIndex(BarCache barCache, BarWindowState lastRequest, int refIndex,
            out bool newerTicksMayBeAvailable) {
            newerTicksMayBeAvailable = true;
            if (barCache.Count == 0)
                return 0;
            int barIndex = refIndex + lastRequest.BarsForward;
            if (barIndex >= barCache.NewestIndex) {
                barIndex = barCache.NewestIndex;
                newerTicksMayBeAvailable = false;
            } else
                barIndex = barCache.LastBarIndexInMinute(barCache[barIndex].Time);

            return barIndex;
        }

        /// <summary>
        /// Rebuilds the whole line list from the cache range around the last display request, then
        /// prunes it, resets the prune timer and sends REPLACE. When requestMore is set and the
        /// list has fewer lines than the window wants, a wider request follows. That request leads
        /// to another rebuild, so the window grows until it fills or both cache edges are reached.
        /// </summary>
        private void RebuildTicks(BarCache barCache, bool requestMore) {
            if (this.lastRequestMade == null)
                return;
            if (this.inst == null || this.inst.InstData == null || this.inst.InstData.InstType == InstrumentType.UNKNOWN)
            {
                log.Error((object) ("Could not rebuild ticks: Instrument not ready " + (this.inst == null ? "<null>" : this.inst.Symbol)));
                return;
            }
            this.linesList = new LineList(this.lineWindow);
            this.aspenScale = AspenScale.scaleFactory(this.inst.InstData.Scale);
            int timeBoundedCachePosition = barCache.IndexClosestToDate(this.lastRequestMade.RefBarTime);
            bool olderTicksMayBeAvailable;
            int startIndex = this.FindStartIndex(barCache, this.lastRequestMade, timeBoundedCachePosition,
                out olderTicksMayBeAvailable);
            bool newerTicksMayBeAvailable;
            int endIndex = this.FindEndIndex(barCache, this.lastRequestMade, timeBoundedCachePosition,
                out newerTicksMayBeAvailable);
            // Both index finders return 0 for an empty cache, so the loop is skipped rather than
            // reading index 0.
            if (barCache.Count > 0) {
                for (int index = startIndex; index <= endIndex; ++index) {
                    TimeAndSalesTick timeAndSalesTick = (TimeAndSalesTick) barCache[index];
                    if (timeAndSalesTick == null) {
                        // Null entries are logged and skipped, so the rebuild continues past them.
                        log.Warn((object) ("Null tick at barCache index: " + index.ToString() + ", startIndex:" +
                                                startIndex.ToString() + ", endIndex:" + endIndex.ToString() +
                                                ", cacheCount:" + barCache.Count.ToString()));
                    } else if (this.Filter.BarPassesFilter((BaseBar) timeAndSalesTick)) {
                        ScaledTSTick tick = new ScaledTSTick(timeAndSalesTick, this.aspenScale);
                        this.linesList.AddTick(tick, false);
                    }
                }
            }

            int lineCount = this.linesList.LineCount;
            // Prunes the list when it reports that pruning is possible.
            if (this.linesList.IsPrunningPossible())
                this.linesList = LineList.PrunedLineListFactory(this.linesList);
            this.nextPruneTime = this.coreMain.TimeKeeper.UtcNow.AddMinutes(5.0);
            this.SendReplaceEvent();
            if (requestMore && this.linesList.LineCount < this.lineWindow.LineCount)
                this.RequestMoreTicks(this.linesList, olderTicksMayBeAvailable, newerTicksMayBeAvailable);
            if (!log.IsDebugEnabled)
                return;
            log.Debug((object) ("Rebuild:, numLoops:" + (endIndex - startIndex).ToString() + ", llCount:" +
                                     lineCount.ToString() + ", llCountAfter:" + this.linesList.LineCount.ToString()));
        }

        /// <summary>
        /// The event carries the index of the last line, the index of the last tick in that line,
        /// and the reference line index. Nothing is sent before a list exists.
        /// </summary>
        private void SendReplaceEvent() {
            if (this.linesList == null)
                return;
            TimeAndSalesEventArgs args = new TimeAndSalesEventArgs(TimeAndSalesEventArgs.ChangedVals.REPLACE,
                this.linesList, this.linesList.LineCount - 1, this.linesList.LastLineTickCount - 1,
                this.linesList.RefLineIndex);
            this.SendDataEventToParent(args);
        }

        /// <summary>
        /// Appends one live tick. Ticks that fail the filter are dropped. Ticks that arrive while
        /// display requests are outstanding are also dropped, unless the window's reference is
        /// DateTime.MaxValue, because the pending rebuild will replace the list anyway.
        /// </summary>
        private void AddTick(TimeAndSalesTick curTick) {
            if (!this.Filter.BarPassesFilter((BaseBar) curTick))
                return;
            if (this.outstandingRequests.Count > 0 &&
                this.lineWindow.RefBarTime != DateTime.MaxValue)
                return;
            if (this.inst == null || this.inst.InstData == null || this.inst.InstData.InstType == InstrumentType.UNKNOWN)
            {
                log.Error((object) ("Could not add tick: Instrument not ready for symbol " + (this.inst == null ? "<null>" : this.inst.Symbol)));
                return;
            }
            // Created lazily, because a live tick can arrive before any rebuild has built the list
            // or the scale.
            if (this.linesList == null)
                this.linesList = new LineList(this.lineWindow);
            if (this.aspenScale == null)
                this.aspenScale = AspenScale.scaleFactory(this.inst.InstData.Scale);
            int lineCount = this.linesList.LineCount;
            // When the line list refuses the tick, no event is sent.
            if (!this.linesList.AddTick(new ScaledTSTick(curTick, this.aspenScale), true))
                return;
            TimeAndSalesEventArgs.ChangedVals changedVals;
            // An overdue prune replaces the list, so the parent gets REPLACE. Otherwise a rise in
            // line count means NEW_LINE_ADDED, and no rise means the tick joined the last line.
            if (this.coreMain.TimeKeeper.UtcNow > this.nextPruneTime &&
                this.linesList.IsPrunningPossible()) {
                this.nextPruneTime = this.coreMain.TimeKeeper.UtcNow.AddMinutes(5.0);
                this.linesList = LineList.PrunedLineListFactory(this.linesList);
                changedVals = TimeAndSalesEventArgs.ChangedVals.REPLACE;
                log.Info((object) ("TNS: " + this.inst.LookupSymbol + " : Pruned older ticks changed to REPLACE"));
            } else
                changedVals = lineCount >= this.linesList.LineCount
                    ? TimeAndSalesEventArgs.ChangedVals.NEW_TICK_ADDED
                    : TimeAndSalesEventArgs.ChangedVals.NEW_LINE_ADDED;

            TimeAndSalesEventArgs args = new TimeAndSalesEventArgs(changedVals, this.linesList,
                this.linesList.LineCount - 1, this.linesList.LastLineTickCount - 1, this.linesList.RefLineIndex);
            this.SendDataEventToParent(args);
        }

        /// <summary>
        /// Asks for lines × ticks per line on each side, doubled when a filter is on because some
        /// ticks will be dropped. For example, 20 lines back × 10 ticks with a filter asks for 400
        /// ticks back.
        /// </summary>
        private void RequestTicks() {
            if (this.inst == null)
                return;
            this.inst.SetWatching();
            int num1 = this.filterState.IsFilterOn ? 2 : 1;
            int num2 = this.lineWindow.LinesForward * this.lineWindow.MaxTicksPerLine * num1;
            int num3 = this.lineWindow.LinesBack * this.lineWindow.MaxTicksPerLine * num1;
            this.RequestBarsFromInstrument(this.lineWindow.RefBarTime, num3, num2);
        }

        /// <summary>
        /// Lines before the reference line count as back lines, and lines from it onward count as
        /// forward lines. A side's count is doubled only if that side is short of the window and
        /// the cache may hold more ticks. When neither side needs more, nothing is sent, which ends
        /// the widening loop.
        /// </summary>
        private void RequestMoreTicks(LineList linesList, bool olderTicksMayBeAvailable,
            bool newerTicksMayBeAvailable) {
            int refLineIndex = linesList.RefLineIndex;
            int num1 = linesList.LineCount - linesList.RefLineIndex;
            int barsBack = this.lastRequestMade.BarsBack;
            int barsForward = this.lastRequestMade.BarsForward;
            bool flag = false;
            if (olderTicksMayBeAvailable && refLineIndex < this.lineWindow.LinesBack) {
                barsBack *= 2;
                flag = true;
            }

            if (newerTicksMayBeAvailable && num1 < this.lineWindow.LinesForward) {
                barsForward *= 2;
                flag = true;
            }

            if (!flag)
                return;
            this.RequestBarsFromInstrument(this.lastRequestMade.RefBarTime, barsBack, barsForward);
        }

        /// <summary>
        /// Records the combined window for rebuilding but asks the cache for two one-sided windows.
        /// Each id with a nonzero value is tracked, so the rebuild waits for both halves.
        /// </summary>
        private void RequestBarsFromInstrument(DateTime refBarTime, int barsBack, int barsForward) {
            if (barsBack <= 0 && barsForward <= 0)
                return;
            BarWindowState barWindowState1 = new BarWindowState(refBarTime, barsBack, barsForward);
            this.lastRequestMade = barWindowState1;
            if (barsBack > 0) {
                BarWindowState barWindowState2 = new BarWindowState(refBarTime, barsBack, 0);
                int key = this.inst.RequestBarWindow((IBarCacheWatcher) this, barWindowState2,
                    BaseInst.PrimitiveBarWidth.TIME_AND_SALES);
                if (key != 0)
                    this.outstandingRequests[key] = barWindowState2;
            }

            if (barsForward <= 0)
                return;
            BarWindowState barWindowState3 = new BarWindowState(refBarTime, 0, barsForward);
            int key1 = this.inst.RequestBarWindow((IBarCacheWatcher) this, barWindowState3,
                BaseInst.PrimitiveBarWidth.TIME_AND_SALES);
            if (key1 == 0)
                return;
            this.outstandingRequests[key1] = barWindowState3;
        }

        /// <summary>
        /// Fixed widths returned regardless of instrument or data.
        /// </summary>
        public int WidthOfBiggestPrice {
            get { return 10; }
        }

        public int WidthOfBiggestVolume {
            get { return 10; }
        }

        /// <summary>
        /// Dropped once disposed. With a Dispatcher the handler is queued through BeginInvoke;
        /// otherwise it is called within the current call.
        /// </summary>
        private void SendDataEventToParent(TimeAndSalesEventArgs args) {
            if (this.isDisposed)
                return;
            if (log.IsDebugEnabled)
                log.Debug((object) args);
            if (this.objectToNotify == null)
                this.tsEventHandler((object) this, args);
            else
                this.objectToNotify.BeginInvoke((Delegate) this.tsEventHandler, (object) args);
        }

        bool IBarCacheWatcher.RequiresBarWidth(BaseInst.PrimitiveBarWidth barWidth) {
            return BaseInst.PrimitiveBarWidth.TIME_AND_SALES.Equals((object) barWidth);
        }

        /// <summary>
        /// Counts only display requests; find-price requests are not included.
        /// </summary>
        bool IBarCacheWatcher.WaitRequestSatisfied {
            get { return this.outstandingRequests.Count != 0; }
        }

        DQDelegate IBarCacheWatcher.BarCacheChangedDelegate {
            get { return this.barCacheDelegate; }
        }

        DelegateQueue IBarCacheWatcher.OwnQueue {
            get { return this.ownQueue; }
        }

        /// <summary>
        /// Routes cache events. A new bar is appended as a live tick. A REPLACE with request id 0
        /// rebuilds without widening, and REPLACEs carrying an id are ignored. A satisfied request
        /// is matched first against display requests, then against find requests, and otherwise
        /// logged as unneeded.
        /// </summary>
        private void OnBarCacheChanged(IAspenDisposable sender, object parms) {
            if (this.isDisposed)
                return;
            BarCacheEventArgs barCacheEventArgs = (BarCacheEventArgs) parms;
            switch (barCacheEventArgs.ChangedVal) {
                case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
                    TimeAndSalesTick curTick =
                        (TimeAndSalesTick) ((BarCache) barCacheEventArgs.CurBarCache)[barCacheEventArgs.CurBar];
                    this.AddTick(curTick);
                    break;
                case BarCacheEventArgs.ChangedVals.REPLACE:
                    if (barCacheEventArgs.RequestID != 0)
                        break;
                    if (this.inst != null) {
                        int exchange = this.inst.InstData.Exchange;
                        if (barCacheEventArgs.CurBarCache != null)
                            log.Info((object) ("TNS: " + this.inst.LookupSymbol + " (" +
                                                    (object) exchange + "): REPLACE InCache=" +
                                                    ((BarCache) barCacheEventArgs.CurBarCache).Count.ToString()));
                    }

                    this.RebuildTicks((BarCache) barCacheEventArgs.CurBarCache, false);
                    break;
                case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
                    // A rebuild waits until every half of the display request has been satisfied,
                    // and it may then widen further.
                    if (this.outstandingRequests.ContainsKey(barCacheEventArgs.RequestID)) {
                        this.outstandingRequests.Remove(barCacheEventArgs.RequestID);
                        if (this.outstandingRequests.Count != 0)
                            break;
                        if (this.inst != null) {
                            int exchange = this.inst.InstData.Exchange;
                            if (barCacheEventArgs.CurBarCache != null)
                                log.Info((object) ("TNS: " + this.inst.LookupSymbol + " (" +
                                                        (object) exchange + "): SATISFIED_REBUILD InCache=" +
                                                        ((BarCache) barCacheEventArgs.CurBarCache).Count.ToString()));
                        }

                        this.RebuildTicks((BarCache) barCacheEventArgs.CurBarCache, true);
                        break;
                    }

                    if (this.findOutstandingRequests.ContainsKey(barCacheEventArgs.RequestID)) {
                        this.findOutstandingRequests.Remove(barCacheEventArgs.RequestID);
                        if (this.findOutstandingRequests.Count != 0)
                            break;
                        this.HandleFindTicksResponse((BarCache) barCacheEventArgs.CurBarCache);
                        break;
                    }

                    if (!log.IsDebugEnabled)
                        break;
                    log.Debug((object) ("Rejecting unneeded request id " +
                                             barCacheEventArgs.RequestID.ToString()));
                    break;
                case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
                    log.Warn((object) ("Unexpected event:" + (object) barCacheEventArgs));
                    break;
                case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
                    break;
                default:
                    log.Error((object) ("Internal error: undefined changed val:" +
                                             barCacheEventArgs.ChangedVal.ToString()));
                    break;
            }
        }

        /// <summary>
        /// Null until the first rebuild or live tick, and again after the instrument changes.
        /// </summary>
        public AspenScale GetScale() {
            return this.aspenScale;
        }

        /// <summary>
        /// Collects every cached tick from the exact start of the given minute through the last
        /// tick in that minute. An exact-index result of zero or less yields an empty list.
        /// </summary>
        public List<BaseBar> GetTicks(DateTime minute) {
            List<BaseBar> baseBarList = new List<BaseBar>();
            BarCache barCache = this.inst.TimeAndSalesCache;
            int tickCacheArrayIndex = barCache.IndexExactlyOnDate(AspenDate.TruncateToMinute(minute));
            if (tickCacheArrayIndex > 0) {
                int num = barCache.LastBarIndexInMinute(minute);
                for (int index = tickCacheArrayIndex; index <= num; ++index)
                    baseBarList.Add(barCache[index]);
            }

            return baseBarList;
        }

        public void ApplyTickCorrection(List<BaseBar> ticks) {
            this.inst.SendApplyTicksRqst(ticks);
        }

        /// <summary>
        /// Turns the scaled tick back into a raw feed-price tick before sending it to the
        /// instrument.
        /// </summary>
        public void ApplyTickCorrection(ScaledTSTick singleTick) {
            TimeAndSalesTick singleTick1 = new TimeAndSalesTick(singleTick.Time, singleTick.Price.FeedPrice,
                singleTick.Size, singleTick.Bate);
            this.inst.SendApplyTickRqst(singleTick1);
        }

        /// <summary>
        /// Resends the current lines unchanged so the parent can redraw them under the new time
        /// zone.
        /// </summary>
        private void OnTimeZoneInfoChanged(IAspenDisposable sender, object parms) {
            if (this.isDisposed)
                return;
            if (log.IsDebugEnabled)
                log.Debug((object) "OnTimeZoneInfoChanged called");
            this.SendReplaceEvent();
        }

        /// <summary>
        /// Acts only when the connection becomes READY. It forgets ids from earlier requests, so
        /// their satisfied events are treated as unneeded, and then requests the window again.
        /// </summary>
        private void OnConnectionChanged(IAspenDisposable sender, object parms) {
            if (this.isDisposed)
                return;
            if (log.IsDebugEnabled)
                log.Debug((object) ("OnConnectionChanged, connected = " + parms));
            if (((ConnectionInfo.ConState) parms) != ConnectionInfo.ConState.READY)
                return;
            this.outstandingRequests.Clear();
            this.RequestTicks();
        }

        /// <summary>
        /// Runs on the queue after Dispose. It releases the instrument and removes the global event
        /// registrations made in the constructor.
        /// </summary>
        private void DoDispose(IAspenDisposable sender, object args) {
            this.DoEndWatching((IAspenDisposable) this, (object) null);
            this.coreMain.GlobalEvents.DeregisterAll((object) this);
        }

        /// <summary>
        /// The flag is set at once, so events and notifications stop immediately. Cleanup is queued
        /// through EnqueueEvenIfDisposed because IsDisposed is already true at that point.
        /// </summary>
        public void Dispose() {
            if (this.isDisposed)
                return;
            this.isDisposed = true;
            this.coreMain.CoreDQ.EnqueueEvenIfDisposed(new DQDelegate(this.DoDispose), (IAspenDisposable) this, (object) null);
        }

        public bool IsDisposed {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// Holds the find request as given: a raw feed price and a start and end time that also set
        /// the search direction.
        /// </summary>
        private class FindPriceParms {
            private int feedPrice;
            private DateTime startTime;
            private DateTime endTime;

            internal FindPriceParms(int feedPrice, DateTime startTime, DateTime endTime) {
                this.feedPrice = feedPrice;
                this.startTime = startTime;
                this.endTime = endTime;
            }

            internal int FeedPrice {
                get { return this.feedPrice; }
            }

            internal DateTime StartTime {
                get { return this.startTime; }
            }

            internal DateTime EndTime {
                get { return this.endTime; }
            }

            /// <summary>
            /// Used in the debug log line written by FindPrice.
            /// </summary>
            public override string ToString() {
                return "Price: " + (object) this.feedPrice + ", startTime: " + (object) this.startTime +
                       ", endTime: " + (object) this.endTime;
            }
        }
    }
}
