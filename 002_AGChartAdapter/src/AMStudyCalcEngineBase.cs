using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Charts.DataModels;
using SelreVel.Charts.ViewModels;
using SelreVel.Studies;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// How a chart's studies are computed on its layers' bars without the bars no layer has data for
    /// (the *NoNaN values of the layers): the chart's engine, of its chart manager and chart client.
    /// </summary>
    public abstract class AMStudyCalcEngineBase
    {
        protected AMChartManager amChart;
        protected AMChartClient amclient;
        protected Chart chart;

        protected AMStudyCalcEngineBase(AMChartManager _amChart, AMChartClient _amclient, Chart _chart)
        {
            this.amChart = _amChart;
            this.amclient = _amclient;
            this.chart = _chart;
        }

        public abstract bool PrepareLayerCacheNoNaN(UpdateFlag flag);
        public abstract bool PrepareLayerCacheNoNaN(int layerIdx, UpdateFlag flag);
        public abstract bool PreparePanelCacheNoNaN(ChartPanelViewModel panel, UpdateFlag flag);
        public abstract bool ValidateDataIsReady();
        protected abstract void ProcessMultiLayers(int firstTickPrimaryLayer, int curBar);
        protected abstract bool IsReadyStudyCache(int curBar);
        protected abstract int GetCacheFirstTickPrimarylayer();
        protected abstract List<int> GetNaNIndexFromNonPrimaryCache(List<StudyCache> studyCaches, int startIndex, int endIndex);

        /// <summary>a copy of the cache to compute on (the caller releases it)</summary>
        protected StudyCache PrepareStudyCache(StudyCache cache)
        {
            // a null cache gives null, and callers have to handle it.
            return cache == null ? null : new StudyCacheDynamic(cache);
        }

        private static IEnumerable<IList<double>> Series(StudyCache cache)
        {
            // null series are left out, so pruning and gap inserts touch only the series the cache
            // has.
            return new[] { cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, cache.VolumeSeries,
                cache.OpenInterestSeries, cache.BuyVolumeSeries, cache.SellVolumeSeries, cache.ATOVolumeSeries, cache.ValueSeries }
                .Where(series => series != null);
        }

        /// <summary>drops the bar at index from all series of the cache</summary>
        protected void PruneNaN(StudyCache cache, int index)
        {
            // an index past a series' end skips that series instead of throwing.
            if (cache.TimeSeries != null && index < cache.TimeSeries.Count)
                cache.TimeSeries.RemoveAt(index);
            foreach (IList<double> series in Series(cache))
            {
                if (index < series.Count)
                    series.RemoveAt(index);
            }
        }

        /// <summary>a compared layer's cache on the primary layer's times: its own times the primary has not go, the primary's it has not come as gaps</summary>
        protected void MergeTimeSeriesOfMultipleLayer(ChartLayerViewModel layer, StudyCache cache)
        {
            // the indexes must come in descending order: removing 2 before 5 would shift the old
            // bar 6 into 5 and remove it instead.
            foreach (int index in layer.RemoveTimeSeriesIndexes ?? new List<int>())
            {
                PruneNaN(cache, index);
            }
            foreach (DateTime time in layer.AddTimeSeriesValues ?? new List<DateTime>())
            {
                int index = 0;
                // each time goes before the first later one, keeping TimeSeries ascending; every
                // series gets a NaN at that same place.
                while (index < cache.TimeSeries.Count && cache.TimeSeries[index] < time)
                    index++;
                cache.TimeSeries.Insert(index, time);
                foreach (IList<double> series in Series(cache))
                {
                    // a series shorter than index gets no gap.
                    if (index <= series.Count)
                        series.Insert(index, double.NaN);
                }
            }
        }

        /// <summary>the first bar from which every cache has data (-1 when one has none)</summary>
        protected int GetCacheFirstTickFromAllLayers(List<StudyCache> caches)
        {
            // an empty list gives -1.
            int first = -1;
            foreach (StudyCache cache in caches)
            {
                IList<double> closes = cache.CloseSeries;
                int i = 0;
                while (closes != null && i < closes.Count && double.IsNaN(closes[i]))
                    i++;
                if (closes == null || i == closes.Count)
                    return -1;
                // the latest first bar over all caches: first closes at 2 and at 5 give 5.
                first = Math.Max(first, i);
            }
            return first;
        }
    }
}
