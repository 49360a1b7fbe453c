using System;
using System.Collections.Generic;
using System.Text;

using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using static SelreVel.Core.BaseCache.Instruments.BaseInst;
using SelreVel.Core.Util;
using SelreVel.Core.BaseCache;

namespace SelreVel.Core.BaseCache.BarCacheHandler {

    /// <summary>
    /// The default implementation of BaseCache.API.TSC.IBarCache. A 
    /// generic time series container useful for 
    /// containing bar data.
    /// </summary>
    /// <history>
    /// 9 Jul 08  QE09.0 radar #7453 Added new continuous bar width.
    /// 15 May 08 QE09.0 - Intraday BarCaches show all 1440 minutes each day. Need to get only those that 
    ///           are received from the server (0, 5, or 15)
    /// </history>
    internal partial class BarCache: IBarCache{
        /// see BarCacheHandler.BarCache.EarliestPruneTime property for variable explanation
        internal const int PRUNE_DELAY_MINUTES = 20;
        // the user identifier for a particular bar width. Text values are stored here, 
        // while their primitive bar width counterparts are used for code logic.
        BarWidthVal barWidthVal;
        // the primitive bar width to use when retrieving candle data or constructing
        // a full enumeration for this bar width
        PrimitiveBarWidth pbw;
        // a cache containing starting and ending dates of this bar width
        DateTimePairCache dateTimePairCache;
        // since Pruning does not occur immediately to a bar cache when it is no longer actively monitored
        // by the chart, a time is designated to prune. This variable decides when this cache
        // will be pruned at the earliest.
        DateTime earliestPruneTime;
        // when adding historical bars, this keeps track of the number of times that this has occurred
        // used in the charts for knowing when to redraw
        int historicalModificationCounter;

        // private member variables
        private List<BaseBar> cache = new List<BaseBar>();
  

        /// <summary>
        /// BarCache Constructor
        /// </summary>
        /// <param name="barWidthVal">the user identifier for the bar width in this cache</param>
        internal BarCache(BarWidthVal barWidthVal) {
            // set minute width
            this.barWidthVal = barWidthVal;
            // Throws ArgException for a width not listed in the conversion.
            this.pbw = BarWidthValToPrimitiveBarWidth(barWidthVal);

            // initialize DateTimePair Cache
            this.dateTimePairCache = new DateTimePairCache();
            // MinValue means the cache may be pruned at any time.
            earliestPruneTime = DateTime.MinValue;
        }

        internal BarCache(PrimitiveBarWidth pbw) {
            this.pbw = pbw;
            this.barWidthVal = PrimitiveBarWidthToBarWidthVal(pbw);

            // initialize DateTimePair Cache
            this.dateTimePairCache = new DateTimePairCache();
            earliestPruneTime = DateTime.MinValue;
        }
        private static PrimitiveBarWidth BarWidthValToPrimitiveBarWidth(BarWidthVal barWidthVal) {
            if (barWidthVal.Equals(BarWidthVal.TimeAndSalesBarWidth)) {
                return PrimitiveBarWidth.TIME_AND_SALES;
            } else if (barWidthVal.Equals(BarWidthVal.ZeroMinuteBarWidth)) {
                return PrimitiveBarWidth.ZERO_MINUTE;
            } else if (barWidthVal.Equals(BarWidthVal.OneMinuteBarWidth)) {
                return PrimitiveBarWidth.ONE_MINUTE;
            } else if (barWidthVal.Equals(BarWidthVal.FiveMinuteBarWidth) ||
                barWidthVal.Equals(BarWidthVal.FifteenMinuteBarWidth)) {
                return PrimitiveBarWidth.INTRADAY;
            } else if (barWidthVal.Equals(BarWidthVal.DailyBarWidth)){
                return PrimitiveBarWidth.DAILY;
            } else if (barWidthVal.Equals(BarWidthVal.XMinuteBarWidth)) {
                return PrimitiveBarWidth.X_MINUTE;
            } else {
                throw new ArgException("Invalid BarWidthVal " + barWidthVal);
            }
        }
        /// <summary>
        /// FiveMinute and FifteenMinute both map to INTRADAY, so the way back picks one from
        /// ServerIntradayBarWidth: 15 gives fifteen-minute, any other value five-minute. X_MINUTE
        /// has no case here and throws.
        /// </summary>
        private static BarWidthVal PrimitiveBarWidthToBarWidthVal(PrimitiveBarWidth pbw) {
            switch (pbw) {
                case PrimitiveBarWidth.DAILY: return BarWidthVal.DailyBarWidth;
                case PrimitiveBarWidth.INTRADAY: return mellaRex.DefaultConfig.ServerIntradayBarWidth == 15 ?
                     BarWidthVal.FifteenMinuteBarWidth : BarWidthVal.FiveMinuteBarWidth;
                case PrimitiveBarWidth.ONE_MINUTE: return BarWidthVal.OneMinuteBarWidth;
                case PrimitiveBarWidth.TIME_AND_SALES: return BarWidthVal.TimeAndSalesBarWidth;
                case PrimitiveBarWidth.ZERO_MINUTE: return BarWidthVal.ZeroMinuteBarWidth;
                default: throw new ArgException("Invalid primitive bar width:" + pbw.ToString());
            }
        }

        /// <summary>
        /// Clears all of the bars in this cache
        /// </summary>
        internal void Clear() {
            // simply clear the contents of both ArrayLists
            cache.Clear();
            dateTimePairCache.Clear();
        }


        /// <summary>
        /// Returns all of the dateTimePairs
        /// </summary>
        internal List<DateTimePair> GetDateTimePairs() {
            return dateTimePairCache.GetDateTimePairs();
        }


