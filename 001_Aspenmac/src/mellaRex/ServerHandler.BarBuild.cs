/*
 * Turns each server response for a bar request into bars of the requested width and puts them in a
 * GetBarsResponse. Each handler also sets NextTime and, while fewer than BarBack bars have gone
 * out, sends a follow-up request for an earlier time window. Intraday paths build bars from ticks
 * or cached bars by splitting weekday sessions into bar slots. Daily bars pass through as they
 * are, and weekly, monthly, quarterly and yearly bars are grouped by calendar ranges. State
 * carried between requests lives on the batch: a running bar count, a BarBuildState holding an
 * edge bar that a later batch may complete, and the per-RequestID request counter in
 * _dicOfTempcounter. Follow-ups are registered in getBarsRqsts or getTicksRqsts before
 * SendDataToServer, and checkOverTimeInSymbol can end the chain early by setting Flag 8 and
 * pushing the count past BarBack.
 */
using System;
using System.Web;
using System.Net.Http;
using SelreVel.Core.Msg;
using SelreVel.Core.API;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using System.Collections.Generic;
using SelreVel.Core.BaseCache;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using mellaRex;
using IMellaRex;
using IIQInvestService;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using BarCacheHandler = SelreVel.Core.BaseCache.BarCacheHandler;

namespace mellaRex
{
    public partial class ServerHandler
    {
        /// <summary>
        /// Handles a tick batch for minute-multiple widths. Ticks become one-minute bars, and those
        /// become bars of the requested width inside the instrument's session windows. Either a
        /// follow-up tick request is issued or the chain stops after two empty replies in a row.
        /// </summary>
        private void XMinute(GetTickRespBatch tickBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetTicksRqst rqst)
        {
            // Built first and only used when the batch has data; BatchBarCache itself is cleared
            // further down.
            var barCache = BuildOneMinuteBarsFromTicks(inst, tickBatch.BatchBarCache);
            int counter = 0, counterBar = 0, counterBarTICK = 0;
            DateTime nextTIME;
            DateTimeOffset date;
            // Stays null unless ProcessBarBuild records an edge fragment or the empty-reply path
            // carries the old one forward; it is handed to NextRqstTick so the next batch can
            // finish that bar.
            BarBuildState barstate = null;

            if (tickBatch.BatchBarCache.Count != 0)
            {
                // Window start is a week before the first tick's date, pulled back to that week's
                // Sunday. A first tick on a Wednesday gives the Wednesday before, minus 3 days,
                // which is the Sunday before that.
                var date1 = tickBatch.FirstTime.Date.AddDays(-7);
                if (date1.DayOfWeek != DayOfWeek.Sunday)
                {
                    date1 = date1.AddDays(-1 * (int)date1.DayOfWeek);
                }
                // The end is 14 days after that Sunday, which is again a Sunday.
                var date2 = date1.AddDays(14);

                var instrument_timezone = AspenTimeZoneInfo.GetAspenTimeZone(inst.InstData.TimeZone1);

                // Both ends are widened by at least one day past weekends, so a Sunday start
                // becomes the Friday before and a Sunday end becomes the Monday after.
                date1 = getTmpStartDate(date1);
                date2 = getTmpEndDate(date2);

                var temphour = new List<DateTime>();
                var dt = new List<Dt>();
                // Walks the window one calendar day at a time and builds one open/close pair per
                // weekday for each entry in OpenCloseTimes.
                while (date1.Date <= date2.Date)
                {
                
                    if (!IsWeekendOrHoliday(date1))
                    {
                        foreach (var item in inst.InstData.OpenCloseTimes)
                        {
                            // OpenTimeMSM and CloseTimeMSM are read as minute offsets added to
                            // midnight of the day in the instrument's time zone, then converted to
                            // UTC.
                            TimeSpan start = TimeSpan.FromMinutes(item.OpenTimeMSM);
                            TimeSpan end = TimeSpan.FromMinutes(item.CloseTimeMSM);
                            var DtItem = new Dt();
                            DtItem.open = AspenTimeZoneInfo.ConvertToUTC(instrument_timezone, date1.Add(start));
                            DtItem.close = AspenTimeZoneInfo.ConvertToUTC(instrument_timezone, date1.Add(end));
                            // A session is dropped only when both its UTC open and UTC close land
                            // on a Saturday or Sunday; a session that crosses into a weekend after
                            // conversion is kept.
                            if ((DtItem.open.DayOfWeek != DayOfWeek.Saturday && DtItem.open.DayOfWeek != DayOfWeek.Sunday) ||
                             (DtItem.close.DayOfWeek != DayOfWeek.Saturday && DtItem.close.DayOfWeek != DayOfWeek.Sunday))
                                dt.Add(DtItem);
                        }
                    }
                    date1 = date1.AddDays(1);


                }
                // Splits the UTC sessions into bar slots for the request's bar width; an empty
                // result leaves ProcessBarBuild without ranges.
                var lstOfTimeRange = calDateTime(tickBatch._barRequestParams.BarWidth, dt);
                var lstOfTimeSeries = gentTimeSeries(barCache);

                // Returns the built bars and, as a side effect, replaces tickBatch._barBuildState
                // with any partial bar found at the start of the series.
                var lst = ProcessBarBuild(tickBatch, lstOfTimeSeries, lstOfTimeRange, ref barstate);
                // The remaining count must be taken before _count grows. With BarBack 100, _count
                // 80 and 30 bars built, counterBarTICK is 20, _count becomes 110 and counter is
                // 20.
                counterBarTICK = req.BarBack - tickBatch._count;
                tickBatch._count = tickBatch._count + lst.Count;

                if (counterBarTICK > lst.Count)
                {
                    counter = lst.Count;
                }
                else
                {
                    counter = counterBarTICK;
                }
                counterBar = tickBatch._count;
                // Only counter bars are handed over, so the reply never carries more than the
                // caller still needs.
                getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, null, lst, inst);
                if (lst.Count == 0)
                {
                    nextTIME = tickBatch.BatchBarCache.OldestBar.Time.AddMinutes(-1);
                }
                else
                {
                    // Steps one minute before the bar at index Count minus counter. With 30 bars
                    // and counter 20, that is lst[10].dt minus one minute, where the next request
                    // should end.
                    nextTIME = lst[lst.Count - counter].dt.AddMinutes(-1);
                }
                // A zero offset makes UtcDateTime return the same clock time, marked as UTC.
                date = new DateTimeOffset(nextTIME, new TimeSpan(0, 0, 0));
                getBarResp.NextTime = date.UtcDateTime;
                // Any batch with data resets the run of empty replies, so the no-data handling
                // below starts again from one.
                tickBatch.GetNotHaveDataTimes = 0;

            }
            else
            {
                // With no ticks, the next request starts from this request's start time and the
                // empty-reply counter grows.
                nextTIME = rqst.StartTime;
                tickBatch.GetNotHaveDataTimes++;
                if (tickBatch._barBuildState != null)
                {
                    if ((tickBatch._barBuildState.BarFragment != null) && (tickBatch._barBuildState.BarFragment.Count > 0))
                    {
                        List<TimeSeries> lstBuildTime;
                        // On the second empty reply in a row, the stored fragment is built with
                        // the third Build argument true and barstate stays null. On other empty
                        // replies it is built with false and the state is carried to the next
                        // request.
                        if (tickBatch.GetNotHaveDataTimes == 2)
                        {
                            lstBuildTime = BarBuild.Build(tickBatch._barBuildState.BarFragment, new List<TimeRange>()
                                                                                                    {
                                                                                                        tickBatch._barBuildState.TimeRange
                                                                                                    }, true);
                        }
                        else
                        {
                            lstBuildTime = BarBuild.Build(tickBatch._barBuildState.BarFragment, new List<TimeRange>()
                                                                                                    {
                                                                                                        tickBatch._barBuildState.TimeRange
                                                                                                    }, false);

                            barstate = tickBatch._barBuildState;
                        }
                        getBarResp.TimeSeries = setGetBarRespTimeSeries(lstBuildTime.Count, null, lstBuildTime, inst);
                    }
                }
                // MinValue marks a reply that came back without data.
                getBarResp.NextTime = DateTime.MinValue;
            }

