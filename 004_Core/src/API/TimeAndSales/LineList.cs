using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;

namespace SelreVel.Core.API.TimeAndSales
{
    /// <summary>
    /// The lines of the time-and-sales window, oldest first: a line holds the ticks of one minute, at most
    /// LineWindow.MaxTicksPerLine of them; the next tick of a full line, or of a later minute, starts a new line.
    /// </summary>
    public class LineList
    {
        /// <summary>Lines kept beyond the window before pruning is worth it.</summary>
        private const int PRUNE_MARGIN = 50;

        private readonly LineWindowState lineWindow;
        private readonly List<List<ScaledTSTick>> lines = new List<List<ScaledTSTick>>();

        public LineList(LineWindowState lineWindow)
        {
            this.lineWindow = lineWindow ?? new LineWindowState();
        }

        public LineWindowState LineWindow
        {
            get { return lineWindow; }
        }

        public int LineCount
        {
            get { return lines.Count; }
        }

        /// <summary>The ticks in the newest line.</summary>
        public int LastLineTickCount
        {
            get { return lines.Count == 0 ? 0 : lines[lines.Count - 1].Count; }
        }

        /// <summary>
        /// The line of the window's reference time: the first line at or after it (the newest line when the
        /// window follows the live ticks, or when all lines are older).
        /// </summary>
        public int RefLineIndex
        {
            get
            {
                if (lines.Count == 0)
                    return 0;
                if (lineWindow.RefBarTime == DateTime.MaxValue)
                    return lines.Count - 1;
                for (int i = 0; i < lines.Count; i++)
                    if (lines[i][0].Time >= lineWindow.RefBarTime)
                        return i;
                return lines.Count - 1;
            }
        }

        /// <summary>The tick at the place, or null past the line's end.</summary>
        public BaseBar GetTick(int lineIndex, int tickIndex)
        {
            if (lineIndex < 0 || lineIndex >= lines.Count)
                return null;
            List<ScaledTSTick> line = lines[lineIndex];
            return tickIndex >= 0 && tickIndex < line.Count ? line[tickIndex] : null;
        }

        /// <summary>
        /// Adds a tick after the others. A live tick older than the newest one is not added (it came back with a
        /// request); answers whether the tick was added.
        /// </summary>
        public bool AddTick(ScaledTSTick tick, bool live)
        {
            if (tick == null)
                return false;
            List<ScaledTSTick> last = lines.Count == 0 ? null : lines[lines.Count - 1];
            if (last != null && live && tick.Time < last[last.Count - 1].Time)
                return false;
            if (last == null || last.Count >= lineWindow.MaxTicksPerLine || Minute(last[0].Time) != Minute(tick.Time))
            {
                last = new List<ScaledTSTick>(lineWindow.MaxTicksPerLine);
                lines.Add(last);
            }
            last.Add(tick);
            return true;
        }

        /// <summary>More lines are kept than the window wants.</summary>
        public bool IsPrunningPossible()
        {
            return lines.Count > lineWindow.LineCount + PRUNE_MARGIN;
        }

        /// <summary>
        /// A list with the lines the window wants: LinesBack before the reference line and LinesForward from it
        /// (the newest LinesBack + LinesForward when the window follows the live ticks).
        /// </summary>
        public static LineList PrunedLineListFactory(LineList list)
        {
            LineList pruned = new LineList(list.lineWindow);
            int refIndex = list.RefLineIndex;
            int first, end;
            if (list.lineWindow.RefBarTime == DateTime.MaxValue)
            {
                end = list.lines.Count;
                first = Math.Max(0, end - Math.Max(1, list.lineWindow.LineCount));
            }
            else
            {
                first = Math.Max(0, refIndex - list.lineWindow.LinesBack);
                end = Math.Min(list.lines.Count, refIndex + Math.Max(1, list.lineWindow.LinesForward));
            }
            for (int i = first; i < end; i++)
                pruned.lines.Add(list.lines[i]);
            return pruned;
        }

        private static long Minute(DateTime time)
        {
            return time.Ticks / TimeSpan.TicksPerMinute;
        }
    }
}
