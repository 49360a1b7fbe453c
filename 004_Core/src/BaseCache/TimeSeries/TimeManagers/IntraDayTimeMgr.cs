using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using static SelreVel.Core.BaseCache.Instruments.VOCVBuilder;

namespace SelreVel.Core.BaseCache.TimeSeries.TimeManagers
{
    /// <summary>
    /// Intraday bar times. BuildCompositeTimes merges every instrument's VOCV sessions into one
    /// sorted list of bar starts, which is cached; each window is a cut copy of that list.
    /// </summary>
    class IntraDayTimeMgr : TimeManager
    {
        #region Member Variables

        /// <summary>
        /// The Data rule of how to build this time array
        /// </summary>
        private readonly DataRules dataRules;

        /// <summary>
        /// Array of the VOCVS that represents all of the regions for all of the active time sales
        /// </summary>
        private readonly List<List<VOCV>> vocvs;

        /// <summary>
        /// Composite Array of all active times for the given VOCV region; these will represent all regions
        /// </summary>
        private List<DateTime> compositeTimeArray;

        #endregion

        #region Constructors

        internal IntraDayTimeMgr(BarWindowState barWindowState, BarWidthVal barWidthVal, TimeKeeper timeKeeper, List<List<VOCV>> vocvs, DataRules dataRules)
            : base(barWindowState, barWidthVal, timeKeeper)
        {
            this.dataRules = dataRules;
            this.vocvs = vocvs;
        }
        #endregion

        internal override bool ResetBarWindowState(BarWindowState barWindowState)
        {
            DateTime middleDate = barWindowState.RefBarTime;
            if (middleDate == DateTime.MaxValue)
            {
                // MaxValue marks a live chart, whose window is centred on now.
                middleDate = timeKeeper.UtcNow;
            }

            // The new state is taken only when the cached composite array already covers it; on
            // false the old state and times stay.
            if (checkExistingCTA(middleDate, barWindowState.BarsBack, barWindowState.BarsForward))
            {
                this.barWindowState = barWindowState;

                Initialize();

                return true;
            }

            return false;
        }

        #region Private & Protect Methods
        /// <summary>
        /// This Gets the composite date of this given update time.  The Idea is to find a composite time based on the date
        /// so the bars won't get to spread out.  If the date is out of range, min value will be returned.
        /// </summary>
        /// <param name="updateTime">Time of the new tick arriving</param>
        /// <param name="barFwd">If the current Data is historical, what is the bary forward?</param>
        /// <returns></returns>
        internal DateTime GetCompositeTime(DateTime updateTime, int barFwd = 0)
        {
            int indx = compositeTimeArray.BinarySearch(updateTime);

            if (indx >= 0)
            {
                return compositeTimeArray[indx];
            }

            if (compositeTimeArray.Count == 0 || updateTime < compositeTimeArray[0])
            {
                return DateTime.MinValue;
            }

            indx = ~indx;

            // A time after the last composite start maps to MinValue, so the last entry is matched
            // only exactly.
            if (indx >= compositeTimeArray.Count)
            {

                if (RefBarTime == DateTime.MaxValue)
                    log.Warn("Update outside of range");
                return DateTime.MinValue;
            }

            return compositeTimeArray[indx - 1];
        }

        protected override int ProcessNewTick(DateTime updateTime)
        {
            // A MinValue from here is not past the last bar, so it falls to the
            // before-the-first-bar check below.
            updateTime = GetCompositeTime(updateTime);

            if (timeArray.Count == 0)
            {
                return Int32.MinValue;
            }

            if (updateTime > timeArray[timeArray.Count - 1])
            {
                // Only a live chart grows past its last bar; historical windows reject the tick.
                if (RefBarTime == DateTime.MaxValue)
                {
                    timeArray.Add(updateTime);
                    return timeArray.Count - 1;
                }

                return Int32.MinValue;
            }

            if (updateTime < timeArray[0])
            {
                return Int32.MinValue;
            }


            int indx = timeArray.BinarySearch(updateTime);
            if (indx >= 0)
            {
                return indx;
            }

            indx = ~indx;

            int refIdx = RefBarIndex;
            // A time between two bars at or before the ref bar is inserted as its own bar, which
            // shifts every later index by one.
            if (indx <= refIdx && updateTime < timeArray[indx])
            {
                timeArray.Insert(indx, updateTime);
                refIdx = RefBarIndex;

                return indx;
            }

            if (indx >= timeArray.Count)
            {

                if (RefBarTime == DateTime.MaxValue)
                    log.Warn("Update outside of range");
                return Int32.MinValue;
            }

            // A time between two bars after the ref bar goes to the earlier bar.
            return indx - 1;
        }

