/*
 * Holds one Renko brick in whole feed-price units: its top and bottom levels, its direction, the
 * source bar's open and close, and the source bar's position. RenkoStudy creates these bricks in
 * AddOrUpdatePlainBar, and CompleteOutput turns them into chart series.
 */
using System;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.BarCaches;

namespace SelreVel.Studies
{
    public class PriceUnitBar : BaseBar
    {
        private int highBox;
        private int lowBox;
        private int open;
        private int close;
        /// <summary>
        /// Position of the source plain bar in the cache series. CompleteOutput uses it to copy
        /// that bar's open, high, low, close, volume and value into the brick's output row.
        /// </summary>
        private int index;
        private DirectionField.Direction dir;

        /// <summary>
        /// Copies each field one by one, while Time is passed through the base constructor.
        /// </summary>
        internal PriceUnitBar(PriceUnitBar that)
            : base(that.Time)
        {
            this.highBox = that.highBox;
            this.lowBox = that.lowBox;
            this.dir = that.dir;
            this.open = that.open;
            this.close = that.close;
            this.index = that.index;
        }

        internal PriceUnitBar(DateTime dateTime, int highBox, int lowBox, DirectionField.Direction dir, int open, int close, int index)
            : base(dateTime)
        {
            this.highBox = highBox;
            this.lowBox = lowBox;
            this.dir = dir;
            this.open = open;
            this.close = close;
            this.index = index;
        }

        internal int HighBox
        {
            get
            {
                return highBox;
            }
            set
            {
                highBox = value;
            }
        }

        internal int LowBox
        {
            get
            {
                return lowBox;
            }
            set
            {
                lowBox = value;
            }
        }

        //Convert box to feed price. 
        internal int High(int boxSize)
        {
            // Multiplies the box number by the box size, so highBox 12 with boxSize 5 gives 60.
            return highBox * boxSize;
        }

        //Convert box to feed price
        internal int Low(int boxSize)
        {
            return lowBox * boxSize;
        }

        internal DirectionField.Direction Dir
        {
            get
            {
                return dir;
            }
            set
            {
                dir = value;
            }
        }

        internal int Open
        {
            get
            {
                return open;
            }
            set
            {
                open = value;
            }
        }

        internal int Close
        {
            get
            {
                return close;
            }
            set
            {
                close = value;
            }
        }

        internal int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Index is left out of this text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ", HiBox:" + highBox + ", LowBox:" + lowBox + ", Dir:" + dir + ", Open:" + open + ", Close:" + close;
        }

        /// <summary>
        /// Scales a decimal price to whole units and truncates toward zero, so 2.567 with Units 100
        /// gives 256. A result outside the int range throws OverflowException.
        /// </summary>
        internal static int ComputeFeedPrice(decimal boxSize, AspenScale scale)
        {
            return (int)(boxSize * scale.Units);
        }
    }
}
