using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.API.BarCaches
{
    /// <summary>
    /// What changed in a bar cache of an instrument: a bar added or changed (CurBar is its index), the whole
    /// cache replaced, a request satisfied (RequestID) or the sessions changed.
    /// </summary>
    public class BarCacheEventArgs : EventArgs
    {
        public enum ChangedVals
        {
            NEW_BAR_ADDED, CUR_BAR_CHANGED, REPLACE, REQUEST_SATISFIED, VOCV_CHANGED
        }

        /// <summary>The caches of an instrument, by primitive bar width.</summary>
        public enum BarCacheIndex
        {
            TIME_AND_SALES, ZERO_MINUTE, ONE_MINUTE, INTRADAY, DAILY, Length
        }

        private readonly int curBar;
        private readonly ChangedVals changedVal;
        private readonly IBarCache curBarCache;
        private readonly int requestID;

        public BarCacheEventArgs(int curBar, ChangedVals changedVal, IBarCache curBarCache)
            : this(curBar, changedVal, curBarCache, 0)
        {
        }

        public BarCacheEventArgs(int curBar, ChangedVals changedVal, IBarCache curBarCache, int requestID)
        {
            this.curBar = curBar;
            this.changedVal = changedVal;
            this.curBarCache = curBarCache;
            this.requestID = requestID;
        }

        public int CurBar
        {
            get { return curBar; }
        }

        public ChangedVals ChangedVal
        {
            get { return changedVal; }
        }

        public IBarCache CurBarCache
        {
            get { return curBarCache; }
        }

        public int RequestID
        {
            get { return requestID; }
        }

        /// <summary>The instruments a continuation is made of, when they changed (null otherwise).</summary>
        public InstEntry[] InstList { get; set; }

        public override string ToString()
        {
            return "BarCacheEventArgs[" + changedVal + ", bar " + curBar + ", rqst " + requestID + "]";
        }
    }

    /// <summary>A cache of bars (or ticks) of one width, oldest first.</summary>
    public interface IBarCache
    {
        int Count { get; }
        BaseBar NewestBar { get; }
        BaseBar OldestBar { get; }
        int NewestIndex { get; }
        int OldestIndex { get; }
        BaseBar this[int index] { get; }
        BaseBar BarExactlyOnDate(DateTime targetDate);
        BaseBar BarClosestToDate(DateTime targetDate);
        int IndexClosestToDate(DateTime targetDate);
        int IndexExactlyOnDate(DateTime targetDate);

        /// <summary>True while an event about this cache waits in a queue.</summary>
        bool InQueue { get; set; }
    }

    /// <summary>
    /// What watches the bar caches of instruments (a time-series cache): the widths it needs, whether it waits
    /// for requests, and the delegate and queue the changes are sent through.
    /// </summary>
    internal interface IBarCacheWatcher
    {
        bool RequiresBarWidth(BaseInst.PrimitiveBarWidth barWidth);

        bool WaitRequestSatisfied { get; }

        DQDelegate BarCacheChangedDelegate { get; }

        DelegateQueue OwnQueue { get; }
    }

    /// <summary>One instrument of the series of another (a continuation): the instrument and the time its part starts.</summary>
    public class InstEntry
    {
        private readonly IInstrument instrument;
        private readonly DateTime startTime;

        public InstEntry(IInstrument instrument, DateTime startTime)
        {
            this.instrument = instrument;
            this.startTime = startTime;
        }

        public IInstrument Instrument
        {
            get { return instrument; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        public override string ToString()
        {
            return (instrument == null ? "" : instrument.Symbol) + "@" + startTime;
        }
    }
}