        /// <summary>
        /// finds a pair of starting and ending date times that
        /// contains this date time.
        /// </summary>
        /// <param name="dt">the date time to find in
        /// the cache.</param>
        /// <returns>a DateTimePair containing the start and
        /// end date if found, null otherwise.</returns>
        internal DateTimePair FindDateTimePair(DateTime dt) {
            return dateTimePairCache.FindDateTimePair(dt);
        }




        /// <summary>
        /// Complement
        ///     Given a starting and ending date, returns an ArrayList of date
        /// time pairs containing the complement (with respect to the passed in
        /// starting and ending date times) of what is in the dateTimePairCache
        /// </summary>
        /// <param name="startDate">the start date of the DateTime to
        /// complement with wrt to the dateTimePairCache.</param>
        /// <param name="endDate">the end date of the DateTime we to complement
        /// with wrt to the dateTimePairCache</param>
        /// <returns>An ArrayList containing the complement of the passed in start and
        /// end date with respect tho what is already in this cache.
        /// 
        /// If [startDate...endDate] is a subset of a date interval already
        /// in the cache, this method will return a zero length array
        /// </returns>
        internal List<DateTimePair> Complement(DateTime startDate, DateTime endDate) {
            return dateTimePairCache.Complement(startDate, endDate);
        }


        /// <summary>
        /// do not prune the cache until after this time
        /// </summary>
        internal DateTime EarliestPruneTime {
            get { return earliestPruneTime; }
            set { earliestPruneTime = value; }
        }

        /// <summary>
        /// Allows the exposure of the bar width minute
        /// </summary>
        /// <history>
        /// 17 Oct 08  QE09.0 radar 8090 use BarWidthVal in place of barWidthString
        /// </history>
        int MinuteWidth() {
            // Widths below one minute, such as time and sales, count as one minute, so each bar
            // still covers a non-empty range in the DateTimePair cache. A daily width of 0 or 1
            // becomes 1440.
            int minuteWidth = barWidthVal.BarWidth;
            if (minuteWidth < 1) {
                minuteWidth = 1;
            }

           //force daily to be in minutes (1440).
            if (barWidthVal.Equals(BarWidthVal.DailyBarWidth))
                minuteWidth *= 1440;

            return minuteWidth;
        }

        /// <summary>
        /// Adds the passed in bar to the BarCache
        /// </summary>
        /// <param name="bar">The bar to add to the cache</param>
        internal void AddBar(BaseBar bar) {

            //
            // handle special breakdown of bar by primitive bar width (pbw)
            //

            // for daily bars, truncate to the beginning of the day for the comparator
            if (pbw == PrimitiveBarWidth.DAILY) {
                // The caller's bar itself is changed. Its time becomes midnight of its day, so two
                // bars on one day collide as duplicates below.
                bar.SetTime(bar.Time.Date);
            }
            // for time and sales data that has time widths greater than 5 minute
            else if (barWidthVal.AllowTicksInMinute) {
                // get tick count in minute
                int tickCount = this.TickCountInMinute(bar.Time);
                // set bar tick count
                DateTime newBarTime = AspenDate.SetTickCount(bar.Time, tickCount);
                // This also changes the caller's bar. TickCountInMinute counted the bars already
                // in this minute, so with two there the new bar takes tick count 2. This must
                // happen before the ordered insert, which searches on the rewritten time.
                bar.SetTime(newBarTime);
            }


            //
            // add the bar to the cache
            // bars are stored in ascending time order
            //
            if (NewestBar == null || bar.Time > NewestBar.Time) {
                // Bars stay in ascending order. A bar newer than the newest is appended without a
                // search; anything else goes through the binary search.
                cache.Add(bar);
            } else {
                int index = cache.BinarySearch(bar);

                // check for a previous duplicate
                if (index >= 0) {
                    // AddBar never stores a second bar at a time already present.
                    throw new ArgumentException("Bar " + bar + " duplicated in bar cache at index " + index + " = " + this[index]);
                }

                // get correct insertion index
                if (index < 0) {
                    // ~index turns the negative search result into the insertion point that keeps
                    // the list ordered.
                    index = ~index;
                }

                // insert in proper index
                cache.Insert(index, bar);
                // Only inserts at the front or in the middle count as historical changes;
                // appending the newest bar does not.
                this.historicalModificationCounter++;
            }

            // update cache set
            dateTimePairCache.Append(bar.Time, bar.Time.AddMinutes(this.MinuteWidth()));

        }


        /// <summary>
        /// Replaces a bar in the cache
        /// </summary>
        /// <param name="bar">the bar to be inserted</param>
        /// <param name="index">the index at which to insert the value</param>
        internal void ReplaceBar(BaseBar bar, int index) {
            // Nothing here reorders the list or updates the pair cache, so the new bar must keep
            // the time order at that index. An index outside the list throws.
            cache[index] = bar;
        }


        /// <summary>
        /// Adds all the values in the passed-in <see cref="BaseCache.BarCacheHandler.BarCache"/>
        /// newCache to the current cache
        /// </summary>
        /// <param name="newCache">the new cache containing the values to append to the current 
        /// cache</param>
        /// <param name="startTime">the start time of the new cache values to append to the 
        /// current cache</param>
        /// <param name="endTime">the end time of the new cache values to append to the 
        /// current cache</param>
        internal void AddCache(BarCache newCache, DateTime startTime, DateTime endTime) {
            // The whole list is re-sorted after the append, so bars from newCache may land
            // anywhere. A time present in both caches ends up twice, since nothing here checks for
            // duplicates.
            cache.AddRange(newCache.cache);
            cache.Sort();    // moved from bottom of method to here: Excel and charts
            // The whole requested range is recorded, including stretches where newCache had no
            // bars, so Complement will not ask for them again.
            this.dateTimePairCache.Append(startTime, endTime);
            this.historicalModificationCounter++;
        }


