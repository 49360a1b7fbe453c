using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// The window of bars a time series shows: a reference bar time (DateTime.MaxValue: the live end) and how
    /// many bars it wants before and after it.
    /// </summary>
    public class BarWindowState
    {
        private readonly DateTime refBarTime;
        private readonly int barsBack;
        private readonly int barsForward;

        public BarWindowState(DateTime refBarTime, int barsBack, int barsForward)
        {
            this.refBarTime = refBarTime;
            this.barsBack = barsBack;
            this.barsForward = barsForward;
        }

        public DateTime RefBarTime
        {
            get { return refBarTime; }
        }

        public int BarsBack
        {
            get { return barsBack; }
        }

        public int BarsForward
        {
            get { return barsForward; }
        }

        /// <summary>True when the window follows the live end of the data.</summary>
        public bool IsLive
        {
            get { return refBarTime == DateTime.MaxValue; }
        }

        public override bool Equals(object obj)
        {
            BarWindowState other = obj as BarWindowState;
            return other != null && other.refBarTime == refBarTime && other.barsBack == barsBack && other.barsForward == barsForward;
        }

        public override int GetHashCode()
        {
            return refBarTime.GetHashCode() ^ (barsBack << 16) ^ barsForward;
        }

        public override string ToString()
        {
            return "BarWindow[" + (IsLive ? "live" : refBarTime.ToString("yyyy-MM-dd HH:mm")) + ", back " + barsBack + ", fwd " + barsForward + "]";
        }
    }

    /// <summary>
    /// The rules a time series is built by: all data or only the last bars (CacheBar), the sessions it keeps
    /// (or a session of the user's own), whether times of all instruments or only the common ones are
    /// kept (AllTimes), and whether the bars without data are dropped (NoGap) or filled (GapFill).
    /// </summary>
    public class DataRules
    {
        [Flags]
        public enum SessionFlags
        {
            NONE = 0, SESSION1 = 1, SESSION2 = 2, SESSION3 = 4, SESSION4 = 8, ALL = 15
        }

        public DataRules()
        {
            AllData = true;
            IncludedSessions = SessionFlags.ALL;
        }

        public DataRules(DataRules that)
        {
            AllData = that.AllData;
            AllTimes = that.AllTimes;
            NoGap = that.NoGap;
            GapFill = that.GapFill;
            GapSpan = that.GapSpan;
            CacheBar = that.CacheBar;
            IncludedSessions = that.IncludedSessions;
            UserSession = that.UserSession;
        }

        public bool AllData { get; set; }

        /// <summary>Keep the times of all instruments (their union), rather than only the times they share.</summary>
        public bool AllTimes { get; set; }

        /// <summary>Drop the bars without data.</summary>
        public bool NoGap { get; set; }

        public bool GapFill { get; set; }

        public bool GapSpan { get; set; }

        /// <summary>How many bars to keep before the reference bar (0: all).</summary>
        public int CacheBar { get; set; }

        public SessionFlags IncludedSessions { get; set; }

        /// <summary>A session of the user's own that replaces the instruments' sessions (null: none).</summary>
        public OpenCloseTime UserSession { get; set; }

        /// <summary>True when the numbered session (0 for the first) is kept.</summary>
        public bool ContainsSession(int sessionNumber)
        {
            if (UserSession != null)
                return true;
            return ((int)IncludedSessions & (1 << sessionNumber)) != 0;
        }

        public override bool Equals(object obj)
        {
            DataRules other = obj as DataRules;
            return other != null && other.AllData == AllData && other.AllTimes == AllTimes && other.NoGap == NoGap
                && other.GapFill == GapFill && other.GapSpan == GapSpan && other.CacheBar == CacheBar
                && other.IncludedSessions == IncludedSessions && Equals(other.UserSession, UserSession);
        }

        public override int GetHashCode()
        {
            return (int)IncludedSessions ^ (CacheBar << 8) ^ (NoGap ? 1 << 30 : 0) ^ (AllTimes ? 1 << 29 : 0);
        }

        public override string ToString()
        {
            return "DataRules[AllTimes " + AllTimes + ", NoGap " + NoGap + ", CacheBar " + CacheBar + ", Sessions " + IncludedSessions
                + (UserSession != null ? ", User " + UserSession : "") + "]";
        }
    }
}
