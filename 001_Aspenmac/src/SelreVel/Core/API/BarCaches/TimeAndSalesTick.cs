/*
 * Holds one time-and-sales print: a time from BaseBar plus an integer price, a size and an
 * AspenBate. The fields are set only in the constructors, and price adjustment returns a new tick.
 * ToString writes one comma-separated line, using FormatPrice, FormatVolume, FormatBate and
 * FormatBateEx for the fields after the time.
 */
using System;
using System.Globalization;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.BarCaches
{
    /// <summary>
    /// Immutable
    /// </summary>
    public class TimeAndSalesTick : BaseBar
    {

        /// <summary>
        /// Shared placeholder tick with the no-date time, zero price and zero size.
        /// </summary>
        public static TimeAndSalesTick EMPTY_TICK = new TimeAndSalesTick(AspenDate.NO_DATE, 0, 0, AspenBate.LastBate);

        int price;
        int size;
        AspenBate bate;

        public TimeAndSalesTick(DateTime time, int price, int size, AspenBate bate)
            : base(time)
        {
            this.price = price;
            this.size = size;
            this.bate = bate;
        }

        public TimeAndSalesTick(TimeAndSalesTick copy)
            : this(copy.Time, copy.Price, copy.Size, copy.Bate)
        {
        }

        public int Price
        {
            get
            {
                return price;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
        }

        public AspenBate Bate
        {
            get
            {
                return bate;
            }
        }

        /// <summary>
        /// Builds a new tick and leaves this one unchanged; a price of 100 with adjustment -5
        /// yields a tick priced 95 at the same time, size and bate.
        /// </summary>
        internal override BaseBar AddAdjustmentFactory(int adjustment)
        {
            return new TimeAndSalesTick(Time, price + adjustment, size, bate);
        }

        /// <summary>
        /// Ticks are equal only when time, price, size and bate all match. Hashing by time alone
        /// still gives equal ticks equal hashes.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimeAndSalesTick other = obj as TimeAndSalesTick;

            return (other != null)
                && base.Equals(other)
                && (other.price == price)
                && (other.size == size)
                && (other.bate.Equals(bate));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Output order is time, price, size, bate letter and extension; the en-US culture
            // fixes how the time is written.
            return String.Format("{0},{1},{2},{3},{4}",
                Time.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US")), FormatPrice(), FormatVolume(), FormatBate(), FormatBateEx());
        }

        /// <summary>
        /// Formats the price
        /// </summary>
        /// <returns></returns>
        public string FormatPrice()
        {
            return price.ToString();
        }

        public string FormatBate()
        {
            String sBate = null;
            // Any bate code other than the four listed leaves sBate null, so null is returned.
            switch (bate.MyBateCode)
            {
                case AspenBate.BateCode.ASK:
                    sBate = "a";
                    break;
                case AspenBate.BateCode.BID:
                    sBate = "b";
                    break;
                case AspenBate.BateCode.TRADE:
                    sBate = "t";
                    break;
                case AspenBate.BateCode.SETTLE:
                    sBate = "s";
                    break;
            }

            return sBate;
        }

        public string FormatBateEx()
        {
            // The extension is matched by substring of its name; names containing none of the
            // three markers are returned unchanged.
            String sBateEx = bate.MyBateExtension.ToString();

            if (sBateEx.IndexOf("NO_EXTENSION") > -1)
            {
                return "";
            }
            if (sBateEx.IndexOf("BUYSIDE") > -1)
            {
                return "B";
            }
            if (sBateEx.IndexOf("SELLSIDE") > -1)
            {
                return "S";
            }

            return sBateEx;
        }

        /// <summary>
        /// Formats the quantity
        /// </summary>
        /// <returns></returns>
        public string FormatVolume()
        {
            return size.ToString();
        }
    }
}
