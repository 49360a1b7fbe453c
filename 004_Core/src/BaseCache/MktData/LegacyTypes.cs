using System;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Core.BaseCache.MktData
{
    /// <summary>The exchange characters of the ticks that the master table treats apart.</summary>
    internal enum Exch : byte
    {
        NONE = 0,
        BLOOMBERGPE = (byte)'P',
        SUNGARD = (byte)'G'
    }
}

namespace SelreVel.Core.BaseCache.Instruments.Legacy
{
    /// <summary>A stock in the server's master-table layout.</summary>
    internal class LegacyStock : LegacyInstrument
    {
        internal LegacyStock(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyStock(byte[] rawData) : base(rawData) { }
    }

    /// <summary>An index in the server's master-table layout.</summary>
    internal class LegacyIndex : LegacyInstrument
    {
        internal LegacyIndex(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyIndex(byte[] rawData) : base(rawData) { }
    }

    /// <summary>A currency pair in the server's master-table layout.</summary>
    internal class LegacyForex : LegacyInstrument
    {
        internal LegacyForex(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyForex(byte[] rawData) : base(rawData) { }
    }

    /// <summary>A bond in the server's master-table layout.</summary>
    internal class LegacyBond : LegacyInstrument
    {
        internal LegacyBond(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyBond(byte[] rawData) : base(rawData) { }
    }

    /// <summary>A spread in the server's master-table layout.</summary>
    internal class LegacySpread : LegacyInstrument
    {
        internal LegacySpread(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacySpread(byte[] rawData) : base(rawData) { }
    }

    /// <summary>A derivative (future or option): settles, and keeps its open interest.</summary>
    internal abstract class LegacyDerivative : LegacyInstrument
    {
        protected LegacyDerivative(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        protected LegacyDerivative(byte[] rawData) : base(rawData) { }
    }

    internal class LegacyFuture : LegacyDerivative
    {
        internal LegacyFuture(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyFuture(byte[] rawData) : base(rawData) { }
    }

    internal class LegacyOption : LegacyDerivative
    {
        internal LegacyOption(byte[] msg, int offset, int length) : base(msg, offset, length) { }
        internal LegacyOption(byte[] rawData) : base(rawData) { }
    }

    /// <summary>
    /// The data of an instrument that the flex feed keeps whole (its prices, sizes and volumes already in their
    /// final units, which the legacy ones are not).
    /// </summary>
    internal class FlexMTab : LegacyInstrument
    {
        internal FlexMTab(byte[] rawData) : base(rawData) { }

        internal bool isDerivative()
        {
            return InstType == InstrumentType.FUTURE || InstType == InstrumentType.OPTION;
        }
    }
}
