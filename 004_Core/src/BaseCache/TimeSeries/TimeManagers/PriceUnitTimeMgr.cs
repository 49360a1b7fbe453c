/*
 * Merges the times of every bar list into one sorted list without duplicates, then keeps in
 * timeArray a window of it around a reference index. The current mode uses the newest time as the
 * reference; the historical mode uses the time at or before RefBarTime.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;

namespace SelreVel.Core.BaseCache.TimeSeries.TimeManagers
{
    /// <summary>
    /// The times of price-unit bars (point and figure, Renko, Kagi, line break): the times of the bars of all
    /// instruments together, around the reference bar.
    /// </summary>
    internal class PriceUnitTimeMgr : TimeManager
    {
        private readonly List<List<PriceUnitBar>> fullBarSet;

        internal PriceUnitTimeMgr(BarWindowState barWindowState, BarWidthVal barWidthVal, TimeKeeper timeKeeper, List<List<PriceUnitBar>> fullBarSet)
            : base(barWindowState, barWidthVal, timeKeeper)
        {
            this.fullBarSet = fullBarSet;
        }

        internal override bool ResetBarWindowState(BarWindowState barWindowState)
        {
            this.barWindowState = barWindowState;
            Initialize();
            return true;
        }

        private List<DateTime> AllTimes()
        {
            SortedSet<DateTime> times = new SortedSet<DateTime>();
            if (fullBarSet != null)
            {
                foreach (List<PriceUnitBar> bars in fullBarSet)
                {
                    if (bars == null)
                        continue;
                    foreach (PriceUnitBar bar in bars)
                        times.Add(bar.Time);
                }
            }
            return new List<DateTime>(times);
        }

        private void BuildAround(int refIndex, List<DateTime> all)
        {
            // The window holds BarsBack bars up to the reference, and BarsForward after it;
            // BarsBack 3 at index 10 starts at 8. An empty list gives first 0, last -1, so it is
            // empty.
            int first = Math.Max(0, refIndex - (Math.Max(1, BarsBack) - 1));
            int last = Math.Min(all.Count - 1, refIndex + Math.Max(0, barWindowState.BarsForward));
            timeArray = last >= first ? all.GetRange(first, last - first + 1) : new List<DateTime>();
        }

        protected override void InitializeCurrentTicks()
        {
            List<DateTime> all = AllTimes();
            BuildAround(all.Count - 1, all);
        }

        protected override void InitializeHistoricalTicks()
        {
            List<DateTime> all = AllTimes();
            int refIndex = all.BinarySearch(RefBarTime);
            // A missing time gives the complement of its insertion point; one less is the last
            // earlier time. For [t1, t3] and t2 that is index 0.
            if (refIndex < 0)
                refIndex = Math.Max(0, ~refIndex - 1);
            BuildAround(refIndex, all);
        }

        protected override int ProcessNewTick(DateTime updateTime)
        {
            // A time after the last one is appended, and its new index is returned.
            if (timeArray.Count == 0 || updateTime > timeArray[timeArray.Count - 1])
            {
                timeArray.Add(updateTime);
                return timeArray.Count - 1;
            }
            int indx = timeArray.BinarySearch(updateTime);
            if (indx >= 0)
                return indx;
            indx = ~indx;
            // A time before the window's first is not inserted; Int32.MinValue tells the caller
            // so.
            if (indx == 0)
                return Int32.MinValue;
            timeArray.Insert(indx, updateTime);
            return indx;
        }
    }
}