            // If the symbol check trips, Flag 8 is set and both counters move to BarBack + 1, so
            // the follow-up test below fails and no further tick request is sent.
            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], null, tickBatch.BatchBarCache, INumTypeOfTimeSeries.BarWidth.Tick))
            {
                getBarResp.Flag = 8;
                counterBar = req.BarBack + 1;
                tickBatch._count = req.BarBack + 1;
            }

            // The raw ticks are no longer needed once the bars and NextTime are set.
            tickBatch.BatchBarCache.Clear();

            if (tickBatch._count < req.BarBack)
            {
                var gotonextTime = nextTIME;
                DateTime endT;
                // The end time depends on the empty-reply count. After one empty reply, the window
                // is a single minute from nextTIME. After two, the chain stops here with nothing
                // sent. After a batch with data the count is 0 and the end time is MinValue.
                if (tickBatch.GetNotHaveDataTimes == 1)
                {
                    endT = gotonextTime.AddMinutes(1);
                }
                else if (tickBatch.GetNotHaveDataTimes == 2)
                {
                    return;
                }
                else
                {
                    endT = DateTime.MinValue;
                }
                
                // Passes the delivered count and any carried fragment so the next tick batch
                // continues the same request.
                NextRqstTick(gotonextTime, endT, req, counterBar, tickBatch, inst, BarWidthVal.OneMinuteBarWidth,tickBatch.GetNotHaveDataTimes,barstate);
            }
        }
        // PROCESS count for 2 structure batch
        private List<TimeSeries> ProcessBarBuild(GetTickRespBatch tickBatch, List<TimeSeries> lstOfTimeSeries, List<TimeRange> lstOfTimeRange, ref BarBuildState barstate)
        {
            bool haveItem;
            List<TimeSeries> result = new List<TimeSeries>();

            // Fragment elements are added only when no element with the same dt exists, so a bar
            // split across two batches is not counted twice; the check is a linear scan per
            // fragment element.
            if ((lstOfTimeRange.Count != 0) && (tickBatch != null))
            {
                if (tickBatch._barBuildState != null)
                {
                    for (int i = 0; i < tickBatch._barBuildState.BarFragment.Count; i++)
                    {
                        haveItem = false;
                        for (int j = 0; j < lstOfTimeSeries.Count; j++)
                        {
                            if (tickBatch._barBuildState.BarFragment[i].dt == lstOfTimeSeries[j].dt)
                            {
                                haveItem = true;
                                break;
                            }
                        }
                        if (!haveItem)
                            lstOfTimeSeries.Add(tickBatch._barBuildState.BarFragment[i]);
                    }
                }
            }

            // Build always runs, even with no ranges or no batch; the fragment step below needs a
            // batch.
            result = BarBuild.Build(lstOfTimeSeries, lstOfTimeRange, false);
            if (tickBatch != null)
            {
                int j = 0;
                // The state is always replaced, so an old fragment survives only if it is found
                // again at the start of this series.
                tickBatch._barBuildState = new BarBuildState();
                tickBatch._barBuildState.BarFragment = new List<TimeSeries>();
                // Only the first range that contains the first element matters, because the loop
                // breaks on that match whether or not a fragment is taken.
                for (int i = 0; i < lstOfTimeRange.Count; i++)
                {
                    if (BarBuild.IsTimeInRange(lstOfTimeSeries[j].dt, lstOfTimeRange[i]))
                    {
                        if (j == 0)
                        {
                            // A fragment is kept only when the first element lies after the range
                            // start, meaning the range began before this batch's data. For a range
                            // 09:00–10:00 with elements at 09:30, 09:31 and 10:05, the first two
                            // are stored and 10:05 ends the scan.
                            if (lstOfTimeSeries[j].dt > lstOfTimeRange[i].StartTime)
                            {
                                tickBatch._barBuildState.TimeRange = lstOfTimeRange[i];
                                tickBatch._barBuildState.BarFragment.Add(lstOfTimeSeries[j]);
                                j++;

                                // Collects the following elements while they stay strictly between
                                // the range's start and end.
                                while (j < lstOfTimeSeries.Count && lstOfTimeSeries[j].dt > lstOfTimeRange[i].StartTime && lstOfTimeSeries[j].dt < lstOfTimeRange[i].EndTime)
                                {
                                    tickBatch._barBuildState.BarFragment.Add(lstOfTimeSeries[j]);
                                    j++;
                                }
                                // The caller's barstate is set only when a fragment was taken;
                                // otherwise it keeps its value.
                                barstate = tickBatch._barBuildState;
                            }

                        }
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same merge, build and fragment capture as the tick overload, applied to a bar batch; the
        /// two must be changed together to keep their behaviour matched.
        /// </summary>
        private List<TimeSeries> ProcessBarBuild(GetBarsRespBatch barBatch, List<TimeSeries> lstOfTimeSeries, List<TimeRange> lstOfTimeRange, ref BarBuildState barstate)
        {
            bool haveItem;
            List<TimeSeries> result = new List<TimeSeries>();

            if ((lstOfTimeRange.Count != 0) && (barBatch != null))
            {
                if (barBatch._barBuildState != null)
                {
                    for (int i = 0; i < barBatch._barBuildState.BarFragment.Count; i++)
                    {
                        haveItem = false;
                        for (int j = 0; j < lstOfTimeSeries.Count; j++)
                        {
                            if (barBatch._barBuildState.BarFragment[i].dt == lstOfTimeSeries[j].dt)
                            {
                                haveItem = true;
                                break;
                            }
                        }
                        if (!haveItem)
                            lstOfTimeSeries.Add(barBatch._barBuildState.BarFragment[i]);
                    }
                }
            }

            result = BarBuild.Build(lstOfTimeSeries, lstOfTimeRange, false);
            if (barBatch != null)
            {
                int j = 0;
                barBatch._barBuildState = new BarBuildState();
                barBatch._barBuildState.BarFragment = new List<TimeSeries>();
                for (int i = 0; i < lstOfTimeRange.Count; i++)
                {
                    if (BarBuild.IsTimeInRange(lstOfTimeSeries[j].dt, lstOfTimeRange[i]))
                    {
                        if (j == 0)
                        {
                            if (lstOfTimeSeries[j].dt > lstOfTimeRange[i].StartTime)
                            {
                                barBatch._barBuildState.TimeRange = lstOfTimeRange[i];
                                barBatch._barBuildState.BarFragment.Add(lstOfTimeSeries[j]);
                                j++;

                                while (j < lstOfTimeSeries.Count && lstOfTimeSeries[j].dt > lstOfTimeRange[i].StartTime && lstOfTimeSeries[j].dt < lstOfTimeRange[i].EndTime)
                                {
                                    barBatch._barBuildState.BarFragment.Add(lstOfTimeSeries[j]);
                                    j++;
                                }
                                barstate = barBatch._barBuildState;
                            }

                        }
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only the day of the week is checked: true for Saturday and Sunday, false otherwise.
        /// </summary>
        private bool IsWeekendOrHoliday(System.DateTime date)
        {
            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Always moves back at least one day, then past weekend days. A Monday gives Friday, via
        /// Sunday and Saturday.
        /// </summary>
        public DateTime getTmpStartDate(DateTime startDate)
        {
            DateTime _startDate = startDate.AddDays(-1);
            while (IsWeekendOrHoliday(_startDate) == true)
            {
                _startDate = _startDate.AddDays(-1);
            }
            return _startDate;
        }
        /// <summary>
        /// Always moves forward at least one day, then past weekend days. A Friday gives the Monday
        /// after.
        /// </summary>
        public DateTime getTmpEndDate(DateTime endDate)
        {

            DateTime _endDate = endDate.AddDays(1);
            while (IsWeekendOrHoliday(_endDate) == true)
            {
                _endDate = _endDate.AddDays(1);
            }
            return _endDate;
        }
        /// <summary>
        /// Handles intraday bar batches from the server. Cached bars are grouped into slots of the
        /// requested width inside session windows, and an earlier request is issued while BarBack
        /// is not yet met and the server has no more data pending for this batch.
        /// </summary>
        private void FiFTeenMinuteAnd15XMinute(GetBarsRespBatch barBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetBarsRqst rqst)
        {
            var nextTime = new DateTime();
            int sizeOfBatchFifteen;
            int counter = 0, counterBar = 0;

            var lstOfTimeSeries = new List<TimeSeries>();
            if (barBatch.BatchBarCache.Count != 0)
            {
                // Starts the day after the oldest bar and pulls back to Sunday unless that day
                // already is one. An oldest bar on a Tuesday gives Wednesday, minus 3 days, which
                // is the Sunday of that week.
                var date1 = barBatch.BatchBarCache.OldestBar.Time.Date.AddDays(1);
                if (date1.DayOfWeek != DayOfWeek.Sunday)
                {
                    date1 = date1.AddDays(-1 * (int)date1.DayOfWeek);
                }

                // Ends a week after the newest bar's date; both ends are then widened past
                // weekends as in the tick path.
                var date2 = barBatch.BatchBarCache.NewestBar.Time.Date.AddDays(7);
                var instrument_timezone = AspenTimeZoneInfo.GetAspenTimeZone(inst.InstData.TimeZone1);

                date1 = getTmpStartDate(date1);
                date2 = getTmpEndDate(date2);

                var temphour = new List<DateTime>();
                var dt = new List<Dt>();
                while (date1.Date <= date2.Date)
                {
                
                    if (!IsWeekendOrHoliday(date1))
                    {
                        foreach (var item in inst.InstData.OpenCloseTimes)
                        {
                            TimeSpan start = TimeSpan.FromMinutes(item.OpenTimeMSM);
                            TimeSpan end = TimeSpan.FromMinutes(item.CloseTimeMSM);
                            var DtItem = new Dt();
                            DtItem.open = AspenTimeZoneInfo.ConvertToUTC(instrument_timezone, date1.Add(start));
                            DtItem.close = AspenTimeZoneInfo.ConvertToUTC(instrument_timezone, date1.Add(end));
                            if ((DtItem.open.DayOfWeek != DayOfWeek.Saturday && DtItem.open.DayOfWeek != DayOfWeek.Sunday) ||
                             (DtItem.close.DayOfWeek != DayOfWeek.Saturday && DtItem.close.DayOfWeek != DayOfWeek.Sunday))
                                dt.Add(DtItem);
                        }
                    }
                    date1 = date1.AddDays(1);


                }

                var lstOfTimeRange = calDateTime(barBatch._barRequestParams.BarWidth, dt);
                var lstOfTimeSeries2 = gentTimeSeries(barBatch.BatchBarCache);
                // Bars are built with the third argument true and no fragment is carried between
                // batches; with no ranges the list stays empty.
                if (lstOfTimeRange.Count != 0)
                {
                    lstOfTimeSeries = BarBuild.Build(lstOfTimeSeries2, lstOfTimeRange, true);
                }
                // Remaining count taken before _counterBar is increased, then clamped to the
                // number of bars built, as in the tick path.
                sizeOfBatchFifteen = req.BarBack - barBatch._counterBar;
                barBatch._counterBar = barBatch._counterBar + lstOfTimeSeries.Count;
                if (sizeOfBatchFifteen > lstOfTimeSeries.Count)
                {
                    counter = lstOfTimeSeries.Count;
                }
                else
                {
                    counter = sizeOfBatchFifteen;
                }
                counterBar = barBatch._counterBar;
                getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, null, lstOfTimeSeries, inst);
                if (lstOfTimeSeries.Count == 0)
                {
                    nextTime = barBatch.BatchBarCache.OldestBar.Time.AddMinutes(-1);
                }
                else
                {
                    // The next request ends one minute before the bar at index Count minus
                    // counter.
                    nextTime = lstOfTimeSeries[lstOfTimeSeries.Count - counter].dt.AddMinutes(-1);

                }

                var date = new DateTimeOffset(nextTime, new TimeSpan(0, 0, 0));
                getBarResp.NextTime = date.UtcDateTime;
            }
            else
            {
                // An empty batch restarts from this request's start and reports MinValue as
                // NextTime.
                nextTime = rqst.StartTime;
                getBarResp.NextTime = DateTime.MinValue;
            }

            // A trip of the symbol check sets Flag 8 and pushes _counterBar past BarBack, which
            // skips the follow-up below.
            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], lstOfTimeSeries, null, INumTypeOfTimeSeries.BarWidth.IntraDay))
            {
                getBarResp.Flag = 8;
                counterBar = req.BarBack + 1;
                barBatch._counterBar = req.BarBack + 1;
            }
            if (barBatch._counterBar < req.BarBack)
            {
                // A follow-up is sent only when the batch reports no more data on the server;
                // otherwise nothing is sent from here.
                if (barBatch.MoreDataOnServer() == false)
                {
                    // Asks for 20 days ending at nextTime.
                    var startT = nextTime.AddDays(-20);
                    var endT = nextTime;
                    // create new request on server //
                    rqst.StartTime = startT;
                    rqst.EndTime = endT;

                    // The same rqst object is changed and reused. The indexer adds or replaces its
                    // entry with a new batch that keeps the bar width, the parameters and the
                    // running count.
                    var GetBarBatch = new GetBarsRespBatch(rqst);
                    GetBarBatch._barRequestParams = req;
                    GetBarBatch.barWidth = barBatch.barWidth;
                    GetBarBatch._counterBar = counterBar;
                    // creacte new record for key use wit request
                    getBarsRqsts[rqst] = GetBarBatch;
                    SendDataToServer(rqst);  //jump to call next request
                    _dicOfTempcounter[req.RequestID].rqstCounter =  _dicOfTempcounter[req.RequestID].rqstCounter+1;      //add counter requast in RequestID
                }
            }
        }

        /// <summary>
        /// Handles daily bars, which are used as they come from the cache. Up to the remaining
        /// count is sent, and a 200-day earlier request follows while BarBack is not reached.
        /// </summary>
        private void DailyBar(GetBarsRespBatch barBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetBarsRqst rqst)
        {
            int counterBarDaily = 0;
            // Remaining count before the running total grows. With BarBack 50, 40 already
            // delivered and 30 cached, counter is 10 and _counterBar becomes 70.
            counterBarDaily = req.BarBack - barBatch._counterBar;
            barBatch._counterBar = barBatch._counterBar + barBatch.BatchBarCache.Count;
            int counter, counterBar;
            if (counterBarDaily > barBatch.BatchBarCache.Count)
            {
                counter = barBatch.BatchBarCache.Count;
            }
            else
            {
                counter = counterBarDaily;
            }
            counterBar = barBatch._counterBar;
            getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, barBatch.BatchBarCache, null, inst);

            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], null, barBatch.BatchBarCache, INumTypeOfTimeSeries.BarWidth.Daily))
            {
                getBarResp.Flag = 8;
                counterBar = req.BarBack + 1;
                barBatch._counterBar = req.BarBack + 1;
            }

            DateTime nextTime;
            DateTimeOffset date;
            if (barBatch.BatchBarCache.Count != 0)
            {
                SelreVel.Core.BaseCache.BarCacheHandler.GetBarsRespBatch tmpGetBarBatch = barBatch;
                SelreVel.Core.BaseCache.BarCacheHandler.BarCache tmpBarCache = barBatch.BatchBarCache;
                // Resume time comes from the date of the bar at index Count minus counter, and the
                // response NextTime is that date at midnight UTC.
                nextTime = setTimeForRErequestBar(null, tmpGetBarBatch, tmpBarCache, null, barBatch.BatchBarCache[barBatch.BatchBarCache.Count - counter].Time.Date);
                date = new DateTimeOffset(nextTime.Date, new TimeSpan(0, 0, 0));
                getBarResp.NextTime = date.UtcDateTime;
            }
            else
            {
                // With no bars, the next request is aimed at the day before this request's start
                // date.
                nextTime = rqst.StartTime.Date;
                nextTime = nextTime.AddDays(-1);
                getBarResp.NextTime = DateTime.MinValue;
            }

            if (barBatch._counterBar < req.BarBack)
            {
                // The window runs 200 days back from nextTime, and its end is 0x59f minutes past
                // nextTime.
                var startT = nextTime.AddDays(-200);
                var endT = nextTime.Add(TimeSpan.FromMinutes(0x59f));
                // create new request on server //
                rqst.StartTime = startT;
                rqst.EndTime = endT;

                // Reassigning the parameter only changes the local reference; the caller's batch
                // is untouched. This path sends without checking MoreDataOnServer.
                barBatch = new GetBarsRespBatch(rqst);
                barBatch._barRequestParams = req;
                barBatch._counterBar = counterBar;
                // creacte new record for key use wit request
                getBarsRqsts[rqst] = barBatch;
                SendDataToServer(rqst);  //jump to call next request    
                _dicOfTempcounter[req.RequestID].rqstCounter = _dicOfTempcounter[req.RequestID].rqstCounter+1;      //add counter requast in RequestID

            }
        }
        /// <summary>
        /// Handles weekly, monthly and quarterly widths. Calendar ranges are made over the batch's
        /// time span, cached bars are grouped with fragment carry-over, and a 200-day earlier
        /// request follows while BarBack is not met.
        /// </summary>
        private void WeekyMonthlyQuarter(GetBarsRespBatch barBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetBarsRqst rqst)
        {
            List<TimeRange> lstOfTimeRange = new List<TimeRange>();
            BarBuildState barstate = null;

            // If the width matches none of the three constants, the range list stays empty and no
            // bars are built.
            if (req.BarWidth == DefaultConfig.BAR_WIDTH_WEEK)
            {
                lstOfTimeRange = GenTimeRange(barBatch.StartTime, barBatch.EndTime, INumTypeOfTimeSeries.BarWidth.Weekly);

            }
            else if (req.BarWidth == DefaultConfig.BAR_WIDTH_MONTH)
            {
                lstOfTimeRange = GenTimeRange(barBatch.StartTime, barBatch.EndTime, INumTypeOfTimeSeries.BarWidth.Monthly);

            }
            else if (req.BarWidth == DefaultConfig.BAR_WIDTH_QUARTER)
            {
                lstOfTimeRange = GenTimeRange(barBatch.StartTime, barBatch.EndTime, INumTypeOfTimeSeries.BarWidth.Quarter);

            }
            DateTime nextTime;
            DateTimeOffset date;
            int counterBar = 0, counter = 0, counterBarQuarter;
            var lstOfTimeSeries = new List<TimeSeries>();
            if (barBatch.BatchBarCache.Count != 0)
            {
                List<TimeSeries> lstTimeSeries = gentTimeSeries(barBatch.BatchBarCache);
                // Also refreshes barBatch._barBuildState; barstate is set only when an edge
                // fragment is found.
                lstOfTimeSeries = ProcessBarBuild(barBatch, lstTimeSeries, lstOfTimeRange, ref barstate);

                counterBarQuarter = req.BarBack - barBatch._counterBar;
                
                if (lstOfTimeSeries.Count != 0)
                {
                    barBatch._counterBar = barBatch._counterBar + lstOfTimeSeries.Count;
                }
                if (counterBarQuarter > lstOfTimeSeries.Count)
                {
                    counter = lstOfTimeSeries.Count;
                }
                else
                {
                    counter = counterBarQuarter;
                }
                counterBar = barBatch._counterBar;
                getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, null, lstOfTimeSeries, inst);

                // The oldest cached bar's time is the default resume point, used unless ranges and
                // built bars both exist.
                nextTime = barBatch.BatchBarCache.OldestBar.Time;
                if ((lstOfTimeRange.Count != 0) && (lstOfTimeSeries.Count != 0))
                {
                    // Resume time comes from the bar at index Count minus counter.
                    nextTime = setTimeForRErequestBar(null, barBatch, barBatch.BatchBarCache, lstOfTimeRange, lstOfTimeSeries[lstOfTimeSeries.Count - counter].dt);
                    date = new DateTimeOffset(nextTime.Date, new TimeSpan(0, 0, 0));
                    getBarResp.NextTime = date.UtcDateTime;
                }
                else if ((lstOfTimeRange.Count == 0) || (lstOfTimeSeries.Count == 0))
                {
                    if (barBatch.BatchBarCache.Count != 0)
                    {
                        // With nothing built, the next request aims one day before the oldest
                        // cached bar and the reply's series is replaced with an empty list.
                        nextTime = barBatch.BatchBarCache.OldestBar.Time.AddDays(-1);
                        getBarResp.TimeSeries = new List<string>();
                    }
                }

            }
            else
            {
                // An empty batch flushes any stored fragment as a bar with the third Build
                // argument true, so the last part-built period is still returned.
                nextTime = rqst.StartTime.Date;
                nextTime = nextTime.AddDays(-1);
                if (barBatch._barBuildState != null)
                {
                    if ((barBatch._barBuildState.BarFragment != null) && (barBatch._barBuildState.BarFragment.Count > 0))
                    {
                        lstOfTimeSeries = BarBuild.Build(barBatch._barBuildState.BarFragment, new List<TimeRange>() { barBatch._barBuildState.TimeRange }, true); 
                        getBarResp.TimeSeries = setGetBarRespTimeSeries(lstOfTimeSeries.Count,null, lstOfTimeSeries, inst);
                    }
                } 
                getBarResp.NextTime = DateTime.MinValue;
            }

            // The symbol check is made with the Daily type for these widths too.
            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], lstOfTimeSeries, null, INumTypeOfTimeSeries.BarWidth.Daily))
            {
                getBarResp.Flag = 8;
                counterBar = req.BarBack + 1;
                barBatch._counterBar = req.BarBack + 1;
            }
        
            if (barBatch._counterBar < req.BarBack)
            {
                // A follow-up is sent only when the server has no more data pending for this
                // batch, and it carries barstate so the next batch can finish the edge period.
                if (barBatch.MoreDataOnServer() == false)
                {
                    var startT = nextTime.AddDays(-200);
                    // The end is 0x59f minutes past nextTime, as in the daily path.
                    var endT = nextTime.Add(TimeSpan.FromMinutes(0x59f));
                    // create new request on server //
                    rqst.StartTime = startT;
                    rqst.EndTime = endT;

                    barBatch = new GetBarsRespBatch(rqst);
                    barBatch._barRequestParams = req;            
                    barBatch._counterBar = counterBar;
                    barBatch._barBuildState = barstate;
                    // creacte new record for key use wit request
                    getBarsRqsts[rqst] = barBatch;
                    SendDataToServer(rqst);  //jump to call next request 
                    _dicOfTempcounter[req.RequestID].rqstCounter = _dicOfTempcounter[req.RequestID].rqstCounter+1;      //add counter requast in RequestID


                }
            }

        }
        /// <summary>
        /// Handles yearly bars. Cached bars are grouped into year ranges built from the ten days
        /// before the newest bar, and a follow-up request looks 400 days back from the resume
        /// point.
        /// </summary>
        private void Year(GetBarsRespBatch barBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetBarsRqst rqst)
        {
            DateTime nextTime;
            DateTimeOffset date;
            int counterYear = 0, counterBar = 0, counter;
            var lstOfTimeSeries = new List<TimeSeries>();
            BarBuildState barstate = null;

            if (barBatch.BatchBarCache.Count != 0)
            {
                // Year ranges are generated from the newest bar minus ten days up to the newest
                // bar.
                var lstOfTimeRange = GenTimeRange(barBatch.BatchBarCache.NewestBar.Time.AddDays(-10), barBatch.BatchBarCache.NewestBar.Time, INumTypeOfTimeSeries.BarWidth.Year);
                var lstOfTimeSeries2 = gentTimeSeries(barBatch.BatchBarCache);
                

                lstOfTimeSeries = ProcessBarBuild(barBatch, lstOfTimeSeries2, lstOfTimeRange, ref barstate);
                // Counting and output happen only when both ranges and built bars exist.
                if ((lstOfTimeRange.Count != 0) && (lstOfTimeSeries.Count != 0))
                {
                    counterYear = req.BarBack - barBatch._counterBar;
                    if (lstOfTimeSeries.Count != 0)
                    {
                        barBatch._counterBar = barBatch._counterBar + lstOfTimeSeries.Count;
                    }
                    if (counterYear > lstOfTimeSeries.Count)
                    {
                        counter = lstOfTimeSeries.Count;
                    }
                    else
                    {
                        counter = counterYear;
                    }
                    counterBar = barBatch._counterBar;
                    getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, null, lstOfTimeSeries, inst);

                    // The next request ends one day before the first built bar.
                    nextTime = lstOfTimeSeries[0].dt.AddDays(-1);
                    // The batch is swapped for a fresh one on the same rqst that keeps only the
                    // running count, so the clear and re-registration below work on this new
                    // object.
                    barBatch =  new GetBarsRespBatch(rqst);
                    barBatch._counterBar = counterBar;
                }
                else
                {
                    // With nothing built, the resume point is one day before the oldest cached
                    // bar, and NextTime is set only on this branch.
                    nextTime = barBatch.BatchBarCache.OldestBar.Time.AddDays(-1);
                    date = new DateTimeOffset(nextTime.Date, new TimeSpan(0, 0, 0));
                    getBarResp.NextTime = date.UtcDateTime;
                }
            }
            else
            {
                nextTime = rqst.StartTime.Date;
                nextTime = nextTime.AddDays(-1);
                if (barBatch._barBuildState != null)
                {
                    if ((barBatch._barBuildState.BarFragment != null) && (barBatch._barBuildState.BarFragment.Count > 0))
                    {
                        // An empty batch flushes a stored fragment with the third Build argument
                        // true.
                        lstOfTimeSeries = BarBuild.Build(barBatch._barBuildState.BarFragment, new List<TimeRange>() { barBatch._barBuildState.TimeRange }, true);
                        getBarResp.TimeSeries = setGetBarRespTimeSeries(lstOfTimeSeries.Count, null, lstOfTimeSeries, inst);
                    }
                }
                getBarResp.NextTime = DateTime.MinValue;
            }

            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], lstOfTimeSeries, null, INumTypeOfTimeSeries.BarWidth.Year))
            {
                // If the batch still has a newest bar, year bars are rebuilt from its cache with
                // the third argument false and sent with Flag 8. Otherwise Flag 8 is set alone,
                // with an empty series when nothing was built.
                if ((barBatch.BatchBarCache != null) && (barBatch.BatchBarCache.NewestBar != null))
                {
                    var lstOfTimeRange = GenTimeRange(barBatch.BatchBarCache.NewestBar.Time.AddDays(-10), barBatch.BatchBarCache.NewestBar.Time, INumTypeOfTimeSeries.BarWidth.Year);
                    var lstOfTimeSeries2 = gentTimeSeries(barBatch.BatchBarCache);

                    if (lstOfTimeRange.Count != 0)
                    {
                        lstOfTimeSeries = BarBuild.Build(lstOfTimeSeries2, lstOfTimeRange, false);
                    }
                    counterYear = req.BarBack - barBatch._counterBar;
                    if (lstOfTimeSeries.Count != 0)
                    {
                        barBatch._counterBar = barBatch._counterBar + lstOfTimeSeries.Count;
                    }
                    if (counterYear > lstOfTimeSeries.Count)
                    {
                        counter = lstOfTimeSeries.Count;
                    }
                    else
                    {
                        counter = counterYear;
                    }
                    counterBar = barBatch._counterBar;
                    getBarResp.TimeSeries = setGetBarRespTimeSeries(counter, null, lstOfTimeSeries, inst);
                    getBarResp.Flag = 8;
                }
                else
                {
                    if (lstOfTimeSeries.Count == 0)
                        getBarResp.TimeSeries = new List<string>();
                    getBarResp.Flag = 8;
                }
                
                // Either way the count passes BarBack, so no follow-up is sent.
                counterBar = req.BarBack + 1;
                barBatch._counterBar = req.BarBack + 1;
            }

            barBatch.BatchBarCache.Clear();            // Save memory remove all has record in cache
            if (barBatch._counterBar < req.BarBack)
            {
                // The window runs 400 days back from nextTime, and the end is 0x59f minutes past
                // nextTime. This path does not raise rqstCounter.
                var startT = nextTime.AddDays(-400);
                var endT = nextTime.Add(TimeSpan.FromMinutes(0x59f));
                // create new request on server //
                rqst.StartTime = startT;
                rqst.EndTime = endT;

                barBatch._barRequestParams = req;
                barBatch._barBuildState = barstate;
                // creacte new record for key use wit request
                getBarsRqsts[rqst] = barBatch;
                SendDataToServer(rqst);  //jump to call next request      

            }
        }
        
        /// <summary>
        /// Folds time-and-sales ticks into one-minute bars. Ticks are walked from oldest to newest
        /// index, and a new bar starts each time the tick's minute differs from the current bar's,
        /// so ticks must be in time order for one bar per minute.
        /// </summary>
        private BarCacheHandler.BarCache BuildOneMinuteBarsFromTicks(Instrument instrument, BarCacheHandler.BarCache timeAndSalesTicks)
        {
            LogDebug("BuildOneMinuteBarsFromTicks ...");
            var barCache = new BarCacheHandler.BarCache(BarWidthVal.OneMinuteBarWidth);

            if (timeAndSalesTicks.Count > 0)
            {
                var tradeRules = instrument.InstData.TradeRules;
                BarCacheHandler.PlainBar currentMinuteBar = null;
                for (var tickIndex = timeAndSalesTicks.OldestIndex; tickIndex <= timeAndSalesTicks.NewestIndex; ++tickIndex)
                {
                    // Every cache entry is cast to TimeAndSalesTick, so any other bar type throws
                    // here.
                    var tick = (TimeAndSalesTick)timeAndSalesTicks[tickIndex];
                    var tickTime = tick.Time;
                    var minuteTime = AspenDate.TruncateToMinute(tickTime);
                    // Ticks at 10:00:05 with price 5 and size 2, then 10:00:40 with price 6 and
                    // size 3, give one bar: open 5, close 6, volume 5. A tick at 10:01:02 then
                    // opens the next bar.
                    if (currentMinuteBar == null || currentMinuteBar.Time != minuteTime)
                    { // new minute 
                        currentMinuteBar = new BarCacheHandler.PlainBar(minuteTime);
                        currentMinuteBar.Open = tick.Price;
                        barCache.AddBar(currentMinuteBar);
                    }
                    // High and low move only for ticks whose code the trade rules allow. Low also
                    // takes the first allowed price while it is still NaN.
                    if (CanMakeHigh(tick.Bate.MyBateCode, tradeRules) &&
                        (tick.Price > currentMinuteBar.High))
                    {
                        currentMinuteBar.High = tick.Price;
                    }
                    if (CanMakeLow(tick.Bate.MyBateCode, tradeRules) &&
                        (tick.Price < currentMinuteBar.Low || InstEnums.IsNotANumber(currentMinuteBar.Low)))
                    {
                        currentMinuteBar.Low = tick.Price;
                    }
                    currentMinuteBar.Close = tick.Price;					// we don't check for uptick / downtick here
                    // Sizes that are NaN are skipped. The first real size replaces a NaN total,
                    // and later ones are added.
                    if (!InstEnums.IsNotANumber(tick.Size))
                    {
                        if (InstEnums.IsNotANumber(currentMinuteBar.TicksOrVol))
                        {
                            currentMinuteBar.TicksOrVol = tick.Size;
                        }
                        else
                        {
                            currentMinuteBar.TicksOrVol += tick.Size;
                        }
                    }
                }
            }
            return barCache;
        }

        /// <summary>
        /// Opens a new time-and-sales request for the given window and registers it with a fresh
        /// batch that carries the running tick count. It then sends the request and raises the
        /// request counter for this RequestID.
        /// </summary>
        private void NextRqstTimeAndSale(DateTime startTime, DateTime endTime, GetBarsRequest req, int temptickINRequest, GetTickRespBatch tickBatch, Instrument inst)
        {


            var RqstTick = new GetTicksRqst(inst.InstData.ServerInum, startTime, endTime, 0x800, 30, 22, inst.Id, req.RequestID);
            // Replaces only the local parameter; the caller's batch stays as it was and the new
            // batch is reached through getTicksRqsts.
            tickBatch = new GetTickRespBatch(RqstTick, BarWidthVal.TimeAndSalesBarWidth);
            tickBatch._barRequestParams = req;
            tickBatch._count = temptickINRequest;
            getTicksRqsts.Add(RqstTick, tickBatch);
            SendDataToServer(RqstTick);
            _dicOfTempcounter[req.RequestID].rqstCounter = _dicOfTempcounter[req.RequestID].rqstCounter+1;      //add counter requast in RequestID

        }
    }
}
