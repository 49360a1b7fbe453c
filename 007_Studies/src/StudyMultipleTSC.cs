/*
 * Keeps one time series cache, its watched instruments and their latest updates for a derived
 * study, and exposes element 0 of each list through the First accessors. CreateInternalTSC builds
 * the cache with HandleDataChanged as its data callback. Each callback saves the update's time
 * array by symbol and stores the update. In TSE mode it then merges the update with that symbol's
 * database cache, and after that it calls the derived OnDataChanged. Database results arrive
 * through HandleTSEDBResponse, which follows the same merge-and-notify path.
 * InitialAddDBCacheExtraSymbol or AddDBCacheExtraSymbol must create the per-symbol dictionaries
 * before any TSE lookup reads them.
 */
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreVel.Studies
{
    /// <summary>
    /// Base class for Indicators that display fundamental plot [op men exp].
    /// </summary>
    public abstract class StudyMultipleTSC : Study
    {   
        // Studies that derive from this base class will have exactly one TSC in the TSCS collection.
        private System.Collections.Generic.List<TimeSeriesCache> _tscs;

        /// <summary>
        /// Instruments the TSC watches; FirstInst reads and writes element 0.
        /// </summary>
        private System.Collections.Generic.List<IInstrument> _inst;
        /// <summary>
        /// Latest update per instrument. GainersLosers fills slots 0 and 1, so for that study the
        /// list must already hold two elements before HandleDataChanged indexes it.
        /// </summary>
        private System.Collections.Generic.List<InstUpdate> _instUpdate;

        // For missing symbol request
        private bool _enableTSE;
        /// <summary>
        /// Each entry is the symbol, the bar width text and the actual bar backs joined by
        /// underscores, and it marks a TSS request already sent. For a given symbol only the latest
        /// state is kept.
        /// </summary>
        private List<string> _sentTSSRequestState;

        /// <summary>
        /// Filled by SetTimeArrayBySymbol on every data callback. The dictionary is created lazily
        /// there, so it is null until the first callback.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DateTime>> _instTimeArrayBySymbol;
        /// <summary>
        /// Per-symbol database caches. A symbol maps to null until HandleTSEDBResponse stores the
        /// response for it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, StudyCacheDynamic> _dbCacheBySymbol;
        /// <summary>
        /// Per-symbol result of MergeDataSeries: the database bars with the live update bars
        /// written over and appended to them. CalculateFundFlow-style readers use it through
        /// GetStudyCacheBySymbol.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, StudyCacheDynamic> _mergeCacheBySymbol;
        
        /// <summary>
        /// Called by HandleDataChanged after storing and merging, and by HandleTSEDBResponse with a
        /// null DataEventArgs, so implementations must not rely on the argument.
        /// </summary>
        protected abstract void OnDataChanged(object sender, DataEventArgs dataEventArgs);
        /// <summary>
        /// Does nothing here; subclasses that can undo a symbol change override it.
        /// </summary>
        public virtual void ResetExtraSymbol() {}
        
        /// <summary>
        /// Create and enable the TSC in the charts framework
        /// </summary>
        /// <remarks>
        /// This virtual method is called by the base class when a TSC is needed in a specific way.
        /// </remarks>
        /// <param name="cache">Requires cache reference to access common stuff the item wneeds</param>
        protected virtual void CreateInternalTSC(StudyCache cache, BarWidthVal barWidthVal = null)
        {
            // The TSE flag is copied at creation, and DataReady, RemoveDbCache and
            // HandleDataChanged read this copy. A later change to cache.EnableTSE is not seen
            // until the TSC is recreated or EnableTSE is set.
            _enableTSE = cache.EnableTSE;

            // Assigning FirstTSC creates the list when it is absent, otherwise it replaces element
            // 0. HandleDataChanged becomes the callback for every data event of this TSC.
            FirstTSC = new TimeSeriesCache(cache.CoreMain, new DQDelegateOld(HandleDataChanged),
                                Dispatcher, cache.BarQueue);
            // An explicit bar width overrides the chart's own width.
            if (barWidthVal == null)
            {
                FirstTSC.BarWidth = cache.BarWidth;
            }
            else
            {
                FirstTSC.BarWidth = barWidthVal;
            }
            FirstTSC.TSCDataRules = cache.DataRules;

            // Rules and width are set before the window so that the window request uses the final
            // settings.
            SetBarWindow(FirstTSC, cache);
        }
        
        // This should only be called to set refBarTime
        // The num of bars back will be adjusted in MasterMerging::AddTSCSymbol
        protected virtual void SetBarWindow(TimeSeriesCache tsc, StudyCache cache)
        {
            BarWindowState bw = cache.BarWindow;

            if (cache.EnableTSE)
            {
                // In TSE mode only one bar back is requested from the TSC. Earlier bars come from
                // the database cache that MergeDataSeries combines with the update.
                tsc.SetBarWindow(bw.RefBarTime, 1, bw.BarsForward);
            }
            else
            {
                // check if the first update contains the required bars. If not 
                // add an override to increase the bar back if needed
                int barBacks = bw.BarsBack < cache.ActualBarBacks ? cache.ActualBarBacks : bw.BarsBack;

                // Uses the larger of the two counts. For example, BarsBack 200 and ActualBarBacks
                // 350 request 350 bars back.
                tsc.SetBarWindow(bw.RefBarTime, barBacks, bw.BarsForward);
            }
        }

        protected System.Collections.Generic.List<TimeSeriesCache> TSCs
        {
            get { return _tscs; }
            set { _tscs = value; }
        }

        protected System.Collections.Generic.List<IInstrument> InstList
        {
            get { return _inst; }
            set { _inst = value; }
        }

        /// <summary>
        /// Indexed directly by HandleDataChanged and MergeDataSeries for GainersLosers, where slot
        /// 0 holds the GAIN instrument and slot 1 the LOSE instrument.
        /// </summary>
        protected System.Collections.Generic.List<InstUpdate> InstUpdateList
        {
            get { return _instUpdate; }
            set { _instUpdate = value; }
        }

        protected TimeSeriesCache FirstTSC
        {
            get 
            {
                if ((_tscs == null) || (_tscs.Count <= 0))
                    return null;
                return this.TSCs[0]; 
            }
            set
            {
                if (_tscs == null)
                    this._tscs = new System.Collections.Generic.List<TimeSeriesCache>() { value };
                else
                    this.TSCs[0] = value;
            }
        }

        protected IInstrument FirstInst
        {
            get 
            {
                if ((_inst == null) || (_inst.Count <= 0))
                    return null;
                return _inst[0]; 
            }
            set
            {
                if (_inst == null)
                    this._inst = new System.Collections.Generic.List<IInstrument>() { value };
                else
                    _inst[0] = value;
            }
        }
        
        protected InstUpdate FirstInstUpdate
        {
            get
            {
                if ((_instUpdate == null) || (_instUpdate.Count <= 0))
                    return null;
                return _instUpdate[0];
            }
            set
            {
                if (_instUpdate == null)
                    this._instUpdate = new System.Collections.Generic.List<InstUpdate>() { value };
                else
                    _instUpdate[0] = value;
            }
        }
        
        // For receiving time array from BarQueue
        protected List<DateTime> GetTimeArrayBySymbol(string symbol)
        {
            // Returns null for a symbol with no stored array. The dictionary only exists after the
            // first data callback, so this must not run before one.
            if (!_instTimeArrayBySymbol.ContainsKey(symbol))
                return null;

            return _instTimeArrayBySymbol[symbol];
        }
        protected bool EnableTSE
        {
            get { return _enableTSE; }
            set { _enableTSE = value; }
        }
        protected StudyCacheDynamic GetStudyCacheBySymbol(string symbol)
        {
            // Returns null both for unknown symbols and for symbols whose merge has not happened
            // yet. The dictionary must already have been created by one of the AddDBCache methods.
            if (!_mergeCacheBySymbol.ContainsKey(symbol))
                return null;

            return _mergeCacheBySymbol[symbol];
        }
        protected void SetMergeCacheBySymbol(string symbol, StudyCacheDynamic mergeCache)
        {
            if (_mergeCacheBySymbol.ContainsKey(symbol))
            {
                // The replaced cache's series are cleared before the new cache takes its place.
                if (_mergeCacheBySymbol[symbol] != null) _mergeCacheBySymbol[symbol].ClearDataSeries();
                _mergeCacheBySymbol[symbol] = mergeCache;
            }
            else
                _mergeCacheBySymbol.Add(symbol, mergeCache);
        }
        /// <summary>
        /// Resets both dictionaries so they hold only this symbol, mapped to null. Data for any
        /// other symbol tracked earlier is dropped.
        /// </summary>
        protected void InitialAddDBCacheExtraSymbol(string symbol)
        {
            if (_dbCacheBySymbol == null)
                _dbCacheBySymbol = new System.Collections.Generic.Dictionary<string, StudyCacheDynamic>();
            else
                _dbCacheBySymbol.Clear();

            if (_mergeCacheBySymbol == null)
                _mergeCacheBySymbol = new System.Collections.Generic.Dictionary<string, StudyCacheDynamic>();
            else
                _mergeCacheBySymbol.Clear();

            // Do not request data directly for the fundamental inst.
            // It must be requested by the status!
            _dbCacheBySymbol.Add(symbol, null);
            _mergeCacheBySymbol.Add(symbol, null);
        }
        protected void AddDBCacheExtraSymbol(string symbol)
        {
            if (_dbCacheBySymbol == null)
                _dbCacheBySymbol = new System.Collections.Generic.Dictionary<string, StudyCacheDynamic>();

            if (_mergeCacheBySymbol == null)
                _mergeCacheBySymbol = new System.Collections.Generic.Dictionary<string, StudyCacheDynamic>();

            // Do not request data directly for the fundamental inst.
            // It must be requested by the status!
            _dbCacheBySymbol.Add(symbol, null);
            // Unlike the initial variant this keeps existing entries, and Dictionary.Add throws if
            // the symbol is already present.
            _mergeCacheBySymbol.Add(symbol, null);
        }
        protected void RequetTSSExtraSymbolOnPropertyChanged(StudyCache cache, string symbol, BarWidthVal barWidth = null)
        {
            // Need to request TSS again when property is changed
            if (barWidth == null)
                barWidth = cache.BarWidth;

            // Changing the symbol, the bar width or the actual bar backs produces a new state
            // string, and a new state sends a new request.
            string studyStatusState = symbol + "_" + barWidth + "_" + cache.ActualBarBacks;
            if (_sentTSSRequestState == null)
                _sentTSSRequestState = new List<string>();

            // An identical state is skipped, so repeated property changes with the same values
            // send one request.
            if (!_sentTSSRequestState.Contains(studyStatusState))
            {
                // Remove previous records
                _sentTSSRequestState = _sentTSSRequestState.Where(item => !item.StartsWith(symbol)).ToList();
                _sentTSSRequestState.Add(studyStatusState);
                // Entries whose text starts with the symbol are dropped first, leaving at most the
                // new state for it.
                cache.StartWatchingTSSExtraSymbol(this, symbol, cache);
            }
        }

        protected void HandleDataChanged(object sender, Object parameters)
        {
            DataEventArgs dataEventArgs = parameters as DataEventArgs;
            // Payloads that are not DataEventArgs, and callbacks arriving before the TSC exists,
            // are ignored.
            if (dataEventArgs == null || FirstTSC == null)
            {
                return;
            }

            // Perhaps activity is needed during an update
            if (dataEventArgs.InstUpdates.Count > 0)
            {
                // Only the first instrument update of the event is handled.
                InstUpdate instData = dataEventArgs.InstUpdates[0];
                string symbol = instData.Instrument.Symbol;

                // Get time series and save
                SetTimeArrayBySymbol(symbol, dataEventArgs.TimeArray);

                // GainersLosers indi contains two instruments.
                // Need to check further
                if (!(this is GainersLosers))
                {
                    // For GainersLosers the symbol text picks the slot. A symbol containing
                    // neither "GAIN" nor "LOSE" is not stored, although its time array was saved.
                    FirstInstUpdate = instData;
                }
                else
                {
                    if (symbol.Contains("GAIN"))
                        InstUpdateList[0] = instData;
                    else if (symbol.Contains("LOSE"))
                        InstUpdateList[1] = instData;
                }

                // Merge price series data
                // Merging timestamps must be done before calling BaseCalculation, because the
                // actual bar backs may be changed.
                if (EnableTSE)
                    MergeDataSeries(symbol);

                // The raw callback payload is passed on as the sender.
                this.OnDataChanged(parameters, dataEventArgs);
            }
        }

        /// <summary>
        /// In TSE mode data is ready only when an update for this exact symbol exists and its
        /// database response has arrived. Otherwise any stored first update is enough.
        /// </summary>
        protected bool DataReady(string symbol)
        {
            if (EnableTSE)
                return _instUpdate != null
                    && _instUpdate.Where(item => item != null && item.Instrument.Symbol == symbol).FirstOrDefault() != null
                    && GetExtraSymbolDbCache(symbol) != null;
            else
                return FirstInstUpdate != null;
        }

        /// <summary>
        /// Outside TSE mode nothing is removed. In TSE mode all sent-request states are cleared, so
        /// the next request for any symbol is sent again.
        /// </summary>
        protected void RemoveDbCache(string symbol)
        {
            if (EnableTSE)
            {
                _instTimeArrayBySymbol.Remove(symbol);
                _dbCacheBySymbol.Remove(symbol);
                _mergeCacheBySymbol.Remove(symbol);
                _sentTSSRequestState.Clear();
            }
        }

        #region Private Methods
        private void SetTimeArrayBySymbol(string symbol, List<DateTime> timeArray)
        {
            if (_instTimeArrayBySymbol == null)
                _instTimeArrayBySymbol = new Dictionary<string, List<DateTime>>();

            if (_instTimeArrayBySymbol.ContainsKey(symbol))
                _instTimeArrayBySymbol[symbol] = timeArray;
            else
                _instTimeArrayBySymbol.Add(symbol, timeArray);
        }
        /// <summary>
        /// TryGetValue leaves null for an absent symbol, the same result as the null placeholder,
        /// so both count as not ready.
        /// </summary>
        private StudyCacheDynamic GetExtraSymbolDbCache(string symbol)
        {
            StudyCacheDynamic dbCache;
            _dbCacheBySymbol.TryGetValue(symbol, out dbCache);
            return dbCache;
        }
        /// <summary>
        /// Rebuilds the merged series from the database cache plus the latest update. Stored bars
        /// from the update's first time onward are removed, then the update's bars are appended.
        /// Example: stored times t1..t5 and update times t4..t6 remove t4 and t5, then append t4,
        /// t5 and t6, giving t1..t6.
        /// </summary>
        private void MergeDataSeries(string symbol)
        {
            // Get the newest database data of Merging TSC
            if (DataReady(symbol))
            {
                // The merged cache is started from the database cache for the symbol.
                StudyCacheDynamic mergeCache = new StudyCacheDynamic(GetExtraSymbolDbCache(symbol));

                // Get instrument data of the Merging TSC
                InstUpdate extraInstData = FirstInstUpdate;
                System.Collections.Generic.List<DateTime> extraTimeArray = GetTimeArrayBySymbol(symbol);
                // For GainersLosers the LOSE symbol reads slot 1 instead of slot 0.
                if ((this is GainersLosers) && symbol.EndsWith("LOSE"))
                    extraInstData = InstUpdateList[1];

                bool hasVolumeSeries = extraInstData.VolumeSeries != null;

                // Needs a non-empty time array, because its first time is the point where the
                // overwrite starts.
                DateTime earliestExtraDataTime = extraTimeArray[0];

                // Remove old data by the new one
                int extraIndex = mergeCache.TimeSeries.IndexOf(earliestExtraDataTime);
                // If the first update time is not found in the stored times, nothing is removed
                // and the new bars are appended after the stored ones.
                if (extraIndex >= 0)
                {
                    for (int i = mergeCache.TimeSeries.Count - 1; i >= extraIndex; i--)
                    {
                        mergeCache.TimeSeries.RemoveAt(i);
                        // Price rows are removed only where they exist, because the time series
                        // may be longer than the price series.
                        if (i < mergeCache.OpenSeries.Count)
                        {
                            mergeCache.OpenSeries.RemoveAt(i);
                            mergeCache.HighSeries.RemoveAt(i);
                            mergeCache.LowSeries.RemoveAt(i);
                            mergeCache.CloseSeries.RemoveAt(i);
                            mergeCache.VolumeSeries.RemoveAt(i);
                        }
                    }

                    // remove timestamp exceed close prices
                    if (mergeCache.TimeSeries.Count > mergeCache.CloseSeries.Count)
                    {
                        // Drops trailing times that have no close price, so times and closes line
                        // up again before appending.
                        for (int i = mergeCache.TimeSeries.Count - 1; i >= mergeCache.CloseSeries.Count; i--)
                            mergeCache.TimeSeries.RemoveAt(i);
                    }
                }

                // Add new data
                for (int i = 0; i < extraInstData.CloseSeries.Count; ++i)
                {
                    // The number of bars comes from CloseSeries, and an absent open, high or low
                    // series contributes NaN.
                    double openValue = extraInstData.OpenSeries != null ? extraInstData.OpenSeries[i] : double.NaN;
                    double highValue = extraInstData.HighSeries != null ? extraInstData.HighSeries[i] : double.NaN;
                    double lowValue = extraInstData.LowSeries != null ? extraInstData.LowSeries[i] : double.NaN;
                    double closeValue = extraInstData.CloseSeries != null ? extraInstData.CloseSeries[i] : double.NaN;

                    mergeCache.OpenSeries.Add(openValue);
                    mergeCache.HighSeries.Add(highValue);
                    mergeCache.LowSeries.Add(lowValue);
                    mergeCache.CloseSeries.Add(closeValue);

                    mergeCache.TimeSeries.Add(extraTimeArray[i]);

                    // Volume is appended only when the update carries a volume series.
                    if (hasVolumeSeries)
                    {
                        mergeCache.VolumeSeries.Add(extraInstData.VolumeSeries[i]);
                    }
                }

                // Stores the result and clears the series of the previously merged cache.
                SetMergeCacheBySymbol(symbol, mergeCache);
            }
        }
        #endregion

        /// <summary>
        /// The indexer adds or replaces the database cache, but the dictionary must already exist.
        /// If no live update has arrived, DataReady fails and the merge waits for the next
        /// HandleDataChanged.
        /// </summary>
        public void HandleTSEDBResponse(StudyCacheDynamic studyCacheDynamic)
        {
            _dbCacheBySymbol[studyCacheDynamic.ExtraSymbol] = studyCacheDynamic;

            MergeDataSeries(studyCacheDynamic.ExtraSymbol);

            // Called with a null DataEventArgs.
            OnDataChanged(studyCacheDynamic, null);
        }

        /// <summary>
        /// Always null. This is the value CreateInternalTSC passes to the TimeSeriesCache.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                return null;
            }
        }
    }
}
