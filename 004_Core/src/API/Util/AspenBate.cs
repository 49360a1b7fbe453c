using System;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// The bate of a tick: what it is (trade, bid, ask, settle) and its extension bits, packed by the server
    /// (and the master table) in one 16-bit value: the code in the low three bits, the extension bits above
    /// them (an exchange character may stand above the 16 bits).
    /// </summary>
    public class AspenBate
    {
        private const int CODE_MASK = 0x0007;

        public enum BateCode
        {
            NONE = 0, TRADE = 1, BID = 2, ASK = 3, SETTLE = 4
        }

        [Flags]
        public enum BateExtension
        {
            NONE = 0,
            SELLSIDE = 0x0008,
            UPTICK = 0x0010,
            DNTICK = 0x0020,
            NEW_HIGH = 0x0040,
            NEW_LOW = 0x0080,
            FILTERED = 0x0100,
            BUYSIDE = 0x0200,
            DUPLICATE = 0x0400,
            SPLIT = 0x0800,
            SPLIT_OVERFLOW = 0x1000,
            ROUND_UP = 0x2000,
            /// <summary>A trade of less than a lot (its size is counted in lots, rounded up).</summary>
            ODD_LOT = 0x4000
        }

        /// <summary>Which ticks a time-and-sales study takes: all, or those of one bate.</summary>
        public enum BateFilter
        {
            ALL, TRADE, BID, ASK, SETTLE
        }

        public static AspenBate LastBate
        {
            get { return new AspenBate(BateCode.TRADE, BateExtension.NONE); }
        }

        public static AspenBate TradeBate
        {
            get { return new AspenBate(BateCode.TRADE, BateExtension.NONE); }
        }

        private BateCode bateCode;
        private BateExtension bateExtension;

        public AspenBate(int packedBate)
        {
            this.bateCode = (BateCode)(packedBate & CODE_MASK);
            this.bateExtension = (BateExtension)(packedBate & 0xFFF8);
        }

        public AspenBate(BateCode bateCode, BateExtension bateExtension)
        {
            this.bateCode = bateCode;
            this.bateExtension = bateExtension;
        }

        public BateCode MyBateCode
        {
            get { return bateCode; }
            set { bateCode = value; }
        }

        public BateExtension MyBateExtension
        {
            get { return bateExtension; }
            set { bateExtension = value; }
        }

        /// <summary>The bate is one the filter takes.</summary>
        public bool PassesFilter(BateFilter filter)
        {
            switch (filter)
            {
                case BateFilter.TRADE: return bateCode == BateCode.TRADE;
                case BateFilter.BID: return bateCode == BateCode.BID;
                case BateFilter.ASK: return bateCode == BateCode.ASK;
                case BateFilter.SETTLE: return bateCode == BateCode.SETTLE;
                default: return true;
            }
        }

        public int PackedBate
        {
            get { return (int)bateExtension | (int)bateCode; }
        }

        public bool IsFiltered
        {
            get { return (bateExtension & BateExtension.FILTERED) != 0; }
        }

        /// <summary>The exchange character of a tick, shifted above the 16 bits of the packed bate.</summary>
        public static int shiftCharExchange(char exchange)
        {
            return (exchange & 0xFF) << 16;
        }

        public override bool Equals(object obj)
        {
            AspenBate other = obj as AspenBate;
            return other != null && other.PackedBate == PackedBate;
        }

        public override int GetHashCode()
        {
            return PackedBate;
        }

        public override string ToString()
        {
            return bateCode + (bateExtension == BateExtension.NONE ? "" : "|" + bateExtension);
        }
    }
}
