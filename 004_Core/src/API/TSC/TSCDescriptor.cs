/*
 * Defines a fixed set of series descriptors, each built once as a static field and pairing an
 * IdEnum value with a display name. The constructor is private and no shown code calls it outside
 * these fields, so no other instances exist. Equals is not overridden, so descriptors compare by
 * reference. Several descriptors share an Id: LAST and PF_CLOSE both carry 4. Only the reference
 * or Name can tell such descriptors apart.
 */
using System;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// Names one series of a time-series cache (open, high, low, last, volume...). The price-unit charts'
    /// open, high, low and close carry the ids of the plain ones.
    /// </summary>
    public sealed class TSCDescriptor
    {
        /// <summary>
        /// IsVolume depends on this numbering, because it counts every id from BUY_VOLUME (16)
        /// upward as a volume. A price series added here needs an id below 16.
        /// </summary>
        public enum IdEnum
        {
            OPEN = 1, HIGH = 2, LOW = 3, CLOSE = 4, VOLUME = 5, OPEN_INT = 6, DOT_TICK = 7, AVG_TICK = 8,
            PF_DIRECTION = 9, BUY_VOLUME = 16, SELL_VOLUME = 17, ATO_VOLUME = 18
        }

        /// <summary>
        /// These repeat the enum values as int constants, so they can be used where a compile-time
        /// int is required, such as a switch case. Only seven of the ids have a constant here.
        /// </summary>
        public static class StandardIds
        {
            public const int OPEN = (int)IdEnum.OPEN;
            public const int HIGH = (int)IdEnum.HIGH;
            public const int LOW = (int)IdEnum.LOW;
            public const int CLOSE = (int)IdEnum.CLOSE;
            public const int VOLUME = (int)IdEnum.VOLUME;
            public const int OPEN_INT = (int)IdEnum.OPEN_INT;
            public const int PF_DIRECTION = (int)IdEnum.PF_DIRECTION;
        }

        public static readonly TSCDescriptor OPEN = new TSCDescriptor(IdEnum.OPEN, "Open");
        public static readonly TSCDescriptor HIGH = new TSCDescriptor(IdEnum.HIGH, "High");
        public static readonly TSCDescriptor LOW = new TSCDescriptor(IdEnum.LOW, "Low");
        public static readonly TSCDescriptor LAST = new TSCDescriptor(IdEnum.CLOSE, "Last");
        public static readonly TSCDescriptor VOLUME = new TSCDescriptor(IdEnum.VOLUME, "Volume");
        public static readonly TSCDescriptor OPEN_INT = new TSCDescriptor(IdEnum.OPEN_INT, "OpenInt");
        public static readonly TSCDescriptor DOT_TICK = new TSCDescriptor(IdEnum.DOT_TICK, "DotTick");
        public static readonly TSCDescriptor AVG_TICK = new TSCDescriptor(IdEnum.AVG_TICK, "AvgTick");
        public static readonly TSCDescriptor BUY_VOLUME = new TSCDescriptor(IdEnum.BUY_VOLUME, "BuyVolume");
        public static readonly TSCDescriptor SELL_VOLUME = new TSCDescriptor(IdEnum.SELL_VOLUME, "SellVolume");
        public static readonly TSCDescriptor ATO_VOLUME = new TSCDescriptor(IdEnum.ATO_VOLUME, "AtoVolume");
        public static readonly TSCDescriptor PF_DIRECTION = new TSCDescriptor(IdEnum.PF_DIRECTION, "PFDirection");
        public static readonly TSCDescriptor PF_OPEN = new TSCDescriptor(IdEnum.OPEN, "PFOpen");
        public static readonly TSCDescriptor PF_HIGH = new TSCDescriptor(IdEnum.HIGH, "PFHigh");
        public static readonly TSCDescriptor PF_LOW = new TSCDescriptor(IdEnum.LOW, "PFLow");
        public static readonly TSCDescriptor PF_CLOSE = new TSCDescriptor(IdEnum.CLOSE, "PFClose");

        private readonly int id;
        private readonly string name;

        private TSCDescriptor(IdEnum id, string name)
        {
            this.id = (int)id;
            this.name = name;
        }

        public int Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>True for the series that hold volumes rather than prices.</summary>
        public bool IsVolume
        {
            // VOLUME (5) and OPEN_INT (6) match by equality, and BUY_VOLUME (16), SELL_VOLUME (17)
            // and ATO_VOLUME (18) match the >= test. DOT_TICK (7) and AVG_TICK (8) match neither
            // test, so they count as prices, as does PF_DIRECTION (9).
            get { return id == (int)IdEnum.VOLUME || id == (int)IdEnum.OPEN_INT || id >= (int)IdEnum.BUY_VOLUME; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
