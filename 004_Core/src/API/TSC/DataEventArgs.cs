/*
 * Carries one time-series event from the cache to its clients: the bar times, one InstUpdate per
 * instrument, the reference bar and the event kind. It also carries the cache settings, each with
 * a flag saying whether it changed. An InstUpdate gathers the SeriesUpdates of its instrument;
 * each Add records the series, tracks the highest start bar, and exposes the well-known series
 * (open, high, low, close, volumes, ticks, directions) through typed properties. A SeriesUpdate
 * takes its descriptor, value lists and start bar from a cache series when it is constructed and
 * only reads them back afterwards.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Price;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// What a time-series cache sends to its clients: the bar times, the series of each instrument and the
    /// reference bar; the whole set (REPLACE), a change at the end (UPDATE) or nothing any more (CLEAR).
    /// The cache also says which of its settings changed since the last event.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public enum DataEventType
        {
            REPLACE, UPDATE, CLEAR
        }

        private readonly List<DateTime> timeArray;
        private readonly InstUpdateCollection instUpdates;
        private readonly int refBar;
        private readonly DataEventType eventType;

        public DataEventArgs(List<DateTime> timeArray, InstUpdateCollection instUpdates, int refBar, DataEventType eventType)
        {
            this.timeArray = timeArray;
            // A null collection becomes an empty one, so InstUpdates and ToString can rely on it.
            // The time list may still be null, and ToString checks for that.
            this.instUpdates = instUpdates ?? new InstUpdateCollection();
            this.refBar = refBar;
            this.eventType = eventType;
        }

        public List<DateTime> TimeArray
        {
            get { return timeArray; }
        }

        public InstUpdateCollection InstUpdates
        {
            get { return instUpdates; }
        }

        public int RefBar
        {
            get { return refBar; }
        }

        public DataEventType EventType
        {
            get { return eventType; }
        }

        /// <summary>
        /// Set inside the core assembly. Each setting comes with a flag saying whether it changed
        /// since the previous event, so clients can tell a new setting from a repeated one.
        /// </summary>
        public BarWidthVal BarWidthVal { get; internal set; }
        public bool BarWidthValChanged { get; internal set; }
        public BarWindowState BarWindow { get; internal set; }
        public bool BarWindowChanged { get; internal set; }
        public DataRules DataRules { get; internal set; }
        public bool DataRulesChanged { get; internal set; }
        public IBarDateCalculator BarDateCalc { get; internal set; }
        public bool BarDateCalcChanged { get; internal set; }

        public override string ToString()
        {
            return "DataEventArgs[" + eventType + ", times " + (timeArray == null ? 0 : timeArray.Count) + ", insts " + instUpdates.Count + ", ref " + refBar + "]";
        }
    }

    /// <summary>The updates of the instruments of one data event.</summary>
    public class InstUpdateCollection : List<InstUpdate>
    {
    }

    /// <summary>
    /// The series of one instrument in a data event, by what they hold (open, high, low, close, volumes...).
    /// </summary>
    public class InstUpdate
    {
        private readonly IInstrument instrument;
        private readonly InstEntry[] entries;
        private readonly List<SeriesUpdate> seriesUpdates = new List<SeriesUpdate>();
        /// <summary>
        /// int.MinValue means that no series has named a bar yet.
        /// </summary>
        private int curBar = int.MinValue;

        internal InstUpdate(IInstrument instrument, InstEntry[] entries)
        {
            this.instrument = instrument;
            this.entries = entries;
        }

        public IInstrument Instrument
        {
            get { return instrument; }
        }

        /// <summary>The instruments the series are made of, with the time each one starts at.</summary>
        public InstEntry[] Entries
        {
            get { return entries; }
        }

        public IList<SeriesUpdate> SeriesUpdates
        {
            get { return seriesUpdates; }
        }

        /// <summary>The index of the bar the update is about (the last insertion point); -1 for a replace.</summary>
        public int CurBar
        {
            get { return curBar; }
        }

        public IList<double> OpenSeries { get; private set; }
        public IList<double> HighSeries { get; private set; }
        public IList<double> LowSeries { get; private set; }
        public IList<double> CloseSeries { get; private set; }
        public IList<double> VolumeSeries { get; private set; }
        public IList<double> OpenInterestSeries { get; private set; }
        public IList<double> BuyVolumeSeries { get; private set; }
        public IList<double> SellVolumeSeries { get; private set; }
        public IList<double> ATOVolumeSeries { get; private set; }
        public IList<MultiPrice> TicSeries { get; private set; }
        public IList<DirectionField> DirectionSeries { get; private set; }

        internal void Add(SeriesUpdate update)
        {
            seriesUpdates.Add(update);
            // Keeps the highest start bar among the added series and ignores int.MinValue. For
            // example, adding series that start at -1, then 5, then int.MinValue leaves 5.
            if (update.CurBar != int.MinValue && (curBar == int.MinValue || update.CurBar > curBar))
                curBar = update.CurBar;

            TSCDescriptor d = update.Descriptor;
            // Direction and tick-dot series are read from the field values, not from the doubles.
            // Entries of another type become the Gap of that type, and the early return leaves the
            // double properties untouched.
            if (d == TSCDescriptor.PF_DIRECTION)
            {
                DirectionSeries = update.Vals.ConvertAll(v => v as DirectionField ?? DirectionField.Gap);
                return;
            }
            if (d == TSCDescriptor.DOT_TICK)
            {
                TicSeries = update.Vals.ConvertAll(v => v as MultiPrice ?? MultiPrice.Gap);
                return;
            }
            // Every other series fills the typed double property that matches the descriptor's id.
            // Ids outside the switch are kept only in SeriesUpdates, and a later series with the
            // same id replaces the earlier one.
            IList<double> vals = update.DoubleVals;
            switch ((TSCDescriptor.IdEnum)d.Id)
            {
                case TSCDescriptor.IdEnum.OPEN: OpenSeries = vals; break;
                case TSCDescriptor.IdEnum.HIGH: HighSeries = vals; break;
                case TSCDescriptor.IdEnum.LOW: LowSeries = vals; break;
                case TSCDescriptor.IdEnum.CLOSE: CloseSeries = vals; break;
                case TSCDescriptor.IdEnum.VOLUME: VolumeSeries = vals; break;
                case TSCDescriptor.IdEnum.OPEN_INT: OpenInterestSeries = vals; break;
                case TSCDescriptor.IdEnum.BUY_VOLUME: BuyVolumeSeries = vals; break;
                case TSCDescriptor.IdEnum.SELL_VOLUME: SellVolumeSeries = vals; break;
                case TSCDescriptor.IdEnum.ATO_VOLUME: ATOVolumeSeries = vals; break;
            }
        }

        public override string ToString()
        {
            // A null instrument shows as an empty symbol.
            return "InstUpdate[" + (instrument == null ? "" : instrument.Symbol) + ", series " + seriesUpdates.Count + ", cur " + curBar + "]";
        }
    }

    /// <summary>One series of one instrument in a data event.</summary>
    public class SeriesUpdate
    {
        private readonly IInstrument instrument;
        private readonly TSCDescriptor descriptor;
        private readonly List<double> doubleVals;
        private readonly List<BaseFieldUpdate> vals;
        private readonly int curBar;
        private readonly bool isReplace;
        private readonly InstEntry[] entries;

        /// <summary>
        /// The descriptor and both value lists are taken from the series here, and the update
        /// exposes them only through getter-only properties.
        /// </summary>
        internal SeriesUpdate(IInstrument instrument, TSCSeries series, int curBar, bool isReplace, InstEntry[] entries)
        {
            this.instrument = instrument;
            this.descriptor = series.Descriptor;
            this.doubleVals = series.DoubleVals;
            this.vals = series.Vals;
            this.curBar = curBar;
            this.isReplace = isReplace;
            this.entries = entries;
        }

        public IInstrument Instrument
        {
            get { return instrument; }
        }

        public TSCDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public List<double> DoubleVals
        {
            get { return doubleVals; }
        }

        public List<BaseFieldUpdate> Vals
        {
            get { return vals; }
        }

        /// <summary>Where the update starts (-1 for all, int.MinValue for none in particular).</summary>
        public int CurBar
        {
            get { return curBar; }
        }

        public bool IsReplace
        {
            get { return isReplace; }
        }

        public InstEntry[] Entries
        {
            get { return entries; }
        }
    }
}
