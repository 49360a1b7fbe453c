/*
 * Fills one instrument's series in a TSCIntraDay by merging source bars into the bar times of its
 * time manager. The source is the intraday cache or the one-minute cache, chosen by
 * IsIntradayWidth. BuildBarsFromInstrument resets every series to NaN up to maxTimeIndex and
 * merges the whole cache from the first bar time on. AddTick rebuilds only the slot a changed bar
 * falls in and returns it as an UPDATE event. Both use SlotOf to map a bar time to a slot and
 * Merge to fold a bar into a value, where NaN means no bar yet.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>
    /// Builds X-minute bars from the one-minute (or the server's intraday) bars of an instrument: the bars of
    /// each bar time of the time manager (the trading sessions' times) merge into it: first open, highest high,
    /// lowest low, last close, summed volume. Bars outside the sessions' bar times are left out.
    /// </summary>
    internal class IntraDayDataMgr
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly TSCIntraDay tsc;

        internal IntraDayDataMgr(TSCIntraDay tsc)
        {
            this.tsc = tsc;
        }

        private BarCache SourceCache(BaseInst inst)
        {
            return tsc.IsIntradayWidth ? inst.IntradayCache : inst.OneMinuteCache;
        }

        /// <summary>The bar time index the source bar falls in, or -1 when it falls in none.</summary>
        private int SlotOf(DateTime time)
        {
            List<DateTime> times = tsc.timeMgr.TimeArray;
            // Returns -1 for an empty time array or a bar before the first bar time; that check
            // also guarantees the index below is at least 0.
            if (times.Count == 0 || time < times[0])
                return -1;
            int indx = times.BinarySearch(time);
            // A miss gives the complement of the insertion point, so ~indx - 1 is the last bar
            // time before the bar.
            if (indx < 0)
                indx = ~indx - 1;
            // A slot ends BarWidth minutes after its start (at least 1) or at the next bar time,
            // whichever comes first. For example, with bar times 09:30 and 09:35 and width 5, a
            // bar at 09:37 lands in slot 1, but a bar at 09:42 is past 09:40 and gets -1.
            DateTime slotEnd = times[indx].AddMinutes(Math.Max(1, tsc.BarWidth.BarWidth));
            if (indx + 1 < times.Count && times[indx + 1] < slotEnd)
                slotEnd = times[indx + 1];
            return time < slotEnd ? indx : -1;
        }

        /// <summary>Merges a source bar into the value of the series at the bar time.</summary>
        private static double Merge(double val, PlainBar bar, TSCDescriptor descriptor, AspenScale scale)
        {
            // OPEN keeps the first value and CLOSE the latest, so bars must be merged oldest
            // first. VOLUME adds and skips NoNum: bars of 100 and 250 give 0+100, then 350.
            switch ((TSCDescriptor.IdEnum)descriptor.Id)
            {
                case TSCDescriptor.IdEnum.OPEN:
                    return double.IsNaN(val) ? TSCBarTypeBase.ScalePrice(bar.Open, descriptor, scale) : val;
                case TSCDescriptor.IdEnum.HIGH:
                    double high = TSCBarTypeBase.ScalePrice(bar.High, descriptor, scale);
                    return double.IsNaN(val) || high > val ? high : val;
                case TSCDescriptor.IdEnum.LOW:
                    double low = TSCBarTypeBase.ScalePrice(bar.Low, descriptor, scale);
                    return double.IsNaN(val) || low < val ? low : val;
                case TSCDescriptor.IdEnum.CLOSE:
                case TSCDescriptor.IdEnum.AVG_TICK:
                    double close = TSCBarTypeBase.ScalePrice(bar.Close, descriptor, scale);
                    return double.IsNaN(close) ? val : close;
                case TSCDescriptor.IdEnum.VOLUME:
                    if (InstEnums.IsNotANumber(bar.TicksOrVol))
                        return val;
                    return (double.IsNaN(val) ? 0 : val) + bar.TicksOrVol;
                case TSCDescriptor.IdEnum.OPEN_INT:
                    return InstEnums.IsNotANumber(bar.OpenInterest) ? val : bar.OpenInterest;
                default:
                    return val;
            }
        }

        internal void BuildBarsFromInstrument(BaseInst inst, int maxTimeIndex)
        {
            List<TSCSeries> seriesList = tsc.instToSeries[inst];
            foreach (TSCSeries series in seriesList)
            {
                // Series are refilled with NaN before the early return below, so an instrument
                // without source bars still gets maxTimeIndex+1 slots.
                series.DoubleVals.Clear();
                for (int i = 0; i <= maxTimeIndex; i++)
                    series.DoubleVals.Add(double.NaN);
            }
            BarCache cache = SourceCache(inst);
            if (cache == null || cache.Count == 0 || tsc.timeMgr.TimeArray.Count == 0)
                return;
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            // The walk starts at the bar nearest the first bar time, but never before the cache's
            // oldest bar.
            int first = Math.Max(cache.OldestIndex, cache.IndexClosestToDate(tsc.timeMgr.TimeArray[0]));
            for (int i = first; i <= cache.NewestIndex; i++)
            {
                PlainBar bar = cache[i] as PlainBar;
                if (bar == null)
                    continue;
                int slot = SlotOf(bar.Time);
                if (slot < 0)
                    continue;
                // Bars are walked in time order, so the first bar past maxTimeIndex ends the walk.
                if (slot > maxTimeIndex)
                    break;
                foreach (TSCSeries series in seriesList)
                    series.DoubleVals[slot] = Merge(series.DoubleVals[slot], bar, series.Descriptor, scale);
            }
        }

        /// <summary>A new or changed source bar: the bar time it falls in is built again and sent as an update.</summary>
        internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs args)
        {
            BarCache cache = args.CurBarCache as BarCache;
            if (cache == null || args.CurBar < 0 || args.CurBar >= cache.Count)
                return null;
            BaseBar changed = cache[args.CurBar];
            int slot = tsc.timeMgr.InsertUpdateNewTick(changed.Time);
            // Returns null when the time manager gives NoNum or a negative slot, or a slot
            // different from SlotOf, which happens when the bar lies outside any session slot.
            if (InstEnums.IsNotANumber(slot) || slot < 0 || SlotOf(changed.Time) != slot)
                return null;

            DateTime slotStart = tsc.timeMgr.TimeArray[slot];
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            List<TSCSeries> seriesList = tsc.instToSeries[inst];
            InstEntry[] entries = tsc.GetInstEntries(inst);
            InstUpdate instUpdate = new InstUpdate(inst, entries);
            foreach (TSCSeries series in seriesList)
            {
                // The series is padded so that the slot index exists even if the time array has
                // grown.
                while (series.DoubleVals.Count <= slot)
                    series.DoubleVals.Add(double.NaN);
                double val = double.NaN;
                // The slot is rebuilt from NaN rather than adding the changed bar on top, so
                // volume is not counted twice. Bars before slotStart are skipped, and the scan
                // stops at the first bar in another slot. A negative start index skips the scan
                // and leaves NaN.
                for (int i = cache.IndexClosestToDate(slotStart); i >= 0 && i <= cache.NewestIndex; i++)
                {
                    PlainBar bar = cache[i] as PlainBar;
                    if (bar == null || bar.Time < slotStart)
                        continue;
                    if (SlotOf(bar.Time) != slot)
                        break;
                    val = Merge(val, bar, series.Descriptor, scale);
                }
                series.DoubleVals[slot] = val;
                // Each series gets its own SeriesUpdate, and all of them go into one InstUpdate
                // for this instrument.
                instUpdate.Add(new SeriesUpdate(inst, series, slot, false, entries));
            }
            InstUpdateCollection updates = new InstUpdateCollection();
            updates.Add(instUpdate);
            return new DataEventArgs(tsc.timeMgr.TimeArray, updates, tsc.timeMgr.RefBarIndex, DataEventArgs.DataEventType.UPDATE);
        }
    }
}
