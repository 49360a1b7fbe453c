using System;
using SelreVel.Core.API.TimeServices;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// A trading session: its open and close in minutes after midnight, in the Aspen time zone it is given in.
    /// A close at or before the open means the session runs past midnight.
    /// </summary>
    public class OpenCloseTime
    {
        /// <summary>
        /// Open equals close, so IsEmpty is true, Duration is 0 and Contains is always false.
        /// </summary>
        public static readonly OpenCloseTime Empty = new OpenCloseTime(0, 0, 0);

        private readonly int open;
        private readonly int close;
        private readonly int timeZone;

        public OpenCloseTime(int open, int close, int timeZone)
        {
            this.open = open;
            this.close = close;
            this.timeZone = timeZone;
        }

        public bool IsEmpty
        {
            // Any session whose open equals close is empty, never a 24-hour one.
            get { return open == close; }
        }

        /// <summary>The open, minutes after midnight.</summary>
        public int Open
        {
            get { return open; }
        }

        /// <summary>The close, minutes after midnight.</summary>
        public int Close
        {
            get { return close; }
        }

        public int OpenTimeMSM
        {
            get { return open; }
        }

        public int CloseTimeMSM
        {
            get { return close; }
        }

        /// <summary>The Aspen time zone number.</summary>
        public int TimeZone
        {
            get { return timeZone; }
        }

        public int TZ
        {
            get { return timeZone; }
        }

        public AspenTimeZoneInfo TZInfo
        {
            get { return AspenTimeZoneInfo.GetAspenTimeZone(timeZone); }
        }

        /// <summary>True when the session runs past midnight.</summary>
        public bool SpansMidnight
        {
            get { return close <= open; }
        }

        /// <summary>The length of the session in minutes.</summary>
        public int Duration
        {
            // A session from 1020 to 120 spans midnight: 120 + 1440 - 1020 = 540 minutes.
            get { return IsEmpty ? 0 : SpansMidnight ? close + 1440 - open : close - open; }
        }

        /// <summary>True when the minute of the day (in the session's time zone) lies in the session.</summary>
        public bool Contains(int minuteOfDay)
        {
            if (IsEmpty)
                return false;
            if (SpansMidnight)
                return minuteOfDay >= open || minuteOfDay < close;
            return minuteOfDay >= open && minuteOfDay < close;
        }

        public override bool Equals(object obj)
        {
            OpenCloseTime other = obj as OpenCloseTime;
            return other != null && other.open == open && other.close == close && other.timeZone == timeZone;
        }

        public override int GetHashCode()
        {
            // Equal sessions always give equal hashes. The shifted fields can still collide, which
            // Equals settles.
            return (open << 16) ^ (close << 4) ^ timeZone;
        }

        public override string ToString()
        {
            // 570 minutes shows as 09:30.
            return String.Format("{0:00}:{1:00}-{2:00}:{3:00} tz{4}", open / 60, open % 60, close / 60, close % 60, timeZone);
        }
    }
}
