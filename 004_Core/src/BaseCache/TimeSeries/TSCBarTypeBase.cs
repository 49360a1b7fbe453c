using System;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries
{
    /// <summary>
    /// The part of a time-series cache that builds one kind of bars (daily, intraday, zero minute, point and
    /// figure, Renko, Kagi, line break): the instruments it watches with their series, and what it does when
    /// their bar caches, the holidays, the time zones or the connection change. It watches the bar caches of
    /// its instruments; the changes reach it on the queue of its time-series cache.
    /// </summary>
    internal abstract class TSCBarTypeBase : IBarCacheWatcher, IAspenDisposable
    {
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>The modification counters of the bar caches of an instrument when its bars were last built.</summary>
        internal class BarTypeCounters
        {
            internal int DailyCounter;
            internal int IntraDayCounter;
            internal int OneMinuteCounter;
            internal int ZeroMinuteCounter;
        }

        protected readonly TimeSeriesCache tscParent;
        internal readonly Dictionary<BaseInst, List<TSCSeries>> instToSeries = new Dictionary<BaseInst, List<TSCSeries>>();
        private readonly Dictionary<BaseInst, BarTypeCounters> barTypeCounters = new Dictionary<BaseInst, BarTypeCounters>();
        private readonly Dictionary<BaseInst, InstEntry[]> instEntries = new Dictionary<BaseInst, InstEntry[]>();
        private readonly Dictionary<BaseInst, string> sessionSignatures = new Dictionary<BaseInst, string>();

        protected bool enableTSE;
        protected bool isCleared = true;
        protected bool isDisposed;

        private readonly DQDelegate barCacheChangedDelegate;

        protected TSCBarTypeBase(TimeSeriesCache tscParent)
        {
            this.tscParent = tscParent;
            barCacheChangedDelegate = new DQDelegate(OnBarCacheChanged);
            GlobalEvents events = tscParent.CoreMain.GlobalEvents;
            events.Register(this, GlobalEvents.EventVals.HOLIDAY, new DQDelegate(OnHolidayInfoChanged));
            events.Register(this, GlobalEvents.EventVals.TIMEZONE, new DQDelegate(OnTimeZoneInfoChanged));
            events.Register(this, GlobalEvents.EventVals.CONNECTION, new DQDelegate(OnConnectionInfoChanged));
        }

        #region settings of the time-series cache

        internal BarWindowState BarWindow
        {
            get { return tscParent.BarWindow; }
        }

        internal BarWidthVal BarWidth
        {
            get { return tscParent.BarWidth; }
        }

        internal DataRules TSCDataRules
        {
            get { return tscParent.TSCDataRules; }
        }

        internal TimeKeeper TimeKeeper
        {
            get { return tscParent.CoreMain.TimeKeeper; }
        }

        internal CoreMain CoreMain
        {
            get { return tscParent.CoreMain; }
        }

        #endregion

        #region what each kind of bars does

        internal abstract void BarWindowChanged();

        internal abstract void DataRulesChanged();

        protected abstract void ClearTimeManager();

        protected abstract void RebuildAll();

        protected abstract void RebuildData();

        protected abstract void SendDataReplaceUpdate();

        /// <summary>The update to send when the reference bar moved on (a new bar began), or null.</summary>
        protected abstract DataEventArgs CheckNewBar();

        protected abstract bool RequiresZeroMinute { get; }

        protected abstract bool WaitRequestOutstanding { get; }

        protected abstract BaseInst.PrimitiveBarWidth PrimitiveBW { get; }

        protected abstract void OnBarCacheChanged(IAspenDisposable sender, object parms);

        protected abstract void OnHolidayInfoChanged(IAspenDisposable sender, object parms);

        protected abstract void OnTimeZoneInfoChanged(IAspenDisposable sender, object parms);

        protected abstract void OnConnectionInfoChanged(IAspenDisposable sender, object parms);

        /// <summary>Takes the last bar of the time-series extension (TSE); false when the kind of bars has none.</summary>
        internal virtual bool SaveExternalLastTSEBar(TSEExtendBar tseBar)
        {
            return false;
        }

        /// <summary>Sends an update when a new bar began.</summary>
        protected virtual void CheckForNewBar()
        {
            DataEventArgs args = CheckNewBar();
            if (args != null)
                tscParent.SendDataEventToStudiesAndParent(args);
        }

        internal void CheckForNewBarNow()
        {
            if (!isDisposed)
                CheckForNewBar();
        }

        internal void RebuildAllNow()
        {
            if (!isDisposed)
                RebuildAll();
        }

        #endregion

        #region instruments

        /// <summary>Starts building the series of the descriptors for the instrument.</summary>
        internal void StartWatching(BaseInst inst, TSCDescriptor[] descriptors)
        {
            if (inst == null || isDisposed)
                return;
            List<TSCSeries> series;
            if (!instToSeries.TryGetValue(inst, out series))
            {
                series = new List<TSCSeries>();
                instToSeries.Add(inst, series);
                inst.AddBarCacheWatcher(this);
                inst.StartWatching();
            }
            foreach (TSCDescriptor d in descriptors)
            {
                if (!series.Exists(s => ReferenceEquals(s.Descriptor, d)))
                    series.Add(new TSCSeries(d));
            }
            InitBarDateCalculator(inst);
            RebuildAll();
        }

        internal void EndWatching(BaseInst inst)
        {
            if (inst == null || !instToSeries.Remove(inst))
                return;
            inst.RemoveBarCacheWatcher(this);
            barTypeCounters.Remove(inst);
            instEntries.Remove(inst);
            sessionSignatures.Remove(inst);
            if (!isDisposed)
                RebuildAll();
        }

        internal BarTypeCounters getBarTypeCounters(BaseInst inst)
        {
            BarTypeCounters counters;
            if (!barTypeCounters.TryGetValue(inst, out counters))
            {
                counters = new BarTypeCounters();
                barTypeCounters.Add(inst, counters);
            }
            return counters;
        }

        internal void zeroBarTypeCounters()
        {
            barTypeCounters.Clear();
        }

        /// <summary>The instruments the series of the instrument are made of (the instrument itself unless told otherwise).</summary>
        internal InstEntry[] GetInstEntries(BaseInst inst)
        {
            InstEntry[] entries;
            if (instEntries.TryGetValue(inst, out entries))
                return entries;
            return new InstEntry[] { new InstEntry(inst, DateTime.MinValue) };
        }

        internal void UpdateInstEntries(BaseInst inst, InstEntry[] entries)
        {
            if (inst != null && entries != null)
                instEntries[inst] = entries;
        }

        /// <summary>
        /// Takes the sessions and holidays of the instrument for the bar dates; true when they differ from what
        /// was taken before (the bars must then be rebuilt).
        /// </summary>
        internal bool InitBarDateCalculator(BaseInst inst)
        {
            if (inst == null || inst.InstData == null)
                return false;
            string signature = inst.InstData.HolidayID + ":" + string.Join(",", inst.InstData.OpenCloseTimes);
            string old;
            bool changed = sessionSignatures.TryGetValue(inst, out old) && old != signature;
            sessionSignatures[inst] = signature;
            return changed;
        }

        #endregion

        /// <summary>A feed price as the value of a series: prices in the instrument's scale, volumes as they are; NaN for none.</summary>
        internal static double ScalePrice(int feedPrice, TSCDescriptor descriptor, AspenScale scale)
        {
            if (InstEnums.IsNotANumber(feedPrice))
                return double.NaN;
            if (descriptor != null && descriptor.IsVolume)
                return feedPrice;
            return (scale ?? AspenScale.AspenScaleInteger).ToDouble(feedPrice);
        }

        /// <summary>A feed price as a price of the scale (the gap when there is none).</summary>
        internal static AspenPrice BuildAspenPrice(int feedPrice, TSCDescriptor descriptor, AspenScale scale)
        {
            if (InstEnums.IsNotANumber(feedPrice))
                return AspenPrice.Gap;
            return new AspenPrice(feedPrice, descriptor != null && descriptor.IsVolume ? AspenScale.AspenScaleInteger : scale);
        }

        #region IBarCacheWatcher

        bool IBarCacheWatcher.RequiresBarWidth(BaseInst.PrimitiveBarWidth barWidth)
        {
            return barWidth == PrimitiveBW || (RequiresZeroMinute && barWidth == BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
        }

        bool IBarCacheWatcher.WaitRequestSatisfied
        {
            get { return WaitRequestOutstanding; }
        }

        DQDelegate IBarCacheWatcher.BarCacheChangedDelegate
        {
            get { return barCacheChangedDelegate; }
        }

        DelegateQueue IBarCacheWatcher.OwnQueue
        {
            get { return tscParent.BarQueue; }
        }

        #endregion

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public virtual void Dispose()
        {
            isDisposed = true;
            tscParent.CoreMain.GlobalEvents.DeregisterAll(this);
            ClearTimeManager();
        }
    }
}
