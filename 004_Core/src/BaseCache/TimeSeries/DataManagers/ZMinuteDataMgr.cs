/*
 * Maintains the double-valued price series of a zero-minute time series container. It can rebuild
 * an instrument's series in bulk from its zero-minute tick cache, or merge each incoming
 * time-and-sales tick into the series as the tick arrives. The container's time manager supplies
 * the shared time array, the per-instrument list of tick groups and the reference bar index; each
 * tick group holds a time, a first and last cache index and a first-tick volume. AddTick is the
 * entry point for live ticks and picks an equal-volume, equal-tick or plain path from the bar
 * width type. The two grouped paths first extend or create tick groups through addTTIs and then
 * re-merge each group's price, while the plain path merges the tick straight into the bar at its
 * time. The live paths return a DataEventArgs describing the changed series, or null when there is
 * nothing to publish.
 */
using System;
using System.Collections.Generic;

using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>
    /// Holds no series state of its own; all series data, tick groups and the time array live in
    /// the container and its time manager, which this class reads and mutates.
    /// </summary>
    internal class ZMinuteDataMgr
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Container whose time manager, series map, bar width and bar window are read here, and
        /// whose curRefBarIndex field the live tick paths overwrite.
        /// </summary>
        TSCZMinute tsc;

        internal ZMinuteDataMgr(TSCZMinute tsc)
        {
            this.tsc = tsc;
        }

        /// <summary>
        /// Rebuilds every series of inst from scratch. Each supported series becomes maxTimeIndx +
        /// 1 NaN slots, then the ticks of each tick group are merged into one price written at the
        /// slot of the group's time. Any exception stops the rebuild and is only logged, so series
        /// handled before it keep their new data and later ones may be left cleared or partly
        /// filled.
        /// </summary>
        internal void BuildBarsFromInstrument(Instruments.BaseInst inst, int maxTimeIndx)
        {
            try
            {
                // This is the volume cap passed to every merge: the target bar volume in
                // equal-volume mode, otherwise Int32.MaxValue, which is effectively unlimited.
                int maxBarVol = (int)(tsc.timeMgr.TargetBarVolume);
                if (tsc.BarWidth.WidthType != Core.API.TSC.BarWidthVal.BarWidthType.EQUIVOL)
                {
                    maxBarVol = Int32.MaxValue;
                }

                foreach (TSCSeries s in tsc.instToSeries[inst])
                {
                    List<double> data = s.DoubleVals;
                    // The series is cleared before the switch, so a series with an unsupported
                    // descriptor ends up empty rather than NaN-filled.
                    data.Clear();

                    switch (s.Descriptor.Id)
                    {
                        // Only these price descriptors are rebuilt; every other descriptor takes
                        // the default branch.
                        case (int)TransactionElement.EnumType.LAST:
                        case (int)TransactionElement.EnumType.BID:
                        case (int)TransactionElement.EnumType.ASK:
                        case (int)TransactionElement.EnumType.HIGH:
                        case (int)TransactionElement.EnumType.LOW:
                            {
                                // create base data for the bars
                                // indexes used in iterations below
                                for (int i = 0; i <= maxTimeIndx; i++)
                                    data.Add(Double.NaN);

                                // With no tick groups the series stays all NaN.
                                List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx> ttis = tsc.timeMgr.TimeTicksArray(inst);
                                if (ttis == null || ttis.Count <= 0)
                                    break;

                                int t = 0;
                                foreach (Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx tti in ttis)
                                {
                                    // find the time's index in the time array
                                    // first, try to find an exact match
                                    // call to BinarySearch using comparer compatible with rest of array
                                    t = tsc.timeMgr.TimeArray.BinarySearch(tti.Time, API.TimeServices.AspenDate.DTC);
                                    // if t is negative, the key was not found
                                    if (t < 0 || tti.Time != tsc.timeMgr.TimeArray[t])
                                    {
                                        // A group time that is absent from the time array, or that
                                        // the search matched only approximately, is logged and
                                        // skipped, leaving its slot NaN.
                                        log.Error("Couldn't find time " + tti.Time + " in time array");
                                        continue;
                                    }
                                    // The running price starts at Int32.MinValue, and each
                                    // MergeTSTick call folds one tick from the inclusive cache
                                    // range FirstIdx..SecondIdx into it.
                                    int price = Int32.MinValue;
                                    for (int i = tti.FirstIdx; i <= tti.SecondIdx; i++)
                                    {
                                        API.BarCaches.TimeAndSalesTick ts = (API.BarCaches.TimeAndSalesTick)inst.ZeroMinuteCache[i];
                                        bool changed;
                                        long size = ts.Size;
                                        // In equal-volume mode a group's first tick can be shared
                                        // with the previous group, so only this group's share,
                                        // FirstTickVol, counts. For example, a 250-lot tick with a
                                        // target of 100 is split by addTTIs into groups whose
                                        // first-tick volumes are 100, 100 and 50.
                                        if (i == tti.FirstIdx && tsc.BarWidth.WidthType == Core.API.TSC.BarWidthVal.BarWidthType.EQUIVOL)
                                            size = tti.FirstTickVol;
                                        price = DataManagerUtil.MergeTSTick(ts, size, price, s.Descriptor, out changed, maxBarVol);
                                    }
                                    // The merged integer feed price is turned into a double using
                                    // the descriptor and the instrument's scale.
                                    API.Price.AspenPrice aPrice = TSCBarTypeBase.BuildAspenPrice(
                                        price, s.Descriptor, API.Price.AspenScale.scaleFactory(inst.InstData.Scale));
                                    data[t] = aPrice.DoubleValue;
                                }
                                break;
                            }
                        default:
                            // Unsupported series are left empty; the log call only happens when
                            // debug logging is on.
                            if (log.IsDebugEnabled)
                            {
                                log.Debug(s.Descriptor + " not supported for zero minute bars");
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Creates the tick groups for the current cache bar, registers each one with the time
        /// manager, and returns them in order, with firstTTI at the head when given (a group just
        /// extended to this bar). Group times are kept distinct by setting successive tick counts
        /// on minute, starting at ticksInMinute. lastTTI is set to the newest group created; if
        /// none is created it stays as passed, and the list holds only firstTTI or nothing.
        /// </summary>
        private List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx> addTTIs(
            ref Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx lastTTI,
            Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx firstTTI,
            Instruments.BaseInst inst,
            DateTime minute, long ticksInMinute,
            API.BarCaches.BarCacheEventArgs eventArgs,
            long newVolume)
        {
            List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx> list =
                new List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx>();
            if (firstTTI != null)
                list.Add(firstTTI);

            // Equal-volume mode cuts the volume into groups of TargetBarVolume plus one remainder
            // group, all spanning only CurBar. For example, a target of 100 and newVolume of 250
            // give groups of 100, 100 and 50 at tick counts k, k+1 and k+2; exactly 100 takes the
            // else branch and gives one group of 100.
            if (tsc.BarWidth.WidthType == API.TSC.BarWidthVal.BarWidthType.EQUIVOL)
            {
                while (newVolume > 0)
                {
                    DateTime time = API.TimeServices.AspenDate.SetTickCount(minute, ticksInMinute++);

                    if (newVolume > tsc.timeMgr.TargetBarVolume)
                    {
                        Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx ttIndx =
                            new Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx(
                            time, eventArgs.CurBar, eventArgs.CurBar, tsc.timeMgr.TargetBarVolume);

                        tsc.timeMgr.AddTimeTicksIndx(inst, ttIndx);
                        list.Add(ttIndx);
                        lastTTI = ttIndx;
                        newVolume -= tsc.timeMgr.TargetBarVolume;
                    }
                    else
                    {
                        Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx ttIndx =
                            new Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx(
                            time, eventArgs.CurBar, eventArgs.CurBar, newVolume);

                        tsc.timeMgr.AddTimeTicksIndx(inst, ttIndx);
                        list.Add(ttIndx);
                        lastTTI = ttIndx;
                        newVolume = 0;
                    }
                }
            }
            else if (newVolume > 0)
            {
                // add a new tick
                // create 0 min time
                DateTime time = API.TimeServices.AspenDate.SetTickCount(minute, ticksInMinute++);

                API.BarCaches.TimeAndSalesTick ts = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[eventArgs.CurBar];
                // Other width types get a single group for the bar with a volume of 1, whatever
                // the tick's size.
                Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx ttIndx =
                    new Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx(time, eventArgs.CurBar, eventArgs.CurBar, 1);

                tsc.timeMgr.AddTimeTicksIndx(inst, ttIndx);
                list.Add(ttIndx);
                lastTTI = ttIndx;
            }

            return list;
        }

        /// <summary>
        /// Live equal-volume path. It first spreads the tick's volume over tick groups: it tops up
        /// the instrument's last group, then opens new groups through addTTIs. It then registers
        /// the newest group's time and re-merges the price of every affected group into the
        /// instrument's series.
        /// </summary>
        private API.TSC.DataEventArgs AddEquiVolTick(
            Instruments.BaseInst inst, API.BarCaches.BarCacheEventArgs eventArgs)
        {
            API.BarCaches.TimeAndSalesTick ts = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[eventArgs.CurBar];
            // A missing cache entry at CurBar is logged and produces no event.
            if (ts == null)
            {
                log.Error("Called with invalid bar index " + eventArgs.CurBar);
                return null;
            }

            // Null when the instrument has no groups yet; the first tick then starts groups at its
            // own time with a tick count of 0.
            Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx lastTTI = tsc.timeMgr.LastTimeTicksIndx(inst);
            List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx> ttis = null;
            long newVolume = tsc.timeMgr.GetTickVolume(ts);
            if (lastTTI == null)
            {
                // no ticks yet
                ttis = addTTIs(ref lastTTI,
                    null,
                    inst, ts.Time, 0, eventArgs, newVolume);
            }
            else
            {
                // add the data to the last tick
                long volRemaining = tsc.timeMgr.TargetVolumeRemaining(inst, lastTTI, eventArgs.CurBarCache);
                Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx firstTTI = null;

                // The last group still needs volRemaining to reach the target. It is extended to
                // end at this bar, and only the volume beyond that share goes to new groups. It
                // also becomes firstTTI, so its price is recomputed along with the new groups.
                if (volRemaining > 0)
                {
                    // fill the remaining volume with this tick
                    firstTTI = lastTTI;
                    lastTTI.SecondIdx = eventArgs.CurBar;
                    newVolume -= volRemaining;
                }

                // if there is more volume, create additional ticks
                if (newVolume > 0)
                {
                    // need to create a new tick in the last minute
                    // truncate to minute
                    DateTime min = API.TimeServices.AspenDate.TruncateToMinute(ts.Time);
                    long ticksInMinute = 0;
                    // New groups in the same minute as the last group continue after its tick
                    // count, so times keep increasing; for example, a last group at tick count 3
                    // makes new groups start at 4. A new minute restarts at 0.
                    if (min == API.TimeServices.AspenDate.TruncateToMinute(lastTTI.Time))
                        ticksInMinute = API.TimeServices.AspenDate.TicksSinceMinute(lastTTI.Time) + 1;

                    ttis = addTTIs(ref lastTTI, firstTTI, inst, min, ticksInMinute, eventArgs, newVolume);
                }
                else
                {
                    // No volume is left over, so only the last group is re-merged.
                    ttis = new List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx>();
                    ttis.Add(lastTTI);
                }
            }

            if (ttis == null || ttis.Count == 0)
                return null;

            // add data points
            int barIndex = tsc.timeMgr.InsertUpdateNewTick(lastTTI.Time);

            // barIndex is the time-array slot for the newest group's time; an index flagged by
            // IsNotANumber ends the call with no event.
            if (API.Util.InstEnums.IsNotANumber(barIndex))
                return null;

            long maxBarVol = tsc.timeMgr.TargetBarVolume;
            bool update = true;
            // The reference bar index is copied into the shared container field, and the returned
            // event carries it too.
            tsc.curRefBarIndex = tsc.timeMgr.RefBarIndex;
            // Bars more than BarsBack before the reference bar are still written into the series
            // data, but no updates are collected and null is returned. For example, with reference
            // 500 and BarsBack 100, barIndex 399 is outside the window and 400 is inside.
            if (barIndex < tsc.curRefBarIndex - tsc.BarWindow.BarsBack)
            {
                update = false;
            }

            API.TSC.DataEventArgs.DataEventType type = API.TSC.DataEventArgs.DataEventType.UPDATE;
            // More than one group means several slots may change, so the event is REPLACE rather
            // than UPDATE.
            if (ttis.Count > 1)
                type = API.TSC.DataEventArgs.DataEventType.REPLACE;

            API.TSC.InstUpdateCollection iuc = new Core.API.TSC.InstUpdateCollection();
            bool isUpdate = false;

            // update all instrument series, even if they didn't get the data
            foreach (Instruments.BaseInst i in tsc.instToSeries.Keys)
            {
                API.BarCaches.InstEntry[] entries = null;
                API.TSC.InstUpdate instUpdate = null;
                if (update)
                {
                    // Entries are fetched only when an event can be produced, so outside the
                    // window no InstUpdate objects exist.
                    entries = tsc.GetInstEntries(i);
                    instUpdate = new API.TSC.InstUpdate(i, entries);
                }

                foreach (TSCSeries s in tsc.instToSeries[i])
                {
                    bool suUpdate = false;
                    // Series of other instruments keep Int32.MinValue and a false flag, yet still
                    // get a SeriesUpdate when in the window.
                    int barIndexToUpdate = Int32.MinValue;

                    // update just the instrument in the event args
                    if (inst.Equals(i))
                    {
                        List<double> data = s.DoubleVals;
                        barIndexToUpdate = barIndex;
                        // Pads the series so that barIndex can be addressed; padding marks the
                        // series as grown.
                        while (data.Count <= barIndex)
                        {
                            data.Add(Double.NaN);
                            suUpdate = true;
                        }

                        foreach (Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx tti in ttis)
                        {
                            // A negative search result skips the group; unlike the bulk rebuild,
                            // there is no exact-time check here.
                            int minIndx = tsc.timeMgr.TimeArray.BinarySearch(tti.Time, API.TimeServices.AspenDate.DTC);
                            if (minIndx >= 0)
                            {
                                int price = Int32.MinValue;
                                bool tickChanged = false;
                                for (int i2 = tti.FirstIdx; i2 <= tti.SecondIdx; i2++)
                                {
                                    API.BarCaches.TimeAndSalesTick ts2 = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[i2];
                                    bool changed;
                                    long size = ts2.Size;
                                    // Only the group's own share of its first tick counts, as in
                                    // the bulk rebuild.
                                    if (i2 == tti.FirstIdx)
                                        size = tti.FirstTickVol;
                                    price = DataManagerUtil.MergeTSTick(ts2, size, price, s.Descriptor, out changed, (int)maxBarVol);
                                    tickChanged |= changed;
                                }
                                // A slot is written only when the merged price is a number and at
                                // least one tick changed it; isUpdate records that some slot was
                                // written. Otherwise the grown flag is cleared, and later groups
                                // never set it again.
                                if (!API.Util.InstEnums.IsNotANumber(price) && tickChanged)
                                {
                                    isUpdate = true;
                                    data[minIndx] = TSCBarTypeBase.ScalePrice(price, s.Descriptor, API.Price.AspenScale.scaleFactory(inst.InstData.Scale));
                                }
                                else if (suUpdate)
                                    suUpdate = false;
                            }
                        }
                    }
                    if (update)
                    {
                        API.TSC.SeriesUpdate su = new API.TSC.SeriesUpdate(i,
                            s, barIndexToUpdate, suUpdate, entries);
                        instUpdate.Add(su);
                    }
                }
                if (update)
                    iuc.Add(instUpdate);
            }
            // Null also when no merged price changed, so callers publish nothing.
            if (!update || !isUpdate)
            {
                return null;
            }
            return new API.TSC.DataEventArgs(tsc.timeMgr.TimeArray,
                iuc, tsc.curRefBarIndex, type);
        }

        /// <summary>
        /// Equal-tick path with the same flow as AddEquiVolTick. It differs in that the merge cap
        /// is Int32.MaxValue and every tick, including a group's first, contributes its full Size.
        /// New groups come from the addTTIs branch for non-equal-volume widths, which gives each
        /// group a volume of 1.
        /// </summary>
        private API.TSC.DataEventArgs AddEquiTickTick(
            Instruments.BaseInst inst, API.BarCaches.BarCacheEventArgs eventArgs)
        {
            API.BarCaches.TimeAndSalesTick ts = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[eventArgs.CurBar];
            if (ts == null)
            {
                log.Error("Called with invalid bar index " + eventArgs.CurBar);
                return null;
            }

            Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx lastTTI = tsc.timeMgr.LastTimeTicksIndx(inst);
            List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx> ttis = null;
            long newVolume = tsc.timeMgr.GetTickVolume(ts);
            if (lastTTI == null)
            {
                // no ticks yet
                ttis = addTTIs(ref lastTTI,
                    null,
                    inst, ts.Time, 0, eventArgs, newVolume);
            }
            else
            {
                // add the data to the last tick
                long volRemaining = tsc.timeMgr.TargetVolumeRemaining(inst, lastTTI, eventArgs.CurBarCache);
                Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx firstTTI = null;

                if (volRemaining > 0)
                {
                    // fill the remaining volume with this tick
                    firstTTI = lastTTI;
                    lastTTI.SecondIdx = eventArgs.CurBar;
                    newVolume -= volRemaining;
                }

                // if there is more volume, create additional ticks
                if (newVolume > 0)
                {
                    // need to create a new tick in the last minute
                    // truncate to minute
                    DateTime min = API.TimeServices.AspenDate.TruncateToMinute(ts.Time);
                    long ticksInMinute = 0;
                    if (min == API.TimeServices.AspenDate.TruncateToMinute(lastTTI.Time))
                        ticksInMinute = API.TimeServices.AspenDate.TicksSinceMinute(lastTTI.Time) + 1;

                    ttis = addTTIs(ref lastTTI, firstTTI, inst, min, ticksInMinute, eventArgs, newVolume);
                }
                else
                {
                    ttis = new List<Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx>();
                    ttis.Add(lastTTI);
                }
            }

            if (ttis == null || ttis.Count == 0)
                return null;

            // add data points
            int barIndex = tsc.timeMgr.InsertUpdateNewTick(lastTTI.Time);

            if (API.Util.InstEnums.IsNotANumber(barIndex))
                return null;

            // There is no volume cap for equal-tick merges.
            long maxBarVol = Int32.MaxValue;
            bool update = true;
            tsc.curRefBarIndex = tsc.timeMgr.RefBarIndex;
            if (barIndex < tsc.curRefBarIndex - tsc.BarWindow.BarsBack)
            {
                update = false;
            }

            API.TSC.DataEventArgs.DataEventType type = API.TSC.DataEventArgs.DataEventType.UPDATE;
            if (ttis.Count > 1)
                type = API.TSC.DataEventArgs.DataEventType.REPLACE;

            API.TSC.InstUpdateCollection iuc = new Core.API.TSC.InstUpdateCollection();
            bool isUpdate = false;

            // update all instrument series, even if they didn't get the data
            foreach (Instruments.BaseInst i in tsc.instToSeries.Keys)
            {
                API.BarCaches.InstEntry[] entries = null;
                API.TSC.InstUpdate instUpdate = null;
                if (update)
                {
                    entries = tsc.GetInstEntries(i);
                    instUpdate = new API.TSC.InstUpdate(i, entries);
                }

                foreach (TSCSeries s in tsc.instToSeries[i])
                {
                    bool suUpdate = false;
                    int barIndexToUpdate = Int32.MinValue;

                    // update just the instrument in the event args
                    if (inst.Equals(i))
                    {
                        List<double> data = s.DoubleVals;
                        barIndexToUpdate = barIndex;
                        while (data.Count <= barIndex)
                        {
                            data.Add(Double.NaN);
                            suUpdate = true;
                        }

                        foreach (Core.BaseCache.TimeSeries.TimeManagers.ZMinuteTimeMgr.TimeTicksIndx tti in ttis)
                        {
                            int minIndx = tsc.timeMgr.TimeArray.BinarySearch(tti.Time, API.TimeServices.AspenDate.DTC);
                            if (minIndx >= 0)
                            {
                                int price = Int32.MinValue;
                                bool tickChanged = false;
                                for (int i2 = tti.FirstIdx; i2 <= tti.SecondIdx; i2++)
                                {
                                    API.BarCaches.TimeAndSalesTick ts2 = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[i2];
                                    bool changed;
                                    // The full tick size is used here; FirstTickVol is not
                                    // consulted in this path.
                                    long size = ts2.Size;
                                    price = DataManagerUtil.MergeTSTick(ts2, size, price, s.Descriptor, out changed, (int)maxBarVol);
                                    tickChanged |= changed;
                                }
                                if (!API.Util.InstEnums.IsNotANumber(price) && tickChanged)
                                {
                                    isUpdate = true;
                                    data[minIndx] = TSCBarTypeBase.ScalePrice(price, s.Descriptor, API.Price.AspenScale.scaleFactory(inst.InstData.Scale));
                                }
                                else if (suUpdate)
                                    suUpdate = false;
                            }
                        }
                    }
                    if (update)
                    {
                        API.TSC.SeriesUpdate su = new API.TSC.SeriesUpdate(i,
                            s, barIndexToUpdate, suUpdate, entries);
                        instUpdate.Add(su);
                    }
                }
                if (update)
                    iuc.Add(instUpdate);
            }
            if (!update || !isUpdate)
            {
                return null;
            }
            return new API.TSC.DataEventArgs(tsc.timeMgr.TimeArray,
                iuc, tsc.curRefBarIndex, type);
        }

        /// <summary>
        /// Plain time path with no tick groups. The tick is merged into the bar at its own time,
        /// starting from the value already stored in that slot.
        /// </summary>
        private API.TSC.DataEventArgs AddTSTick(
            Instruments.BaseInst inst, API.BarCaches.BarCacheEventArgs eventArgs)
        {
            API.BarCaches.TimeAndSalesTick ts = (API.BarCaches.TimeAndSalesTick)eventArgs.CurBarCache[eventArgs.CurBar];
            if (ts == null)
            {
                log.Error("Called with invalid bar index " + eventArgs.CurBar);
                return null;
            }

            // add data points
            int barIndex = tsc.timeMgr.InsertUpdateNewTick(ts.Time);

            if (API.Util.InstEnums.IsNotANumber(barIndex))
                return null;

            bool update = true;
            tsc.curRefBarIndex = tsc.timeMgr.RefBarIndex;
            if (barIndex < tsc.curRefBarIndex - tsc.BarWindow.BarsBack)
            {
                update = false;
            }

            API.TSC.InstUpdateCollection iuc = new Core.API.TSC.InstUpdateCollection();

            // update all instrument series, even if they didn't get the data
            foreach (Instruments.BaseInst i in tsc.instToSeries.Keys)
            {
                API.BarCaches.InstEntry[] entries = null;
                API.TSC.InstUpdate instUpdate = null;
                if (update)
                {
                    entries = tsc.GetInstEntries(i);
                    instUpdate = new API.TSC.InstUpdate(i, entries);
                }

                foreach (TSCSeries s in tsc.instToSeries[i])
                {

                    // update just the instrument in the event args
                    if (inst.Equals(i))
                    {
                        List<double> data = s.DoubleVals;

                        // Padding grows the series so barIndex exists; new slots start as NaN.
                        while (data.Count <= barIndex)
                        {
                            data.Add(Double.NaN);
                        }

                        // The stored double is converted back to the integer feed price so
                        // MergeTSTick can combine it with the new tick, then it is scaled back to
                        // a double.
                        API.Price.AspenScale scale = API.Price.AspenScale.scaleFactory(inst.InstData.Scale);
                        // merge bars for this instrument
                        // convert existing data to TSC int format
                        int price =
                            API.Price.AspenPrice.ComputeFeedPrice(scale, data[barIndex]);
                        bool changed = false;
                        // The changed flag is ignored: the slot is always rewritten, and the merge
                        // runs with no volume cap.
                        price = DataManagerUtil.MergeTSTick(ts, ts.Size, price, s.Descriptor, out changed, int.MaxValue);

                        data[barIndex] = TSCBarTypeBase.ScalePrice(price, s.Descriptor, scale);
                    }
                    if (update)
                    {
                        // Unlike the grouped paths, series of other instruments are also reported
                        // at barIndex with a true flag, even though only inst's data was written.
                        API.TSC.SeriesUpdate su = new API.TSC.SeriesUpdate(i,
                            s, barIndex, true, entries);
                        instUpdate.Add(su);
                    }
                }
                if (update)
                    iuc.Add(instUpdate);
            }
            // Only the window check can suppress this event, and its type is always UPDATE.
            if (!update)
            {
                return null;
            }
            return new API.TSC.DataEventArgs(tsc.timeMgr.TimeArray,
                iuc, tsc.curRefBarIndex, API.TSC.DataEventArgs.DataEventType.UPDATE);
        }

        /// <summary>
        /// Dispatches by bar width type: EQUIVOL and EQUITICK use their grouped paths, and every
        /// other type uses the plain time path. The result is null whenever the chosen path has
        /// nothing to publish.
        /// </summary>
        internal API.TSC.DataEventArgs AddTick(
            Instruments.BaseInst inst, API.BarCaches.BarCacheEventArgs eventArgs)
        {
            if (tsc.BarWidth.WidthType == API.TSC.BarWidthVal.BarWidthType.EQUIVOL)
                return AddEquiVolTick(inst, eventArgs);
            else if (tsc.BarWidth.WidthType == API.TSC.BarWidthVal.BarWidthType.EQUITICK)
                return AddEquiTickTick(inst, eventArgs);
            return AddTSTick(inst, eventArgs);
        }
    }
}
