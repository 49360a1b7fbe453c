using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using System;
using System.Linq;

namespace SelreVel.Studies
{
    /// <summary>
    /// Base class of Studies that use fundamental data.
    /// </summary>
    public abstract class StudyFundamentalData : StudyMultipleTSC
    {
        // For TSE mode
        static protected int OPEN = 0;
        static protected int HIGH = 1;
        static protected int LOW = 2;
        static protected int CLOSE = 3;

        protected StudyCache previousCache;

        static protected TSCDescriptor[] Descriptors = new TSCDescriptor[]
        {
            TSCDescriptor.LAST
        };

        /// <summary>
        /// This method creates an TimeSeriesCache and brings it up to date when the caller determines
        /// that the Framework must recalculate the data.
        /// </summary>
        /// <param name="cache">Common stuff the item needs.</param>
        /// <returns>true if tsc has changed</returns>
        protected bool BaseCalculation(StudyCache cache)
        {
            FundamentalDataParameters parameters = (FundamentalDataParameters)Parameters;

            // Get actual bar back count in previous calculation
            // If it is different from that in this calculation, the return series data must be updated.
            int actualBarBackInPrevCal = (previousCache != null) ? previousCache.ActualBarBacks : 0;

            // This must come after the old bar-back count is read above. From here previousCache
            // is the current cache, and the flags below are cleared on it.
            previousCache = cache;

            // Every later step uses FirstTSC without a null check, so it is created on the first
            // call.
            if (FirstTSC == null)
            {
                CreateInternalTSC(cache);
            }

            // Use default symbol if the study chart symbol has changed
            if (cache.Instrument != null && cache.Instrument.Symbol != parameters.Symbol)
            {
                // Symbol follows the chart instrument on every calculation, so FundamentalLabel,
                // and with it the watched instrument, changes when the chart symbol does.
                parameters.Symbol = cache.Instrument.Symbol;
            }

            bool instChanged = false;
            if (FirstInst == null)
            {
                instChanged = true;
            }
            else
            {
                // Compared with the underscore label, e.g. "ABC_Q", not the bare symbol. A change
                // stops watching the old instrument and drops its DB cache.
                if (FirstInst.Symbol != parameters.FundamentalLabel)
                {
                    if (FirstTSC != null)
                    {
                        FirstTSC.EndWatching(FirstInst);
                        RemoveDbCache(FirstInst.Symbol);
                    }
                    parameters.PreviousExtraSymbol = FirstInst.Symbol;
                    FirstInst = null;
                    instChanged = true;
                }
            }

            if (instChanged)
            {
                // If no instrument matches, FirstInst stays null, so the lookup is retried on
                // every call.
                IInstrument newInstMerge = cache.InstHandler.FindInstrument(parameters.FundamentalLabel);
                if (newInstMerge != null)
                {
                    FirstInst = newInstMerge;
                    FirstTSC.StartWatching(new IInstrument[] { FirstInst }, Descriptors);
                    if (cache.EnableTSE)
                    {
                        InitialAddDBCacheExtraSymbol(parameters.FundamentalLabel);
                        RequetTSSExtraSymbolOnPropertyChanged(cache, parameters.FundamentalLabel);
                    }
                }
            }

            bool tscChanged = false;
            if (cache.DataRulesChanged)
            {
                FirstTSC.TSCDataRules = cache.DataRules;

                // Do not refresh anymore.
                previousCache.DataRulesChanged = false;
                if (previousCache.MasterCache != null) previousCache.MasterCache.DataRulesChanged = false;
                tscChanged = true;
            }

            // Only counts in TSE mode after a calculation with a positive count. For example, 200
            // then 300 is a change, 200 then 0 is not, and the first call never is.
            bool actualBarBackChanged = false;
            if (cache.EnableTSE && actualBarBackInPrevCal > 0)
                actualBarBackChanged = cache.ActualBarBacks > 0 && cache.ActualBarBacks != actualBarBackInPrevCal;

            // This check MUST occur AFTER the DataRules check.
            // Otherwise, the TSC will request old date range for the new bar width 
            // because BarWindowChanged is also true when bar width is changed.
            if (!FirstTSC.BarWidth.Equals(cache.BarWidth))
            {
                FirstTSC.BarWidth = cache.BarWidth;

                // If the BarWidth is changed, we need to request the TSS again when TSE option is enabled
                if (cache.EnableTSE)
                {
                    RequetTSSExtraSymbolOnPropertyChanged(cache, parameters.FundamentalLabel);
                }
                tscChanged = true;
            }

            if (cache.BarWindowChanged || (cache.EnableTSE & actualBarBackChanged))
            {
                if (cache.EnableTSE & actualBarBackChanged)
                {
                    RequetTSSExtraSymbolOnPropertyChanged(cache, parameters.FundamentalLabel);
                }

                SetBarWindow(FirstTSC, cache);

                // Do not refresh anymore.
                previousCache.BarWindowChanged = false;
                if (previousCache.MasterCache != null) previousCache.MasterCache.BarWindowChanged = false;
                tscChanged = true;
            }

            return tscChanged;
        }

