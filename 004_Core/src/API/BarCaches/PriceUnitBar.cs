using System;
using SelreVel.Core.API.Price;

namespace SelreVel.Core.API.BarCaches
{
    /// <summary>
    /// A bar of a price-unit chart (point and figure column, Renko brick, Kagi line, line-break line): its top
    /// and bottom in boxes, its direction, and its open and close in feed prices.
    /// </summary>
    public class PriceUnitBar : BaseBar
    {
        private int highBox;
        private int lowBox;
        private DirectionField.Direction dir;
        private int open;
        private int close;

        internal PriceUnitBar(DateTime time, int highBox, int lowBox, DirectionField.Direction dir, int open, int close)
            : base(time)
        {
            this.highBox = highBox;
            this.lowBox = lowBox;
            this.dir = dir;
            this.open = open;
            this.close = close;
        }

        internal int HighBox
        {
            get { return highBox; }
            set { highBox = value; }
        }

        internal int LowBox
        {
            get { return lowBox; }
            set { lowBox = value; }
        }

        /// <summary>The top as a feed price.</summary>
        internal int High(int boxSize)
        {
            return highBox * boxSize;
        }

        /// <summary>The bottom as a feed price.</summary>
        internal int Low(int boxSize)
        {
            return lowBox * boxSize;
        }

        internal DirectionField.Direction Dir
        {
            get { return dir; }
            set { dir = value; }
        }

        internal int Open
        {
            get { return open; }
            set { open = value; }
        }

        internal int Close
        {
            get { return close; }
            set { close = value; }
        }

        /// <summary>A size in price units (box size, reversal) as a feed price of the scale.</summary>
        internal static int ComputeFeedPrice(decimal size, AspenScale scale)
        {
            return (int)(size * scale.Units);
        }

        public override string ToString()
        {
            return base.ToString() + ", HiBox:" + highBox + ", LowBox:" + lowBox + ", Dir:" + dir + ", Open:" + open + ", Close:" + close;
        }
    }
}
