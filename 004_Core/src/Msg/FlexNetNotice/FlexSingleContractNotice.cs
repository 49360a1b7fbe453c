using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.FlexNetNotice
{
    /// <summary>
    /// One update of one instrument in a flex contract-update notice. Its bytes: the length of what follows the
    /// header less one (0), the kind of update (1), the instrument number (2-4, 21 bits), then the update.
    /// </summary>
    internal abstract class FlexSingleContractNotice
    {
        internal enum NOTICE_TYPE : byte
        {
            TRADE = 1, BID = 2, ASK = 3, SETTLE = 4, R_BID = 5, R_ASK = 6, EXTENDED = 7
        }

        internal const int TYPE_OFFSET = 1;
        internal const int INUM_OFFSET = 2;
        internal const int DATA_OFFSET = 5;

        private readonly int inum;
        private readonly NOTICE_TYPE type;

        protected FlexSingleContractNotice(int inum, NOTICE_TYPE type)
        {
            this.inum = inum;
            this.type = type;
        }

        /// <summary>The update of the bytes, by its kind.</summary>
        internal static FlexSingleContractNotice factory(byte[] msg)
        {
            NOTICE_TYPE type = (NOTICE_TYPE)msg[TYPE_OFFSET];
            int inum = (msg[INUM_OFFSET] << 16) | (msg[INUM_OFFSET + 1] << 8) | msg[INUM_OFFSET + 2];
            if (type == NOTICE_TYPE.EXTENDED)
                return new FlexExtendedNotice(msg, inum, type);
            return new FlexPriceNotice(msg, inum, type);
        }

        internal int Inum
        {
            get { return inum; }
        }

        internal NOTICE_TYPE getType()
        {
            return type;
        }

        internal virtual string BigString()
        {
            return "[inum " + inum + ", " + type + "]";
        }

        public override string ToString()
        {
            return BigString();
        }
    }

    /// <summary>
    /// A price update of a flex notice (trade, bid, ask, settle, or a bid or ask without trade): the number of
    /// price nybbles that changed (5) and their value (6-9), the size (10-13), the exchange (14) and the time
    /// (15-18, minutes since 1900); a field of 0 did not change.
    /// </summary>
    internal class FlexPriceNotice : FlexSingleContractNotice
    {
        private const int PRICE_CNT_OFFSET = DATA_OFFSET;
        private const int PRICE_OFFSET = 6;
        private const int VOLUME_OFFSET = 10;
        private const int EXCH_OFFSET = 14;
        private const int TIME_OFFSET = 15;
        internal const int LEN = 19;

        private readonly byte[] data;

        internal FlexPriceNotice(byte[] msg, int inum, NOTICE_TYPE type) : base(inum, type)
        {
            data = new byte[LEN];
            Array.Copy(msg, data, Math.Min(msg.Length, LEN));
        }

        internal FlexPriceNotice(int inum, NOTICE_TYPE type, int priceCnt, int price, int volume, int exch, int time)
            : base(inum, type)
        {
            data = new byte[LEN];
            data[0] = (byte)(LEN - 6);
            data[TYPE_OFFSET] = (byte)type;
            data[INUM_OFFSET] = (byte)(inum >> 16);
            data[INUM_OFFSET + 1] = (byte)(inum >> 8);
            data[INUM_OFFSET + 2] = (byte)inum;
            data[PRICE_CNT_OFFSET] = (byte)priceCnt;
            BytePacker.pack4ByteNum(data, PRICE_OFFSET, price);
            BytePacker.pack4ByteNum(data, VOLUME_OFFSET, volume);
            data[EXCH_OFFSET] = (byte)exch;
            BytePacker.pack4ByteNum(data, TIME_OFFSET, time);
        }

        internal byte[] Data
        {
            get { return data; }
        }

        /// <summary>How many low nybbles of the price the update replaces (8: the whole price).</summary>
        internal int PriceCnt
        {
            get { return data[PRICE_CNT_OFFSET]; }
        }

        internal int Price
        {
            get { return BytePacker.unpack4ByteNum(data, PRICE_OFFSET); }
        }

        internal int Volume
        {
            get { return BytePacker.unpack4ByteNum(data, VOLUME_OFFSET); }
        }

        internal int Exch
        {
            get { return data[EXCH_OFFSET]; }
        }

        /// <summary>The time of the update in minutes since 1900 (0: unchanged).</summary>
        internal int Time
        {
            get { return BytePacker.unpack4ByteNum(data, TIME_OFFSET); }
        }

        internal override string BigString()
        {
            return GetType().Name + base.BigString() + " price " + Price + "/" + PriceCnt + ", vol " + Volume + ", exch " + Exch + ", time " + Time;
        }
    }
}