        protected System.Collections.Generic.List<double> CalculateFundamental(StudyCache cache, string extraSymbol)
        {
            try
            {
                // In TSE mode the data comes from the symbol's own study cache. A missing cache
                // raises an exception, which the catch turns into a null result.
                StudyCacheDynamic mergeCache = cache.EnableTSE ? GetStudyCacheBySymbol(extraSymbol) : null;

                System.Collections.Generic.IList<double> extraPriceSeries = cache.EnableTSE ? mergeCache.CloseSeries : FirstInstUpdate.CloseSeries;

                if (cache.CloseSeries == null || extraPriceSeries == null)
                {
                    return null;
                }

                System.Collections.Generic.IList<DateTime> extraTimeSeries = cache.EnableTSE ? mergeCache.TimeSeries : GetTimeArrayBySymbol(extraSymbol);

                int mainTscCount = cache.CloseSeries.Count;
                System.Collections.Generic.IList<DateTime> mainTimeSeries = cache.TimeSeries;

                // Output is aligned to the main bars. Each main bar's time is looked up in the
                // extra series and takes that close, or NaN when no bar has the same time. Bars
                // past the end of the main time series get no entry, so the list can be shorter
                // than mainTscCount.
                System.Collections.Generic.List<double> data = new System.Collections.Generic.List<double>(mainTscCount);

                // Need to calculate from left to right because the StochasticCalculation needs the previous valid value.
                for (int i = 0; i < (mainTscCount); i++)
                {
                    double outVal = double.NaN;
                    if (mainTimeSeries.Count > i)
                    {
                        DateTime extraSymbolTime = mainTimeSeries[i];
                        // Linear search per bar; with duplicate times the first match wins.
                        int extraIndex = extraTimeSeries.IndexOf(extraSymbolTime);
                        if (extraIndex != -1)
                        {
                            // Found the matching time in other stock's time series.
                            if (extraPriceSeries.Count > extraIndex)
                            {
                                outVal = extraPriceSeries[extraIndex];
                            }
                        }
                        data.Add(outVal);
                    }
                }

                return data;
            }
            catch (Exception e)
            {
                // Any failure gives null, like a missing series, so callers must handle null.
                Console.WriteLine("[StudyFundamentalData] CalculateFundamental {0}. Error:{1}", Parameters.GetParamValueLabel(), e.Message);
                return null;
            }
        }

        /// <summary>
        /// This uses previousCache, which only BaseCalculation assigns.
        /// </summary>
        protected override void OnDataChanged(object sender, DataEventArgs dataEventArgs)
        {
            // Reset the extraInst
            if (DataReady((this.Parameters as FundamentalDataParameters).FundamentalLabel))
                previousCache.OnCacheInsideStudyChg(this);
        }
    }
}