        /// <summary>
        /// Returns the first index from lastIdx whose session the data rules keep and that closes
        /// after date, or Length when none does, which ends the build loop.
        /// </summary>
        private int getNextIndex(VOCV[] vocvs, int lastIdx, DateTime date)
        {
            for (; lastIdx < vocvs.Length; lastIdx++)
            {
                VOCV vocv = vocvs[lastIdx];
                //Check to see if you should bring this session in and
                // see if you have a high enough date to bring in
                if (dataRules.ContainsSession(vocv.SessionNumber) && (vocv.Close > date))
                {
                    return lastIdx;
                }
            }
            return lastIdx;
        }

        /// <summary>
        /// Adds BarWidth minutes. Crossing midnight in the offset snaps to that midnight, so bars
        /// restart at 00:00 each day: with width 25, 23:45 gives 00:10, which becomes 00:00.
        /// </summary>
        private DateTimeOffset incrementDate(DateTimeOffset oldDate, BarWidthVal barWidthVal)
        {
            DateTimeOffset newDate = oldDate.AddMinutes(barWidthVal.BarWidth);
            if (newDate.Date != oldDate.Date)
            {
                newDate = new DateTimeOffset(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0, newDate.Offset);
            }

            return newDate;
        }

        /// <summary>
        /// This is the key method that will calculate a composite list of all times that will represent datetimes
        /// for all region within the period.  There is a DataRule that is passed in that will tell us if we what all
        /// of the times represented or just the dates that are in all of the time sales.
        /// </summary>
        /// <returns>A list of composite times</returns>
        private List<DateTime> BuildCompositeTimes()
        {
            // Build a index place holder for each time we use
            Dictionary<DateTime,int> tmpDateIndices;
            try
            {
                tmpDateIndices = new Dictionary<DateTime, int>();
                foreach (var sessions in vocvs)
                {

                    // Long and sorted Sessions so the first is the oldest
                    VOCV[] sortedSessions = sessions.ToArray();

                    int curVSIndex = 0;
                    // Back up 10 hours to cover the gap in the VOCV bars and start at the beginning of that day
                    DateTime backedUp = sortedSessions[curVSIndex].Open.AddHours(-10);
                    // Starts at midnight of the open's date in UTC-10. An open at 08:00 UTC backs
                    // up to 22:00 the day before, so the walk starts at 10:00 UTC on that earlier
                    // day.
                    DateTimeOffset time = new DateTimeOffset(backedUp.Year, backedUp.Month, backedUp.Day, 0, 0, 0, new TimeSpan(-10, 0, 0));

                    // Go until we reach the end of the array.
                    while (curVSIndex < sortedSessions.Length)
                    {
                        DateTimeOffset newTime;
                        //Go forward until we get past the current open
                        while ((newTime = incrementDate(time, barWidthVal)).UtcDateTime <= sortedSessions[curVSIndex].Open)
                        {
                            time = newTime;
                        }

                        int val;
                        // Within one instrument time only moves forward, so each start is counted
                        // at most once per instrument, and the count is the number of instruments
                        // that have it.
                        if (tmpDateIndices.TryGetValue(time.UtcDateTime, out val))
                        {
                            tmpDateIndices[time.UtcDateTime] = val + 1;
                        }
                        else
                        {
                            tmpDateIndices.Add(time.UtcDateTime, 1);
                        }

                        time = newTime;

                        // Gets the next index; this will be updated past consumed time so it can remain the same for more loops.
                        curVSIndex = getNextIndex(sortedSessions, curVSIndex, time.UtcDateTime);
                    }
                }

                // AllTimes: the union of all instruments' bar starts.
                if (dataRules.AllTimes)
                {
                    //If you are, Get a list of all times in all regions to return to caller. (This can be a lot of times)
                    List<DateTime> lstKeys = new List<DateTime>(tmpDateIndices.Keys);
                    lstKeys.Sort();
                    return lstKeys;
                }
                else
                {
                    //Otherwise, Sort the dates of only active dates (where all days represent on the data) can be returned
                    int vocChkIdx = vocvs.Count;

                    List<DateTime> lstKeys = new List<DateTime>();
                    foreach (DateTime key in tmpDateIndices.Keys)
                    {
                        if (tmpDateIndices[key] == vocChkIdx)
                        {
                            lstKeys.Add(key);
                        }
                    }
                    lstKeys.Sort();
                    return lstKeys;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // With a null result the copy in buildTimesAround throws, the error is logged and
                // timeArray keeps its old contents.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Finds the index of the given time in the list, or of the last time before it.  Returns 0 if the time
        /// is before the first entry.
        /// </summary>
        /// <param name="times">Sorted list of times</param>
        /// <param name="time">The time to look up</param>
        /// <returns>Index of the reference bar</returns>
        private int FindRefBarIndex(List<DateTime> times, DateTime time)
        {
            int indx = times.BinarySearch(time);
            if (indx < 0)
            {
                indx = ~indx - 1;
                if (indx < 0)
                {
                    indx = 0;
                }
            }
            return indx;
        }

        /// <summary>
        /// This is the main key point for consolidating all of the time sales into a consolidated array.  We delibrately
        /// use the date from the middle date and the bars back / forward to determine if this has already been computed
        /// so we don't have to recompute.
        /// </summary>
        /// <param name="middleDate">The ref bar time</param>
        /// <param name="barsBack">BarsBack Window</param>
        /// <param name="barsForward">BarsForward Window</param>
        /// <returns>True if the CTA is available already</returns>
        private bool checkExistingCTA(DateTime middleDate, int barsBack, int barsForward)
        {
            if (compositeTimeArray == null)
                return false;

            // Example: ref at index 50 with BarsBack 10 and BarsForward 5 gives first 41 and
            // lastIdx 56, so at least 57 entries must exist.
            int middleIdx = FindRefBarIndex(compositeTimeArray, middleDate) - (barsBack - 1);
            int lastIdx = middleIdx + barsBack + barsForward ;


            //Check if our BarsBack and Bars Forward are in the array or not
            if (middleIdx < 0 || middleIdx >= compositeTimeArray.Count)
                return false;
            if (lastIdx < 0 || lastIdx >= compositeTimeArray.Count)
                return false;
            return true;
        }

        /// <summary>
        /// computes TimeArray around the given middleDate.  Note that the time may be replaced
        /// by the compressedTimeArray based on the data rule.
        /// </summary>
        /// <param name="middleDate"></param>
        private void buildTimesAround(DateTime middleDate)
        {
            try
            {
                #region Build Time Around Middle Date that is used by other calls

                // Reuses the cached array when it covers the window; a rebuild covers every
                // session, not only the window.
                if (!checkExistingCTA(middleDate, BarsBack, BarsForward))
                {
                    compositeTimeArray = BuildCompositeTimes();
                }

                //We don't want to pollute the composite time array because of the cut, so we make a copy and cut and send up
                // the cut branch
                timeArray = new List<DateTime>( compositeTimeArray);

                // lastIdx is taken before the first index is clamped. Ref index 3 with BarsBack 10
                // and BarsForward 5 gives -6 and 9, so the window starts at 0 and keeps 10 entries
                // instead of shifting forward.
                int middleIdx = FindRefBarIndex(timeArray, middleDate) - (BarsBack - 1);
                int lastIdx = middleIdx + BarsBack + BarsForward;


                if (middleIdx < 0)
                {
                    middleIdx = 0;
                }
                if (lastIdx >= timeArray.Count)
                {
                    lastIdx = timeArray.Count - 1;
                }

                //Which ever is less, We just want to return that number of the head of the array.
                //Let this go out of scope so the GC can eat it
                timeArray.RemoveRange(0, middleIdx);

                // Historical or NoGap windows keep lastIdx - first + 1 entries, which is BarsBack
                // + BarsForward + 1 when nothing is clamped. A live window without NoGap keeps the
                // whole tail for later ticks.
                if (RefBarTime != DateTime.MaxValue || dataRules.NoGap)
                {
                    int count = (lastIdx - middleIdx) + 1;
                    //We have to remove the tail of the array so that it will not populate bars forward
                    timeArray.RemoveRange(count, timeArray.Count - count);
                }
                #endregion Build Time Around Middle Date that is used by other calls
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        protected override void InitializeCurrentTicks()
        {
            buildTimesAround(timeKeeper.UtcNow);
        }

        protected override void InitializeHistoricalTicks()
        {
            buildTimesAround(RefBarTime);
        }
    }
}
