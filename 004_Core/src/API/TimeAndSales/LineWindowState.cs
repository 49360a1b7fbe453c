using System;

namespace SelreVel.Core.API.TimeAndSales
{
    /// <summary>
    /// What the time-and-sales window shows: the lines before and after a reference time, each line holding the
    /// ticks of one minute up to MaxTicksPerLine. A reference of DateTime.MinValue means "from the opening of the
    /// current session" (the handler sets it), DateTime.MaxValue "the newest ticks, following the live ones".
    /// </summary>
    public class LineWindowState
    {
        public const int DEFAULT_LINES_BACK = 100;
        public const int DEFAULT_LINES_FORWARD = 100;
        public const int DEFAULT_MAX_TICKS_PER_LINE = 1;

        private readonly DateTime refBarTime;
        private readonly int linesBack;
        private readonly int linesForward;
        private readonly int maxTicksPerLine;

        public LineWindowState() : this(DateTime.MinValue, DEFAULT_LINES_BACK, DEFAULT_LINES_FORWARD, DEFAULT_MAX_TICKS_PER_LINE)
        {
        }

        public LineWindowState(DateTime refBarTime, int linesBack, int linesForward, int maxTicksPerLine)
        {
            this.refBarTime = refBarTime;
            this.linesBack = Math.Max(0, linesBack);
            this.linesForward = Math.Max(0, linesForward);
            this.maxTicksPerLine = Math.Max(1, maxTicksPerLine);
        }

        public DateTime RefBarTime
        {
            get { return refBarTime; }
        }

        public int LinesBack
        {
            get { return linesBack; }
        }

        public int LinesForward
        {
            get { return linesForward; }
        }

        public int MaxTicksPerLine
        {
            get { return maxTicksPerLine; }
        }

        /// <summary>The lines the window wants in all.</summary>
        public int LineCount
        {
            get { return linesBack + linesForward; }
        }

        public override bool Equals(object obj)
        {
            LineWindowState o = obj as LineWindowState;
            return o != null && o.refBarTime == refBarTime && o.linesBack == linesBack && o.linesForward == linesForward
                && o.maxTicksPerLine == maxTicksPerLine;
        }

        public override int GetHashCode()
        {
            return refBarTime.GetHashCode() ^ (linesBack << 16) ^ linesForward ^ (maxTicksPerLine << 24);
        }

        public override string ToString()
        {
            return "ref " + refBarTime.ToString("yyyy-MM-dd HH:mm:ss") + ", back " + linesBack + ", forward " + linesForward
                + ", ticks per line " + maxTicksPerLine;
        }
    }
}
