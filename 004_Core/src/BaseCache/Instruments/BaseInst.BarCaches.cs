using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// The bar-cache half of an instrument: its caches of ticks and bars, the requests of bars made by the
    /// caches that watch it (time series, time and sales), and the changes of its caches sent to them.
    /// </summary>
    public abstract partial class BaseInst
    {
        private bool isDisposed;

        internal abstract BarCache TimeAndSalesCache { get; }
        internal abstract BarCache ZeroMinuteCache { get; }
        internal abstract BarCache OneMinuteCache { get; }
        internal abstract BarCache IntradayCache { get; }
        internal abstract BarCache DailyCache { get; }

        /// <summary>The number the server knows the instrument by (0 until it is found).</summary>
        internal abstract int LookupInum { get; set; }

        /// <summary>True for an instrument the client makes up itself (not one of the server's).</summary>
        internal virtual bool IsPseudo
        {
            get { return false; }
        }

        /// <summary>True while the server sends the instrument's updates.</summary>
        internal bool IsWatching
        {
            get { return instState == InstState.WATCHING || instState == InstState.STALE_DATA; }
        }

        internal int HolidayID
        {
            get { return instData == null ? 0 : instData.HolidayID; }
        }

        /// <summary>Asks for the bars of the width between the two times; the answer's id, told again when the request is satisfied.</summary>
        internal abstract int RequestBars(IBarCacheWatcher watcher, DateTime startTime, DateTime endTime, PrimitiveBarWidth barWidth);

        /// <summary>Asks for the bars of the width around the reference time of the window.</summary>
        internal abstract int RequestBarWindow(IBarCacheWatcher watcher, BarWindowState barWindowState, PrimitiveBarWidth barWidth);

        /// <summary>Forgets the requests of the watcher that are not satisfied yet.</summary>
        internal abstract void ClearPreviousBarRequests(IBarCacheWatcher watcher);

        /// <summary>Starts the server's updates of the instrument.</summary>
        internal abstract void StartWatching();

        /// <summary>The builder of the instrument's sessions (null before its data came).</summary>
        internal abstract VOCVBuilder VOCVBuild { get; }

        internal abstract bool AuditBarCache();

        internal void AddBarCacheWatcher(IBarCacheWatcher watcher)
        {
            lock (this)
            {
                if (barCacheWatchers == null)
                    barCacheWatchers = new List<IBarCacheWatcher>();
                if (!barCacheWatchers.Contains(watcher))
                    barCacheWatchers.Add(watcher);
            }
        }

        internal void RemoveBarCacheWatcher(IBarCacheWatcher watcher)
        {
            lock (this)
            {
                if (barCacheWatchers != null)
                    barCacheWatchers.Remove(watcher);
            }
            ClearPreviousBarRequests(watcher);
        }

        internal IBarCacheWatcher[] BarCacheWatchers
        {
            get
            {
                lock (this)
                {
                    return barCacheWatchers == null ? new IBarCacheWatcher[0] : barCacheWatchers.ToArray();
                }
            }
        }

        /// <summary>Sends the change of a cache to the watcher, on its queue.</summary>
        internal void NotifyBarCacheWatcher(IBarCacheWatcher watcher, BarCacheEventArgs args)
        {
            if (watcher == null || args == null)
                return;
            if (args.CurBarCache != null)
                args.CurBarCache.InQueue = true;
            watcher.OwnQueue.Enqueue(watcher.BarCacheChangedDelegate, this, args);
        }

        /// <summary>
        /// Corrects ticks of the time and sales: each tick given takes the place of the cached tick of its time (the
        /// one of its bate, else the first of that time) and the watchers get the cache again (REPLACE). The
        /// server's protocol has no tick-correction service, so the correction stays in this client's cache.
        /// </summary>
        internal void SendApplyTicksRqst(List<BaseBar> ticks)
        {
            BarCache cache = TimeAndSalesCache;
            if (cache == null || ticks == null)
                return;
            bool changed = false;
            foreach (BaseBar bar in ticks)
            {
                TimeAndSalesTick tick = bar as TimeAndSalesTick;
                if (tick == null)
                    continue;
                int index = cache.IndexExactlyOnDate(tick.Time);
                if (index < 0)
                    continue;
                while (index > 0 && cache[index - 1].Time == tick.Time)
                    index--;
                int found = index;
                for (int i = index; i < cache.Count && cache[i].Time == tick.Time; i++)
                {
                    if (((TimeAndSalesTick)cache[i]).Bate.MyBateCode == tick.Bate.MyBateCode)
                    {
                        found = i;
                        break;
                    }
                }
                cache.ReplaceBar(tick, found);
                changed = true;
            }
            if (changed)
                NotifyBarCacheWatchers(new BarCacheEventArgs(cache.NewestIndex, BarCacheEventArgs.ChangedVals.REPLACE, cache),
                    PrimitiveBarWidth.TIME_AND_SALES);
        }

        internal void SendApplyTickRqst(TimeAndSalesTick tick)
        {
            SendApplyTicksRqst(new List<BaseBar> { tick });
        }

        /// <summary>Sends the change of the cache of the width to every watcher that needs that width.</summary>
        internal void NotifyBarCacheWatchers(BarCacheEventArgs args, PrimitiveBarWidth barWidth)
        {
            if (args == null)
                return;
            foreach (IBarCacheWatcher watcher in BarCacheWatchers)
            {
                if (watcher.RequiresBarWidth(barWidth))
                    NotifyBarCacheWatcher(watcher, args);
            }
        }

        /// <summary>How many days one request of bars of the width may span.</summary>
        internal static int RequestDaysBack(PrimitiveBarWidth barWidth)
        {
            switch (barWidth)
            {
                case PrimitiveBarWidth.DAILY:
                    return mellaRex.DefaultConfig.MAX_DAY_OF_REQUEST * 10;
                case PrimitiveBarWidth.INTRADAY:
                    return mellaRex.DefaultConfig.MAX_INTRADAY_OF_REQUEST;
                case PrimitiveBarWidth.ONE_MINUTE:
                    return 10;
                case PrimitiveBarWidth.ZERO_MINUTE:
                    return 2;
                default:
                    return 1;
            }
        }

        public virtual string ToFullString()
        {
            return "[" + Id + "] " + lookupSymbol + ", " + instState + (instData == null ? "" : ", " + instData);
        }

        public override string ToString()
        {
            return lookupSymbol;
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public virtual void Dispose()
        {
            isDisposed = true;
        }
    }
}
