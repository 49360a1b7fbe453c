using System;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// An instrument of the server: its data, its state with the server, and its bar caches, built from what the
    /// server answers and from its updates. The bar requests of the caches that watch it are numbered, and the
    /// watcher is told (REQUEST_SATISFIED) when what it asked for is in the cache.
    /// </summary>
    public class Instrument : BaseInst
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>A price or size that is not there.</summary>
        public const int NoNum = InstEnums.NoNum;

        /// <summary>The smallest number a field can hold.</summary>
        public const int MinNum = int.MinValue + 1;

        /// <summary>The order-book delta that means "no price".</summary>
        public const int MaxBidAskDelta = 0x7fff;

        private readonly CoreMain coreMain;
        private readonly BarCacheBuilder barCacheBuilder;
        private readonly Dictionary<ushort, IBarCacheWatcher> requestWatchers = new Dictionary<ushort, IBarCacheWatcher>();
        private int lookupInum;
        private int nextRequestID;

        public Instrument(string lookupSymbol) : this(UberMgr.Instance.CoreMain, lookupSymbol)
        {
        }

        public Instrument(CoreMain coreMain, string lookupSymbol) : base(lookupSymbol)
        {
            this.coreMain = coreMain;
            this.barCacheBuilder = new BarCacheBuilder(coreMain, this);
        }

        public override string Symbol
        {
            get
            {
                InstrumentData data = InstData;
                return data != null && !string.IsNullOrEmpty(data.Symbol) ? data.Symbol : lookupSymbol;
            }
        }

        public override string Description
        {
            get
            {
                InstrumentData data = InstData;
                return data == null ? "" : data.Description;
            }
        }

        /// <summary>A request of the instrument's contract is out.</summary>
        internal bool GetConRqstOutstanding { get; set; }

        /// <summary>A find of the instrument's symbol is out.</summary>
        internal bool FindInstRqstOutstanding { get; set; }

        /// <summary>The fundamental data is asked for with the instrument's contract.</summary>
        internal bool getFundamental;

        /// <summary>The server refused the instrument to this user (not authorized): it is not asked for again.</summary>
        internal bool unauthorizeSymbol;

        internal bool IsStale
        {
            get { return State == InstState.STALE_DATA; }
        }

        internal override int LookupInum
        {
            get { return lookupInum; }
            set { lookupInum = value; }
        }

        internal override void SetFound(int serverInum)
        {
            lookupInum = serverInum;
            base.SetFound(serverInum);
        }

        internal BarCacheBuilder BarCacheBuilder
        {
            get { return barCacheBuilder; }
        }

        internal override BarCache TimeAndSalesCache { get { return barCacheBuilder.TimeAndSalesCache; } }
        internal override BarCache ZeroMinuteCache { get { return barCacheBuilder.ZeroMinuteCache; } }
        internal override BarCache OneMinuteCache { get { return barCacheBuilder.OneMinuteCache; } }
        internal override BarCache IntradayCache { get { return barCacheBuilder.IntradayCache; } }
        internal override BarCache DailyCache { get { return barCacheBuilder.DailyCache; } }

        internal override VOCVBuilder VOCVBuild
        {
            get
            {
                InstrumentData data = InstData;
                if (data == null)
                    return null;
                return new VOCVBuilder(coreMain.TimeKeeper, data.OpenCloseTimes.ToArray(), data.HolidayID, data.TimeZone1);
            }
        }

        #region bar requests

        private ushort NewRequestID(IBarCacheWatcher watcher)
        {
            lock (requestWatchers)
            {
                ushort id;
                do
                {
                    nextRequestID = (nextRequestID + 1) & 0xffff;
                    id = (ushort)nextRequestID;
                } while (id == 0 || requestWatchers.ContainsKey(id));
                requestWatchers[id] = watcher;
                return id;
            }
        }

        private IBarCacheWatcher TakeWatcher(int requestID)
        {
            lock (requestWatchers)
            {
                IBarCacheWatcher watcher;
                if (requestWatchers.TryGetValue((ushort)requestID, out watcher))
                    requestWatchers.Remove((ushort)requestID);
                return watcher;
            }
        }

        private void Satisfied(BarCacheEventArgs args)
        {
            if (args == null)
                return;
            IBarCacheWatcher watcher = TakeWatcher(args.RequestID);
            if (watcher != null)
                NotifyBarCacheWatcher(watcher, args);
        }

        internal override int RequestBars(IBarCacheWatcher watcher, DateTime startTime, DateTime endTime, PrimitiveBarWidth barWidth)
        {
            barCacheBuilder.CreateBarCache(barWidth);
            ushort requestID = NewRequestID(watcher);
            Satisfied(barCacheBuilder.RequestBars(this, startTime, endTime, barWidth, requestID));
            return requestID;
        }

        internal override int RequestBarWindow(IBarCacheWatcher watcher, BarWindowState barWindowState, PrimitiveBarWidth barWidth)
        {
            barCacheBuilder.CreateBarCache(barWidth);
            ushort requestID = NewRequestID(watcher);
            BarCacheEventArgs have = barCacheBuilder.CheckHaveBarWindow(this, barWindowState, barWidth, requestID);
            if (have != null)
                Satisfied(have);
            else
                Satisfied(barCacheBuilder.RequestBarWindow(this, barWindowState, barWidth, requestID));
            return requestID;
        }

        internal override void ClearPreviousBarRequests(IBarCacheWatcher watcher)
        {
            lock (requestWatchers)
            {
                List<ushort> ids = new List<ushort>();
                foreach (KeyValuePair<ushort, IBarCacheWatcher> pair in requestWatchers)
                {
                    if (pair.Value == watcher)
                        ids.Add(pair.Key);
                }
                foreach (ushort id in ids)
                    requestWatchers.Remove(id);
            }
        }

        /// <summary>The server answered (or had nothing to answer) the message of a request.</summary>
        internal void BarRequestFulfilled(int messageID)
        {
            PrimitiveBarWidth barWidth;
            Satisfied(barCacheBuilder.BarRequestFulfilled(messageID, out barWidth));
        }

        /// <summary>The server answered the request of that id (a message id in digits; any other id was no request of the instrument's).</summary>
        internal void BarRequestFulfilled(string requestID)
        {
            int messageID;
            if (int.TryParse(requestID, out messageID))
                BarRequestFulfilled(messageID);
        }

        /// <summary>
        /// Puts bars the server sent (or a test made) into the instrument's cache of their width, for the range they
        /// cover; the watchers are told when the range was not asked for by a request of theirs (message id 0).
        /// </summary>
        internal void SpliceBarCache(BarCache newBarCache, DateTime startTime, DateTime endTime, int messageID)
        {
            barCacheBuilder.CreateBarCache(newBarCache.PBW);
            BarCacheEventArgs[] args = barCacheBuilder.SpliceBarCache(this, newBarCache, startTime, endTime, messageID < 0 ? -1 : messageID);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                    NotifyBarCacheWatchers(args[i], (PrimitiveBarWidth)i);
            }
        }

        /// <summary>Takes new data of the instrument (an update of the server): the bars it makes go to the watchers.</summary>
        internal void ApplyInstrumentData(InstrumentData newData, bool firstUpdate, byte permission)
        {
            InstrumentData oldData = InstData;
            bool lastChanged;
            BarCacheEventArgs[] args = barCacheBuilder.BuildBarCaches(oldData, newData, firstUpdate || oldData == null, out lastChanged, permission);
            SetInstrumentData(newData);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                    NotifyBarCacheWatchers(args[i], (PrimitiveBarWidth)i);
            }
        }

        #endregion

        /// <summary>Asks the server for the instrument's updates (when it is found and the core is connected).</summary>
        internal override void StartWatching()
        {
            StillWatching = true;
            if (InstData != null)
                SetWatching();
        }

        internal override bool AuditBarCache()
        {
            return barCacheBuilder.Audit(this);
        }
    }
}
