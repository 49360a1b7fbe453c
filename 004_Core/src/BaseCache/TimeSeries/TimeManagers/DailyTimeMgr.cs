using System;
using System.Collections.Generic;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.BaseCache.TimeSeries.TimeManagers
{
    /// <summary>The days of the week, a bit each (bit 0 Sunday): the days an instrument trades.</summary>
    [Flags]
    internal enum DayOfWeekMap
    {
        NONE = 0, SUNDAY = 1, MONDAY = 2, TUESDAY = 4, WEDNESDAY = 8, THURSDAY = 16, FRIDAY = 32, SATURDAY = 64,
        WEEKDAYS = MONDAY | TUESDAY | WEDNESDAY | THURSDAY | FRIDAY
    }

    /// <summary>
    /// The times of daily, weekly, monthly, quarterly and yearly bars: the first trading day of each bar's
    /// period. A trading day is a day of the week the instruments trade on that is not a holiday (a holiday
    /// of any of them, or with AllTimes of all of them).
    /// </summary>
    internal class DailyTimeMgr : TimeManager
    {
        /// <summary>
        /// Caps each walk at about 200 years of calendar days, so a calendar where no day trades
        /// (say every weekday is a holiday) still ends the loops.
        /// </summary>
        private const int MAX_DAYS_WALKED = 200 * 366;
        private static readonly DateTime FIRST_DATE = new DateTime(1900, 1, 1);

        private readonly int[] holidayIDs;
        private readonly DataRules dataRules;
        private readonly DayOfWeekMap tradingDays;

        internal DailyTimeMgr(BarWindowState barWindowState, BarWidthVal barWidthVal, TimeKeeper timeKeeper, int[] holidayIDs,
            DataRules dataRules, DayOfWeekMap tradingDays)
            : base(barWindowState, barWidthVal, timeKeeper)
        {
            this.holidayIDs = holidayIDs;
            this.dataRules = dataRules;
            // NONE is read as weekdays, since a zero map would make no day a trading day.
            this.tradingDays = tradingDays == DayOfWeekMap.NONE ? DayOfWeekMap.WEEKDAYS : tradingDays;
        }

        internal override bool ResetBarWindowState(BarWindowState barWindowState)
        {
            // Always rebuilds the window and accepts the state.
            this.barWindowState = barWindowState;
            Initialize();
            return true;
        }

        /// <summary>Sets the time of the current bar, so that the reference bar is not before it.</summary>
        internal void PresetCurBarTime(DateTime dateTime)
        {
            CurBarTime = dateTime.Date;
        }

        /// <summary>True when the date is a day of the week the instruments trade on and not a holiday.</summary>
        internal bool IsTradingDay(DateTime date)
        {
            // DayOfWeek numbers Sunday as 0, which matches bit 0 of DayOfWeekMap.
            if (((int)tradingDays & (1 << (int)date.DayOfWeek)) == 0)
                return false;
            if (holidayIDs == null || holidayIDs.Length == 0)
                return true;
            bool allTimes = dataRules != null && dataRules.AllTimes;
            int holidays = 0;
            foreach (int id in holidayIDs)
            {
                if (HolidayCollection.Instance.isHoliday(id, date))
                    holidays++;
            }
            // With AllTimes a day is lost only when every listed calendar marks it a holiday;
            // otherwise one holiday is enough. An ID listed twice counts twice.
            return allTimes ? holidays < holidayIDs.Length : holidays == 0;
        }

        /// <summary>The period a date falls in, as a number that grows with the date.</summary>
        private long PeriodKey(DateTime date, long tradingDayOrdinal)
        {
            int width = Math.Max(1, barWidthVal.BarWidth);
            switch (barWidthVal.WidthType)
            {
                // Weeks count from the Sunday on or before FIRST_DATE; with width 2, weeks 0 and 1
                // are key 0 and weeks 2 and 3 are key 1.
                case BarWidthVal.BarWidthType.WEEKLY:
                    // weeks start on Sunday
                    return (long)Math.Floor((date - FIRST_DATE.AddDays(-(int)FIRST_DATE.DayOfWeek)).TotalDays / 7) / width;
                case BarWidthVal.BarWidthType.MONTHLY:
                    return (date.Year * 12L + date.Month - 1) / width;
                case BarWidthVal.BarWidthType.QUARTERLY:
                    // Quarters begin in January, April, July and October because 12 is a multiple
                    // of 3; width 2 gives half years starting in January and July.
                    return (date.Year * 12L + date.Month - 1) / (3 * width);
                case BarWidthVal.BarWidthType.YEARLY:
                    // Width 5 groups the years whose year / 5 agree, such as years ending 0 to 4.
                    return date.Year / width;
                // Example with width 3: ordinals 0, -1 and -2 share key 0, and -3 to -5 share key
                // -1. Forward, ordinals 1 to 3 are key 1 and ordinal 4 starts key 2.
                default:
                    // N trading days a bar, the ref day ending its bar: ordinals count back (<= 0) and forward (> 0) from it
                    return tradingDayOrdinal <= 0 ? -((-tradingDayOrdinal) / width) : (tradingDayOrdinal + width - 1) / width;
            }
        }

        private void BuildAround(DateTime refDate)
        {
            refDate = refDate.Date;
            if (refDate < FIRST_DATE)
                refDate = FIRST_DATE;
            int barsBack = Math.Max(1, BarsBack);
            int barsForward = Math.Max(0, barWindowState.BarsForward);

            // back: the ref date's period and BarsBack - 1 before it (the first trading day of each)
            List<DateTime> back = new List<DateTime>();
            long lastKey = long.MinValue;
            long ordinal = 0;
            DateTime day = refDate;
            for (int n = 0; n < MAX_DAYS_WALKED && day >= FIRST_DATE; n++, day = day.AddDays(-1))
            {
                if (!IsTradingDay(day))
                    continue;
                // Post-decrement: the first trading day on or before refDate gets ordinal 0, even
                // when refDate itself does not trade.
                long key = PeriodKey(day, ordinal--);
                if (key != lastKey)
                {
                    // A full list stops only when an older period begins, so the oldest kept
                    // period has been walked to its first trading day, unless FIRST_DATE or the
                    // cap ended the walk first.
                    if (back.Count == barsBack)
                        break;
                    back.Add(day);
                    lastKey = key;
                }
                else
                {
                    // Same period: the entry moves back to this earlier day, so it ends as the
                    // period's first trading day.
                    back[back.Count - 1] = day;
                }
            }
            // The walk ran newest first; reversing it gives the ascending order BinarySearch
            // needs.
            back.Reverse();

            // forward: BarsForward periods after the ref date's period
            List<DateTime> forward = new List<DateTime>();
            ordinal = 0;
            // A forward bar starts only at a key different from the ref period's; non-daily widths
            // ignore the ordinal.
            lastKey = back.Count > 0 ? PeriodKey(back[back.Count - 1], 0) : long.MinValue;
            // Under the ordinal scheme the daily ref bar is key 0, which also holds when back is
            // empty.
            if (barWidthVal.WidthType == BarWidthVal.BarWidthType.DAILY)
                lastKey = 0;
            day = refDate.AddDays(1);
            for (int n = 0; n < MAX_DAYS_WALKED && forward.Count < barsForward; n++, day = day.AddDays(1))
            {
                if (!IsTradingDay(day))
                    continue;
                long key = PeriodKey(day, ++ordinal);
                if (key != lastKey)
                {
                    forward.Add(day);
                    lastKey = key;
                }
            }

            timeArray = back;
            timeArray.AddRange(forward);
        }

        protected override int ProcessNewTick(DateTime updateTime)
        {
            DateTime date = updateTime.Date;
            if (timeArray.Count == 0)
                return Int32.MinValue;
            if (date < timeArray[0])
                return Int32.MinValue;
            int indx = timeArray.BinarySearch(date);
            if (indx >= 0)
                return indx;
            indx = ~indx;
            if (indx < timeArray.Count)
                return indx - 1;

            // after the last bar: a new period when the live chart moved into one
            DateTime last = timeArray[timeArray.Count - 1];
            // Daily bars count last as ordinal 1 of its bar. With width 3, the third trading day
            // after it is ordinal 4, key 2, so a new bar starts. Other widths ignore the ordinal.
            long dateOrdinal = barWidthVal.WidthType == BarWidthVal.BarWidthType.DAILY ? TradingDaysAfter(last, date) + 1 : 1;
            // Only a live chart on a trading day in a new period appends a bar; any other later
            // date stays on the last bar.
            if (RefBarTime == DateTime.MaxValue && IsTradingDay(date) && PeriodKey(date, dateOrdinal) != PeriodKey(last, 1))
            {
                timeArray.Add(date);
                CurBarTime = date;
                return timeArray.Count - 1;
            }
            return timeArray.Count - 1;
        }

        /// <summary>
        /// Counts trading days in (from, to], with one IsTradingDay call per calendar day.
        /// </summary>
        private long TradingDaysAfter(DateTime from, DateTime to)
        {
            long count = 0;
            for (DateTime d = from.AddDays(1); d <= to; d = d.AddDays(1))
            {
                if (IsTradingDay(d))
                    count++;
            }
            return count;
        }

        protected override void InitializeCurrentTicks()
        {
            DateTime today = timeKeeper.UtcNow.Date;
            // A preset CurBarTime later than today moves the window to it.
            if (CurBarTime > today)
                today = CurBarTime;
            BuildAround(today);
        }

        protected override void InitializeHistoricalTicks()
        {
            BuildAround(RefBarTime);
        }
    }
}
