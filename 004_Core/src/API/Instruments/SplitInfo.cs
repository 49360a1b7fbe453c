using System;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>A split of an instrument: its date and ratio (new shares for old ones).</summary>
    public class SplitInfo : IComparable
    {
        private readonly DateTime date;
        private readonly int newShares;
        private readonly int oldShares;

        public SplitInfo(DateTime date, int newShares, int oldShares)
        {
            this.date = date;
            this.newShares = newShares;
            this.oldShares = oldShares;
        }

        public DateTime Date { get { return date; } }
        public int NewShares { get { return newShares; } }
        public int OldShares { get { return oldShares; } }

        /// <summary>The factor the prices before the split are divided by.</summary>
        public double Ratio
        {
            get { return oldShares == 0 ? 1 : (double)newShares / oldShares; }
        }

        public int CompareTo(object obj)
        {
            SplitInfo other = obj as SplitInfo;
            return other == null ? 1 : date.CompareTo(other.date);
        }

        public override string ToString()
        {
            return date.ToString("yyyy-MM-dd") + " " + newShares + ":" + oldShares;
        }
    }
}
