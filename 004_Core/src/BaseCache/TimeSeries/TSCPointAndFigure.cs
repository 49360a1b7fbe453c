using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.ServerConnection; 
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util; 
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;
using SelreVel.Core.Util; 
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries
{
	internal class TSCPointAndFigure : TSCBarTypeBase
	{
		internal List<int> outstandingRqstIds;
        internal PriceUnitTimeMgr timeMgr;

	    private readonly PointAndFigureMgr PFMgr;
		private bool    useDaily; 

		//these guys are used to figure out what we will actually request from the instrument--we 
		//will request more than what the barwindow wants in order to handle market gaps periods--we
		//inspect the results of each request and figure out if all is well, if not we request again
		//with more items
		private const int MAX_TICK_DATA_RQST_COUNT = 30;
		private const int MAX_DAILY_DATA_RQST_COUNT = 3;
		private const int MAX_BARS_BACK_MULTIPLIER = 1000;

		private int barsBackMultiplier;
		private int barsForwardMultiplier;
		private int barRequestCount;

		private int requestedBarsBack;
		private int requestedBarsForward;

		private int oldBarsBackFound;
		private int barsBackFound;
		private int oldBarsForwardFound;
		private int barsForwardFound;

        private DateTimePair requestedDtp;

		internal TSCPointAndFigure(TimeSeriesCache tscParent)
			: base(tscParent)
		{
			outstandingRqstIds = new List<int>();
			PFMgr = new PointAndFigureMgr(); 

            // Captured once at construction. MaxRqstCount and the choice between the daily and
            // tick paths both use this value.
            useDaily = (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY);
			// Balanced by the decrement in Dispose, which the isDisposed guard limits to one run.
			TimeSeriesCache.TSCPFCounter++;
		}

		/// <summary>
		/// This method gets called when the bar window values change and this object should rebuild the studies
		/// </summary>
		internal override void BarWindowChanged()
		{
			RebuildAll();
		}

		/// <summary>
		/// This method gets called when the main or sub data rules change
		/// </summary>
		internal override void DataRulesChanged()
		{
		}

        protected override void ClearTimeManager()
        {
            timeMgr = null;
        }

		/// <summary>
		/// Completely rebuild the studies, data rules change, instrument changes for instance, etc.
		/// </summary>
		protected override void RebuildAll()
		{
			InitialDataRequest();
		}

		/// <summary>
		/// Completely rebuild the studies (there is base cache data)
		/// </summary>
		protected override void RebuildData()
		{		
			try
			{
				if( TSCBarTypeBase.log.IsDebugEnabled )
					TSCBarTypeBase.log.Debug("RebuildData called");

				//let the studies know they need to be cleared of old data
				if( instToSeries.Count == 0 )
				{
					// With no instruments, studies get a CLEAR with null arrays and ref index 0
					// instead of data.
					DataEventArgs args = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
					tscParent.SendDataEventToStudiesAndParent(args);
					return;
				}

                // There is no time manager before the first response has been processed, or when
                // there were no bar sets.
                if (timeMgr == null)
                    return;

				//empty out the old data in preparation for it
				foreach( BaseInst inst in instToSeries.Keys)
				{
					List<TSCSeries> list = instToSeries[inst];
					for(int i= 0; i < list.Count; i++ )
					{
                        // Each series keeps its descriptor but loses its values. Instruments that
                        // are not watching stay empty.
                        list[i] = new TSCSeries(list[i].Descriptor);
					}

					if( inst.IsWatching )
						BuildBarsFromInstrument(inst);
				}
             
				//take the new data and run everything for all bars
				SendDataReplaceUpdate(timeMgr.RefBarIndex);

			}
			catch(Exception e)
			{
				TSCBarTypeBase.log.Warn(e.StackTrace, e);
			}
		}

        protected override void SendDataReplaceUpdate()
        {
            if (timeMgr == null)
                return;
            SendDataReplaceUpdate(timeMgr.RefBarIndex);
        }

		/// <summary>
		/// We request the data for a particular scenario--then we see how many bars back
		/// and how many bars forward we have, these numbers are returned to us in the call back
		/// from the instruments. If the bars back or bars forward is not what the barwindow
		/// wants (and we haven't exceeded our limit), we request again--by doubling our count
		/// each time we ask for data until we reach our limit. We then ask for all the data we
		/// have from the last request
		/// </summary>
		private void InitialDataRequest()
		{
			// Resets the doubling and the request count for a fresh sequence. requestedDtp is
			// cleared so that only the daily path sets it again.
			barsBackMultiplier = 5;
			barsForwardMultiplier = 5;
			barRequestCount = 0;
            requestedDtp = null;
			RequestData();
		}

		/// <summary>
		/// How many times we will ask for data before we give up
		/// this is different for pfs--because we ask for all tick data for
		/// 365 days let's say, and we will go until we get this # of days or the cap count
		/// </summary>
		private int MaxRqstCount
		{
			get
			{
				// Daily data is fetched as date ranges and is capped at 3 rounds. Tick data is
				// capped at 30.
				return useDaily ? MAX_DAILY_DATA_RQST_COUNT : MAX_TICK_DATA_RQST_COUNT; 
			}
		}

		/// <summary>
		/// For each instrument, find out how many bars back and how many bars forward we have and
		/// then see if we have what the bar window stipulates--if not we try again
		/// </summary>
		/// <param name="refBarIndex"></param>
		private void CheckDataReRequest(int refBarIndex)
		{
			// Post-increment: with the tick cap of 30, the checks with barRequestCount 0 through
			// 29 are "not done" and the check with count 30 is the first one marked done. After
			// that a side is only re-requested if it found more bars than on the previous check.
			bool done = (barRequestCount++ >= MaxRqstCount);

			//we always have from the start of the dates to the ref bar index for bars back
			barsBackFound = refBarIndex + 1;
            // Example: 50 times with refBarIndex 39 gives 40 bars back, counting the ref bar, and
            // 10 bars forward.
            barsForwardFound = timeMgr.TimeArray.Count - refBarIndex - 1;

			//if we got more or less than the last time, request again
			//make sure we don't accidentally request the same number of times as the
			//last time--which would cause an infinite loop
			bool backResult = (barsBackFound > oldBarsBackFound) || !done; 
			bool forwardResult = (barsForwardFound > oldBarsForwardFound) || !done;

			//save off old values to compare against the next time we request
			oldBarsBackFound = barsBackFound;
			oldBarsForwardFound = barsForwardFound;

			//if what we were given back doesn't satisfy the barwindow requirements, we need to request again!!!
			//barsBackFound can be zero if we're requesting day1 data on sunday
			bool results = false;
            if (BarWindow.BarsBack > barsBackFound && backResult && barsBackMultiplier < MAX_BARS_BACK_MULTIPLIER)
			{
				// Multipliers start at 5 and double only while below 1000: 5, 10, 20, ..., 640,
				// 1280. So there are at most 8 doublings, and 1280 is the largest multiplier ever
				// used.
				barsBackMultiplier *= 2;
                results = true;
			}

            // Forward bars are only chased when the window is anchored to a fixed time. With
            // RefBarTime at MaxValue, nothing exists past the newest bar.
            if ( (BarWindow.RefBarTime != DateTime.MaxValue) && 
                 (BarWindow.BarsForward > barsForwardFound) && forwardResult && barsForwardMultiplier < MAX_BARS_BACK_MULTIPLIER)
			{
				barsForwardMultiplier *= 2;
                results = true;
			}

			if( results )
                RequestData();
		}


        /// <summary>
        /// Makes sure that days are a reasonable #
        /// </summary>
        private int DaysSanityCheck(int days)
        {
            //the min date is: DateTime(1900, 1, 1).ToOADate() - 88 hours or -54900, but lets be safe
            //the max date is: DateTime(2099, 12, 6).ToOADate() + 28 hours or 109202, but lets be safe
            if( days < -54900 )
                days = -54900;
            if( days > 54900 )
                days = 54900;

            return days;
        }

        /// <summary>
        /// Make requests for data to the instruments--request the # that BarWindow wants * multiplier
        /// </summary>
        private void RequestData()
		{        
			if( TSCBarTypeBase.log.IsDebugEnabled )
				TSCBarTypeBase.log.Debug("RequestData called");

			if( instToSeries.Count > 0 )
			{
				// Old ids are dropped so that late replies to an earlier round cannot complete
				// this one.
				outstandingRqstIds.Clear();
    			
				foreach( BaseInst inst in instToSeries.Keys)
				{
					//if there were outstanding requests-clear them out as they are no longer relevant
					inst.ClearPreviousBarRequests(this);
				}

                //daily or days will just request all data from the server
                //So if they want 100 bars back and BarWindow.RefBarTime == MaxValue, then we need
                //to take into account the bar width--100 week bars takes a lot longer to construct
                //than 100 day bars
                if (useDaily)
                {
                    //let's start with # bars minus 1 for the current day, multiply by
                    //7/5 for the weekends--When I looked at the bar cache stuff, I found that
                    //if for some reason we didn't have all the days either requested from the feed 
                    //(because the feed doesn't have any higher priority list, the remaining days 
                    //the cache puts onto a lowest priority array and that doesn't display them by default)
                    //
                    //if you call the getValueAsOf() BaseCache
                    //method, what you get back if the data isn't there is something like # or "-" depending
                    //on the data, but the instTier says there isn't any data for that index and the value returned
                    //isn't valid--so I think it's best to just get too many days routinely--the cache should have that
                    //data instantly and we won't be complaining that we don't have the data

                    // Is there enough data for "historical" range.
                    // For now this will consider a current date condition.
                    // The justification being the current time will
                    // NOT be on an extended time set.  However this
                    // does not ensure that we could have gotten
                    // more than the 2000 maximum amount of data.
                    
                    DateTime startDT;
                    DateTime endDT;
                    
                    if (BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                        //not really supporting because we need the day of the last bar--which we don't know right now
                        endDT = TimeKeeper.UtcNow;
                        DateTime currDate = endDT.Date;
                        // Integer math is left to right. Multiplier 5 and 100 bars back gives -5*7
                        // = -35, then /5 = -7, then *100 = -700 days. Multiplier 10 gives -1400
                        // days. The 7/5 allows for weekends.
                        int days = DaysSanityCheck((-1 * barsBackMultiplier * 7 / 5 * BarWindow.BarsBack));
                        startDT = currDate.AddDays(days);
 
                        // The range ends at midnight of the current UTC date, not at UtcNow.
                        requestedDtp = new DateTimePair(startDT, currDate);
                    }
                    else
                    {
                        // Same day count as the live branch, but measured back from the ref bar's
                        // date rather than from today.
                        int backDays = DaysSanityCheck((-1 * barsBackMultiplier * 7 / 5 * BarWindow.BarsBack));
                        endDT = BarWindow.RefBarTime.Date;
                        startDT = endDT.AddDays(backDays);
                        int forwardDays = DaysSanityCheck((barsForwardMultiplier * 7 / 5 * BarWindow.BarsForward));
                        endDT = BarWindow.RefBarTime.Date;
                        DateTime fwdDt = endDT.AddDays(forwardDays);

                        requestedDtp = new DateTimePair(startDT, fwdDt);
                    }

                    RequestDailyCoreData();
                }
                else
                {
                    RequestZeroCoreData();
                }
			} 

		}

		private void RequestDailyCoreData()
		{
			foreach( BaseInst inst in instToSeries.Keys)
			{
				// An id of 0 is not tracked, so it never holds up the "all responses in" check.
				int rqstId = inst.RequestBars(this, requestedDtp.StartDate,requestedDtp.EndDate, BaseInst.PrimitiveBarWidth.DAILY);
				if( rqstId != 0)
					outstandingRqstIds.Add(rqstId);
			}
		}

		private void RequestZeroCoreData()
        {
			foreach( BaseInst inst in instToSeries.Keys)
			{
                if (BarWindow.BarsBack != 0)
                { 
                    // Stored because GetInitialPointAndFigure uses it to set how far back to build
                    // from the cache. When BarsBack is 0 it keeps its previous value.
                    requestedBarsBack = BarWindow.BarsBack * barsBackMultiplier;
                    BarWindowState bws = new BarWindowState(BarWindow.RefBarTime,requestedBarsBack, 0);
                    int rqstId = inst.RequestBarWindow(this, bws, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if (rqstId != 0)
                        outstandingRqstIds.Add(rqstId);
                }
                if (BarWindow.BarsForward != 0)
                {
                    requestedBarsForward = BarWindow.BarsForward * barsForwardMultiplier; 
                    // Back and forward are requested separately, each with the other side set to
                    // 0, so each can return its own request id.
                    BarWindowState bwf = new BarWindowState(BarWindow.RefBarTime, 0, requestedBarsForward);
                    int rqstId = inst.RequestBarWindow(this, bwf, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if( rqstId != 0)
						outstandingRqstIds.Add(rqstId);
                }
			}
		}

		#region This is called when the base cache is ready for us to send what we have to studies
		/// <summary>
		/// Completely rebuild the studies' data (there was base cache data added or changed)
		/// </summary>
		private void SendDataReplaceUpdate(int refBarIndex)
		{	
            if (timeMgr == null || instToSeries.Count == 0)
				return;

			//create an object which has all of our data just like it's in the properly
			//scaled double arrays but only for the indexes the bar window is asking for
			//this won't be a copy of the data, it will be a reference
			InstUpdateCollection returnValue = new InstUpdateCollection();

			foreach( BaseInst inst in instToSeries.Keys)
			{
				InstEntry[] entries = GetInstEntries(inst);

				InstUpdate instVal = new InstUpdate(inst, entries);
				foreach( TSCSeries entry in instToSeries[inst] )
				{
					SeriesUpdate doubleVal = 
                        new SeriesUpdate(inst, entry, 
                            -1, true, entries);

					instVal.Add(doubleVal);
				}

				returnValue.Add(instVal);
			}

			if( returnValue.Count > 0 )
			{
				//the update for ALL insts...
                DataEventArgs studyArgs = new DataEventArgs(timeMgr.TimeArray, returnValue, refBarIndex, DataEventArgs.DataEventType.REPLACE); 
				tscParent.SendDataEventToStudiesAndParent(studyArgs);
			}

			// This runs after every full replace, so each completed response can start another
			// request round. The round goes RequestData, then the cache response, then
			// HandleDataResponse, and back here.
			CheckDataReRequest(refBarIndex);
		}
		#endregion

		#region Internal Functions
		/// <summary>
		/// Get the index into the array of instruments and series that corresponds to this inst
		/// </summary>
		private int GetInstIndex(BaseInst inst)
		{
			// Position of inst in the key enumeration, or -1 if absent. It is only valid for
			// pfFullBarSet and pfLastBarSet while the key set is unchanged since
			// GetInitialPointAndFigure last ran.
			int ret = -1;
			int current = 0;

			foreach( BaseInst instKey in instToSeries.Keys )
			{
				if( instKey == inst)
				{
					ret = current;
					break;
				}
				else
					current++;
			}

			return ret;
		}

        //fills in arrays for one instrument
		private void BuildBarsFromInstrument(BaseInst inst)
		{
			int instIndex = GetInstIndex(inst); 
			if( instIndex < 0 )
			{
				log.Error("BaseInst not found " + inst);
				return;
			}
			
			List<PriceUnitBar> barList = pfFullBarSet[instIndex];
			// This is null when the instrument was not watching, had no cached data, or its range
			// was rejected, or after a previous build trimmed it.
			if( barList == null || barList.Count == 0 )
				return;

			//now for all the series, we plug in cached bar info into our vals arrays
			//using the "raw" cache items, we then get scaled later by the base TSC class
			foreach( TSCSeries entry in instToSeries[inst] )
			{
				// Every series is first padded to the full time array length with Gap or NaN. That
				// way the indexes found below are always writable and times with no bar show as
				// empty.
				for( int i = 0; i < timeMgr.TimeArray.Count; i++ )
				{
                    if (entry.Descriptor == TSCDescriptor.PF_DIRECTION)
                    {
                        entry.Vals.Add(DirectionField.Gap);
                    }
                    else
                    {
                        entry.DoubleVals.Add(double.NaN);
                    }
				}

                //now go through all the bar sets we might have and adjust data accordingly
                foreach (PriceUnitBar bar in barList)
                {
                    // The search needs TimeArray sorted under AspenDate.DTC. A negative result
                    // means the bar time has no slot and the bar is skipped.
                    int index = timeMgr.TimeArray.BinarySearch(bar.Time, AspenDate.DTC);
                    if (index >= 0)
                    {
                        //they must match exactly!
                        if (bar.Time != timeMgr.TimeArray[index])
                        {
                            log.Error("Internal error matching time: " + bar.Time + " vs " + timeMgr.TimeArray[index]);
                            continue;
                        }

                        //and since we know what we got back, fill in our structure
                        AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale); 
                        // High and Low take the box size converted to feed price units, using the
                        // instrument's scale.
                        int feedPrice = PointAndFigureMgr.ComputeFeedPrice((int)BarWidth.PFBoxSize, scale);

                        switch (entry.Descriptor.Id)
                        {
                            case TSCDescriptor.StandardIds.HIGH:
                                entry.DoubleVals[index] = TSCBarTypeBase.ScalePrice(bar.High(feedPrice), entry.Descriptor,scale);
                                break;
                            case TSCDescriptor.StandardIds.LOW:
                                entry.DoubleVals[index] = TSCBarTypeBase.ScalePrice(bar.Low(feedPrice), entry.Descriptor, scale); 
                                break;
                            case TSCDescriptor.StandardIds.CLOSE:
                                entry.DoubleVals[index] = TSCBarTypeBase.ScalePrice(bar.Close, entry.Descriptor, scale); 
                                break;
                            case TSCDescriptor.StandardIds.OPEN:
                                entry.DoubleVals[index] = TSCBarTypeBase.ScalePrice(bar.Open, entry.Descriptor, scale); 
                                break;
                            case TSCDescriptor.StandardIds.PF_DIRECTION:
                                entry.Vals[index] = new DirectionField(bar.Dir);
                                break;
                            default:
                                break;
                            }
                    }
                }
			}

            //get rid of unnecessary allocation -- since we are only going to modify the last members
            //of the lists -- we clear the full bar set and build a new serries. 
            if (barList.Count > 1)
            {
                // From here on only the last bar is kept for tick updates. Because the full set is
                // nulled, a later RebuildData fills nothing for this instrument until
                // GetInitialPointAndFigure runs again. With a single bar, pfLastBarSet keeps its
                // null and the full set is kept.
                pfLastBarSet[instIndex] = barList[barList.Count - 1];
                pfFullBarSet[instIndex] = null;                
            }

        }


        private List<List<PriceUnitBar>> pfFullBarSet = new List<List<PriceUnitBar>>();

        private List<PriceUnitBar> pfLastBarSet = new List<PriceUnitBar>();

        /// <summary>
        /// NOT like others-- this is a special case, we will delay the insertion of the timemgr, until after the
        /// bars are constructed
        /// </summary>
        private void GetInitialPointAndFigure()
		{
			//completely clear out all internal data -- there is no time mgr
            pfLastBarSet.Clear(); 
            pfFullBarSet.Clear(); 

            //since it's zero bar min, the data should already be in the cache depending on refBarTime etc
            if (useDaily)
            {
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    // Both lists get exactly one entry per instrument, in instToSeries key order,
                    // even when there is no data. GetInstIndex positions index into them, so that
                    // order must match.
                    pfLastBarSet.Add(null);
                    //make sure it's watching and there is data
                    if (!inst.IsWatching || inst.DailyCache.Count == 0)
                    {
                        pfFullBarSet.Add(null);
                        continue;
                    }

                    //set the max dates to current in time
                    int start = inst.DailyCache.IndexClosestToDate(requestedDtp.StartDate);
                    int end = inst.DailyCache.IndexClosestToDate(requestedDtp.EndDate);

                    // A range of zero or one bar, or a date not found (negative index), produces
                    // no bar set for this instrument.
                    if (end <= start || end < 0 || start < 0)
                    {
                        pfFullBarSet.Add(null);
                        continue;
                    }

                    AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                   
                    int feedPrice = PointAndFigureMgr.ComputeFeedPrice((int)BarWidth.PFBoxSize,  scale);
                    pfFullBarSet.Add(PFMgr.BuildBarsFromCache(inst.DailyCache, start, end, BarWidth.PFMethod, feedPrice, BarWidth.PFReversal));
                }
            }
            else 
            {
                foreach (BaseInst inst in instToSeries.Keys)
                {
                    pfLastBarSet.Add(null);
                    //make sure it's watching and there is data
                    if (!inst.IsWatching || inst.ZeroMinuteCache.Count == 0)
                    {
                        pfFullBarSet.Add(null);
                        continue;
                    }
                    
                    //BarWindow.RefBarTime may be maxdate, so get the index closest
                    //in time to that -- if it's true then the data will all be in the
                    //past and the newest index, otherwise we have to count the bars back
                    //and get to that index
                    int oldestIndex = 0;
                    int newestIndex = 0; 
                    if (BarWindow.RefBarTime == DateTime.MaxValue)
                    {
                        newestIndex = inst.ZeroMinuteCache.NewestIndex;
                        // A newest index of 0 or below is treated as "no usable data".
                        if (newestIndex <= 0)
                        {
                            pfFullBarSet.Add(null);
                            continue;
                        }
                        // Example: newest index 5000 with 500 requested bars back starts at 4500,
                        // or at OldestIndex if the cache holds less.
                        oldestIndex = newestIndex - this.requestedBarsBack;
                        //if it ends up less than the oldest index, just go to the oldest index
                        if (oldestIndex < inst.ZeroMinuteCache.OldestIndex)
                            oldestIndex = inst.ZeroMinuteCache.OldestIndex;
                    }
                    else
                    {
                        newestIndex = inst.ZeroMinuteCache.IndexClosestToDate(BarWindow.RefBarTime);
                        if (newestIndex <= 0)
                        {
                            pfFullBarSet.Add(null);
                            continue;
                        }
                        oldestIndex = newestIndex - this.requestedBarsBack;
                        //if it ends up less than the oldest index, just go to the oldest index
                        if (oldestIndex < inst.ZeroMinuteCache.OldestIndex)
                            oldestIndex = inst.ZeroMinuteCache.OldestIndex;

                        // Example: ref index 1000 with 200 bars forward ends at 1201, capped at
                        // the cache's NewestIndex.
                        newestIndex += this.requestedBarsForward + 1; //+1 for the current time period
                        //if it ends up greater than the newest index, just go to the newest index
                        if (newestIndex > inst.ZeroMinuteCache.NewestIndex)
                            newestIndex = inst.ZeroMinuteCache.NewestIndex;
                    }

                    AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
                    int feedPrice = PointAndFigureMgr.ComputeFeedPrice((int)BarWidth.PFBoxSize,  scale);
                    pfFullBarSet.Add(PFMgr.BuildBarsFromCache(inst.ZeroMinuteCache,oldestIndex, newestIndex, BarWidth.PFMethod, feedPrice, BarWidth.PFReversal));
                }
            }
		}


        /// <summary>
        /// Construct the time mgr based on all the data we have... endIndex is IN RANGE of endTime
        /// </summary>
        private void RebuildTime()
        {
            // The list is empty only when there are no instruments. Otherwise it holds one entry
            // per instrument, possibly null.
            if (pfFullBarSet.Count == 0)
            {
                timeMgr = null;
                return;
            }

             timeMgr = new PriceUnitTimeMgr(BarWindow, BarWidth, TimeKeeper, pfFullBarSet);
             timeMgr.Initialize();
        }

		/// <summary>
		/// Now that we have all the data, take it and create our arrays 
		/// the data we get back may be in the future, i.e. if barwindow
		/// has a reftime that is unknown then it is current time + 30 hours
		/// so in that case we can't directly assign the data back to the
		/// entries at the calculated timeIndexes
		/// </summary>
		private void HandleDataResponse()
		{
            //order is important, we build later based on building the time....
			GetInitialPointAndFigure();
            // RebuildTime builds the time manager from the pfFullBarSet just filled. RebuildData
            // then indexes series by timeMgr.TimeArray, so it needs both.
            RebuildTime(); 
            RebuildData();
		}
		#endregion

        #region Tick Handling
        internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs eventArgs)
        {
            int instIndex = GetInstIndex(inst); 
            if (instIndex < 0)
            {
                log.Error("BaseInst not found " + inst);
                return null;
            }

            BaseBar currentBar = eventArgs.CurBarCache[eventArgs.CurBar];

            var bar = pfLastBarSet[instIndex];
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            int feedPrice = PointAndFigureMgr.ComputeFeedPrice((int)BarWidth.PFBoxSize,  scale);
            PointAndFigureMgr.ChangedVals retVal = PFMgr.AddTick(ref bar,currentBar, BarWidth.PFMethod, feedPrice, BarWidth.PFReversal);
            // ChangedVals is tested as bit flags. 0 means the tick changed nothing, so no update
            // is sent.
            if (retVal == PointAndFigureMgr.ChangedVals.ERROR || retVal == 0)
            {
                return null;
            }
            // Only a new bar replaces the stored last bar. Other changes leave the stored entry as
            // it is.
            if (retVal == PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED)
            {
                pfLastBarSet[instIndex] = bar;
            }

            // The index can come back as not-a-number when the bar's time falls outside the time
            // manager's range. An example is bars forward not being met.
            int timeIndex = timeMgr.InsertUpdateNewTick(bar.Time);

            //is this sort of data from this bar in our timecache? if no, stop...			
            if (InstEnums.IsNotANumber(timeIndex))
            {
                return null;
            }

            bool goodToSend = true;
            // Example: refBarIndex 200 with 100 bars back gives no packet for indexes below 100.
            // The arrays are still updated below, so later replaces stay in step.
            int refBarIndex = timeMgr.RefBarIndex;
            //if it's in the time cache but not in the barwindow, we don't want to send it because
            //our indexes would be off due to the data that's in the way--not in the barwindow...
            if( timeIndex < (refBarIndex - BarWindow.BarsBack))
			{
				goodToSend = false;
			}
			
			InstUpdateCollection returnValue = new InstUpdateCollection();
			foreach( BaseInst foundInst in instToSeries.Keys)
			{
				InstEntry[] entries = null;
				InstUpdate instUpdate = null;
				
				//if we don't send it, there is no update packet created and updates are not useful for external consumers
				if( goodToSend)
				{
					entries = GetInstEntries(foundInst);
					instUpdate = new InstUpdate(foundInst, entries);
				}
				
				foreach( TSCSeries entry in instToSeries[foundInst] )
				{
					bool zeroFilled = false;
					// Only the ticking instrument's arrays are touched. Other instruments still
					// get update packets with their current data, so every instrument is present
					// in the event.
					if (inst.Equals(foundInst))
					{
					    //for indexes where we don't have data,we'll fill it in with BaseValue.NotAValue
					    //this way the studies don't have different size arrays, and no study is longer
					    //than any data in the time array
                        if (entry.Descriptor == TSCDescriptor.PF_DIRECTION)
                        {
                            var vals = entry.Vals; //for pass by ref with a property
                            // Padding up to timeIndex keeps all series the same length as the time
                            // array. zeroFilled tells consumers that an array grew.
                            while (vals.Count <= timeIndex)
                            {
                                vals.Add(DirectionField.Gap);
                                zeroFilled = true;
                            }

                            // Direction is only rewritten on a new bar or a direction change.
                            // High, low, open and close below follow the same rule with their own
                            // flags.
                            if( 0 != (retVal & (PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED | PointAndFigureMgr.ChangedVals.DIRECTION_CHANGED)))
                            {
                                vals[timeIndex] = new DirectionField(bar.Dir);
                            }
                        }
                        else
                        {
                            var vals = entry.DoubleVals; //for pass by ref with a property
                            while (vals.Count <= timeIndex)
                            {
                                vals.Add(Double.NaN);
                                zeroFilled = true;
                            }
							
						    switch (entry.Descriptor.Id)
						    {
							    case TSCDescriptor.StandardIds.HIGH:
								    if( 0 != (retVal & (PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED | PointAndFigureMgr.ChangedVals.HIGH_CHANGED )))
                                        vals[timeIndex] = TSCBarTypeBase.ScalePrice(bar.High(feedPrice), entry.Descriptor, scale);
                                    break;
							    case TSCDescriptor.StandardIds.LOW:
							        if( 0 != (retVal & (PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED | PointAndFigureMgr.ChangedVals.LOW_CHANGED )))
                                        vals[timeIndex] = TSCBarTypeBase.ScalePrice(bar.Low(feedPrice), entry.Descriptor, scale); 
								    break;
							    case TSCDescriptor.StandardIds.OPEN:
							        if( 0 != (retVal & (PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED | PointAndFigureMgr.ChangedVals.OPEN_CHANGED )))
                                        vals[timeIndex] = TSCBarTypeBase.ScalePrice(bar.Open, entry.Descriptor, scale); 
								    break;
							    case TSCDescriptor.StandardIds.CLOSE:
							        if( 0 != (retVal & (PointAndFigureMgr.ChangedVals.NEW_BAR_ADDED | PointAndFigureMgr.ChangedVals.CLOSE_CHANGED )))
                                        vals[timeIndex] = TSCBarTypeBase.ScalePrice(bar.Close, entry.Descriptor, scale); 
								    break;
							    default:
								    break;
						    }
                        }
						
					}
					
					//scale and create the arrays, if we haven't sent this one don't bother
					
					if( goodToSend)
					{
						SeriesUpdate doubleVal = 
							new SeriesUpdate(foundInst, entry, 
							Int32.MinValue, zeroFilled, entries);

						instUpdate.Add(doubleVal);

					}
				} //for this inst, each series
				
				if( goodToSend)
					returnValue.Add(instUpdate);
				
			} //all insts...
			
			DataEventArgs args = null;
			if( goodToSend)
			{
				//the update for ALL insts...
				args = new DataEventArgs(timeMgr.TimeArray, returnValue, refBarIndex, DataEventArgs.DataEventType.UPDATE); 
			}

            return args;
        }

        protected override DataEventArgs CheckNewBar()
        {
            // New bars arrive through OnBarCacheChanged and AddTick, so there is nothing to check
            // here.
            return null; 
        }


		protected override bool RequiresZeroMinute
		{
			get
			{
                return false; 
			}
		}

        protected override bool WaitRequestOutstanding
        {
            get
            {
                return false;
            }
        }

        protected override BaseInst.PrimitiveBarWidth PrimitiveBW
        {
            get
            {
                // Matches the daily or tick request path chosen in RequestData.
                if (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY)
                    return BaseInst.PrimitiveBarWidth.DAILY;
                return BaseInst.PrimitiveBarWidth.ZERO_MINUTE;
            }
        }

#endregion

		#region Cache events
		protected override void OnBarCacheChanged(IAspenDisposable sender, object parms)
		{
			try
			{
				if( isDisposed == true )
					return;

				BarCacheEventArgs args = (BarCacheEventArgs)parms;
			
				if( TSCBarTypeBase.log.IsDebugEnabled )
					TSCBarTypeBase.log.Debug("OnBarCacheChanged called"); 

				UpdateInstEntries((BaseInst)sender, args.InstList);

				switch( args.ChangedVal )
				{
					case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
					case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
						DataEventArgs tsCompArgs = null;

                        //don't overloaded with a fast tick feed...no timemgr--so return!
                        if (timeMgr == null)
                            return;

						// timeMgr is null until the first full response is handled, so ticks that
						// arrive before then are dropped.
						tsCompArgs = this.AddTick((BaseInst)sender, args);
			
						//for some reason we couldn't incorporate the new bar
						//just ignore it--this could happen if the days bars forward wasn't
						//met, so the timemgr didn't have the index of the new bar in it
						//send it out to the studies
						if (tsCompArgs != null)
							tscParent.SendDataEventToStudiesAndParent(tsCompArgs);
				
						break;

					case BarCacheEventArgs.ChangedVals.REPLACE: 
						// Only a replace that is not tied to a request id rebuilds here. Replies
						// to our own requests come through REQUEST_SATISFIED.
						if (args.RequestID == 0)
							HandleDataResponse();
						
						break;
					// Ids that are not ours are ignored by Remove. When the list is empty,
					// including when every request returned id 0, any satisfied notice triggers a
					// full rebuild.
					case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
						if( TSCBarTypeBase.log.IsDebugEnabled )
							TSCBarTypeBase.log.Debug("Got request satisfied: " + args); 
						//got results for one of our requests
						if( outstandingRqstIds.Count != 0 )
							outstandingRqstIds.Remove(args.RequestID);
			
						//got all our results? process it....
						if( outstandingRqstIds.Count == 0 )
							HandleDataResponse();

						break;
					case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
						// The date calculator is reset before RebuildAll so the new requests are
						// built with the changed data.
						InitBarDateCalculator(sender as BaseInst);
						RebuildAll();
						break;
					default:
						TSCBarTypeBase.log.Error("Internal error: undefined changed val:" + args.ChangedVal);
						break;
				}
			}
			catch(Exception e)
			{
				TSCBarTypeBase.log.Warn("Sender:" + sender + ", parms:" + ((parms != null) ? parms.ToString(): null) + ", exception:" + e, e);
			}
		}

		protected override void OnHolidayInfoChanged(IAspenDisposable sender, object parms)
		{
			if( isDisposed == true )
				return;

			if( TSCBarTypeBase.log.IsDebugEnabled )
				TSCBarTypeBase.log.Debug("OnHolidayInfoChanged called"); 
		}

		protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, object parms)
		{
			if( isDisposed == true )
				return;

			if( TSCBarTypeBase.log.IsDebugEnabled )
				TSCBarTypeBase.log.Debug("OnTimeZoneInfoChanged called"); 

            if (timeMgr != null && instToSeries.Count > 0)
			    SendDataReplaceUpdate(timeMgr.RefBarIndex); 
		}

		protected override void OnConnectionInfoChanged(IAspenDisposable sender, object parms)
		{
			if( isDisposed == true )
				return;

			if( TSCBarTypeBase.log.IsDebugEnabled )
				TSCBarTypeBase.log.Debug("OnConnectionInfoChanged called"); 

			if( ((ConnectionInfo.ConState)parms) == ConnectionInfo.ConState.READY )
			{
				// RebuildAll below resets the multipliers and the request count, so the doubling
				// restarts from 5.
				outstandingRqstIds.Clear();

				foreach(BaseInst inst in instToSeries.Keys)
				{
					//if there were outstanding requests-clear them out as they are no longer relevant
					inst.ClearPreviousBarRequests(this);
				}
                
				RebuildAll();
			}
		}

		#endregion

		#region Starting, stopping etc
		public override void Dispose()
		{
			if( isDisposed == true )
				return;

			//remove from the listeners list
			foreach( BaseInst inst in instToSeries.Keys)
			{
				// Watchers are removed before the map is cleared, because the map's keys are the
				// only list of instruments being watched.
				inst.RemoveBarCacheWatcher(this);
			}
			
			instToSeries.Clear();
			outstandingRqstIds.Clear();

			TimeSeriesCache.TSCPFCounter--;
			
			base.Dispose();
		}
		#endregion
	}
}
