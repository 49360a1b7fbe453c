using System;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// The bate of a tick: what it is (trade, bid, ask, settle) and its extension bits, packed by the server
    /// in one 16-bit value: the code in the low byte, the extension bits in the high byte (an exchange
    /// character may stand above them).
    /// </summary>
    public class AspenBate
    {
        public enum BateCode
        {
            TRADE = 0, BID = 1, ASK = 2, SETTLE = 3
        }

        [Flags]
        public enum BateExtension
        {
            NONE = 0,
            UPTICK = 0x01,
            DNTICK = 0x02,
            BUYSIDE = 0x04,
            SELLSIDE = 0x08,
            SPLIT = 0x10,
            SPLIT_OVERFLOW = 0x20,
            ROUND_UP = 0x40,
            FILTERED = 0x80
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
            this.bateCode = (BateCode)(packedBate & 0xFF);
            this.bateExtension = (BateExtension)((packedBate >> 8) & 0xFF);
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

        public int PackedBate
        {
            get { return ((int)bateExtension << 8) | (int)bateCode; }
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
