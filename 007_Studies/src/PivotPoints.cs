/*
 * Plots seven stair-step levels (three resistance, a pivot, three support) from a prior period's
 * high, low and last. Calculate chooses one of two paths. For the Settle type it keeps an internal
 * daily TimeSeriesCache watching the chart's instrument, keeps that cache's data rules, bar window
 * and watched symbol in step with the chart cache, and maps daily bars onto chart bars in
 * CalculateSettlePivots. For every other type it releases that cache and builds periods from the
 * chart's own bars in CalculatePivotPoints, using PivotDay. previousCache keeps the last cache
 * passed to Calculate so that OnDataChanged and Dispose can reach it.
 */
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Pivot Points calculate levels of expected price support and resistance based on a prior day’s High, Low, 
    /// and Last price. The prior day is based on how you define a day in the study Options. The Pivot Point forms the center of the analysis 
    /// and is based on a calculation that averages the High, Low, and Last from the prior day.
    /// </summary>
    [DataContract, Overlay(true)]
    public class PivotPoints : StudyMultipleTSC
    {
        /// <summary>
        /// Series the internal daily cache is asked to watch; CalculateSettlePivots reads these
        /// three from it.
        /// </summary>
        private static readonly TSCDescriptor[] Descriptors = { TSCDescriptor.HIGH, TSCDescriptor.LOW, TSCDescriptor.LAST };
        /// <summary>
        /// Returned by PivotDay for Sunday bars under PivotType.NoSunday. It can never equal a
        /// DayOfYear value (1 to 366), so CalculatePivotPoints never starts a period on it.
        /// </summary>
        private const int NoSundayPivot = -1;

        /// <summary>
        /// Last cache handed to Calculate. Calculate reads its ActualBarBacks on the next call, and
        /// OnDataChanged and Dispose use it because they get no cache argument.
        /// </summary>
        private StudyCache previousCache;

        public PivotPoints()
            : base()
        {
            Parameters = new PivotParameters();
            // The order of this array fixes the indexes used by the line properties below: 0 is
            // R3, 3 is the pivot and 6 is S3.
            Lines.AddRange(
                new StudyLine[] {
                    new StudyLine(Resources.R3, 1, ThemeColor.Red, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.R2, 1, ThemeColor.Orange, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.R1, 1, ThemeColor.Yellow, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.Pivot, 1, ThemeColor.Black, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.S1, 1, ThemeColor.Green, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.S2, 1, ThemeColor.Blue, PlotType.Line, LineType.StairStep),
                    new StudyLine(Resources.S3, 1, ThemeColor.Indigo, PlotType.Line, LineType.StairStep)
                });
            // With no cache seen yet, the first Calculate call treats the previous bar-back count
            // as 0.
            previousCache = null;
        }

        #region Public Properties
        [Browsable(false)]
        public StudyLine ResistanceLine1 { get { return Lines[2]; } }
        [Browsable(false)]
        public StudyLine ResistanceLine2 { get { return Lines[1]; } }
        [Browsable(false)]
        public StudyLine ResistanceLine3 { get { return Lines[0]; } }
        [Browsable(false)]
        public StudyLine PivotLine { get { return Lines[3]; } }
        [Browsable(false)]
        public StudyLine SupportLine1 { get { return Lines[4]; } }
        [Browsable(false)]
        public StudyLine SupportLine2 { get { return Lines[5]; } }
        [Browsable(false)]
        public StudyLine SupportLine3 { get { return Lines[6]; } }
        #endregion

        /// <summary>
        /// In the Settle branch, levels are only calculated once the internal daily cache has
        /// delivered data for the same instrument. Until then all seven lines are cleared and
        /// CurBar is reset to 0.
        /// </summary>
        public override void Calculate(StudyCache cache)
        {
            var param = (PivotParameters)Parameters;

            // This must be read before previousCache is overwritten on the next line, because it
            // is the only record of the previous call's bar-back count. A value of 0 (first call)
            // turns off the change check below.
            int prevActualBarBacks = (previousCache != null) ? previousCache.ActualBarBacks : 0;
            previousCache = cache;

            // Delay depends on bar width, so the parameters get the current width before anything
            // is calculated.
            param.BarWidth = cache.BarWidth;
            if (param.PivotType == PivotType.Settle)
            {
                bool ActualBarBacksChanged = false;

                // The daily cache is created the first time Settle is used, and created again
                // after a switch away from Settle has disposed of it.
                if (FirstTSC == null)
                    CreateInternalTSC(cache, BarWidthVal.DailyBarWidth);

                if (cache.DataRulesChanged)
                {
                    FirstTSC.TSCDataRules = cache.DataRules;
                    // At this point previousCache is the same object as cache. These lines
                    // therefore clear the flag on the current cache, and on its master, once the
                    // new rules have been passed on.
                    previousCache.DataRulesChanged = false;
                    if (previousCache.MasterCache != null)
                        previousCache.MasterCache.DataRulesChanged = false;
                }

                // A change only counts when both the old and the new count are positive. For
                // example, 200 then 350 is a change, but 0 then 350 is not.
                if (cache.EnableTSE && prevActualBarBacks > 0)
                {
                    ActualBarBacksChanged = (cache.ActualBarBacks > 0 && cache.ActualBarBacks != prevActualBarBacks);
                }
                if (cache.BarWindowChanged || (cache.EnableTSE && ActualBarBacksChanged))
                {
                    // Only a bar-back change leads to this call; a plain bar-window change just
                    // resets the window.
                    if (cache.EnableTSE && ActualBarBacksChanged)
                        RequetTSSExtraSymbolOnPropertyChanged(cache, cache.Instrument.Symbol, FirstTSC.BarWidth);

                    // SetBarWindow turns the chart's bar counts into day counts for the daily
                    // cache. The change flags are then cleared in the same way as the data rules
                    // flags above.
                    SetBarWindow(FirstTSC, cache);
                    previousCache.BarWindowChanged = false;
                    if (previousCache.MasterCache != null)
                        previousCache.MasterCache.BarWindowChanged = false;
                }

                // This is a reference comparison. When the chart's instrument changes, the old one
                // is unwatched and its per-symbol cache is removed before the new one is watched.
                if (FirstInst != cache.Instrument)
                {
                    if (FirstInst != null)
                    {
                        FirstTSC.EndWatching(FirstInst);
                        RemoveDbCache(FirstInst.Symbol);
                    }
                    if (cache.Instrument != null)
                    {
                        FirstTSC.StartWatching(new[] { cache.Instrument }, Descriptors);
                        if (cache.EnableTSE)
                        {
                            // With EnableTSE the symbol also gets the per-symbol cache that
                            // CalculateSettlePivots reads. RequetTSSExtraSymbolOnPropertyChanged
                            // is called with the daily cache's bar width.
                            InitialAddDBCacheExtraSymbol(cache.Instrument.Symbol);
                            RequetTSSExtraSymbolOnPropertyChanged(cache, cache.Instrument.Symbol, FirstTSC.BarWidth);
                        }
                    }
                }

                // This needs an update from the daily cache for this same instrument and DataReady
                // for its symbol. Otherwise the lines are blanked instead of keeping values from
                // an earlier instrument or from missing data.
                if (FirstInstUpdate != null && FirstInstUpdate.Instrument == cache.Instrument && (DataReady(FirstInstUpdate.Instrument.Symbol)))
                {
                    CalculateSettlePivots(cache);
                    cache.CurBar = FirstInstUpdate.CurBar;
                }
                else
                {
                    ResistanceLine1.DataArray = null;
                    ResistanceLine2.DataArray = null;
                    PivotLine.DataArray = null;
                    SupportLine1.DataArray = null;
                    SupportLine2.DataArray = null;
                    ResistanceLine3.DataArray = null;
                    SupportLine3.DataArray = null;
                    cache.CurBar = 0;
                }

                // Stored so the next call can tell whether the instrument has changed.
                FirstInst = cache.Instrument;
            }
            else
            {
                // Leaving Settle mode stops the daily watch and drops the internal cache; the
                // cache is recreated if Settle is chosen again.
                if (FirstTSC != null)
                {
                    if (cache.Instrument != null)
                        FirstTSC.EndWatching(cache.Instrument);
                    FirstTSC.Dispose();
                    FirstTSC = null;
                }

                CalculatePivotPoints(cache, param.PivotType);
            }
        }

        /// <summary>
        /// Each bar time is turned into a day number by PivotDay. A change in that number starts a
        /// new period, whose levels come from the high, low and last gathered during the period
        /// before it.
        /// </summary>
        public void CalculatePivotPoints(StudyCache cache, PivotType method)
        {
            var highSeries = cache.HighSeries;
            var lowSeries = cache.LowSeries;
            var closeSeries = cache.CloseSeries;
            var timeSeries = cache.TimeSeries;
            var oca = cache.Instrument?.InstData.OpenCloseTimes;

            // Any missing series, or an instrument with no open/close times, blanks all seven
            // lines.
            if (highSeries == null || lowSeries == null || closeSeries == null || timeSeries == null || oca == null)
            {
                ResistanceLine1.DataArray = null;
                ResistanceLine2.DataArray = null;
                PivotLine.DataArray = null;
                SupportLine1.DataArray = null;
                SupportLine2.DataArray = null;
                ResistanceLine3.DataArray = null;
                SupportLine3.DataArray = null;
                return;
            }

            int currDay;
            int prevDay = 0;
            double currHigh = double.NaN;
            double currLow = double.NaN;
            double currClose = double.NaN;
            double r1 = double.NaN;
            double r2 = double.NaN;
            double r3 = double.NaN;
            double pivot = double.NaN;
            double s1 = double.NaN;
            double s2 = double.NaN;
            double s3 = double.NaN;
            int pivotDayCount = 0;
            // Bars beyond the shortest of the four series are not processed, so every output list
            // has this length.
            int count = Math.Min(MathEx.Min(highSeries.Count, lowSeries.Count, closeSeries.Count), timeSeries.Count);
            // This many leading bars are output as NaN whatever their computed levels; see
            // PivotParameters.Delay.
            int delay = Delay;

            // Periodic pivot calculations
            List<double> res1 = new List<double>(count);
            List<double> res2 = new List<double>(count);
            List<double> res3 = new List<double>(count);
            List<double> pivotList = new List<double>(count);
            List<double> sup1 = new List<double>(count);
            List<double> sup2 = new List<double>(count);
            List<double> sup3 = new List<double>(count);

            for (int ii = 0; ii < count; ii++)
            {
                double high = highSeries[ii];           // High for time ii
                double low = lowSeries[ii];             // Low for time ii
                double close = closeSeries[ii];         // Last for time ii
                DateTime time = timeSeries[ii];         // Time ii

                // Under NoSunday, Sunday bars never start a period. They fall through to the
                // update branch and are folded into the running period. Because prevDay then
                // becomes -1, the next non-Sunday bar always starts a new period.
                currDay = PivotDay(time, method, oca);

                if (currDay != prevDay && currDay != NoSundayPivot)
                {
                    // New Period
                    pivotDayCount++;
                    // The first period is counted but its values are never gathered, since the
                    // chart can start part way through it. Period 2 therefore gives NaN levels,
                    // and the first real levels appear when period 3 starts, built from period 2's
                    // data.
                    if (pivotDayCount > 1 && !double.IsNaN(currHigh) && !double.IsNaN(currLow) && !double.IsNaN(currClose))
                    {
                        // We have a valid period to calc pivots
                        pivot = (currHigh + currLow + currClose) / 3;
                        // Worked example with a prior high of 110, low of 90 and last of 100:
                        // pivot 100, R1 110, S1 90, R2 120, S2 80, R3 130, S3 70.
                        r1 = (2.0 * pivot) - currLow;
                        s1 = (2.0 * pivot) - currHigh;
                        r2 = pivot + (r1 - s1);
                        s2 = pivot - (r1 - s1);
                        r3 = currHigh + 2.0 * (pivot - currLow);
                        s3 = currLow - (2.0 * (currHigh - pivot));
                    }
                    else
                        r2 = r1 = pivot = s1 = s2 = r3 = s3 = double.NaN;

                    // The bar that opens a period seeds its high, low and last. A NaN seed stays
                    // NaN until a later valid bar replaces it in the update branch.
                    if (pivotDayCount > 1)
                    {
                        currHigh = high;
                        currLow = low;
                        currClose = close;
                    }
                }
                else if (pivotDayCount > 1)
                {
                    // Update day values;
                    if (!double.IsNaN(high) && (double.IsNaN(currHigh) || high > currHigh))
                    {
                        currHigh = high;
                    }
                    if (!double.IsNaN(low) && (double.IsNaN(currLow) || low < currLow))
                    {
                        currLow = low;
                    }
                    // The period's last is the most recent non-NaN close, overwritten bar by bar.
                    if (!double.IsNaN(close))
                    {
                        currClose = close;
                    }
                }

                // Levels computed at a period start stay in r1 to s3 and are repeated on every bar
                // of that period, which gives the stair-step shape.
                prevDay = currDay;
                // The delay is used up on the first bars processed, whether or not those bars hold
                // valid data.
                if (delay > 0)
                {
                    res1.Add(double.NaN);
                    res2.Add(double.NaN);
                    res3.Add(double.NaN);
                    pivotList.Add(double.NaN);
                    sup1.Add(double.NaN);
                    sup2.Add(double.NaN);
                    sup3.Add(double.NaN);
                    delay--;
                }
                else
                {
                    res1.Add(r1);
                    res2.Add(r2);
                    res3.Add(r3);
                    pivotList.Add(pivot);
                    sup1.Add(s1);
                    sup2.Add(s2);
                    sup3.Add(s3);
                }
            }

            // The lists are assigned only after the loop, so each line receives its full series of
            // count values in one step.
            ResistanceLine1.DataArray = res1;
            ResistanceLine2.DataArray = res2;
            PivotLine.DataArray = pivotList;
            SupportLine1.DataArray = sup1;
            SupportLine2.DataArray = sup2;
            ResistanceLine3.DataArray = res3;
            SupportLine3.DataArray = sup3;
        }

        /// <summary>
        /// Calculate the pivot for fixed settle time close
        /// </summary>
        public void CalculateSettlePivots(StudyCache cache)
        {
            // With EnableTSE the daily series come from the per-symbol study cache. Otherwise they
            // come from the latest update of the internal daily cache, with times looked up by
            // symbol.
            var cacheDb = cache.EnableTSE ? GetStudyCacheBySymbol(cache.Instrument.Symbol) : null;
            var dailyHighSeries = cache.EnableTSE ? cacheDb.HighSeries : FirstInstUpdate.HighSeries;
            var dailyLowSeries = cache.EnableTSE ? cacheDb.LowSeries : FirstInstUpdate.LowSeries;
            var dailyCloseSeries = cache.EnableTSE ? cacheDb.CloseSeries : FirstInstUpdate.CloseSeries;
            var dailyTimeSeries = cache.EnableTSE ? cacheDb.TimeSeries : GetTimeArrayBySymbol(cache.Instrument.Symbol);
            var timeSeries = cache.TimeSeries;

            if (dailyHighSeries == null || dailyLowSeries == null || dailyCloseSeries == null || dailyTimeSeries == null || timeSeries == null)
            {
                ResistanceLine1.DataArray = null;
                ResistanceLine2.DataArray = null;
                PivotLine.DataArray = null;
                SupportLine1.DataArray = null;
                SupportLine2.DataArray = null;
                ResistanceLine3.DataArray = null;
                SupportLine3.DataArray = null;
                return;
            }

            DateTime prevDay = DateTime.MinValue;
            double prevHigh = double.NaN;
            double prevLow = double.NaN;
            double prevClose = double.NaN;
            double r1 = double.NaN;
            double r2 = double.NaN;
            double r3 = double.NaN;
            double pivot = double.NaN;
            double s1 = double.NaN;
            double s2 = double.NaN;
            double s3 = double.NaN;

            // Output length follows the chart's time series alone; the daily series are only
            // searched, never used to set the length.
            int count = timeSeries.Count;
            int delay = Delay;

            // Periodic pivot calculations
            List<double> res1 = new List<double>(count);
            List<double> res2 = new List<double>(count);
            List<double> res3 = new List<double>(count);
            List<double> pivotList = new List<double>(count);
            List<double> sup1 = new List<double>(count);
            List<double> sup2 = new List<double>(count);
            List<double> sup3 = new List<double>(count);

            // j only moves forward, so the search for each new chart date starts at the last
            // matched daily bar instead of at index 0.
            int j = 0, dailyCount = dailyTimeSeries.Count;
            for (int k = 0; k < count; k++)
            {
                DateTime currDay = timeSeries[k];
                // Intraday chart times are converted to display time before the date is taken;
                // times on daily bars are used as stored.
                if (!cache.BarWidth.isDaily)
                {
                    currDay = AspenTimeZoneInfo.ConvertFromUTCToDisplay(currDay);
                }
                currDay = currDay.Date;

                // Levels are recomputed only when the calendar date changes, so every bar of one
                // date shows the same levels.
                if (currDay != prevDay)
                {
                    // Find current time
                    double currHigh = double.NaN;
                    double currLow = double.NaN;
                    double currClose = double.NaN;
                    // Daily bars dated before the current date overwrite prevHigh, prevLow and
                    // prevClose in turn, so the last one before the date wins. An exact match
                    // supplies the current date's own values for use on the next date. A later
                    // daily date ends the search and leaves those values NaN.
                    for (int i = j; i < dailyCount; i++)
                    {
                        DateTime dailyTime = dailyTimeSeries[i].Date;
                        if (currDay == dailyTime)
                        {
                            // The value lists may be shorter than the daily time list; a missing
                            // entry becomes NaN.
                            currHigh = dailyHighSeries.Count > i ? dailyHighSeries[i] : double.NaN;
                            currLow = dailyLowSeries.Count > i ? dailyLowSeries[i] : double.NaN;
                            currClose = dailyCloseSeries.Count > i ? dailyCloseSeries[i] : double.NaN;
                            // The search resumes at the match, not after it, so the next date's
                            // scan passes over this bar again and takes it as that date's prior
                            // day.
                            j = i;
                            break;
                        }
                        else if (currDay < dailyTime)
                        {
                            currHigh = double.NaN;
                            currLow = double.NaN;
                            currClose = double.NaN;
                            break;
                        }
                        else if (currDay > dailyTime)
                        {
                            if (dailyHighSeries.Count > i)
                            {
                                prevHigh = dailyHighSeries[i];
                            }
                            if (dailyLowSeries.Count > i)
                            {
                                prevLow = dailyLowSeries[i];
                            }
                            if (dailyCloseSeries.Count > i)
                            {
                                prevClose = dailyCloseSeries[i];
                            }
                        }
                    }

                    // Same formulas as in CalculatePivotPoints. Any NaN input makes all seven
                    // levels NaN.
                    if (!double.IsNaN(prevHigh) && !double.IsNaN(prevLow) && !double.IsNaN(prevClose))
                    {
                        // We have a valid period to calc pivots
                        pivot = (prevHigh + prevLow + prevClose) / 3;
                        r1 = (2.0 * pivot) - prevLow;
                        s1 = (2.0 * pivot) - prevHigh;
                        r2 = pivot + (r1 - s1);
                        s2 = pivot - (r1 - s1);
                        r3 = prevHigh + 2.0 * (pivot - prevLow);
                        s3 = prevLow - (2.0 * (prevHigh - pivot));
                    }
                    else
                        r2 = r1 = pivot = s1 = s2 = r3 = s3 = double.NaN;

                    // The current date's daily values become the prior values for the next date.
                    // If no match was found they are NaN, but the next scan can still fill them
                    // from daily bars dated before that next date.
                    prevHigh = currHigh;
                    prevLow = currLow;
                    prevClose = currClose;
                }

                prevDay = currDay;
                if (delay > 0)
                {
                    res1.Add(double.NaN);
                    res2.Add(double.NaN);
                    res3.Add(double.NaN);
                    pivotList.Add(double.NaN);
                    sup1.Add(double.NaN);
                    sup2.Add(double.NaN);
                    sup3.Add(double.NaN);
                    delay--;
                }
                else
                {
                    res1.Add(r1);
                    res2.Add(r2);
                    res3.Add(r3);
                    pivotList.Add(pivot);
                    sup1.Add(s1);
                    sup2.Add(s2);
                    sup3.Add(s3);
                }
            }

            ResistanceLine1.DataArray = res1;
            ResistanceLine2.DataArray = res2;
            PivotLine.DataArray = pivotList;
            SupportLine1.DataArray = sup1;
            SupportLine2.DataArray = sup2;
            ResistanceLine3.DataArray = res3;
            SupportLine3.DataArray = sup3;
        }

        /// <summary>
        /// Returns the day of year of the bar time after shifting it to the clock that defines a
        /// day for the chosen method. Callers start a new period whenever this number changes. Any
        /// method without a case uses the time unchanged.
        /// </summary>
        public int PivotDay(DateTime time, PivotType method, List<OpenCloseTime> oca)
        {
            switch (method)
            {
                case PivotType.Exchange:
                    // Only the first open/close entry's time zone is used.
                    time = AspenTimeZoneInfo.ConvertFromUTC(oca[0].TZInfo, time);
                    break;
                case PivotType.Midnight:
                    time = AspenTimeZoneInfo.ConvertFromUTC(AspenTimeZoneInfo.GetAspenTimeZone(AspenTimeZoneInfo.AspenTZ.America__Chicago), time);
                    break;
                case PivotType.TradeDay:
                    time = AspenTimeZoneInfo.ConvertFromUTC(oca[0].TZInfo, time);

                    // The earliest OpenTimeMSM across all entries is subtracted as minutes, so
                    // bars before that open count toward the previous day. For example, with 1020
                    // a bar at 16:00 Monday becomes 23:00 Sunday, while one at 18:00 Monday
                    // becomes 01:00 Monday.
                    int OpenTimeMSM = oca[0].OpenTimeMSM;
                    for (int i = 0; i < oca.Count; i++)
                    {
                        if (oca[i].OpenTimeMSM < OpenTimeMSM) OpenTimeMSM = oca[i].OpenTimeMSM;
                    }

                    time = time.AddMinutes(-OpenTimeMSM);
                    break;
                case PivotType.NoSunday:
                    time = AspenTimeZoneInfo.ConvertFromUTC(oca[0].TZInfo, time);
                    // Sunday is judged in the exchange time zone, after conversion.
                    if (time.DayOfWeek == DayOfWeek.Sunday) return NoSundayPivot;
                    break;
                case PivotType.Settle:
                    time = AspenTimeZoneInfo.ConvertFromUTCToDisplay(time);  //time is in display time zone
                    break;
            }
            return time.DayOfYear;
        }

        /// <summary>
        /// Daily data for the watched symbol has arrived. Once it is ready, the last chart cache is
        /// notified through OnCacheInsideStudyChg.
        /// </summary>
        protected override void OnDataChanged(object sender, DataEventArgs dataEventArgs)
        {
            if (FirstInst != null && DataReady(FirstInst.Symbol))
                previousCache.OnCacheInsideStudyChg(this);
        }

        /// <summary>
        /// Turns the chart's bar window, given in bars, into days for the daily cache, measured
        /// from the chart's reference bar. With no bar window, nothing is set on tsc.
        /// </summary>
        protected override void SetBarWindow(TimeSeriesCache tsc, StudyCache cache)
        {
            BarWindowState bw = cache.BarWindow;
            if (bw == null)
                return;

            DateTime refTime = bw.RefBarTime;
            // With EnableTSE, the actual bar-back count replaces the window's own count.
            int barsBack = !cache.EnableTSE ? bw.BarsBack : cache.ActualBarBacks;
            int barsForward = bw.BarsForward;
            int refBar = cache.RefBar;

            // convert back and forward from bars to days
            IList<DateTime> timeSeries = cache.TimeSeries;
            // Conversion needs refBar to lie strictly inside the series. With refBar 0 or a
            // missing series, the bar counts go to tsc.SetBarWindow unchanged.
            if (timeSeries != null && timeSeries.Count > 0 && refBar > 0 && refBar < timeSeries.Count)
            {
                DateTime refDate = timeSeries[refBar];
                // Example: refBar 100 and barsBack 50, with those bars 3.5 days apart, give
                // barsBack 3, because TimeSpan.Days truncates. A start before bar 0 is clamped to
                // the first bar.
                int bar = refBar - barsBack;
                if (bar >= 0 && bar < timeSeries.Count)
                    barsBack = (refDate - timeSeries[bar]).Days;
                else if (bar < 0)
                    barsBack = (refDate - timeSeries[0]).Days;
                // The forward side is measured the same way and clamped to the last bar.
                bar = refBar + barsForward;
                if (bar >= 0 && bar < timeSeries.Count)
                    barsForward = (timeSeries[bar] - refDate).Days;
                else if (bar >= timeSeries.Count)
                    barsForward = (timeSeries[timeSeries.Count - 1] - refDate).Days;
            }

            tsc.SetBarWindow(refTime, barsBack, barsForward);
        }

        /// <summary>
        /// Stops watching the instrument of the last cache before releasing the internal cache.
        /// </summary>
        public override void Dispose()
        {
            if (FirstTSC != null)
            {
                if (previousCache != null && previousCache.Instrument != null)
                    FirstTSC.EndWatching(previousCache.Instrument);
                FirstTSC.Dispose();
                FirstTSC = null;
            }
        }
    }

    [DataContract]
    public class PivotParameters : StudyMultipleTSCParameters
    {
        /// <summary>
        /// This field is not serialized, and DataContract deserialization does not run field
        /// initializers, so it can be null; the Delay getter puts daily back in that case.
        /// </summary>
        private BarWidthVal barWidth = BarWidthVal.DailyBarWidth;
        private PivotType pivotType;

        [DataMember]
        public PivotType PivotType { get { return pivotType; } set { pivotType = value; } }

        /// <summary>
        /// Intraday bars on a non-Settle type wait two days of bars plus one, computed as
        /// 2*1440/width+1 with integer division. Five-minute bars give 577 and 60-minute bars give
        /// 49. Settle, or widths that are not intraday, give 2.
        /// </summary>
        public override int Delay
        {
            get
            {
                if (barWidth == null)
                    barWidth = BarWidthVal.DailyBarWidth;
                // Make a couple of bars to fill up the TSC
                return (pivotType != PivotType.Settle && barWidth.IsIntraDay) ? (2 * 1440 / barWidth.BarWidth + 1) : 2;
            }
        }

        /// <summary>
        /// Write-only and not serialized; Calculate sets it from the chart on every run, and null
        /// is ignored.
        /// </summary>
        [IgnoreDataMember]
        public BarWidthVal BarWidth { set { if (value != null) barWidth = value; } }

        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
