using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.TimeSeries.TimeManagers
{
    /// <summary>
    /// Time manager for zero-minute widths, where bars close on tick count or volume rather than on
    /// the clock. Several bars in the same minute get distinct, ascending times through their
    /// sub-minute tick count.
    /// </summary>
    class ZMinuteTimeMgr : TimeManager
    {
        /// <summary>
        /// One bar for one instrument: its time, the range of cache indices it covers, and the
        /// volume its first tick contributes. That can be only part of a tick that was split across
        /// bars.
        /// </summary>
        internal class TimeTicksIndx
        {
            private readonly DateTime time;
            private readonly int firstIdx;
            private int secondIdx;
            private readonly long firstTickVol;

            internal TimeTicksIndx(DateTime time, int firstIdx, int secondIdx, long firstTickVol)
            {
                this.time = time;
                this.firstIdx = firstIdx;
                this.secondIdx = secondIdx;
                this.firstTickVol = firstTickVol;
            }
            internal DateTime Time
            {
                get
                    {
                        return time;
                    }
            }
            internal int FirstIdx
            {
                get
                {
                        return firstIdx;
                    }
            }

            internal int SecondIdx
            {
                get
                {
                        return secondIdx;
                    }

                set
                    {
                        secondIdx = value;
                    }
            }
            internal long FirstTickVol
            {
                get
                    {
                        return firstTickVol;
                    }
            }
        }
        private readonly List<BaseInst> instArray;

        private readonly Dictionary<BaseInst, List<TimeTicksIndx>> instToIdx;

        private long targetBarVolume;



        internal ZMinuteTimeMgr(BarWindowState barWindowState, BarWidthVal barWidthVal, TimeKeeper timeKeeper, List<BaseInst> instArray)
            : base(barWindowState, barWidthVal, timeKeeper)
        {
            this.instArray = instArray;
            instToIdx = new Dictionary<BaseInst, List<TimeTicksIndx>>();

            // A width of 0 becomes 1, so the target volume is always at least 1.
            if (barWidthVal.BarWidth == 0)
            {
                targetBarVolume = 1;
            }
            else
            {
                targetBarVolume = barWidthVal.BarWidth;
            }
        }

        internal long TargetBarVolume
        {
            get
            {
                return targetBarVolume;
            }
        }

        /// <summary>
        /// EQUIVOL counts tick size, with zero or negative sizes counted as 1. Every other width
        /// type counts each tick as 1.
        /// </summary>
        internal long GetTickVolume(TimeAndSalesTick tick)
        {
            if (barWidthVal.WidthType == BarWidthVal.BarWidthType.EQUIVOL)
            {
                if (tick.Size <= 0)
                {
                    return 1;
                }
                return tick.Size;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Walks ticks from currIndx to endIndx. A tick with more volume than the target is split
        /// across bars, and a tick that closes a bar with volume left over is processed again. Bars
        /// whose tick index is at or before indexClosestToDate record their time in backTimes, and
        /// later ones record it in forwardTimes.
        /// </summary>
        private List<TimeTicksIndx> BuildInstTicks(int dayBoundry, BarCache barCache, int currIndx, int endIndx, IDictionary<DateTime, int> backTimes, IDictionary<DateTime, int> forwardTimes, int indexClosestToDate)
        {
            DateTime currTime = DateTime.MaxValue;
            DateTime prevTime = DateTime.MaxValue;
            int bins = 0;
            long partialTickVol = 0;
            long volumeUsed = 0;

            List<TimeTicksIndx> tticksArray = new List<TimeTicksIndx>();
            TimeTicksIndx tti = null;

            for (; currIndx <= endIndx; currIndx++)
            {
                TimeAndSalesTick curTick = (TimeAndSalesTick)barCache[currIndx];

                // The minute we are in has been completed (but may contain unused tick volume)

                if (currTime == DateTime.MaxValue)
                {
                    // If the time for this minute has changed then reset the bin
                    // count to add bins based on the current time.
                    if (prevTime == DateTime.MaxValue || prevTime.SetTickCount(0) != curTick.Time.SetTickCount(0))
                    {
                        // The sub-minute bar counter restarts whenever the minute changes.
                        bins = 0;
                    }

                    // We don't have a tick: we're either starting a build or waiting for enough tick volume to start a new bar
                    // if we have saved volume add it to this set (otherwise we are just starting the build).
                    if (partialTickVol <= 0)
                    {
                        partialTickVol = GetTickVolume(curTick);
                    }

                    // With a target of 100 and a tick of size 250, this makes bars of 100, 100 and
                    // 50. The last bar is then filled by the following ticks.
                    while (partialTickVol > 0)
                    {
                        currTime = curTick.Time.SetTickCount(bins++);
                        if (barWidthVal.WidthType == BarWidthVal.BarWidthType.EQUIVOL)
                        {
                            if (partialTickVol > targetBarVolume)
                            {
                                tti = new TimeTicksIndx(currTime, currIndx, currIndx, targetBarVolume);
                                partialTickVol = partialTickVol - targetBarVolume;
                            }
                            else
                            {
                                tti = new TimeTicksIndx(currTime, currIndx, currIndx, partialTickVol);
                                volumeUsed = partialTickVol;
                                partialTickVol = 0;
                            }
                        }
                        else
                        {
                            tti = new TimeTicksIndx(currTime, currIndx, currIndx, 1);
                            volumeUsed = partialTickVol;
                            partialTickVol = 0;
                        }
                        tticksArray.Add(tti);
                        if (currIndx <= indexClosestToDate)
                        {
                            if (backTimes.ContainsKey(currTime) == false)
                            {
                                backTimes.Add(currTime, 0);
                            }
                        }
                        else
                        {
                            if (forwardTimes.ContainsKey(currTime) == false)
                            {
                                forwardTimes.Add(currTime, 0);
                            }
                        }
                    }
                }
                else
                {
                    // A previous bar on another weekday counts as before midnight, so it compares
                    // below the boundary.
                    int prevMinOfDay = (prevTime.Minute) + (prevTime.Hour * 60);
                    if (prevTime.DayOfWeek != curTick.Time.DayOfWeek)
                    {
                        prevMinOfDay -= 24 * 60;
                    }

                    int currMinOfDay = curTick.Time.Minute + (curTick.Time.Hour * 60);

                    // Is this tick in the same day as the last tick
                    // This is needed so that tick form the (overnight?) last session can be included in the build
                    bool needNextDateForMinBoundry = prevTime != DateTime.MaxValue && prevMinOfDay < dayBoundry && !(currMinOfDay < dayBoundry);

                    // The minute we are in is not completed volume is still short
                    if (volumeUsed < targetBarVolume && !needNextDateForMinBoundry)
                    {
                        // Update our end time
                        tti.SecondIdx = currIndx;
                        volumeUsed += GetTickVolume(curTick);

                        // Minute just completed
                        if (volumeUsed >= targetBarVolume)
                        {
                            // Any overshoot is carried into the next bar by handling the same tick
                            // again. An exact fill moves on to the next tick.
                            partialTickVol = volumeUsed - targetBarVolume;
                            prevTime = currTime;
                            currTime = DateTime.MaxValue;
                            if (partialTickVol > 0)
                            {
                                currIndx--;
                            }
                        }

                    }
                    // The minute we are in is completed
                    else
                    {
                        // The bar is closed without using this tick, so the tick is handled again.
                        // Since volumeUsed did not exceed the target here, partialTickVol is 0 or
                        // less, and the next pass uses the tick's full volume.
                        partialTickVol = volumeUsed - targetBarVolume;
                        prevTime = currTime;
                        currTime = DateTime.MaxValue;
                        currIndx--;
                    }
                }
            }
            return tticksArray;
        }

        protected override void InitializeCurrentTicks()
        {
            if (instArray == null || instArray.Count == 0)
            {
                return;
            }

            ///////////////////
            // Positions go oldest to newest
            ///////////////////

            IDictionary<DateTime, int> tmpDateIndices = new AGSortedDictionary<DateTime, int>();

            // Null instruments and empty caches get no entry in instToIdx.
            foreach (BaseInst inst in instArray)
            {
                if (inst == null)
                {
                    continue;
                }

                BarCache barCache = inst.ZeroMinuteCache;
                if (barCache == null || barCache.Count == 0)
                {
                    continue;
                }

                // Get the inst on open time as minutes since midnight
                OpenCloseTime occT = inst.InstData.OpenCloseTimes[0];
                int dayBoundry = occT.OpenTimeMSM + AspenTimeZoneInfo.GetUtcOffset(occT.TZ, timeKeeper.UtcNow);
                // The sum is wrapped into the range 0 to 1439; for example, -270 becomes 1170.
                dayBoundry = (dayBoundry + (24 * 60)) % (24 * 60); // Get the correct day boundary  

                int indx = barCache.OldestIndex;
                long ticksUsed = 0;
                // For example, 50 bars at a target of 100 needs 5000 of volume.
                long sizeTicksRequired = (BarsForward + BarsBack) * targetBarVolume;

                // Walk back to find the tick that would be needed to start a calc
                for (indx = barCache.NewestIndex; indx > barCache.OldestIndex; indx--)
                {
                    TimeAndSalesTick curTick = (TimeAndSalesTick)barCache[indx];
                    ticksUsed += GetTickVolume(curTick);
                    if (ticksUsed >= sizeTicksRequired)
                    {
                        // If our Back calculation will leave us in the middle of a minute we are going to round up (forward).
                        if (curTick.Time.TicksSinceMinute() == 0)
                        {
                            break;
                        }
                    }
                }

                // A null forward map with an index of Int32.MaxValue sends every time into the
                // back map. Add throws if instArray holds the same instrument twice.
                instToIdx.Add(inst, BuildInstTicks(dayBoundry, barCache, indx, barCache.NewestIndex, tmpDateIndices, null, Int32.MaxValue));
            }

            // Keys are taken in ascending order, so the last count keys are the newest BarsBack
            // times across all instruments.
            var count = tmpDateIndices.Count < BarsBack ? tmpDateIndices.Count : BarsBack;

            if (count != 0)
            {
                var dateTimes = new List<DateTime>(tmpDateIndices.Keys);

                for (int i = 0; i < count; i++)
                {
                    timeArray.Add(dateTimes[(tmpDateIndices.Count - count) + i]);
                }

                // Remove any ticks packs we have computed so that we properly link
                // together building bars in updates
                PruneTTIsBefore(timeArray[0]);
            }
        }

        protected override void InitializeHistoricalTicks()
        {
            if (instArray == null || instArray.Count == 0)
            {
                return;
            }

            // The algorithm that we use to build an intra-day minutes bars is:
            //
            // 1. Back up the number of IttraDay bars that you need ( example 5 mins bars ) and iterate 
            // through the ticks from the point to the end.  You have to push along any volume you get
            // so that you have a "burn in" for calculations.  Record the date for that bar.
            // 
            // 2. Look at the next set of bars until the "target volume" is met and then save away the date and index.
            // 

            ///////////////////
            // Positions go oldest to newest
            ///////////////////

            IDictionary<DateTime, int> tmpBackDateIndices = new AGSortedDictionary<DateTime, int>();
            IDictionary<DateTime, int> tmpForwardDateIndices = new AGSortedDictionary<DateTime, int>();

            foreach (BaseInst inst in instArray)
            {
                if (inst == null)
                {
                    continue;
                }

                BarCache barCache = inst.ZeroMinuteCache;
                if (barCache == null || barCache.Count == 0)
                {
                    continue;
                }

                // Get the inst on open time as minutes since midnight
                OpenCloseTime occT = inst.InstData.OpenCloseTimes[0];
                int dayBoundry = occT.OpenTimeMSM + AspenTimeZoneInfo.GetUtcOffset(occT.TZ, timeKeeper.UtcNow);
                dayBoundry = (dayBoundry + (24 * 60)) % (24 * 60); // Get the correct day boundary  

                long ticksUsed = 0;
                // Only the bars before the reference time are sized here; the forward side is
                // counted separately below.
                long sizeTicksRequired = BarsBack * targetBarVolume;

                // Find the index closest to the reference time
                int refIdx = barCache.IndexClosestToDate(RefBarTime);

                // Walk back to find the tick that would be needed to start a calc
                int startIndx = refIdx;
                for (; startIndx > barCache.OldestIndex; startIndx--)
                {
                    TimeAndSalesTick curTick = (TimeAndSalesTick)barCache[startIndx];
                    ticksUsed += GetTickVolume(curTick);
                    if (ticksUsed >= sizeTicksRequired)
                    {
                        // If our Back calculation will leave us in the middle of a minute we are going to round up (forward).
                        if (curTick.Time.TicksSinceMinute() == 0)
                        {
                            break;
                        }
                    }
                }

                // Used to get the number of ittraday bars required to be contained ( BarsBack + BarsForward in 
                // WindowState )

                int endIndx = refIdx + 1;
                if (endIndx > barCache.NewestIndex)
                {
                    endIndx = barCache.NewestIndex;
                }
                else
                {
                    // Count target bar volume for Bars Forward
                    ticksUsed = 0;
                    sizeTicksRequired = BarsForward * targetBarVolume;
                    for (; endIndx < barCache.NewestIndex; endIndx++)
                    {
                        TimeAndSalesTick curTick = (TimeAndSalesTick)barCache[endIndx];
                        ticksUsed += GetTickVolume(curTick);
                        if (ticksUsed >= sizeTicksRequired)
                        {
                            break;
                        }
                    }
                }

                // Build our time and index pairs for this instrument
                // When we hit our refBarTime we add if any bars will be before the reference time, otherwise we put them into
                // our forwardTimes collection.
                instToIdx.Add(inst, BuildInstTicks(dayBoundry, barCache, startIndx, endIndx, tmpBackDateIndices, tmpForwardDateIndices, refIdx));
            }

            // Build TimeArray

            int count = tmpBackDateIndices.Count > BarsBack ? BarsBack : tmpBackDateIndices.Count;

            List<DateTime> tmpKeys = new List<DateTime>(tmpBackDateIndices.Keys);

            // back times
            for (int i = tmpBackDateIndices.Count - count; i < tmpBackDateIndices.Count; i++)
            {
                timeArray.Add(tmpKeys[i]);
            }

            // remove any bars we computed that don't have build data
            if (timeArray.Count > 0)
            {
                // The prune runs before forward times are added, so only the back side sets the
                // lower limit.
                PruneTTIsBefore(timeArray[0]);
            }

            // forward times
            count = tmpForwardDateIndices.Count > BarsForward ? BarsForward : tmpForwardDateIndices.Count;

            tmpKeys = new List<DateTime>(tmpForwardDateIndices.Keys);

            for (int i = 0; i < count; i++)
            {
                timeArray.Add(tmpKeys[i]);
            }

            // remove any bars we computed that don't have build data
            if (timeArray.Count > 0)
            {
                PruneTTIsAfter(timeArray[timeArray.Count - 1]);
            }
        }

        /// <summary>
        /// An existing time returns its index, and a time before the first bar is ignored. A later
        /// time appends one or more bar times, and anything else is inserted in order.
        /// </summary>
        protected override int ProcessNewTick(DateTime updateTime)
        {
            if (timeArray.Count == 0)
            {
                timeArray.Add(updateTime);
                return 0;
            }

            int indx = timeArray.BinarySearch(updateTime);
            if (indx >= 0)
            {
                // This time bar already exsits
                return indx;
            }

            if (updateTime < timeArray[0])
            {
                // This should only occur if we are updating a non live chart
                return Int32.MinValue;
            }

            indx = ~indx;

            // If indx is the current number of elements in the list we have a new time and 
            // need to insert it into the list.
            if (indx == timeArray.Count)
            {

                // Calculate the max number of ittraday bars that we can exceed the ref bar time.
                int addCount = int.MaxValue;
                if (RefBarTime != DateTime.MaxValue)
                {
                    // if we load an ittraday report with bars forward we need to account for the bars already loaded.
                    addCount = BarsForward - (timeArray.Count - (RefBarIndex + 1));
                    if (addCount <= 0)
                    {
                        return Int32.MinValue;
                    }
                }

                // Add a tick to get our ticks since minute to the correct level
                DateTime tmpDate = timeArray[timeArray.Count - 1];

                long startRange = 0;

                // Only add items that are after the current item in the minute
                if (tmpDate.TruncateToMinute() == updateTime.TruncateToMinute())
                {
                    startRange = tmpDate.TicksSinceMinute() + 1;
                }

                // insert new times until we get a time to process
                long ticksSinceMin = updateTime.TicksSinceMinute();
                for (int i = 0; startRange <= ticksSinceMin && i < addCount; startRange++, i++)
                {
                    timeArray.Add(updateTime.SetTickCount(startRange));
                }

                // When addCount limits the loop, this index may not hold updateTime.
                return timeArray.Count - 1;
            }

            // This tick belongs before the last time and is new so push the time into
            // the TimeArray
            timeArray.Insert(indx, updateTime);
            return indx;
        }

        /// <summary>
        /// Target minus the bar's volume so far. The first tick counts only FirstTickVol and later
        /// ticks count in full. For example, a target of 100 with 30, 40 and 20 leaves 10; an
        /// overshoot gives a negative result.
        /// </summary>
        internal long TargetVolumeRemaining(BaseInst inst, TimeTicksIndx tti, IBarCache cache)
        {
            // Requesting a "Volume of 1 returns no remainder"
            if (TargetBarVolume == 1)
            {
                return 0;
            }

            long tickVol = tti.FirstTickVol;

            for (int i = tti.FirstIdx + 1; i <= tti.SecondIdx; i++)
            {
                tickVol += GetTickVolume((TimeAndSalesTick)cache[i]);
            }

            return TargetBarVolume - tickVol;
        }

        /// <summary>
        /// Returns null for instruments skipped during initialization.
        /// </summary>
        internal List<TimeTicksIndx> TimeTicksArray(BaseInst inst)
        {
            List<TimeTicksIndx> tticksArray;

            if (instToIdx.TryGetValue(inst, out tticksArray) == false)
            {
                return null;
            }

            return tticksArray;
        }

        internal TimeTicksIndx LastTimeTicksIndx(BaseInst inst)
        {
            List<TimeTicksIndx> tticksArray;

            if (instToIdx.TryGetValue(inst, out tticksArray) && (tticksArray.Count > 0))
            {
                return tticksArray[tticksArray.Count - 1];
            }

            return null;
        }

        internal void AddTimeTicksIndx(BaseInst inst, TimeTicksIndx tti)
        {
            List<TimeTicksIndx> tticksArray;

            if (instToIdx.TryGetValue(inst, out tticksArray) == false)
            {
                // The list is created on first use for an instrument.
                instToIdx.Add(inst, tticksArray = new List<TimeTicksIndx>());
            }
            tticksArray.Add(tti);
        }

        /// <summary>
        /// Removes bars before time from the front of each list, relying on the lists being in
        /// ascending time order. Bars equal to time are kept.
        /// </summary>
        private void PruneTTIsBefore(DateTime time)
        {
            foreach (KeyValuePair<BaseInst, List<TimeTicksIndx>> ttiPair in instToIdx)
            {
                List<TimeTicksIndx> ttiArray = ttiPair.Value;

                if (ttiArray == null)
                {
                    continue;
                }

                while (ttiArray.Count > 0)
                {
                    if (ttiArray[0].Time >= time)
                    {
                        break;
                    }
                    else
                    {
                        ttiArray.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Removes bars after time from the end of each list. Bars equal to time are kept.
        /// </summary>
        private void PruneTTIsAfter(DateTime time)
        {
            foreach (KeyValuePair<BaseInst, List<TimeTicksIndx>> ttiPair in instToIdx)
            {
                List<TimeTicksIndx> ttiArray = ttiPair.Value;

                if (ttiArray == null)
                {
                    continue;
                }

                while (ttiArray.Count > 0)
                {
                    if (ttiArray[ttiArray.Count - 1].Time <= time)
                    {
                        break;
                    }
                    else
                    {
                        ttiArray.RemoveAt(ttiArray.Count - 1);
                    }

                }

            }
        }

    }
}
