using System;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// The kind of an instrument, with the number the server gives it.
    /// </summary>
    public sealed class InstrumentType
    {
        public static readonly InstrumentType UNKNOWN = new InstrumentType(0, "Unknown");
        public static readonly InstrumentType STOCK = new InstrumentType(1, "Stock");
        public static readonly InstrumentType FUTURE = new InstrumentType(2, "Future");
        public static readonly InstrumentType OPTION = new InstrumentType(3, "Option");
        public static readonly InstrumentType IX = new InstrumentType(4, "Index");
        public static readonly InstrumentType FX = new InstrumentType(5, "Forex");
        public static readonly InstrumentType SPREAD = new InstrumentType(6, "Spread");
        public static readonly InstrumentType BOND = new InstrumentType(8, "Bond");

        private static readonly InstrumentType[] all = { UNKNOWN, STOCK, FUTURE, OPTION, IX, FX, SPREAD, UNKNOWN, BOND };

        private readonly int type;
        private readonly string name;

        private InstrumentType(int type, string name)
        {
            this.type = type;
            this.name = name;
        }

        /// <summary>The server's number of the type.</summary>
        public int Type
        {
            get { return type; }
        }

        public static InstrumentType getInstrument(int type)
        {
            return (type >= 0 && type < all.Length) ? all[type] : UNKNOWN;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>Where an instrument stands with the server.</summary>
    public enum InstState
    {
        PENDING, FOUND, WATCHING, NOT_FOUND, STALE_DATA,
        /// <summary>States of instruments the client sets up itself (imports, configurations, tick maximum).</summary>
        TICKMAX, IMPORTSETTING, CONFIGURING,
        /// <summary>The names the quote pages use: found is ready, watched is updated, stale data is dead.</summary>
        STATE_PENDING = PENDING, STATE_READY = FOUND, STATE_UPDATED = WATCHING, STATE_DEAD = STALE_DATA, STATE_NOT_FOUND = NOT_FOUND,
        /// <summary>The names the chart adapter's quotes use: asked is in progress, found has its basic data, watched its full data; empty is no state yet.</summary>
        INST_IN_PROGRESS = PENDING, INST_BASIC_DATA = FOUND, INST_FULL_DATA = WATCHING, INST_UNKNOWN = NOT_FOUND, INST_EMPTY = CONFIGURING + 1
    }

    /// <summary>An order-book side entry of an instrument (price delta, size, time).</summary>
    public class OBidAsk
    {
        private readonly int delta;
        private readonly int size;
        private readonly int tod;

        public OBidAsk(int delta, int size, int tod)
        {
            this.delta = delta;
            this.size = size;
            this.tod = tod;
        }

        public int Delta { get { return delta; } }
        public int Size { get { return size; } }
        public int TOD { get { return tod; } }

        public override string ToString()
        {
            return "OBidAsk[" + delta + ", " + size + ", " + tod + "]";
        }
    }

    /// <summary>A leg of a spread: the instrument it refers to and its share of the spread.</summary>
    public class SpreadLeg
    {
        private readonly int inum;
        private readonly int ratio;
        private readonly int side;
        private readonly int price;
        private readonly int scale;

        public SpreadLeg(int inum, int ratio, int side, int price, int scale)
        {
            this.inum = inum;
            this.ratio = ratio;
            this.side = side;
            this.price = price;
            this.scale = scale;
        }

        public int Inum { get { return inum; } }
        public int Ratio { get { return ratio; } }
        public int Side { get { return side; } }
        public int Price { get { return price; } }
        public int Scale { get { return scale; } }

        public override string ToString()
        {
            return "SpreadLeg[" + inum + " x" + ratio + "]";
        }
    }
}
