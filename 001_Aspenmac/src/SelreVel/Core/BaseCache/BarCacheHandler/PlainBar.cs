/*
 * An open/high/low/close bar with a tick-or-volume count and open interest, all stored as ints,
 * where int.MinValue marks a field never set. AddAdjustmentFactory returns a price-shifted copy.
 */
using System;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;



namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    class PlainBar : BaseBar
    {
        /// <summary>
        /// Number of value fields a PlainBar carries: open, high, low, close, ticks or volume, and
        /// open interest.
        /// </summary>
        internal static int NUM_FIELDS = 6;
        private int open;
        private int high;
        private int low;
        private int close;
        private int ticksOrVol;
        private int openInt;

        /// <summary>
        /// Every value starts at int.MinValue so an unset field can be told apart from a real zero.
        /// </summary>
        internal PlainBar(DateTime time) : base(time)
        {
            this.open = int.MinValue;
            this.high = int.MinValue;
            this.low = int.MinValue;
            this.close = int.MinValue;
            this.ticksOrVol = int.MinValue;
            this.openInt = int.MinValue;
        }

        internal int Open
        {
            get { return open; }
            set { open = value; }
        }

        internal int High
        {
            get { return high; }
            set { high = value; }
        }

        internal int Low
        {
            get { return low; }
            set { low = value; }
        }

        internal int Close
        {
            get { return close; }
            set { close = value; }
        }

        internal int TicksOrVol
        {
            get { return ticksOrVol; }
            set { ticksOrVol = value; }
        }

        internal int OpenInterest
        {
            get { return openInt; }
            set { openInt = value; }
        }

        /// <summary>
        /// Returns a new bar at the same time with the adjustment added to the four price fields,
        /// leaving unset prices at int.MinValue; ticks/volume and open interest are copied
        /// unchanged. E.g. open 1000 with adjustment -25 gives 975.
        /// </summary>
        internal override BaseBar AddAdjustmentFactory(int adjustment)
        {
            return new PlainBar(this.Time)
            {
                open = open == int.MinValue ? open : open + adjustment,
                high = high == int.MinValue ? high : high + adjustment,
                low = low == int.MinValue ? low : low + adjustment,
                close = close == int.MinValue ? close : close + adjustment,
                ticksOrVol = ticksOrVol,
                openInt = openInt
            };
        }

        public override string ToString()
        {
            return "[" + base.ToString() + "], Op=" + open + ", Hi=" + high + ", Lo=" + low + ", Cl=" + close + ", Tk=" + ticksOrVol + ", Oi=" + openInt;
        }
    }
}
