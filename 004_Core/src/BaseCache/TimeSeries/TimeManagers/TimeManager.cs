using System;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using static SelreVel.Core.BaseCache.Instruments.VOCVBuilder;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries.TimeManagers
{
    /// <summary>
    /// Base for the time managers that build the sorted list of bar times shown on a chart, either
    /// live (RefBarTime is DateTime.MaxValue) or around a fixed reference time.
    /// </summary>
    abstract class TimeManager
    {
        #region Static Variables
        /// <summary>
        /// A logger that can be used generically by all children
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Static Variables

        #region Member Variables
        /// <summary>
        /// Array of times computed to be displayed in the UI
        /// </summary>
        protected List<DateTime> timeArray;

        /// <summary>
        /// Window in which our time array falls in
        /// </summary>
        protected BarWindowState barWindowState;

        /// <summary>
        /// BarWidth settings which determine what bar width we are using
        /// </summary>
        protected BarWidthVal barWidthVal;

        /// <summary>
        /// Timer to keep track on what the time is
        /// </summary>
        protected TimeKeeper timeKeeper;

        /// <summary>
        /// Int32.MinValue means cleared, so the next RefBarIndex read takes whatever index is
        /// computed.
        /// </summary>
        private int cachedRefBarIndex;

        #endregion Member Variables

        #region Abstract or Virtual Member Methods
        /// <summary>
        /// This methid takes a new tick time and inserts it into the correct place in the bar time
        /// structure or updates the reference bar and returns the value for the last bar in the
        /// sequence.
        /// </summary>
        /// <param name="updateTime">The Time of the Tick to process</param>
        /// <returns>The index of the bar that received the tick or Int32.MinValue if it was ignored</returns>
        protected abstract int ProcessNewTick(DateTime updateTime);

        protected abstract void InitializeCurrentTicks();

        protected abstract void InitializeHistoricalTicks();

        #endregion Abstract or Virtual Member Methods


        /// <summary>
        /// Default Constructor
        /// </summary>
        private TimeManager()
        {
            CurBarTime = DateTime.MinValue;
        }

        /// <summary>
        /// The time array starts empty and is filled by Initialize.
        /// </summary>
        internal TimeManager( BarWindowState barWindowState, BarWidthVal barWidthVal, TimeKeeper timeKeeper)
        {
            this.barWindowState = barWindowState;
            this.barWidthVal = barWidthVal;
            this.timeKeeper = timeKeeper;
            timeArray = new List<DateTime>();
        }



        internal List<DateTime> TimeArray
        {
            get
            {
                return timeArray;
            }
        }

        internal virtual bool ResetBarWindowState(BarWindowState barWindowState)
        {
            return false;
        }


        protected bool IsLinear
        {
            get
            {
                // A zero-minute bar width is the only non-linear case.
                return !barWidthVal.IsZeroMinute;
            }
        }

        /// <summary>
        /// Get BarsForward but short circuit to zero if this is a live zero minute time manager.
        /// </summary>
        /// <value>0 if BarWidth is not linear and ref bar is not set</value>
        public int BarsForward
        {
            get
            {
                // A RefBarTime of DateTime.MaxValue means the chart is live and has no fixed
                // reference bar.
                if (!IsLinear && RefBarTime == DateTime.MaxValue)
                {
                    return 0;
                }
                else
                {
                    return barWindowState.BarsForward;
                }
            }
        }

        internal virtual DateTime CurBarTime
        {
            get;
            set;
        }

        protected int BarsBack
        {
            get
            {
                return barWindowState.BarsBack;
            }
        }

        protected DateTime RefBarTime
        {
            get
            {
                return barWindowState.RefBarTime;
            }
        }

        /// <summary>
        /// Live linear charts use the current UTC minute as the reference; daily charts use
        /// CurBarTime instead when it is later. Live non-linear charts sit BarsForward bars back
        /// from the end, clamped to 0.
        /// </summary>
        private int computedRefBarIndex()
        {
            var refTime = barWindowState.RefBarTime;
            if (refTime == DateTime.MaxValue)
            {
                if (this.IsLinear)
                {
                    refTime = timeKeeper.UtcNow.TruncateToMinute();
                    if (this is DailyTimeMgr)
                    {
                        if (CurBarTime > refTime)
                        {
                            refTime = CurBarTime;
                        }
                    }
                }
                else
                {
                    int idx = timeArray.Count - 1 - BarsForward;
                    if (idx < 0)
                        return 0;
                    return idx;
                }
            }

            // BinarySearch only works because timeArray is kept in ascending order.
            int indx = timeArray.BinarySearch(refTime);
            if (indx >= 0)
            {
                return indx;
            }

            // On a miss, ~indx is the insertion point, so one less is the last time before
            // refTime. For example, with [10:00, 10:01, 10:02] and a ref of 10:01:30, the search
            // gives ~2 and the result is 1.
            indx = ~indx - 1;

            // A refTime before the first bar falls back to index 0.
            if (indx < 0)
            {
                indx = 0;
            }

            return indx;
        }

        /// <summary>
        /// Find the reference bar.  If at refBarTime < timeArray[0] return 0.
        /// </summary>
        /// <remarks>
        /// This result is cached to prevent having to look it up multiple times; The cache is cleared on Initialize or
        /// on a new bar time inserted into the array BEFORE this point.
        /// </remarks>
        /// <returns>Index of reference bar</returns>
        internal int RefBarIndex
        {
            get
            {
                int refIndx = computedRefBarIndex();

                // The cache only moves forward, unless the array no longer holds the cached index.
                if (refIndx > cachedRefBarIndex || cachedRefBarIndex >= timeArray.Count)
                {
                    cachedRefBarIndex = refIndx;
                }

                return cachedRefBarIndex;
            }
        }

        internal void ClearRefBarCache()
        {
            cachedRefBarIndex = Int32.MinValue;
        }

        internal int InsertUpdateNewTick(DateTime updateTime)
        {
            int insertIdx = ProcessNewTick(updateTime);

            // if we are updating a live chart, use this fact to try to short circuit the ref bar computation

            // reference bar is not fixed.
            if (barWindowState.RefBarTime == DateTime.MaxValue && !InstEnums.IsNotANumber(insertIdx))
            {
                // if the insert index is after the cached entry, cache this new index as the next time
                // RefBarIndex is called we won't have to do a binary search on the timeArray.
                if (insertIdx > cachedRefBarIndex)
                {
                    // prime cache with index where the last updateTime was inserted.
                    cachedRefBarIndex = insertIdx;
                }
            }
            return insertIdx;
        }

        internal void Initialize()
        {
            // The cache is cleared before the rebuild so stale indices from the old array are not
            // kept.
            cachedRefBarIndex = Int32.MinValue;

            if (barWindowState.RefBarTime == DateTime.MaxValue)
            {
                InitializeCurrentTicks();
            }
            else
            {
                InitializeHistoricalTicks();
            }
        }

    }
}
