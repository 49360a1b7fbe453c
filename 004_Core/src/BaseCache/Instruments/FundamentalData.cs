using System;
using System.Collections.Generic;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// The fundamental data of an instrument (earnings, dividends, ratios...) as the server sends it:
    /// named values of one instrument number.
    /// </summary>
    public abstract class FundamentalData
    {
        public abstract int Inum { get; }

        public abstract string Symbol { get; }

        /// <summary>The value of the named item, or null when the data has none.</summary>
        public abstract object GetValue(string name);
    }
}
