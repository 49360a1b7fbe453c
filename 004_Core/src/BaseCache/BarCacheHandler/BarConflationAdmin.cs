using System;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    /// <summary>How often the conflated bar updates of the instruments reach their watchers (the client's setting).</summary>
    public static class BarConflationAdmin
    {
        private static int conflateRateInSec = 1;

        /// <summary>Seconds between two conflated updates of a bar; at least one.</summary>
        public static int ConflateRateInSec
        {
            get { return conflateRateInSec; }
            set { conflateRateInSec = Math.Max(1, value); }
        }
    }
}
