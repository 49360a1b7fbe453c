using System;

namespace SelreVel.Core.API.TimeAndSales
{
    public delegate void TimeAndSalesEventHandler(object sender, TimeAndSalesEventArgs e);

    /// <summary>What changed in a time-and-sales window's lines, or where a price searched for was found.</summary>
    public class TimeAndSalesEventArgs : EventArgs
    {
        public enum ChangedVals
        {
            /// <summary>No lines (the instrument was let go).</summary>
            CLEAR,
            /// <summary>All the lines are new.</summary>
            REPLACE,
            /// <summary>A tick went into the newest line.</summary>
            NEW_TICK_ADDED,
            /// <summary>A tick started a new line.</summary>
            NEW_LINE_ADDED,
            /// <summary>The answer of FindPrice: FoundTime (MinValue when not found) and FoundNextTime.</summary>
            PRICE_FOUND,

            // the names the studies use
            Reset = CLEAR,
            AddTicks = REPLACE,
            UpdateTick = NEW_TICK_ADDED,
            AddTick = NEW_LINE_ADDED,
        }

        private readonly ChangedVals changedVal;
        private readonly LineList linesList;
        private readonly int lineIndex;
        private readonly int tickIndex;
        private readonly int refLineIndex;
        private readonly DateTime foundTime;
        private readonly DateTime foundNextTime;

        public TimeAndSalesEventArgs(ChangedVals changedVal, LineList linesList, int lineIndex, int tickIndex, int refLineIndex)
        {
            this.changedVal = changedVal;
            this.linesList = linesList;
            this.lineIndex = lineIndex;
            this.tickIndex = tickIndex;
            this.refLineIndex = refLineIndex;
        }

        public TimeAndSalesEventArgs(DateTime foundTime, DateTime foundNextTime)
        {
            changedVal = ChangedVals.PRICE_FOUND;
            this.foundTime = foundTime;
            this.foundNextTime = foundNextTime;
        }

        public ChangedVals ChangedVal { get { return changedVal; } }
        public LineList LinesList { get { return linesList; } }
        /// <summary>The line of the change (the newest line for an added tick).</summary>
        public int LineIndex { get { return lineIndex; } }
        /// <summary>The tick of the change in its line.</summary>
        public int TickIndex { get { return tickIndex; } }
        public int RefLineIndex { get { return refLineIndex; } }
        public int LineCount { get { return linesList == null ? 0 : linesList.LineCount; } }
        public DateTime FoundTime { get { return foundTime; } }
        public DateTime FoundNextTime { get { return foundNextTime; } }

        public override string ToString()
        {
            if (changedVal == ChangedVals.PRICE_FOUND)
                return "TimeAndSalesEventArgs PRICE_FOUND " + foundTime + " next " + foundNextTime;
            return "TimeAndSalesEventArgs " + changedVal + " lines " + LineCount + " line " + lineIndex + " tick " + tickIndex + " ref " + refLineIndex;
        }
    }
}
