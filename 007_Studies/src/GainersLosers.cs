/*
 * Plots a histogram of the difference between the last values of two instruments, Prefix + "GAIN"
 * minus Prefix + "LOSE", matched by timestamp to the chart's bars. Calculate is the entry point.
 * On first use it builds two internal time-series caches, then watches the two symbols and rebinds
 * them when the prefix changes. It pushes data-rule, bar-width and bar-window changes into both
 * caches and computes the difference only when none of these forced a rebuild and both feeds
 * report ready data. previousCache holds the latest chart cache, which later calls use to clear
 * change flags and to notify the chart.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Gainers-Losers doc
    /// </summary>
    /// <seealso cref="StudyMultipleTSC" />
    public class GainersLosers : StudyMultipleTSC
    {
        /// <summary>
        /// Only the LAST field is requested when either internal cache starts watching its
        /// instrument.
        /// </summary>
        private static TSCDescriptor[] Descriptors = new[] { TSCDescriptor.LAST };

        /// <summary>
        /// Suffixes appended to Prefix to form the two watched symbols; the default prefix "SET"
        /// gives "SETGAIN" and "SETLOSE".
        /// </summary>
        public const string GAIN = "GAIN";
        public const string LOSE = "LOSE";
        /// <summary>
        /// Cache from the latest Calculate call; ResetExtraSymbol and OnDataChanged notify through
        /// it, so both need Calculate to have run at least once.
        /// </summary>
        private StudyCache previousCache;

        public GainersLosers()
        {
            Parameters = new GainersLosersParameters();

            DefaultScale = AspenScale.AspenScaleInteger;

            // UseDownColor lets bars take DownColor (Line2) as well as Color;
            // CalculateGainersLosers calls Function.SetDisplayColor on this line after each
            // result.
            Lines.Add(new StudyLine(Resources.Line, 1.0f, ThemeColors.Line, PlotType.Histogram));
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColors.Line;
            Lines[0].DownColor = ThemeColors.Line2;
        }

        /// <summary>
        /// Gets the inst gain.
        /// </summary>
        /// <value>The inst gain.</value>
        private IInstrument InstGain
        {
            get { return FirstInst; }
            set { FirstInst = value; }
        }

        /// <summary>
        /// Gets the inst lose.
        /// </summary>
        /// <value>The inst lose.</value>
        private IInstrument InstLose
        {
            // InstList[1] exists only after CreateInternalTSCs has filled InstList with two
            // entries.
            get { return InstList[1]; }
            set { InstList[1] = value; }
        }

        /// <summary>
        /// Gets the inst update gain.
        /// </summary>
        /// <value>The inst update gain.</value>
        private InstUpdate InstUpdateGain
        {
            // Index 0 pairs with TSCs[0] and index 1 with TSCs[1], the same gain/lose order
            // StartWatching uses; EndWatching nulls both entries.
            get { return InstUpdateList[0]; }
            set { InstUpdateList[0] = value; }
        }

        /// <summary>
        /// Gets the inst update lose.
        /// </summary>
        /// <value>The inst update lose.</value>
        private InstUpdate InstUpdateLose
        {
            get { return InstUpdateList[1]; }
            set { InstUpdateList[1] = value; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            // Set when data rules, bar width or the bar window changed; a true value skips the
            // difference calculation on this call.
            bool rebuild = false;

            try
            {
                GainersLosersParameters parms = (GainersLosersParameters)Parameters;

                // Read before previousCache is replaced, so this is the previous call's bar-back
                // count; on the first call it is 0, which keeps hasBarBacks false below.
                int previousLoadedBars = previousCache != null ? previousCache.ActualBarBacks : 0;
                previousCache = cache;

                if (TSCs == null)
                {
                    // First call only: builds the two caches and the two-entry instrument and
                    // update lists that the index-based properties rely on.
                    CreateInternalTSCs(cache);
                }

                bool isDataRulesnull = false;

                if (InstGain == null || InstLose == null)
                {
                    isDataRulesnull = true;
                }
                else
                {
                    // A prefix change shows up as watched symbols that no longer start with it,
                    // e.g. still watching "SETGAIN" after Prefix became "ABC"; the old feeds are
                    // stopped and rebound.
                    if (!InstGain.Symbol.StartsWith(parms.Prefix) || !InstLose.Symbol.StartsWith(parms.Prefix))
                    {
                        if (TSCs != null)
                        {
                            EndWatching();
                        }

                        // Keeps the first three characters of the old gain symbol, e.g. "SET" from
                        // "SETGAIN", before both instruments are cleared.
                        parms.PreviousExtraSymbol = InstGain.Symbol.Substring(0, 3);
                        InstGain = null;
                        InstLose = null;

                        isDataRulesnull = true;
                    }
                }

                if (isDataRulesnull)
                {
                    // ExtraSymbol becomes the gain symbol, e.g. "ABCGAIN"; if a symbol isn't found
                    // its instrument stays null and this branch runs again next call.
                    parms.ExtraSymbol = parms.Prefix + GAIN;
                    StartWatching(cache, parms.Prefix);
                }

                if (cache.DataRulesChanged)
                {
                    DataRulesChanged(cache.DataRules);
                    // previousCache is the same object as cache here; clearing the flag on it and
                    // its master stops the next call from reapplying the rules.
                    previousCache.DataRulesChanged = false;
                    if (previousCache.MasterCache != null)
                    {
                        previousCache.MasterCache.DataRulesChanged = false;
                    }

                    rebuild = true;
                }

                bool hasBarBacks = false;
                // Only in TSE mode with an earlier count: 500 loaded before and 1000 now gives
                // true, while 0 now or the same 500 gives false.
                if (cache.EnableTSE)
                {
                    if (previousLoadedBars > 0)
                    {
                        hasBarBacks = cache.ActualBarBacks > 0 && cache.ActualBarBacks != previousLoadedBars;
                    }
                }

                // A new bar width goes to both internal caches, and in TSE mode each watched
                // symbol's data is requested again.
                if (FirstTSC.BarWidth.Equals(cache.BarWidth) == false)
                {
                    for (int i = 0; i < TSCs.Count; i++)
                    {
                        TSCs[i].BarWidth = cache.BarWidth;
                        if (cache.EnableTSE && InstUpdateList[i] != null)
                        {
                            RequetTSSExtraSymbolOnPropertyChanged(cache, InstUpdateList[i].Instrument.Symbol, null);
                        }
                    }

                    rebuild = true;
                }

                // && binds tighter than ||, so this reads BarWindowChanged || (EnableTSE &&
                // hasBarBacks).
                if (cache.BarWindowChanged || cache.EnableTSE && hasBarBacks)
                {
                    for (int i = 0; i < TSCs.Count; i++)
                    {
                        if (cache.EnableTSE && hasBarBacks && InstUpdateList[i] != null)
                        {
                            RequetTSSExtraSymbolOnPropertyChanged(cache, InstUpdateList[i].Instrument.Symbol, null);
                        }

                        SetBarWindow(TSCs[i], cache);
                    }

                    // Clearing the flag on the shared cache and its master keeps the window from
                    // being reapplied on every call.
                    previousCache.BarWindowChanged = false;
                    rebuild = true;

                    if (previousCache.MasterCache != null)
                    {
                        previousCache.MasterCache.BarWindowChanged = false;
                    }
                }

                // IsReady needs both update entries present and DataReady for each symbol; until
                // then the line keeps its previous data.
                if (!rebuild && IsReady())
                {
                    CalculateGainersLosers(cache, parms);
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console, so the line keeps its last data; with
                // prefix "SET" the tag reads "[SETGAIN-SETLOST]".
                Console.WriteLine("[{0}GAIN-{0}LOST] Calculate error:{1}", (Parameters as GainersLosersParameters).Prefix, e.Message);
            }
        }

        /// <summary>
        /// Calculates the gainers losers.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="parms">The parms.</param>
        private void CalculateGainersLosers(StudyCache cache, GainersLosersParameters parms)
        {
            try
            {
                // In TSE mode both feeds come from per-symbol study caches; otherwise closes come
                // from the InstUpdate entries and times from GetTimeArrayBySymbol.
                StudyCacheDynamic CacheGain = cache.EnableTSE ? GetStudyCacheBySymbol(parms.Prefix + GAIN) : null;
                StudyCacheDynamic CacheLose = cache.EnableTSE ? GetStudyCacheBySymbol(parms.Prefix + LOSE) : null;

                IList<double> g_closeSeries = cache.EnableTSE ? CacheGain.CloseSeries : InstUpdateGain.CloseSeries;
                IList<double> l_closeSeries = cache.EnableTSE ? CacheLose.CloseSeries : InstUpdateLose.CloseSeries;
                IList<DateTime> g_TimeSeries = cache.EnableTSE ? CacheGain.TimeSeries : GetTimeArrayBySymbol(parms.Prefix + GAIN);
                IList<DateTime> l_TimeSeries = cache.EnableTSE ? CacheLose.TimeSeries : GetTimeArrayBySymbol(parms.Prefix + LOSE);

                // Missing close series leave Line.DataArray unchanged rather than clearing it.
                if (cache.CloseSeries == null || g_closeSeries == null || l_closeSeries == null)
                {
                    return;
                }

                int count = cache.CloseSeries.Count;
                IList<DateTime> compairing_timeSeries = cache.TimeSeries;
                // One value per chart bar that has a timestamp; if the chart's time series is
                // shorter than its close series, later bars add nothing, so the result can be
                // shorter than count.
                List<double> diffArr = new List<double>(count);

                for (int i = 0; i < count; ++i)
                {
                    double data = Double.NaN;
                    if (compairing_timeSeries.Count > i)
                    {
                        DateTime dt = compairing_timeSeries[i];
                        // Bars are matched by exact timestamp through linear IndexOf searches. A
                        // chart bar found in both feeds with gain close 120 and lose close 80 gets
                        // 40; a bar missing from either feed, or with a NaN close, gets NaN.
                        int g_index = g_TimeSeries.IndexOf(dt);
                        if (g_index != -1 && (g_closeSeries.Count > g_index))
                        {
                            int l_index = l_TimeSeries.IndexOf(dt);
                            if (l_index > -1 && (l_closeSeries.Count > l_index) && !Double.IsNaN(g_closeSeries[g_index]) && !Double.IsNaN(l_closeSeries[l_index]))
                            {
                                data = g_closeSeries[g_index] - l_closeSeries[l_index];
                            }
                        }

                        diffArr.Add(data);
                    }
                }

                Line.DataArray = diffArr;

                if (Line.DataArray != null)
                {
                    Function.SetDisplayColor(Line, true, 0);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[{0}GAIN-{0}LOST] CalculateGainersLosers error:{1}", (Parameters as GainersLosersParameters).Prefix, e.Message);
            }
        }

        /// <summary>
        /// Starts the watching.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="prefix">The prefix.</param>
        private void StartWatching(StudyCache cache, string prefix)
        {
            // Each symbol is looked up and watched separately, so one can start while the other
            // stays null; in TSE mode the symbol is also registered with the DB cache and its data
            // requested.
            string g_symbol = prefix + GAIN;
            IInstrument instGain = cache.InstHandler.FindInstrument(g_symbol);
            if (instGain != null)
            {
                InstGain = instGain;
                TSCs[0].StartWatching(new IInstrument[] { InstGain }, Descriptors);

                if (cache.EnableTSE)
                {
                    AddDBCacheExtraSymbol(g_symbol);
                    RequetTSSExtraSymbolOnPropertyChanged(cache, g_symbol, null);
                }
            }

            string l_symbol = prefix + LOSE;
            IInstrument instLose = cache.InstHandler.FindInstrument(l_symbol);

            if (instLose != null)
            {
                InstLose = instLose;
                TSCs[1].StartWatching(new IInstrument[] { InstLose }, Descriptors);

                if (cache.EnableTSE)
                {
                    AddDBCacheExtraSymbol(l_symbol);
                    RequetTSSExtraSymbolOnPropertyChanged(cache, l_symbol, null);
                }
            }
        }

        /// <summary>
        /// Ends the watching.
        /// </summary>
        private void EndWatching()
        {
            // Needs both instruments non-null; Calculate calls this only from the branch where
            // both are set.
            TSCs[0].EndWatching(InstGain);
            TSCs[1].EndWatching(InstLose);
            RemoveDbCache(InstGain.Symbol);
            RemoveDbCache(InstLose.Symbol);

            // With both entries null, IsReady and OnDataChanged report not ready until the entries
            // are set again.
            for (int i = 0; i < 2; ++i)
            {
                InstUpdateList[i] = null;
            }
        }

        /// <summary>
        /// Applies the changed data rules to the internal TSCs.
        /// </summary>
        /// <param name="dataRules">The data rules.</param>
        private void DataRulesChanged(DataRules dataRules)
        {
            for (int i = 0; i < TSCs.Count; i++)
            {
                TSCs[i].TSCDataRules = dataRules;
            }
        }

        /// <summary>
        /// Is the ready.
        /// </summary>
        private bool IsReady()
        {
            // Any null entry, or a symbol whose data isn't ready, makes the whole study not ready.
            for (int i = 0; i < InstUpdateList.Count; i++)
            {
                if (InstUpdateList[i] == null || !DataReady(InstUpdateList[i].Instrument.Symbol))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the internal TSCs.
        /// </summary>
        /// <param name="cache">The cache.</param>
        private void CreateInternalTSCs(StudyCache cache)
        {
            // TSE mode is taken from the cache passed on the first call.
            EnableTSE = cache.EnableTSE;

            TSCs = new List<TimeSeriesCache>();
            InstList = new List<IInstrument>();
            InstUpdateList = new List<InstUpdate>();

            for (int i = 0; i < 2; ++i)
            {
                // Two caches, index 0 for gain and 1 for lose, each starting with the chart's bar
                // width, data rules and bar window; HandleDataChanged is their data callback.
                TimeSeriesCache tscInternal = new TimeSeriesCache(cache.CoreMain, HandleDataChanged, Dispatcher, cache.BarQueue, false)
                {
                    BarWidth = cache.BarWidth,
                    TSCDataRules = cache.DataRules
                };

                SetBarWindow(tscInternal, cache);
                TSCs.Add(tscInternal);
                // Null placeholders size both lists to two so the index setters for InstLose and
                // the update properties work.
                InstList.Add(null);
                InstUpdateList.Add(null);
            }
        }

        /// <summary>
        /// Resets the extra symbol.
        /// </summary>
        public override void ResetExtraSymbol()
        {
            StudyMultipleTSCParameters parms = Parameters as StudyMultipleTSCParameters;
            // When the base reset succeeds, ExtraSymbol becomes the prefix (uppercased by its
            // setter); the next Calculate finds the watched symbols no longer match and rebinds
            // them.
            if (parms.ResetExtraSymbol())
            {
                (Parameters as GainersLosersParameters).Prefix = parms.ExtraSymbol;
                previousCache.OnCacheInsideStudyChg(this);
            }
        }

        /// <summary>
        /// Called when [data changed].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="dataEventArgs">The data event args.</param>
        protected override void OnDataChanged(object parameter, DataEventArgs dataEventArgs)
        {
            // Notifies the chart cache only when both feeds are present and ready, so an update on
            // one symbol alone triggers nothing.
            if (InstUpdateGain != null && InstUpdateLose != null && DataReady(InstUpdateGain.Instrument.Symbol) && DataReady(InstUpdateLose.Instrument.Symbol))
            {
                previousCache.OnCacheInsideStudyChg(this);
            }
        }
    }

    public class GainersLosersParameters : StudyMultipleTSCParameters
    {
        private String prefix;

        public GainersLosersParameters()
        {
            prefix = "SET";
        }

        public String Prefix
        {
            get { return prefix; }
            // Stored uppercased, so "abc" becomes "ABC"; a null value throws
            // NullReferenceException.
            set { prefix = value.ToUpper(); }
        }

        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
