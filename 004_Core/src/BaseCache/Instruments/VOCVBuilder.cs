using System;
using System.Collections.Generic;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TimeServices;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// Builds the valid open/close values (VOCVs) of an instrument: the sessions of each of its trading days as
    /// UTC open and close times, from its session times, holiday table and time zone.
    /// </summary>
    internal class VOCVBuilder
    {
        /// <summary>One session of one trading day, in UTC.</summary>
        internal class VOCV
        {
            private readonly int sessionNumber;
            private readonly DateTime open;
            private readonly DateTime close;

            internal VOCV(int sessionNumber, DateTime open, DateTime close)
            {
                this.sessionNumber = sessionNumber;
                this.open = open;
                this.close = close;
            }

            /// <summary>The number of the session in the instrument's sessions (0 for the first).</summary>
            internal int SessionNumber
            {
                get { return sessionNumber; }
            }

            internal DateTime Open
            {
                get { return open; }
            }

            internal DateTime Close
            {
                get { return close; }
            }

            public override string ToString()
            {
                return "VOCV[" + sessionNumber + ": " + open.ToString("yyyy-MM-dd HH:mm") + " - " + close.ToString("yyyy-MM-dd HH:mm") + "]";
            }
        }

        private readonly TimeKeeper timeKeeper;
        private readonly OpenCloseTime[] sessions;
        private readonly int holidayID;
        private readonly int timeZone;

        internal VOCVBuilder(TimeKeeper timeKeeper, OpenCloseTime[] sessions, int holidayID, int timeZone)
        {
            this.timeKeeper = timeKeeper;
            // Null sessions count as no sessions, so GetVOCVs then returns an empty list.
            this.sessions = sessions ?? new OpenCloseTime[0];
            this.holidayID = holidayID;
            this.timeZone = timeZone;
        }

        /// <summary>True when the (local) date is a weekday that is not a holiday of the instrument.</summary>
        internal bool IsTradingDay(DateTime date)
        {
            // Weekends are never trading days, whatever the holiday table holds.
            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                return false;
            return !HolidayCollection.Instance.isHoliday(holidayID, date);
        }

        /// <summary>The sessions that touch the UTC range, the oldest first.</summary>
        internal List<VOCV> GetVOCVs(DateTime minDate, DateTime maxDate)
        {
            List<VOCV> vocvs = new List<VOCV>();
            // An inverted range gives an empty list.
            if (minDate > maxDate)
                return vocvs;
            // DateTime.MinValue means unbounded and starts 30 days before now; DateTime.MaxValue
            // means up to now. Each end is widened by a day because a day's UTC open and close can
            // fall on a neighbouring date. The check below drops sessions outside the range.
            DateTime first = (minDate == DateTime.MinValue ? timeKeeper.UtcNow.AddDays(-30) : minDate).Date.AddDays(-1);
            DateTime last = (maxDate == DateTime.MaxValue ? timeKeeper.UtcNow : maxDate).Date.AddDays(1);
            for (DateTime day = first; day <= last; day = day.AddDays(1))
            {
                if (!IsTradingDay(day))
                    continue;
                for (int i = 0; i < sessions.Length; i++)
                {
                    OpenCloseTime oc = sessions[i];
                    if (oc == null || oc.IsEmpty)
                        continue;
                    // A session's own time zone wins over the instrument's; 0 means use the
                    // instrument's.
                    AspenTimeZoneInfo tz = AspenTimeZoneInfo.GetAspenTimeZone(oc.TimeZone != 0 ? oc.TimeZone : timeZone);
                    DateTime openLocal = day.AddMinutes(oc.Open);
                    // Open and Close are minutes after local midnight. Example: Open 1320, Close
                    // 120 with SpansMidnight opens at 22:00 and closes at minute 1560, which is
                    // 02:00 the next day.
                    DateTime closeLocal = day.AddMinutes(oc.SpansMidnight ? oc.Close + 1440 : oc.Close);
                    DateTime openUtc = AspenTimeZoneInfo.ConvertToUTC(tz, openLocal);
                    DateTime closeUtc = AspenTimeZoneInfo.ConvertToUTC(tz, closeLocal);
                    // Sessions that only partly overlap the range are kept.
                    if (closeUtc < minDate || openUtc > maxDate)
                        continue;
                    // i is the position in the sessions array, so skipped empty entries do not
                    // renumber later sessions.
                    vocvs.Add(new VOCV(i, openUtc, closeUtc));
                }
            }
            // Per-session time zones can put a later session's open before an earlier one's, so
            // the list is sorted on open time.
            vocvs.Sort((a, b) => a.Open.CompareTo(b.Open));
            return vocvs;
        }
    }
}