        /// <summary>
        /// Appends the passed in bar cache to the curent bar cache in the specified interval
        /// </summary>
        /// <param name="fullCache">the cache whose values will append to the current cache</param>
        /// <param name="startTime">the start time of the interval</param>
        /// <param name="endTime">the end time of the interval</param>
        /// <returns>true if bars were appended, false otherwise.</returns>
        internal bool AppendRangeFromFullCache(BarCache fullCache, DateTime startTime, DateTime endTime) {
            // null case
            if (fullCache.Count == 0) {
                // Nothing to copy from an empty cache.
                return false;
            }

            // if the barcache is not empty, we want to determine which bars in the full cache have not yet been added to
            // the barcache. We do this by determining which indicies in the fullCache are not yet in the current barcache.
            int startTimeIndex = fullCache.IndexClosestToDate(startTime);
            if (Count > 0) {
                while ((fullCache[startTimeIndex].Time <= NewestBar.Time) || (fullCache[startTimeIndex].Time < startTime)) {
                    startTimeIndex++;
                    if (startTimeIndex >= fullCache.Count) { // no more bars to add. we are done.
                        return false;
                    }
                }
            }


            // the index at which we stop adding bars to the passed in cache-
            // the end time is determined by our request
            int endTimeIndex = fullCache.IndexClosestToDate(endTime);
            // IndexClosestToDate returns 0 both for a match on the first bar and for a date before
            // it. The second case means the range ends before fullCache starts.
            if (endTimeIndex == 0 && fullCache[0].Time > endTime) {
                return false;
            }

            // moved from bottom into here
            int numBarsToRetrieve = endTimeIndex - startTimeIndex + 1;
            if (numBarsToRetrieve > 0) {
                // GetRange copies the list, not the bars, so both caches hold the same bar objects
                // afterwards.
                List<BaseBar> tempList = fullCache.cache.GetRange(startTimeIndex, numBarsToRetrieve);

                // Appended without sorting, which relies on the loop above having moved
                // startTimeIndex past our newest bar.
                cache.AddRange(tempList);

                // update our DateTimePairs cache
                foreach (DateTimePair currPair in fullCache.GetDateTimePairs()) {
                    // skip all cached date time pairs that do not intersect
                    // with our interval of interest
                    if (currPair.EndDate < startTime || endTime < currPair.StartDate) {
                        continue;
                    }

                    DateTime currStartDate = currPair.StartDate;
                    if (currStartDate < startTime) {
                        currStartDate = startTime;
                    }

                    DateTime currEndDate = currPair.EndDate;
                    if (currEndDate > endTime) {
                        currEndDate = endTime;
                    }

                    // add only that portion of the DateTimePair that intersects
                    // with our dates
                    this.dateTimePairCache.Append(currStartDate, currEndDate);
                }

                this.historicalModificationCounter++;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Removes bars within the start and end time
        /// </summary>
        /// <param name="startingTime">the inclusive start time</param>
        /// <param name="endingTime">the exclusive end time</param>
        internal void RemoveBars(DateTime startingTime, DateTime endingTime) {
            // Null case
            if (Count == 0) {
                return;
            }

            startingTime = AspenDate.TruncateToMinute(startingTime);
            endingTime = AspenDate.TruncateToMinute(endingTime);

            // For an empty or reversed range, or one entirely outside the cached bars, nothing is
            // removed and the modification counter is not raised.
            if (endingTime <= startingTime || endingTime < OldestBar.Time || startingTime > NewestBar.Time) {
                return;
            }

            // Example with bars at 09:30, 09:32 and 09:34 and the range [09:31, 09:34): the start
            // index lands on 09:30 and moves up to 09:32. The end index lands exactly on 09:34 and
            // moves down to 09:32, so only 09:32 is removed.
            int startIndex = IndexClosestToDate(startingTime);
            int endIndex = IndexClosestToDate(endingTime);
            // the bar containing the start time is not to be removed: inclusive start time
            if (this[startIndex].Time < startingTime) {
                startIndex++;
            }
            // the bar containgin the end time is to be removed: exclusive end time
            if (this[endIndex].Time == endingTime) {
                endIndex--;
            }

            // With no bar inside the range, the start index passes the end index and neither the
            // bars nor the pair cache change.
            if (startIndex <= endIndex) {
                // we are removing, so we can directly invoke .NET's List.RemoveRange() method
                cache.RemoveRange(startIndex, endIndex - startIndex + 1);
                // remove from date time pair cache too
                dateTimePairCache.Remove(startingTime, endingTime);
            }

            // Raised whenever the range overlaps the cached span, even if no bar fell inside it.
            this.historicalModificationCounter++;
        }


        /// <summary>
        /// Given a new cache newCache and a start and end time, removes
        /// all bars from the current cache between the start and end times,
        /// then adds in the bars in newCache between the start and end times.
        /// </summary>
        /// <param name="newCache">a new cache, a time series containing bars</param>
        /// <param name="startTime">the starting time to bar removal and insertion</param>
        /// <param name="endTime">the ending time to bar removal and insertion</param>
        internal void Splice(BarCache newCache, DateTime startTime, DateTime endTime) {
            // first remove the bars
            if (BarWidth.AllowTicksInMinute) {
                // truncate dates
                startTime = AspenDate.TruncateToMinute(startTime);
                // the end time is only valid if it is not equal to DateTime.MaxValue
                if (endTime != DateTime.MaxValue) {
                    // RemoveBars excludes its end, so the end moves to the start of the following
                    // minute to take every tick in the last one: 09:45:20 becomes 09:46.
                    // DateTime.MaxValue is left alone because adding a minute to it would throw.
                    endTime = AspenDate.TruncateToMinute(endTime).AddMinutes(1);
                }

                // remove the bars
                RemoveBars(startTime, endTime);
            } else {
                // when splicing primitive bars, the instrument has trouble adding bars with exactly the same times, so the end times
                // should be one minute later
                BaseBar newestBar = newCache.NewestBar;
                // If the new cache's newest bar time already exists here and the range stops at or
                // before it, the end moves one minute past that time. That removes the existing
                // bar before AddCache brings in the new one.
                if (newestBar != null && (IndexExactlyOnDate(newestBar.Time) >= 0) && (endTime <= newestBar.Time)) {
                    endTime = newestBar.Time.AddMinutes(1);
                }
                BaseBar oldestBar = newCache.OldestBar;
                // Widening the start back to the new cache's oldest bar removes the existing bars
                // that the new ones replace.
                if (oldestBar != null && oldestBar.Time < startTime) {
                    startTime = oldestBar.Time;
                }
                RemoveBars(startTime, endTime);
            }


            // add the bars between the start and end times
            AddCache(newCache, startTime, endTime);
            // One splice raises the counter up to three times (here, in RemoveBars and in
            // AddCache), so treat it only as a change marker, not a count.
            this.historicalModificationCounter++;
        }


        /// <summary>
        /// keeps track of how many times historical bars have been changed
        /// </summary>
        internal int HistoricalModificationCounter {
            get { return this.historicalModificationCounter; }
        }


        /// <summary>
        /// Returns the bar width in minutes and day and range information
        /// </summary>
        internal BarWidthVal BarWidth {
            get { return this.barWidthVal; }
        }


        /// <summary>
        /// Returns the primitive width of the bars in this cache
        /// </summary>
        internal PrimitiveBarWidth PBW {
            get { return pbw; }
        }

        /// <summary>
        /// Audits the cache by checking that bars are in the correct order,
        /// and the bars are no less than primitiveBarWidth away from
        /// successive bar times
        /// </summary>
        /// <param name="label">A label identifying the cache being audited</param>
        /// <returns>true if the cache checks out, false otherwise</returns>
        internal bool AuditCache(string label) {
            
            // For tick series, each minute must start with a bar at tick 0 and continue 1, 2, 3
            // without gaps, and times must not go backwards. Ticks 0, 1, 2 in 09:31 pass; ticks 0,
            // 2 fail. Checking continues after a failure, so the whole cache is walked.
            bool isGood = true; // to be returned
            DateTime myMinute = DateTime.MinValue;
            int tickCount = 0;

            // take special care for time series with 00:00 widths
            if (this.pbw == PrimitiveBarWidth.TIME_AND_SALES || this.pbw == PrimitiveBarWidth.ZERO_MINUTE) {
                for (int i = 0; i < cache.Count; i++) {
                    if (cache[i].Time < myMinute) {
                        isGood = false;
                    }

                    if (AspenDate.TruncateToMinute(cache[i].Time) != myMinute) {
                        myMinute = AspenDate.TruncateToMinute(cache[i].Time);

                        // reset counter for tick count
                        tickCount = 0;

                        // verify first bar is zero
                        if (AspenDate.TicksSinceMinute(cache[i].Time) != 0) {
                            isGood = false;
                        }
                    } else {
                        // we're in the same minute, so increment the counter...
                        tickCount++;
                        // ...and verify that the tick distance agrees
                        if (AspenDate.TicksSinceMinute(cache[i].Time) != tickCount) {
                            isGood = false;
                        }
                    }
                }
            } else { // regular bars must be in ascending order, separated by at least the bar width
                // store per-time-series "next expected" time
                long nextBarInterval = 0;
                switch (this.pbw) {
                    case PrimitiveBarWidth.ONE_MINUTE:
                        nextBarInterval = TimeSpan.TicksPerMinute;
                        break;
                    case PrimitiveBarWidth.INTRADAY:
                        // Any other server intraday width leaves the interval at zero, so only the
                        // order is checked and equal times pass.
                        if (mellaRex.DefaultConfig.ServerIntradayBarWidth == 15)
                            nextBarInterval = TimeSpan.TicksPerMinute * 15;
                        break;
                    case PrimitiveBarWidth.DAILY:
                        nextBarInterval = TimeSpan.TicksPerDay;
                        break;
                    default:
                        // Other widths, such as X_MINUTE, are not audited and report true.
                        return isGood;
                }

                // iterate through bars and ensure proper time widths and ordering
                foreach (BaseBar bar in cache) {
                    // The MinValue test skips the first bar, which has no predecessor.
                    if (bar.Time < myMinute.AddTicks(nextBarInterval) && myMinute != DateTime.MinValue) {
                        isGood = false;
                    }
                    myMinute = bar.Time;
                }
            }
            return isGood;
        }




        #region BarCache as a time series functions

        /// <summary>
        /// Returns the number of items in the cache
        /// </summary>
        public int Count {
            get { return cache.Count; }
        }


        /// <summary>
        /// Returns the newest, i.e. chronologically most recent, bar in the series.
        /// </summary>
        public BaseBar NewestBar {
            // On an empty cache NewestIndex is int.MinValue and the indexer returns null for it,
            // so this is null; the same holds for OldestBar.
            get { return this[NewestIndex]; }
        }



        /// <summary> 
        /// Returns the oldest, i.e. chronologically earliest, 
        /// bar in the series.
        /// </summary>
        public BaseBar OldestBar {
            get { return this[OldestIndex]; }
        }


        /// <summary>
        /// Returns the bar exactly on a specified date, if one exists. </summary>
        /// <param name="targetDate"> The date on which to search.</param>
        public BaseBar BarExactlyOnDate(DateTime targetDate) {
            return this[IndexExactlyOnDate(targetDate)];
        }


        /// <summary>
        /// Returns the bar at the start of a specified minute
        /// </summary>
        /// <param name="targetMinute"></param>
        public BaseBar FirstBarInMinute(DateTime targetMinute) {
            return this[FirstBarIndexInMinute(targetMinute)];
        }



        /// <summary>
        /// Returns the bar which occurs, chronologically, 
        /// most closely to a given date. </summary>
        /// <param name="targetDate"> The date around which to search.</param>

        public BaseBar BarClosestToDate(DateTime targetDate) {
            int index = IndexClosestToDate(targetDate);
            return this[index];
        }


        /// <summary>
        /// Returns the cache index for the first bar within a given minute
        /// </summary>
        /// <param name="targetMinute"></param>
        public int FirstBarIndexInMinute(DateTime targetMinute) {
            return IndexExactlyOnDate(AspenDate.TruncateToMinute(targetMinute));
        }


        /// <summary>
        /// Returns the cache index for the end of the update range within a minute.
        /// </summary>
        /// <param name="targetMinute">the date and time within the minute of interest</param>
        /// <returns>The index in this cache of the final bar truncated to the target minute</returns>
        public int LastBarIndexInMinute(DateTime targetMinute) {
            // Example: three bars in a minute starting at index 10 give 10 + 2 = 12. With no bar
            // in the minute, the first index is int.MinValue and the sum stays negative, so the
            // indexer returns null for it.
            int tickCount = this.TickCountInMinute(targetMinute);
            if (tickCount > 0)
                tickCount -= 1;
            return this.FirstBarIndexInMinute(targetMinute) + tickCount;
        }


        /// <summary>
        /// Returns the index of the most recently added bar.
        /// </summary>
        public int NewestIndex {
            get {
                if (cache.Count == 0) {
                    return int.MinValue;
                }
                return cache.Count - 1;
            }
        }


        /// <summary>
        /// The index of the 'oldest' bar, which is always 0.
        /// </summary>
        public int OldestIndex {
            get {
                if (cache.Count == 0) {
                    return int.MinValue;
                }
                return 0;
            }
        }


        /// <summary>
        /// Returns the bar at a supplied index. </summary>
        /// <param name="index"> The desired bar's index.</param>
        public BaseBar this[int index] {
            get {
                // Out-of-range indexes, including the int.MinValue markers this class returns,
                // give null instead of throwing.
                if (index >= cache.Count || index < 0) {
                    return null;
                }
                return cache[index];
            }
        }

        /// <summary>
        /// Returns the index of the requested bar
        /// </summary>
        /// <param name="baseBar"></param>
        /// <returns></returns>
        public int IndexOfBar(BaseBar baseBar) {
            // A linear scan using the bars' equality, not the binary search on time order.
            return cache.IndexOf(baseBar);
        }


        /// <summary>
        /// Returns the index of the bar closest, chronologically, to a supplied date. 
        /// If an exact match does not occur on the supplied date, the index of 
        /// the bar immediately preceeding the date is returned.
        /// </summary>
        /// <param name="targetDate"> The date at which to search.</param>
        public int IndexClosestToDate(DateTime targetDate) {
            // create a bar from a date for use in SortedList queries
            BaseBar tempBar = new BaseBar(targetDate);

            // The binary search only holds while the list stays sorted by the same ordering the
            // temporary bar is compared with.
            int index = cache.BinarySearch(tempBar);

            // if we get the bitwise complement, we know that the index from ~index is the index closest to our date
            if (index < 0) {
                // Example with bars at 09:30, 09:31 and 09:32: 09:31:30 gives insertion point 2,
                // so the method returns 1, the 09:31 bar. A date before the first bar returns 0,
                // which is a later bar. An empty cache also returns 0, for which the indexer gives
                // null.
                index = ~index;

                // since we got ~index, we must get the index right before -index - 1
                if (index > 0)
                    index--;
            }

            return index;
        }


        /// <summary>
        /// Returns the index of the bar exactly on a supplied date, 
        /// or <see cref="System.Int32.MinValue"/> if no exact match occurs. </summary>
        /// <param name="targetDate"> The date at which to search.</param>
        /// <returns>The index of the bar exactly with this date, or
        /// int.MinValue if there is no value. 
        /// Because of synchronization issues with the static TimeSeriesInfo, we must
        /// return an error value that will not allow the system to slowdown; hence we return
        /// an int.MinValue instead of -1. See <see cref="BaseCache.API.TSC.TimeSeriesInfo"/>
        /// and this class's  <see cref="BaseCache.TSC.TimeSeriesInfo.ClearCacheCaches()"/>,
        /// <see cref="BaseCache.TSC.TimeSeriesInfo.ClearDaoCaches()"/> for more
        /// information.</returns>
        public int IndexExactlyOnDate(DateTime targetDate) {

            // create a bar from a date for use in binary search queries
            BaseBar tempBar = new BaseBar(targetDate);

            int index = cache.BinarySearch(tempBar);

            // negative indices mean no match
            if (index < 0) {
                return int.MinValue;
            }

            return index;
        }


        /// <summary>
        /// Returns the number of ticks within a minute. Assumes that the minute is formatted 
        /// as a DateTime where the time is 00:00, 00:01, etc. for a particular day.
        /// 
        /// In the case of intraday or daily bars, the return value
        /// is 0. If the return value is zero, the bar cache
        /// does not have a bar within the minute; if it is 1 or 
        /// greater, the bar cache has one or more bars in the minute.
        /// </summary>
        /// <param name="dateTime">the dateTime to obtain tick count</param>
        public int TickCountInMinute(DateTime dateTime) {
            // only operate when time and sales bars are desired
            if (!barWidthVal.AllowTicksInMinute) {
                // Bars that cannot share a minute never have ticks to count.
                return 0;
            }

            // first we have to find the index of the first tick       
            DateTime truncMinute = AspenDate.TruncateToMinute(dateTime);

            // check to make sure the minute is in the cache
            if (IndexExactlyOnDate(truncMinute) < 0)
                return 0;

            DateTime nextMinute = truncMinute.AddMinutes(1);


            // trivial case: The requested date is past the end of the cache.
            // We know this by checking if the target date would lead to the next minute
            // after the last bar in cache
            if (NewestBar.Time < nextMinute) {
                // This is the newest minute in the cache, so the count is the newest bar's tick
                // number plus one: a newest bar at tick 4 means 5 bars.
                return (int)AspenDate.TicksSinceMinute(NewestBar.Time) + 1;
            }

            // now that we know the date is within the cache, we can go on
            int firstTickIndex = IndexClosestToDate(nextMinute);
            // Example with the minute's ticks at indexes 10, 11 and 12: if the next bar sits
            // exactly on the next minute at index 13, 13 - 10 gives 3. If the next bar is later
            // than that, the search returns 12, 12 - 10 gives 2, and the check below adds 1.
            int numTicks = firstTickIndex - IndexExactlyOnDate(truncMinute);
            // IndexClosestToDate returns the index of the bar immediately preceeding the date.
            // Since we supplied a date one minute ahead of the supplied minute, we want to 
            // increment by one. But if this[firstTickIndex].Time < nextMinute, then we know the bar
            // was not in the next minute, and we want to increment one to reach the bar in the next minute
            // This condition occurs if nextMinute == trunkMinute + 1 minute, which is not true alwyas
            if (this[firstTickIndex].Time < nextMinute) {
                numTicks++;
            }
            return numTicks;
        }

        #endregion


        /// <summary>
        /// Returns a string representation of this object
        /// </summary>
        public override string ToString() {
            // Both bars are null on an empty cache and are then left out of the text. Daily bar
            // times are printed as stored; the others are converted from UTC for display.
            BaseBar newestBar = NewestBar;
            BaseBar oldestBar = OldestBar;
            return
                (barWidthVal == null ? "" : "BarWidth:" + barWidthVal?.ToString()) +
                ", PBW:" + pbw.ToString() +
                ", Count:" + Count.ToString() +
                (newestBar == null ? "" : ", NewestBar:" + (barWidthVal.isDaily ? newestBar.Time : AspenTimeZoneInfo.ConvertFromUTCToDisplay(newestBar.Time)).ToString()) +
                (oldestBar == null ? "" : ", OldestBar:" + (barWidthVal.isDaily ? oldestBar.Time : AspenTimeZoneInfo.ConvertFromUTCToDisplay(oldestBar.Time)).ToString()) +
                (dateTimePairCache == null ? "" : ", DateTimePairCount:" + dateTimePairCache.NumListEntries.ToString());
        }
    }

    /// <summary>
    /// Holds covered time ranges with inclusive ends. Append keeps them ordered and merged, and
    /// FindDateTimePair, Remove and Complement rely on that order with no overlaps.
    /// </summary>
    internal class DateTimePairCache {
        private List<DateTimePair> dateTimePairCache;

        /// <summary>
        /// default constructor
        /// </summary>
        internal DateTimePairCache() {
            this.dateTimePairCache = new List<DateTimePair>();
        }


        /// <summary>
        /// another constructor. Takes in some ArrayList as the initial date time pair
        /// cache
        /// </summary>
        /// <param name="dtPairCache"></param>
        internal DateTimePairCache(List<DateTimePair> dtPairCache) {
            // The list is used as given, not copied, so later changes to it are seen by both
            // holders.
            this.dateTimePairCache = dtPairCache;
        }


        /// <summary>
        /// returns the number of entries in the list of DateTimePairs
        /// </summary>
        internal int NumListEntries {
            get { return dateTimePairCache.Count; }
        }

        /// <summary>
        /// Empties out this cache
        /// </summary>
        internal void Clear() {
            this.dateTimePairCache.Clear();
        }



        /// <summary>
        /// Returns all of the dateTimePairs contained in this DateTimerPairCache
        /// object.
        /// </summary>
        internal List<DateTimePair> GetDateTimePairs() {
            // Returns the live list; changing it changes this cache.
            return this.dateTimePairCache;
        }


        /// <summary>
        /// determines if the datetime dt is in some datetime
        /// pair in the DateTimePairCache.
        /// </summary>
        /// <param name="dt">the DateTime to search googly-eyed for.</param>
        /// <returns>
        /// true if the DateTimePairCache has a DateTimePair that contains
        /// the DateTime dt.
        /// </returns>
        internal bool HasDateTime(DateTime dt) {
            return (FindDateTimePair(dt) != null);
        }

        /// <summary>
        /// Fins a DateTimePair containing the specified DateTime object.
        /// Assumes that there is no overlap w.r.t dates between DateTimePair objects
        /// in dateTimePairCache
        /// </summary>
        /// <param name="dt">the DateTime to search for.</param>
        /// <returns>the DateTimePair containing dt, or null if no
        /// DateTimePair contains dt.</returns>
        internal DateTimePair FindDateTimePair(DateTime dt) {
            foreach (DateTimePair dtp in dateTimePairCache) {
                // Both ends are inclusive. The scan is linear and returns the first match.
                if (dtp.StartDate <= dt && dtp.EndDate >= dt) {
                    return dtp;
                }
            }
            return null;
        }



        /// <summary>
        /// Adds a date time pair storing the start and end dates if
        /// the dates are valid.
        /// </summary>
        /// <param name="startDate">the starting date to add to the cache</param>
        /// <param name="endDate">the ending date to add to the cache</param>
        internal void Append(DateTime startDate, DateTime endDate) {
            int insertIndex = 0;
            // The scan runs from the newest range back and stops at the first range ending before
            // the new start. The new range goes right after that one, or at index 0 when there is
            // none. Walking backwards keeps the lower indexes valid while merged ranges are
            // removed.
            for (int i = dateTimePairCache.Count - 1; i >= 0; i--) {
                DateTimePair dateTimePair = dateTimePairCache[i];

                // shift the values right if the date range being compared against
                // is left of this one
                if (dateTimePair.EndDate < startDate) {
                    insertIndex = i + 1;
                    break;
                }

                // disjoint intervals
                // next compare if our ending date falls within this
                // date time pair, indicating that we should
                // merge the two range intervals
                if (endDate >= dateTimePair.StartDate) {
                    // if the passed in DateTimePair is contained within
                    // this DateTimePair, exit now
                    if (dateTimePair.StartDate <= startDate &&
                        endDate <= dateTimePair.EndDate) {
                        return;
                    }

                    // figure out which start date to use
                    if (dateTimePair.StartDate < startDate) {
                        // Ranges that overlap or merely touch are merged: [09:00, 09:30] plus
                        // [09:30, 09:31] becomes [09:00, 09:31]. Only one end can need widening
                        // here, since a range wider at both ends contains the new one and has
                        // already returned.
                        startDate = dateTimePair.StartDate;
                    }

                    // figure out which end date to use
                    else if (endDate < dateTimePair.EndDate) {
                        endDate = dateTimePair.EndDate;
                    }

                    // remove current dateTimePair.. it will be replaced
                    // by the new (larger) dateTimePair
                    dateTimePairCache.Remove(dateTimePair);
                } // end if we should merge
            } // end while time to compare dates

            // Example: [08:00, 09:00], [10:00, 11:00], [12:00, 13:00] plus [10:30, 12:30] removes
            // the last two and inserts [10:00, 13:00] at index 1.
            DateTimePair newDTPair = new DateTimePair(startDate, endDate);
            dateTimePairCache.Insert(insertIndex, newDTPair);
        }


        /// <summary>
        /// Given a starting date and an ending date, adds splits and (overlaps split), or truncates DateTimePairs
        /// within the DateTimePairCache.
        /// </summary>
        /// <param name="startDate">the starting date for splitting or truncating bars from the DateTimePairCache</param>
        /// <param name="endDate">the ending date for splitting or truncating bars from the DateTimePairCache.</param>
        internal void Remove(DateTime startDate, DateTime endDate) {

            // these arrays are to ensure that we don't have an implicit
            // side effect m0dification that sets off the array enumerator
            List<DateTimePair> newPairs = new List<DateTimePair>();
            // Changes are collected first because adding to or removing from the list inside the
            // foreach would throw.
            List<DateTimePair> removePairs = new List<DateTimePair>();

            foreach (DateTimePair dtp in dateTimePairCache) {

                // start and end are in the past, nothing to do
                if (dtp.EndDate < startDate) {
                    continue;
                }

                // start and end are in the future, nothing more to do
                if (dtp.StartDate > endDate) {
                    // Stopping here relies on the list being ordered by start.
                    break;
                }

                // the start is in the past, split
                if (dtp.StartDate < startDate) {
                    // Example: removing [10:00, 11:00] from [09:00, 12:00] leaves [09:00, 10:00]
                    // and [11:00, 12:00]. The pieces keep the removed range's end points.
                    newPairs.Add(new DateTimePair(dtp.StartDate, startDate));
                }

                // the end is in the future, split
                if (dtp.EndDate > endDate) {
                    newPairs.Add(new DateTimePair(endDate, dtp.EndDate));
                }

                removePairs.Add(dtp);
            }

            // now remove older intervals
            foreach (DateTimePair dtp in removePairs) {
                dateTimePairCache.Remove(dtp);
            }

            // now add the new partitioned intervals
            foreach (DateTimePair dtp in newPairs) {
                dateTimePairCache.Add(dtp);
            }

            // New pieces were added at the end, so the list is re-sorted with DateTimePair's own
            // ordering.
            dateTimePairCache.Sort();
        }

        /// <summary>
        /// Given a starting date and an ending date, returns the intervals that are
        /// unique to it that are not represented by intervals in the DateTimePairCache
        /// </summary>
        /// <param name="startDate">The starting date range</param>
        /// <param name="endDate">The ending date range</param>
        /// <returns>An ArrayList containing DateTimePair intervals pertaining to
        /// time intervals unique to the passed in starting / ending date pair.</returns>
        internal List<DateTimePair> Complement(DateTime startDate, DateTime endDate) {
            // Example with ranges [09:00, 10:00] and [11:00, 12:00] and a request for [08:00,
            // 13:00]: the result is [08:00, 09:00], [10:00, 11:00], [12:00, 13:00]. A request
            // inside one range returns an empty list.
            List<DateTimePair> complementDTPair = new List<DateTimePair>();

            foreach (DateTimePair dtp in dateTimePairCache) {
                // the passed in interval is outside of the cached interval to the
                // right; no overlaap
                if (dtp.EndDate < startDate) {
                    continue;
                }

                // the passed in interval is outside of the cached interval to the 
                // left; no overlap
                if (endDate < dtp.StartDate) {
                    continue;
                }

                // if there is no intersection between the cached interval pair and
                // the passed in startDate, then we can add our interval here
                if (startDate < dtp.StartDate) {
                    DateTimePair newPair = new DateTimePair(startDate, dtp.StartDate);
                    complementDTPair.Add(newPair);
                }

                // reset our starting time to the end of the cached interval we just read, since
                // this interval is the complement of that specified by the date range cache
                startDate = dtp.EndDate;
            }

            // this covers the case where we went through all the cached interval pairs,
            // but there is some unique time in our time interval that exceeds that which
            // is covered in all the complaints we have seen
            if (startDate < endDate) {
                DateTimePair newPair = new DateTimePair(startDate, endDate);
                complementDTPair.Add(newPair);
            }

            return complementDTPair;
        }


        /// <summary>
        /// Computes the complement of the requested date range versus all intervals in the
        /// DateTimePair cache. All of the intervals that are dissimilar to the passed in start/end date pairs
        /// are then added to the cache.
        /// </summary>
        /// <param name="startDate">the starting date for the range of dates to consider</param>
        /// <param name="endDate">the ending date for the range of dates to consider</param>
        /// <returns>an ArrayList containing DateTimePairs in increasing order by date
        /// for the dates only in the interval of the startDate and the endDate that are not
        /// contained in any of the current DateTimePairs in the cache.</returns>
        internal List<DateTimePair> AddDateTimeRange(DateTime startDate, DateTime endDate) {
            // The complement must be taken before Append; afterwards the whole range is covered
            // and it would always be empty.
            List<DateTimePair> complementDTPair = this.Complement(startDate, endDate);

            Append(startDate, endDate);

            return complementDTPair;
        }


        /// <summary>
        /// given a list of date time pairs and a number, breaks each of the pairs into smaller pieces
        /// such that each pair's total date coverage is <= maxNumDays.
        /// </summary>
        /// <param name="initialArray">the arraylist of date time pairs</param>
        /// <param name="maxNumDays">the maximum number of days a date time pair can cover</param>
        /// <returns>an ArrayList of processed date time pairs obeying this maximum number of 
        /// days for each date time pair</returns>
        internal static List<DateTimePair> BreakIntoSmallerPieces(List<DateTimePair> initialArray,
                                                                                     int maxNumDays) {
            List<DateTimePair> retArrayList = new List<DateTimePair>();

            // for each element in the ArrayList of date time pairs, break it into smaller pieces
            foreach (DateTimePair currDTPair in initialArray) {
                retArrayList = BreakIntoSmallerPieces(retArrayList, currDTPair, maxNumDays);
            }

            // the collected pieces are reversed before being returned
            retArrayList.Reverse();
            return retArrayList;
        }


        /// <summary>
        /// given a date time pair, breaks up the current date time pair into pieces such that each piece
        /// has no more than maxNumDays
        /// </summary>
        /// <param name="curDTPair">a DateTime pair</param>
        /// <param name="maxNumDays">the maximum number of days for any DateTime Pair</param>
        /// <returns>an ArrayList of DateTimePair</returns>
        internal static List<DateTimePair> BreakIntoSmallerPieces(DateTimePair curDTPair,
                                                                                     int maxNumDays) {
            // note: maxNumDays indicating number of days can be from say 8:00 to 16:00 on a single day.
            // it is not an exact day however.
            List<DateTimePair> retList = BreakIntoSmallerPieces(new List<DateTimePair>(), curDTPair, maxNumDays);
            // The same reversal for a single pair: newest piece first.
            retList.Reverse();
            return retList;
        }



        /// <summary>
        /// given a current date time pair, and the number of maximum days, contains
        /// the current date time pair, beaks it up into smaller pieces, and appends them
        /// in increasing order (by date) to the end of retList.
        /// </summary>
        /// <param name="retList">an ArrayList of DateTimePair objects representing the current list
        /// being built.</param>
        /// <param name="curDTPair">a DateTimePair object that is to be broken into smaller
        /// pieces</param>
        /// <param name="maxNumDays">the maximum number of days that any DateTimePair being added
        /// to retList should have.</param>
        /// <returns></returns>
        static List<DateTimePair> BreakIntoSmallerPieces(
                                    List<DateTimePair> retList,
                                    DateTimePair curDTPair,
                                    int maxNumDays) {

            // Example: days 0 to 5 with maxNumDays 2 append [0, 2], [2, 4], [4, 5]. A pair
            // spanning exactly maxNumDays is added whole. maxNumDays must be positive; with zero
            // or less the piece end never moves forward and the loop does not end.
            DateTime currStartDate = curDTPair.StartDate;

            // this is to insure that we don't go over our range
            // the reason is that when we add prices to the beginning of the container,
            // if the currDTPair has 72 hours of data, and we are adding 24 new hours per
            // load, the third load will add the oldest 24 hours, yielding a grand total
            // of 96 hours. When we increment the start date by 144 hours for the next check,
            // the difference between the 96-hour start and the current 24-hour start will
            // be greater than 24 hours
            if (currStartDate.AddDays(maxNumDays) < curDTPair.EndDate) {
                DateTimePair insertPair = new DateTimePair(curDTPair.StartDate,
                    curDTPair.StartDate.AddDays(maxNumDays));

                do {
                    retList.Add(new DateTimePair(insertPair.StartDate, insertPair.EndDate));
                    currStartDate = insertPair.EndDate;

                    // to ensure we don't go over our date bounds
                    DateTime endDate = currStartDate.AddDays(maxNumDays);
                    if (endDate > curDTPair.EndDate) {
                        endDate = curDTPair.EndDate;
                    }
                    insertPair = new DateTimePair(insertPair.EndDate, endDate);
                    currStartDate = insertPair.StartDate;

                } while (!(currStartDate.AddDays(maxNumDays) >= curDTPair.EndDate));

                // now add the remaining hours in insertPair
                if (insertPair.StartDate < insertPair.EndDate) {
                    // The last piece is added only when it is non-empty.
                    retList.Add(insertPair);
                }
            }
            // no need to break up into pieces, as the max number of hours is
            // greater than the possibly broken up date time pair
            else {
                retList.Add(curDTPair);
            }

            return retList;
        }

        /// <summary>
        /// this method maps each dateTimePair to a String value
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return ToString(dateTimePairCache);
        }

        /// <summary>
        /// returns a string representing a list of dates
        /// </summary>
        /// <returns></returns>
        internal static string ToString(List<DateTimePair> datePairList) {
            StringBuilder buffer = new StringBuilder("Cnt:" + datePairList.Count.ToString());
            for (int i = 0; i < datePairList.Count; i++) {
                buffer.Append(" # " + i.ToString() + ":" + datePairList[i]?.ToString());
            }
            return buffer.ToString();
        }
    }
}
