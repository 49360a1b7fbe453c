using System;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.TimeAndSales
{
    /// <summary>
    /// Which ticks the time-and-sales window shows: trades, bids, asks and settlements, each on or off, and the
    /// smallest size shown. All on and no smallest size is "no filter".
    /// </summary>
    public class FilterState
    {
        private readonly bool showTrades;
        private readonly bool showBids;
        private readonly bool showAsks;
        private readonly bool showSettles;
        private readonly long minSize;

        public FilterState() : this(true, true, true, true, 0)
        {
        }

        public FilterState(bool showTrades, bool showBids, bool showAsks, bool showSettles, long minSize)
        {
            this.showTrades = showTrades;
            this.showBids = showBids;
            this.showAsks = showAsks;
            this.showSettles = showSettles;
            this.minSize = Math.Max(0, minSize);
        }

        public bool ShowTrades { get { return showTrades; } }
        public bool ShowBids { get { return showBids; } }
        public bool ShowAsks { get { return showAsks; } }
        public bool ShowSettles { get { return showSettles; } }
        public long MinSize { get { return minSize; } }

        /// <summary>Some ticks are left out (the handler then asks for more ticks to fill the lines).</summary>
        public bool IsFilterOn
        {
            get { return !(showTrades && showBids && showAsks && showSettles) || minSize > 0; }
        }

        /// <summary>A time-and-sales tick the filter lets through; other bars always pass.</summary>
        public bool BarPassesFilter(BaseBar bar)
        {
            TimeAndSalesTick tick = bar as TimeAndSalesTick;
            if (tick == null)
                return true;
            if (tick.Size < minSize)
                return false;
            switch (tick.Bate.MyBateCode)
            {
                case AspenBate.BateCode.TRADE: return showTrades;
                case AspenBate.BateCode.BID: return showBids;
                case AspenBate.BateCode.ASK: return showAsks;
                case AspenBate.BateCode.SETTLE: return showSettles;
                default: return true;
            }
        }

        public override bool Equals(object obj)
        {
            FilterState o = obj as FilterState;
            return o != null && o.showTrades == showTrades && o.showBids == showBids && o.showAsks == showAsks
                && o.showSettles == showSettles && o.minSize == minSize;
        }

        public override int GetHashCode()
        {
            return (showTrades ? 1 : 0) | (showBids ? 2 : 0) | (showAsks ? 4 : 0) | (showSettles ? 8 : 0) | (int)(minSize << 4);
        }

        public override string ToString()
        {
            return "trades " + showTrades + ", bids " + showBids + ", asks " + showAsks + ", settles " + showSettles + ", min size " + minSize;
        }
    }
}
