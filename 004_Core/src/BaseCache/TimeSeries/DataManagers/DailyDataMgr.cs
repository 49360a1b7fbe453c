/*
 * Builds and refreshes the per-instrument double series of a daily-or-wider time series collection
 * (tsc). BuildBarsFromInstrument rebuilds every series of one instrument from its DailyCache,
 * folding each cached bar into the time slot found by binary search on the shared time array.
 * AddTick folds one updated bar into the slot returned by the time manager and returns an update
 * event, or null. Both share per-instrument volume and open-interest accumulators: the rebuild
 * records the last bar index and raw value, and AddTick subtracts that value when the same bar
 * arrives again. If AddTick runs first for an instrument, it starts from a zero accumulator and
 * logs at debug level.
 */
using System;
using System.Collections.Concurrent;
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
    internal class DailyDataMgr
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TSCDaily tsc;
        /// <summary>
        /// Per instrument, the DailyCache index and raw volume of the latest bar seen with positive
        /// volume. Entries are mutated in place by both methods, so the value stays correct only
        /// while each update of a bar replaces the one counted before.
        /// </summary>
        private ConcurrentDictionary<BaseInst, DataManagerUtil.VolumeAccumulator> instToLastVolume;
        /// <summary>
        /// Same bookkeeping as instToLastVolume, but for open interest.
        /// </summary>
        private ConcurrentDictionary<BaseInst, DataManagerUtil.OpenInterestAccumulator> instToLastOpenInt;

        internal DailyDataMgr(TSCDaily tsc)
        {
            this.tsc = tsc;
            instToLastVolume = new ConcurrentDictionary<BaseInst, DataManagerUtil.VolumeAccumulator>();
            instToLastOpenInt = new ConcurrentDictionary<BaseInst, DataManagerUtil.OpenInterestAccumulator>();
        }

        /// <summary>
        /// Moves a slot start one bar width forward and truncates to midnight. For example, WEEKLY
        /// with width 2 adds 14 days, and QUARTERLY with width 1 adds 3 months. A width type not
        /// listed returns the date unchanged and not truncated.
        /// </summary>
        private DateTime AddBarWidth(DateTime date)
        {
            switch (tsc.BarWidth.WidthType)
            {
                case BarWidthVal.BarWidthType.DAILY:
                    return date.AddDays(tsc.BarWidth.BarWidth).Date;
                case BarWidthVal.BarWidthType.WEEKLY:
                    return date.AddDays(tsc.BarWidth.BarWidth * 7).Date;
                case BarWidthVal.BarWidthType.MONTHLY:
                    return date.AddMonths(tsc.BarWidth.BarWidth).Date;
                case BarWidthVal.BarWidthType.QUARTERLY:
                    return date.AddMonths(tsc.BarWidth.BarWidth * 3).Date;
                case BarWidthVal.BarWidthType.YEARLY:
                    return date.AddYears(tsc.BarWidth.BarWidth).Date;
            }

            return date;
        }

        internal void BuildBarsFromInstrument(BaseInst inst, int maxTimeIndx)
        {
            // The window is [firstDate, lastDate), where lastDate is the exclusive end of the slot
            // at maxTimeIndx.
            var firstDate = tsc.timeMgr.TimeArray[0];
            firstDate = firstDate.Date;
            var lastDate = tsc.timeMgr.TimeArray[maxTimeIndx];
            lastDate = AddBarWidth(lastDate);
            // Treating index 0 as the oldest cached bar, the series are all NaN when the cache is
            // empty, its newest bar is before the window, or its oldest bar is at or after the
            // window end.
            var allNaN =
                !(inst.DailyCache.Count > 0 && inst.DailyCache[inst.DailyCache.NewestIndex].Time.Date >= firstDate
                  && inst.DailyCache[0].Time.Date < lastDate);
            PlainBar atoBar = null;
            var expectedResultIndx = -1;
            // When a TSE data manager reports an expected bar time, its merged bar is kept to
            // overwrite the BUY, SELL and ATO volume slots later. If that date is not a slot
            // start, BinarySearch returns a negative index and no overwrite happens.
            if (tsc.tseDataMgr != null)
            {
                var expected = tsc.tseDataMgr.GetExpectBarTime(inst);
                if (expected != DateTime.MinValue)
                {
                    var expectedResultDate = AddBarWidth(expected.Date);
                    expectedResultIndx = tsc.timeMgr.TimeArray.BinarySearch(expected.Date);
                    atoBar = tsc.tseDataMgr.MergeTSEBarWithOneMinutes(inst, expected, expectedResultDate);
                }
            }

            foreach (var serAndCols in tsc.instToSeries[inst])
            {
                var doubleList = serAndCols.DoubleVals;
                // Each series is rebuilt from scratch, so its length ends up exactly maxTimeIndx +
                // 1.
                doubleList.Clear();
                var i = inst.DailyCache.IndexClosestToDate(firstDate);
                var upper = inst.DailyCache.Count;
                // lastResult is the slot now accumulating, with -1 meaning none yet. lastInt
                // accumulates integer prices and lastDoubleVal accumulates volume or open
                // interest; both are reset after each flush.
                var curResultIndx = 0;
                var lastResult = -1;
                var lastInt = int.MinValue;
                double lastDoubleVal = double.NaN;
                if (allNaN)
                {
                    // An instrument without data in the window still gets one NaN per slot, so all
                    // series stay aligned with the time array.
                    for (var j = 0; j <= maxTimeIndx; ++j)
                        doubleList.Add(double.NaN);
                    continue;
                }

                for (; i < upper; ++i)
                {
                    var bar = (PlainBar) inst.DailyCache[i];
                    // This relies on cache order: the first bar at or past the window end stops
                    // the scan.
                    if (bar.Time.Date >= lastDate)
                        break;
                    // When the date is not a slot start, ~result - 1 gives the last slot starting
                    // before it, so the bar joins the slot that contains it. Example: for slots
                    // [d0, d7, d14] and a bar at d9, BinarySearch returns ~2, and ~~2 - 1 = 1,
                    // which is the d7 slot.
                    curResultIndx = tsc.timeMgr.TimeArray.BinarySearch(bar.Time.Date);
                    if (curResultIndx < 0)
                        curResultIndx = ~curResultIndx - 1;
                    // A bar earlier than the first slot yields -1 and is skipped.
                    if (curResultIndx < 0)
                        continue;
                    if (curResultIndx > maxTimeIndx)
                    {
                        log.Error("Unexpected late bar result " + bar.Time.Date + " " + lastDate);
                        break;
                    }

                    // A slot index going backwards means the cache is out of time order; the scan
                    // stops rather than overwrite earlier slots.
                    if (curResultIndx < lastResult)
                    {
                        log.Error("Bars out of order");
                        break;
                    }

                    if (curResultIndx > lastResult) //new result index, add it to the current bar
                    {
                        // Padding to lastResult makes the flushed value land exactly at index
                        // lastResult; earlier empty slots stay NaN.
                        while (doubleList.Count < lastResult)
                            doubleList.Add(double.NaN);
                        // For BUY, SELL and ATO volume, lastDoubleVal is always NaN here, so
                        // nothing is appended; those series are only padded after the loop.
                        if (serAndCols.Descriptor == TSCDescriptor.VOLUME
                            || serAndCols.Descriptor == TSCDescriptor.BUY_VOLUME
                            || serAndCols.Descriptor == TSCDescriptor.SELL_VOLUME
                            || serAndCols.Descriptor == TSCDescriptor.ATO_VOLUME)
                        {
                            if (!double.IsNaN(lastDoubleVal))
                            {
                                doubleList.Add(lastDoubleVal);
                                lastDoubleVal = double.NaN;
                            }
                        }
                        else if (serAndCols.Descriptor == TSCDescriptor.OPEN_INT)
                        {
                            if (!double.IsNaN(lastDoubleVal))
                            {
                                doubleList.Add(lastDoubleVal);
                                lastDoubleVal = double.NaN;
                            }
                        }
                        else if (!InstEnums.IsNotANumber(lastInt))
                        {
                            // Integer prices are converted to doubles using the instrument's
                            // scale.
                            doubleList.Add(TSCBarTypeBase.ScalePrice(lastInt, serAndCols.Descriptor,
                                AspenScale.scaleFactory(inst.InstData.Scale)));
                            lastInt = int.MinValue;
                        }

                        lastResult = curResultIndx;
                    }

                    bool volMod;

                    // Volume is summed across bars of the slot and open interest uses the
                    // instrument-type rule in MergePlainBarValue_OI. BUY, SELL and ATO volume are
                    // left NaN, and all other descriptors merge integer prices. The modified flag
                    // is not used during a rebuild.
                    if (serAndCols.Descriptor == TSCDescriptor.VOLUME)
                        lastDoubleVal =
                            DataManagerUtil.MergePlainBarVolume(bar, lastDoubleVal, serAndCols.Descriptor, out volMod);
                    else if (serAndCols.Descriptor == TSCDescriptor.OPEN_INT)
                        lastDoubleVal =
                            DataManagerUtil.MergePlainBarValue_OI(bar, lastDoubleVal, serAndCols.Descriptor, out volMod,
                                inst.InstData.InstType);
                    else if (serAndCols.Descriptor == TSCDescriptor.BUY_VOLUME
                             || serAndCols.Descriptor == TSCDescriptor.SELL_VOLUME
                             || serAndCols.Descriptor == TSCDescriptor.ATO_VOLUME)
                        lastDoubleVal = double.NaN;
                    else
                        lastInt = DataManagerUtil.MergePlainBar(bar, lastInt, serAndCols.Descriptor, out volMod);
                    // Later bars overwrite earlier ones, so after the loop the accumulator holds
                    // the last positive-volume bar within the window, ready for AddTick.
                    if (serAndCols.Descriptor == TSCDescriptor.VOLUME && bar.TicksOrVol > 0)
                    {
                        DataManagerUtil.VolumeAccumulator volAccum;
                        if (instToLastVolume.TryGetValue(inst, out volAccum))
                        {
                            volAccum.BarIndex = i;
                            volAccum.Volume = bar.TicksOrVol;
                        }
                        else instToLastVolume.TryAdd(inst, new DataManagerUtil.VolumeAccumulator(i, bar.TicksOrVol));
                    }
                    else if (serAndCols.Descriptor == TSCDescriptor.OPEN_INT &&
                             bar.OpenInterest > 0)
                    {
                        DataManagerUtil.OpenInterestAccumulator openAccum;
                        if (instToLastOpenInt.TryGetValue(inst, out openAccum))
                        {
                            openAccum.BarIndex = i;
                            openAccum.OpenInt = bar.OpenInterest;
                        }
                        else instToLastOpenInt.TryAdd(inst, new DataManagerUtil.OpenInterestAccumulator(i, bar.OpenInterest));
                    }
                }

                // Flushes the final slot. It pads to curResultIndx first, so the value lands at
                // the slot of the last bar processed.
                if (serAndCols.Descriptor == TSCDescriptor.VOLUME)
                {
                    if (!double.IsNaN(lastDoubleVal))
                    {
                        while (doubleList.Count < curResultIndx)
                            doubleList.Add(double.NaN);

                        doubleList.Add(lastDoubleVal);
                        lastDoubleVal = double.NaN;
                    }
                }
                else if (serAndCols.Descriptor == TSCDescriptor.OPEN_INT)
                {
                    if (!double.IsNaN(lastDoubleVal))
                    {
                        while (doubleList.Count < curResultIndx)
                            doubleList.Add(double.NaN);

                        doubleList.Add(lastDoubleVal);
                        lastDoubleVal = double.NaN;
                    }
                }
                else if (!InstEnums.IsNotANumber(lastInt))
                {
                    while (doubleList.Count < curResultIndx)
                        doubleList.Add(double.NaN);

                    doubleList.Add(TSCBarTypeBase.ScalePrice(lastInt, serAndCols.Descriptor,
                        AspenScale.scaleFactory(inst.InstData.Scale)));
                    lastInt = int.MinValue;
                }

                // BUY, SELL and ATO series are padded through the last slot, so the expected slot
                // can exist for the TSE overwrite below.
                if (serAndCols.Descriptor == TSCDescriptor.BUY_VOLUME
                    || serAndCols.Descriptor == TSCDescriptor.SELL_VOLUME
                    || serAndCols.Descriptor == TSCDescriptor.ATO_VOLUME)
                    while (doubleList.Count <= curResultIndx)
                        doubleList.Add(double.NaN);

                lastDoubleVal = double.NaN;
                // The expected slot is overwritten with the TSE actual volumes only if it lies
                // within the list. Any remaining slots up to maxTimeIndx are then padded with NaN.
                if (expectedResultIndx >= 0 && expectedResultIndx < doubleList.Count && atoBar != null)
                {
                    if (serAndCols.Descriptor == TSCDescriptor.BUY_VOLUME)
                        doubleList[expectedResultIndx] = atoBar.ActualBuyVolume;
                    else if (serAndCols.Descriptor == TSCDescriptor.SELL_VOLUME)
                        doubleList[expectedResultIndx] = atoBar.ActualSellVolume;
                    else if (serAndCols.Descriptor == TSCDescriptor.ATO_VOLUME)
                        doubleList[expectedResultIndx] = atoBar.ActualAtoVolume;
                }

                while (doubleList.Count <= maxTimeIndx) doubleList.Add(double.NaN);
            }
        }

        /// <summary>
        /// Returns null when the time manager gives no valid index, when the slot is older than the
        /// visible window, or when no series value changed. Even then, the ticking instrument's
        /// series may already have been extended or written.
        /// </summary>
        internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs eventArgs)
        {
            var tick = (PlainBar) eventArgs.CurBarCache[eventArgs.CurBar].AddAdjustmentFactory(0);
            var changedIndx = tsc.timeMgr.InsertUpdateNewTick(tick.Time);
            if (InstEnums.IsNotANumber(changedIndx))
                return null;
            //RefBarDate may not necessarily be the last entry in time array
            DateTime changedBarDate = DateTime.MinValue;

            // changedBarDate stays MinValue when the index is outside the time array, and this
            // disables the TSE merge below.
            if (changedIndx >= 0 && changedIndx < tsc.timeMgr.TimeArray.Count)
            {
                changedBarDate = tsc.timeMgr.TimeArray[changedIndx];
                tsc.timeMgr.CurBarTime = changedBarDate;
            }

            bool visibleChange = true;
            tsc.curRefBarIndex = tsc.timeMgr.RefBarIndex;
            // Example: with RefBarIndex 100 and BarsBack 20, changes at index 79 or lower are not
            // visible.
            if (changedIndx < tsc.curRefBarIndex - tsc.BarWindow.BarsBack)
                visibleChange = false; //the tick was so old it isn't visible

            var modified = false;
            // Also set when a series had to be extended. When set, the time array is pruned and
            // the reference index is re-read before the event is built.
            var newTimeSet = eventArgs.ChangedVal == BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED;
            var instUpdates = new InstUpdateCollection();
            // Every instrument of the collection gets an InstUpdate in the event, but only the
            // ticking instrument's series are changed.
            foreach (var inst2Series in tsc.instToSeries.Keys)
            {
                InstEntry[] instEntries = null;
                InstUpdate instUpdate = null;
                if (visibleChange)
                {
                    instEntries = tsc.GetInstEntries(inst2Series);

                    instUpdate = new InstUpdate(inst2Series, instEntries);
                }

                PlainBar atoBar = null;
                // The TSE bar covers from the changed slot start up to the next slot start, or
                // MaxValue when the changed slot is last. It is always merged for the ticking
                // instrument.
                var indxAfterTick = changedIndx + 1;
                var afterTick = DateTime.MaxValue;
                if (indxAfterTick < tsc.timeMgr.TimeArray.Count)
                    afterTick = tsc.timeMgr.TimeArray[indxAfterTick];
                if (tsc.tseDataMgr != null && changedBarDate != DateTime.MinValue)
                    atoBar = tsc.tseDataMgr.MergeTSEBarWithOneMinutes(inst, changedBarDate, afterTick);

                foreach (var series in tsc.instToSeries[inst2Series])
                {
                    var addedNew = false;
                    var newStart = int.MinValue;
                    if (inst.Equals(inst2Series))
                    {
                        var doubleList = series.DoubleVals;
                        // The list grows with NaN until changedIndx exists; addedNew records that
                        // growth.
                        while (doubleList.Count <= changedIndx)
                        {
                            doubleList.Add(double.NaN);
                            addedNew = true;
                        }

                        var newVal = doubleList[changedIndx];
                        bool barMod;
                        if (series.Descriptor == TSCDescriptor.VOLUME &&
                            tick.TicksOrVol > 0)
                        {
                            DataManagerUtil.VolumeAccumulator volAccum;
                            if (!instToLastVolume.TryGetValue(inst2Series, out volAccum))
                            {
                                if (log.IsDebugEnabled)
                                    log.Debug("Volume accumulator not defined for " + inst);

                                instToLastVolume.TryAdd(inst2Series, volAccum = new DataManagerUtil.VolumeAccumulator(0, 0));
                            }

                            // When the tick is the same cache bar as last recorded, or ChangedVal
                            // equals 0, the volume already counted is removed before MergeTSCBar
                            // adds the tick's full volume. Example: slot 500, recorded 200, bar
                            // now 250 gives 500 - 200 + 250 = 550. A NaN slot fails newVal > 0 and
                            // is left alone.
                            if (eventArgs.CurBar == volAccum.BarIndex || eventArgs.ChangedVal == 0)
                            {
                                if (newVal > 0)
                                    newVal -= volAccum.Volume;
                            }

                            volAccum.BarIndex = eventArgs.CurBar;
                            volAccum.Volume = tick.TicksOrVol;
                        }
                        else if (series.Descriptor == TSCDescriptor.OPEN_INT &&
                                 tick.OpenInterest > 0)
                        {
                            DataManagerUtil.OpenInterestAccumulator openAccum;
                            if (!instToLastOpenInt.TryGetValue(inst2Series, out openAccum))
                            {
                                if (log.IsDebugEnabled)
                                    log.Debug("Volume accumulator not defined for " + inst);

                                instToLastOpenInt.TryAdd(inst2Series, openAccum = new DataManagerUtil.OpenInterestAccumulator(0, 0));
                            }

                            // Same replace-instead-of-add logic as volume, using the open-interest
                            // accumulator.
                            if (eventArgs.CurBar == openAccum.BarIndex || eventArgs.ChangedVal == 0)
                            {
                                if (newVal > 0)
                                    newVal -= openAccum.OpenInt;
                            }

                            openAccum.BarIndex = eventArgs.CurBar;
                            openAccum.OpenInt = tick.OpenInterest;
                        }

                        newVal = DataManagerUtil.MergeTSCBar(
                            new TSCBar(tick, AspenScale.scaleFactory(inst.InstData.Scale)), newVal,
                            series.Descriptor, out barMod);

                        // For BUY, SELL and ATO volume, the TSE actual value replaces the merge
                        // result and always counts as modified.
                        if (series.Descriptor == TSCDescriptor.BUY_VOLUME
                            || series.Descriptor == TSCDescriptor.SELL_VOLUME
                            || series.Descriptor == TSCDescriptor.ATO_VOLUME)
                            if (tsc.tseDataMgr != null && atoBar != null)
                            {
                                if (series.Descriptor == TSCDescriptor.BUY_VOLUME)
                                    newVal = atoBar.ActualBuyVolume;
                                else if (series.Descriptor == TSCDescriptor.SELL_VOLUME)
                                    newVal = atoBar.ActualSellVolume;
                                else if (series.Descriptor == TSCDescriptor.ATO_VOLUME)
                                    newVal = atoBar.ActualAtoVolume;
                                barMod = true;
                            }

                        // Only a non-NaN, modified value is written. If the list grew but nothing
                        // was written, addedNew is cleared, so the NaN padding alone does not mark
                        // new times.
                        if (!double.IsNaN(newVal) && barMod)
                        {
                            modified = true;
                            newStart = changedIndx;
                            doubleList[changedIndx] = newVal;
                        }
                        else if (addedNew)
                        {
                            addedNew = false;
                        }
                    }

                    if (visibleChange)
                    {
                        // newStart is changedIndx when this series was written, and int.MinValue
                        // otherwise.
                        var seriesUpdate = new SeriesUpdate(inst2Series, series, newStart, addedNew, instEntries);
                        instUpdate.Add(seriesUpdate);
                    }

                    newTimeSet |= addedNew;
                }

                if (visibleChange)
                    instUpdates.Add(instUpdate);
            }

            if (!visibleChange || !modified)
                return null;

            if (newTimeSet)
            {
                tsc.PruneTimeAndUpdates();
                tsc.curRefBarIndex = tsc.timeMgr.RefBarIndex;
            }

            return new DataEventArgs(tsc.timeMgr.TimeArray, instUpdates, tsc.curRefBarIndex,
                DataEventArgs.DataEventType.UPDATE);
        }
    }
}
