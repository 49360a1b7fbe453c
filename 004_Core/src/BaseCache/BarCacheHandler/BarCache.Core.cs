using System;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TSC;
using static SelreVel.Core.BaseCache.Instruments.BaseInst;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    /// <summary>
    /// The half of the bar cache that the core's caches use: made for a core (the Mac cache needs nothing of
    /// it), and told when an event about it waits in a queue.
    /// </summary>
    internal partial class BarCache
    {
        private volatile bool inQueue;

        internal BarCache(CoreMain coreMain, BarWidthVal barWidthVal) : this(barWidthVal)
        {
        }

        /// <summary>True while an event about this cache waits in a watcher's queue.</summary>
        public bool InQueue
        {
            get { return inQueue; }
            set { inQueue = value; }
        }

        /// <summary>The bars from the start time to the end time (both included), oldest first.</summary>
        internal System.Collections.Generic.List<SelreVel.Core.API.BarCaches.BaseBar> GetBars(DateTime startTime, DateTime endTime)
        {
            System.Collections.Generic.List<SelreVel.Core.API.BarCaches.BaseBar> bars = new System.Collections.Generic.List<SelreVel.Core.API.BarCaches.BaseBar>();
            for (int i = Math.Max(0, IndexClosestToDate(startTime)); i >= 0 && i < Count; i++)
            {
                SelreVel.Core.API.BarCaches.BaseBar bar = this[i];
                if (bar.Time > endTime)
                    break;
                if (bar.Time >= startTime)
                    bars.Add(bar);
            }
            return bars;
        }

        internal static BarWidthVal BarWidthValOf(PrimitiveBarWidth pbw)
        {
            return PrimitiveBarWidthToBarWidthVal(pbw);
        }
    }
}
