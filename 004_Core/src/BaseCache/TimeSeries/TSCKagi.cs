using System;
using System.Collections.Generic;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;
using SelreVel.Core.Util;
using ILog = SelreVel.Logging.ILog;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Core.BaseCache.TimeSeries
{
	internal class TSCKagi : TSCBarTypeBase
	{
		// Add the id's for the zero minute request
		internal List<int> outstandingRqstIds;
		/// <summary>
		/// Null until the first data response is built. Update paths return early while it is null.
		/// </summary>
		internal PriceUnitTimeMgr timeMgr;

		// Constants used to throttle the rate of data requests
		const int MAX_TICK_DATA_RQST_COUNT = 30;
		const int MAX_DAILY_DATA_RQST_COUNT = 3;
		const int MAX_BARS_BACK_MULTIPLIER = 1000;

		// Instance variables
		KagiMgr kagiMgr;
		bool useDaily;
		int barsBackMultiplier;
		int barsForwardMultiplier;
		int barRequestCount;
		int requestedBarsBack;
		int requestedBarsForward;
		int oldBarsBackFound;
		int barsBackFound;
		int oldBarsForwardFound;
		int barsForwardFound;
		DateTimePair requestedDtp;
		List<List<PriceUnitBar>> fullBarSet;
		List<PriceUnitBar> lastBarSet;

		#region PUB METHODS
		internal TSCKagi (TimeSeriesCache tscParent) : base(tscParent)
		{
			outstandingRqstIds = new List<int>();
			kagiMgr = new KagiMgr();
			fullBarSet = new List<List<PriceUnitBar>>();
			lastBarSet = new List<PriceUnitBar>();

			// Captured once at construction. PrimitiveBW reads BarWidth on each access.
			useDaily = (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY);
			TimeSeriesCache.TSCKagiCounter++;
		}

		internal override void BarWindowChanged()
		{
			RebuildAll();
		}

		internal override void DataRulesChanged()
		{
		}

		#endregion

		#region PROTECTED METHODS

		protected override void ClearTimeManager()
		{
			timeMgr = null;
		}

		// Here is the complete process of getting a date into a series

		// RebuildAll
		//     InitialDataRequest - sets up the barsBackMultiplier, barsForwardMutiplier, barRequestCount,
		//                          and requestedDtp (DateTimePair) counters based in the BarWindow and others

		// If the Bar Window has not been initialized yet, then we request data and wait
		// for the initial set of updates to be loaded. What we "get" back will go into the timeMgr,
		// which knows about the bar and time functions.
		// (Daily is broken into having a start and end time, just to compute number of data points,
		// and a padding on the extra cache needed at the start of the series (one needed for comparison,
		// the Over/Under cache had its own way of doing this.)
		protected override void RebuildAll()
		{
			InitialDataRequest();
		}

		// In this method we push the data from the lists we got in RequestData into the
		// KagiMgr, which then uses our data rules, and the bar set requested to build the
		// set of bars that our data rule requires.
		// And then push a reference to those bars into pre-built arries, then sends a replace
		// data series update to the customizer.
		protected override void RebuildData()
		{
			try
			{
				if (log.IsDebugEnabled == true)
				{
					log.Debug("RebuildData called");
				}
				if (instToSeries.Count == 0)
				{
					// On clear we just double check to see you really want a clear event
					DataEventArgs clearEvent = new DataEventArgs(null, null, 0,
					                                             DataEventArgs.DataEventType.CLEAR);
					tscParent.SendDataEventToStudiesAndParent(clearEvent);
					return;
				}
				if (timeMgr == null)
				{
					return;
				}

				// Now we clear the old data, and rebuild it from scratch.

				foreach (BaseInst inst in instToSeries.Keys)
				{
					// WE keep the old series to maintain the subscription of the
					// study to the specific descriptors, but then we blow it away
					// and rebuild it

					List<TSCSeries> curSeriesList = instToSeries[inst];
					for (int i = 0; i < curSeriesList.Count; i++)
					{
						// New series objects keep each descriptor, so study subscriptions survive
						// while the values start empty.
						curSeriesList[i] = new TSCSeries(curSeriesList[i].Descriptor);
					}

					if (inst.IsWatching == true)
					{
						BuildBarsFromInstrument(inst);
					}
				}

				SendDataReplaceUpdate(timeMgr.RefBarIndex);
			}
			catch (Exception e)
			{
				log.Warn(e.StackTrace, e);
			}
		}

		protected override void SendDataReplaceUpdate()
		{
			if(timeMgr != null)				  
			{
				SendDataReplaceUpdate(timeMgr.RefBarIndex);
			}
		}

		// If we are forced to request more data, we double the amount of data, to give
		// the server an incentive to maybe respond faster.
		// This next method sets up the InitialData request (the first time this object gets
		// watched by an instrument.)
		private void InitialDataRequest()
		{
			// Every rebuild restarts the growth cycle from multiplier 5 with a zero request count.
			barsBackMultiplier = 5;
			barsForwardMultiplier = 5;
			barRequestCount = 0;
			requestedDtp = null;
			RequestData();
		}

		private int MaxRqstCount
		{
			get
			{
				// Daily data gets 3 re-requests, tick data 30.
				if (useDaily == false)
				{
					return MAX_TICK_DATA_RQST_COUNT;
				}
				return MAX_DAILY_DATA_RQST_COUNT;
			}
		}

		private void CheckDataReRequest(int refBarIndex)
		{
			// The post-increment compares the count from before this call, so the limit is reached
			// on the call after MaxRqstCount re-requests. Each call counts, including replace
			// updates sent for time zone changes.
			bool countMaxed = (barRequestCount++ >= MaxRqstCount);
			barsBackFound = refBarIndex + 1;
			// Example: TimeArray of 120 entries with reference index 99 gives 100 bars back and 20
			// forward.
			barsForwardFound = timeMgr.TimeArray.Count - refBarIndex - 1;

			// Until the request limit is reached, any shortfall allows a retry. After that, a
			// retry needs more bars than the previous check found, so a server that keeps
			// returning the same amount stops the loop.
			bool newBackFound = ((barsBackFound > oldBarsBackFound) || (countMaxed == false));
			bool newForwardFound = ((barsForwardFound > oldBarsForwardFound) || (countMaxed == false));
			oldBarsBackFound = barsBackFound;
			oldBarsForwardFound = barsForwardFound;

			bool retry = false;
			if ((BarWindow.BarsBack > barsBackFound) && (newBackFound == true) &&
			    (barsBackMultiplier < MAX_BARS_BACK_MULTIPLIER))
			{
				// Multipliers start at 5 and double while below 1000: 5, 10, 20, ... 640, 1280. So
				// one window can be asked for at most 1280 times its size.
				barsBackMultiplier *= 2;
				retry = true;
			}
			// Forward data is only sought when the window is anchored at a reference time.
			// DateTime.MaxValue means the window ends at the newest data.
			if ((BarWindow.RefBarTime != DateTime.MaxValue) &&
			    (BarWindow.BarsForward > barsForwardFound) && (newForwardFound == true) &&
			    (barsForwardMultiplier < MAX_BARS_BACK_MULTIPLIER))
			{
				barsForwardMultiplier *= 2;
				retry = true;
			}

            if (retry == true)
			{
				RequestData();
			}
		}

		/// <summary>
		/// Limits a day offset to ±54900 in either direction before it is passed to
		/// DateTime.AddDays.
		/// </summary>
		private int DaysSanityCheck(int days)
		{
			// Some of the downloaded daily instruments have had screwey 
			// enough dates that it didn't want to respond to just a bars back request,
			// so what we do is translate it into days, then break it into two
			// requests, one for each direction, in addition to the buffer
			// to make sure the right answer appears in the middle.
			
			// This fixes the LLOY.L stuff.
			if (days < -54900)
			{
				days = -54900;
			}
			else if (days > 54900)
			{
				days = 54900;
			}
			return days;
		}
		
		private void RequestData()
		{
			if (log.IsDebugEnabled == true)
			{
				log.Debug("RequestData called");
			}
			if (instToSeries.Count > 0)
			{
				// Tracked ids are dropped before new requests go out, so completion is judged only
				// against this round.
				outstandingRqstIds.Clear();

				//foreach instrument we start a new request
				foreach (BaseInst inst in instToSeries.Keys)
				{
					inst.ClearPreviousBarRequests(this);
				}
				if (useDaily == true)
				{
					DateTime endDate, startDate, t, u;
					int v;
				    if (BarWindow.RefBarTime == DateTime.MaxValue)
				    {
				      // Now each instrument will request some padding,
				      // but we only request it once
				      u = TimeKeeper.UtcNow;
                      t = u.Date;
				      // Integer math with seven calendar days per five bars. With multiplier 5 and
				      // BarsBack 100: (-35)/5 = -7, times 100 = -700 days. The multipliers are
				      // always multiples of 5, so the division is exact.
				      v = DaysSanityCheck((-1 * barsBackMultiplier * 7) / 5 * BarWindow.BarsBack);
				      endDate = t.AddDays(v);
				      // The first argument is the earlier date, the offset back from today, and
				      // the second is today.
				      requestedDtp = new DateTimePair(endDate, t);
				    }
				    else
				    {
				      v = DaysSanityCheck((-1 * barsBackMultiplier * 7) / 5 * BarWindow.BarsBack);
				      u = BarWindow.RefBarTime;
				      u = u.Date;
				      t = u.AddDays(v);
				      int d = DaysSanityCheck((barsForwardMultiplier * 7) / 5 * BarWindow.BarsForward);
				      u = BarWindow.RefBarTime;
				      u = u.Date;
				      endDate = u.AddDays(d);
				      requestedDtp = new DateTimePair(t, endDate);
				    }
				    RequestDailyCoreData();
				}
				else
				{
					// In the zero minute case, you wait in line for each instrument
					// Although each instrument will request its own copy of the data.
					RequestZeroCoreData();
				}
			}
		}

		// We call make sure we call RequestBars on every instrument, which sets
		// up the request and tells the responders, so when the response happens
		// it reaches us as well, and all of the outstanding requests know about
		// each other.
		private void RequestDailyCoreData()
		{
			int reqId;
			foreach (BaseInst inst in instToSeries.Keys)
			{
				reqId = inst.RequestBars(this, requestedDtp.StartDate,
				                         requestedDtp.EndDate,
				                         BaseInst.PrimitiveBarWidth.DAILY);
				// An id of 0 is not tracked, so completion does not wait for that instrument.
				if (reqId != 0)
				{
					outstandingRqstIds.Add(reqId);
				}
			}
		}

		private void RequestZeroCoreData()
		{
			int rqstId;
			foreach (BaseInst inst in instToSeries.Keys)
			{
				if (BarWindow.BarsBack != 0)
				{
					// Example: BarsBack 100 with multiplier 5 requests 500 bars. The value is kept
					// for GetInitialData to size the build range.
					requestedBarsBack = (BarWindow.BarsBack * barsBackMultiplier);
					BarWindowState barsBackWindow = new BarWindowState(BarWindow.RefBarTime,
					                                                   requestedBarsBack, 0);
					rqstId = inst.RequestBarWindow(this, barsBackWindow,
					                               BaseInst.PrimitiveBarWidth.ZERO_MINUTE);

					if (rqstId != 0)
					{
						outstandingRqstIds.Add(rqstId);
					}
				}
				if (BarWindow.BarsForward != 0)
				{
					requestedBarsForward = (BarWindow.BarsForward * barsForwardMultiplier);
					BarWindowState barsForwardWindow = new BarWindowState(BarWindow.RefBarTime,
					                                                      0, requestedBarsForward);
					rqstId = inst.RequestBarWindow(this, barsForwardWindow,
					                               BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
					if (rqstId != 0)
					{
						outstandingRqstIds.Add(rqstId);
					}
				}
			}

		}

		private void SendDataReplaceUpdate(int refBarIndex)
		{
			if ((timeMgr == null) || (instToSeries.Count == 0))
			{
				return;
			}

			InstUpdateCollection instUpdates = new InstUpdateCollection();

			foreach (BaseInst inst in instToSeries.Keys)
			{
				InstEntry[] instEntryArray = GetInstEntries(inst);
				InstUpdate instUpdate = new InstUpdate(inst, instEntryArray);

				List<TSCSeries> curSeriesList = instToSeries[inst];

				foreach (TSCSeries curSeries in curSeriesList)
				{
					SeriesUpdate seriesUpdate = new SeriesUpdate(inst, curSeries,
					                                             -1, true,
					                                             instEntryArray);
					instUpdate.Add(seriesUpdate);
				}
				instUpdates.Add(instUpdate);
			}

			if (instUpdates.Count > 0)
			{
				DataEventArgs replaceUpdate = new DataEventArgs(timeMgr.TimeArray, instUpdates, refBarIndex,
				                                                DataEventArgs.DataEventType.REPLACE);

				tscParent.SendDataEventToStudiesAndParent(replaceUpdate);
			}

		    // Every replace update ends with a re-request check. This closes the loop RequestData,
		    // REQUEST_SATISFIED, HandleDataResponse, RebuildData, SendDataReplaceUpdate. Only the
		    // multiplier cap and the request limit end it.
		    CheckDataReRequest(refBarIndex);
		}

		// Because currently finding an instrument is an o(length of watcher list) operation we just
		// run from the start of the list and stop when we get it,
		// Later on we could make it into an n log n operation by version counting with patches to clients,
		// but at some point if this becomes a problem for startup time, or for timing reasons I will prefer
		// to do just that.
		private int GetInstIndex(BaseInst inst)
		{
			int retVal = -1;
			int index = 0;
			foreach (BaseInst checkInst in instToSeries.Keys)
			{
				if (checkInst == inst)
				{
					retVal = index;
					break;
				}
				index++;
			}
			return retVal;
		}
		
		private void BuildBarsFromInstrument(BaseInst inst)
		{
			int instIndex = GetInstIndex(inst);
			if (instIndex < 0)
			{
				log.Error("BaseInst not found " + inst);
				return;
		  }
      // This gets filled in by GetInitialData
			List<PriceUnitBar> barList = fullBarSet[instIndex];
			if ((barList == null) || (barList.Count == 0))
      {
				return;
			}

			foreach (TSCSeries curSeries in instToSeries[inst])
			{
				// Every slot is first filled with a gap or NaN, so each series has exactly
				// TimeArray.Count entries. Bars with no matching time leave their slot empty.
				for (int i = 0; i < timeMgr.TimeArray.Count; i++)
				{
					if (curSeries.Descriptor == TSCDescriptor.PF_DIRECTION)
					{
						curSeries.Vals.Add(DirectionField.Gap);
					}
					else
					{
						curSeries.DoubleVals.Add(Double.NaN);
					}
				}
				// Now, for each bar, we need to find out which index number (it the order of entirism)
				// and the put the value in the specific place in the series array.
				foreach (PriceUnitBar bar in barList)
				{
					// BinarySearch needs TimeArray sorted under AspenDate.DTC. A negative result
					// means the bar's time is absent, and the bar is skipped.
					int loc = timeMgr.TimeArray.BinarySearch(bar.Time, AspenDate.DTC);
					// Not found is here because we don't have junior glasses when it comes to time.
					// The time must be rounded to the smallest bar width in the appropriate unit,
					// before the cache is even called.
					if (loc >= 0)
					{
						// The comparer may treat times as equal that != does not, so an exact
						// match is checked again before writing.
						if (bar.Time != timeMgr.TimeArray[loc])
						{
							log.Error("Internal error matching time: " + bar.Time + " vs " + timeMgr.TimeArray[loc]);
						}
						else
						{
							AspenScale barScaler = AspenScale.scaleFactory(inst.InstData.Scale);
							// Ids 1, 2, 3 and 4 take open, high, low and close, and id 7 takes
							// direction. Series with other ids keep their NaN fill.
							switch(curSeries.Descriptor.Id)
							{
								case 2:
									curSeries.DoubleVals[loc] = ScalePrice(bar.High(1), curSeries.Descriptor, barScaler);
									break;
								case 3:
									curSeries.DoubleVals[loc] = ScalePrice(bar.Low(1), curSeries.Descriptor, barScaler);
									break;
								case 4:
									curSeries.DoubleVals[loc] = ScalePrice(bar.Close, curSeries.Descriptor, barScaler);
									break;
								case 1:
									curSeries.DoubleVals[loc] = ScalePrice(bar.Open, curSeries.Descriptor, barScaler);
									break;
								case 7:
								    curSeries.Vals[loc] = new DirectionField(bar.Dir);
									break;
								default:
									break;
							}
						}
					}
				}
			}
			// The second time this Graph Updater gets called due to the other info that comes in
			// at the startup, the vestigial barlist might also be called, and it's for an old time.
			// So we make sure we use the old barFlows.
			if (barList.Count > 1)
			{
				lastBarSet[instIndex] = barList[barList.Count - 1];
				fullBarSet[instIndex] = null;
			}
		}

		private void GetInitialData()
		{
		    lastBarSet.Clear();
			fullBarSet.Clear();

		    if (useDaily == true)
			{
			  // This is where we carry a requested padding in the front of the set,
			  // so we build a set of levels
				foreach (BaseInst inst in instToSeries.Keys)
				{
					// One lastBarSet and one fullBarSet entry are added per instrument in every
					// branch, null when there is no data, so both lists keep instrument positions.
					lastBarSet.Add(null);
					if ((inst.IsWatching == false) || (inst.DailyCache.Count == 0))
					{
						fullBarSet.Add(null);
					}
					else
					{
						int startIndex = inst.DailyCache.IndexClosestToDate(requestedDtp.StartDate);
						int endIndex  = inst.DailyCache.IndexClosestToDate(requestedDtp.EndDate);
						// A negative index means no close date was found. The end must lie
						// strictly after the start to build anything.
						if ((endIndex <= startIndex) || (endIndex < 0) || (startIndex < 0))
						{
							fullBarSet.Add(null);
						}
						else
						{
							AspenScale barScaler = AspenScale.scaleFactory(inst.InstData.Scale);
							int feedPrice = PointAndFigureMgr.ComputeFeedPrice((decimal) BarWidth.PFReversal, barScaler);

							fullBarSet.Add(kagiMgr.BuildBarsFromCache(inst.DailyCache, startIndex, endIndex,
							                                              BarWidth.PFMethod, feedPrice));
						}
					}
				}
			}
			else
			{
				// We create a barFlow spanning the whole set.
				foreach (BaseInst inst in instToSeries.Keys)
				{
					// Here we pad the lastBarSets on instruments without watches based on whether we have already
					// initialized the size of the array correctly, which is a toss up if we have multiple instruments
					lastBarSet.Add(null);
					if ((inst.IsWatching == false) || (inst.ZeroMinuteCache.Count == 0))
					{
						fullBarSet.Add(null);
					}
					else
					{
						int startIndex, endIndex;

                        // NO REF BAR MAX
                        if (BarWindow.RefBarTime == DateTime.MaxValue)
                        {
                          endIndex = inst.ZeroMinuteCache.NewestIndex;
                          // Because the noResponse list is resorted when you request info for a certain instrument,
                          // you can still get a case where some instruments get updated (or all get updated) but not this one
                          // (this can happen with continuous markets especially)
                          if (endIndex <= 0)
                          {
                              fullBarSet.Add(null);
                              continue;
                          }
                          // Example: newest index 5000, requestedBarsBack 500 gives start 4500,
                          // raised to OldestIndex if the cache holds less.
                          startIndex = endIndex - requestedBarsBack;
                          if (startIndex < inst.ZeroMinuteCache.OldestIndex)
                          {
                              startIndex = inst.ZeroMinuteCache.OldestIndex;
                          }

                        }
                        else
                        {
                            endIndex = inst.ZeroMinuteCache.IndexClosestToDate(BarWindow.RefBarTime);
                            if (endIndex <= 0)
                            {
                                fullBarSet.Add(null);
                                continue;
                            }
                            startIndex = endIndex - requestedBarsBack;
                            if (startIndex < inst.ZeroMinuteCache.OldestIndex)
                            {
                                startIndex = inst.ZeroMinuteCache.OldestIndex;
                            }
                            // Example: reference index 800, requestedBarsForward 50 gives end 851,
                            // lowered to NewestIndex when the cache ends earlier.
                            endIndex += requestedBarsForward + 1;
                            if (endIndex > inst.ZeroMinuteCache.NewestIndex)
                            {
                                endIndex = inst.ZeroMinuteCache.NewestIndex;
                            }
                        }
						// Now let's figure out what to build them from
						AspenScale barScaler = AspenScale.scaleFactory(inst.InstData.Scale);
						int feedPrice = PriceUnitBar.ComputeFeedPrice((decimal) BarWidth.PFReversal, barScaler);

						fullBarSet.Add(kagiMgr.BuildBarsFromCache(inst.ZeroMinuteCache, startIndex, endIndex,
						                                              BarWidth.PFMethod, feedPrice));
					}
				}
			}
		}

		private void RebuildTime()
		{
			// An empty bar set list, meaning no instruments, leaves timeMgr null, which later
			// update paths check for.
			if (fullBarSet.Count == 0)
			{
				timeMgr = null;
				return;
			}

			timeMgr = new PriceUnitTimeMgr(BarWindow, BarWidth, TimeKeeper,
			                               fullBarSet);
			timeMgr.Initialize();
		}

		// We only call this when the last out of our outstanding requests have gotten handled
		// When we do, we get all of the data from sqlts (which contains all the instrument's bar
		// info) and then rebuild the time array, then rebuild the data, and its done.
		private void HandleDataResponse()
		{
		    // The order matters: the time array is built from the bar sets, and RebuildData needs
		    // that time array.
		    GetInitialData();			
			RebuildTime();
			RebuildData();
		}

		// When a new Tick comes in, we try to adjust our data series to match it.
		internal DataEventArgs AddTick(BaseInst inst, BarCacheEventArgs eventArgs)
		{
			int instIndex = GetInstIndex(inst);
			if (instIndex < 0)
			{
				log.Error("BaseInst not found " + inst);
				return null;
			}

			BaseBar bar = eventArgs.CurBarCache[eventArgs.CurBar];
			PriceUnitBar lastBar = lastBarSet[instIndex];

			AspenScale barScaler = AspenScale.scaleFactory(inst.InstData.Scale);
			int feedPrice = PointAndFigureMgr.ComputeFeedPrice((decimal) BarWidth.PFReversal, barScaler);
			KagiMgr.ChangedVals updateStatus = kagiMgr.AddTick(ref lastBar, bar, BarWidth.PFMethod, feedPrice);
			// ChangedVals is combined as bit flags, and 0 means the tick changed nothing.
			if ((updateStatus == KagiMgr.ChangedVals.ERROR) ||
			    (updateStatus == 0))
			{
				return null;
			}

			// The stored last bar is replaced only when a new bar was started.
			if (updateStatus == KagiMgr.ChangedVals.NEW_BAR_ADDED)
			{
				lastBarSet[instIndex] = lastBar;
			}

			int idx = timeMgr.InsertUpdateNewTick(lastBar.Time);

			if (InstEnums.IsNotANumber(idx) == true)
			{
				return null;
			}

			// Here we don't necessarily want to send this tick alert to the user.
			// Indeed, if the BarsBack Value is set, then we might need to initiate
			// a date scrolling system that would move the refBarIndex forward while
			// adding bars to the front, and the timeMgr/KagiMgr filling in the data
			// to the back so it would match.
			// For now we just don't send it to the user if we don't have a date index
			// visible on the time chart.
			bool sendToUser = true;
			int refBarIndex = timeMgr.RefBarIndex;
			// Example: RefBarIndex 200, BarsBack 50, so a tick at index 149 or lower is stored in
			// the series, but no event is returned.
			if (idx < (refBarIndex - BarWindow.BarsBack))
			{
				sendToUser = false;
			}

			InstUpdateCollection updates = new InstUpdateCollection();

			foreach (BaseInst instWatcher in instToSeries.Keys)
			{
				InstEntry[] instEntryArray = null;
				InstUpdate instUpdates = null;
				if (sendToUser == true)
				{
					instEntryArray = GetInstEntries(instWatcher);
					instUpdates = new InstUpdate(instWatcher, instEntryArray);
				}

				foreach (TSCSeries ser in instToSeries[instWatcher])
				{
					// We will need to add the new bars for any series that are in the same instrument
					// as the one that's causing these bars to change.
					bool created = false;
					// Only the ticking instrument's series are padded and written. Series of other
					// instruments are reported unchanged.
					if (inst.Equals(instWatcher))
					{
						// just pad the bars through the needed place
						if (ser.Descriptor == TSCDescriptor.PF_DIRECTION)
						{
							List<BaseFieldUpdate> fields = ser.Vals;
							// Padding up to idx makes fields[idx] writable. created tells
							// receivers the series grew.
							while (fields.Count <= idx)
							{
								fields.Add(DirectionField.Gap);
								created = true;
							}
							if ((updateStatus & (KagiMgr.ChangedVals.NEW_BAR_ADDED |
							                     KagiMgr.ChangedVals.DIRECTION_CHANGED)) != 0)
							{
									fields[idx] = new DirectionField(lastBar.Dir);
							}
						}
						else
						{
							List<double> dblFields = ser.DoubleVals;
							while (dblFields.Count <= idx)
							{
								dblFields.Add(Double.NaN);
								created = true;
							}
							switch (ser.Descriptor.Id)
							{
								case 2:
									if ((updateStatus & (KagiMgr.ChangedVals.NEW_BAR_ADDED |
									                     KagiMgr.ChangedVals.HIGH_CHANGED)) != 0)
									{
										dblFields[idx] = ScalePrice(lastBar.High(1), ser.Descriptor, barScaler);
									}
									break;
								case 3:
									if ((updateStatus & (KagiMgr.ChangedVals.NEW_BAR_ADDED |
									                     KagiMgr.ChangedVals.LOW_CHANGED)) != 0)
									{
										dblFields[idx] = ScalePrice(lastBar.Low(1), ser.Descriptor, barScaler);
									}
									break;
								case 1:
									if ((updateStatus & (KagiMgr.ChangedVals.NEW_BAR_ADDED |
									                     KagiMgr.ChangedVals.OPEN_CHANGED)) != 0)
									{
										dblFields[idx] = ScalePrice(lastBar.Open, ser.Descriptor,
										                                  barScaler);
									}
									break;
								case 4:
									if ((updateStatus & (KagiMgr.ChangedVals.NEW_BAR_ADDED |
									                     KagiMgr.ChangedVals.CLOSE_CHANGED)) != 0)
									{
										dblFields[idx] = ScalePrice(lastBar.Close, ser.Descriptor,
										                                  barScaler);
									}
									break;
								default:
									break;
							}
						}
					}

					if (sendToUser == true)
					{
						SeriesUpdate update = new SeriesUpdate(instWatcher, ser, Int32.MinValue,
						                                       created, instEntryArray);
						instUpdates.Add(update);
					}
				}

				if (sendToUser == true)
				{
					updates.Add(instUpdates);
				}
			}

			// This happens when the tick data comes in on the old bars, or before the start of the screen...
			if (sendToUser == false)
			{
				return null;
			}
			DataEventArgs returnVal = new DataEventArgs(timeMgr.TimeArray, updates, refBarIndex,
			                                            DataEventArgs.DataEventType.UPDATE);
			return returnVal;
		}
		#endregion
		
		#region EVENT HANDLERS
		
		protected override DataEventArgs CheckNewBar()
		{
			return null;
		}
		
		// The new Kagi method no longer has to deal with these rough cared for zero minute
		// Requests, or with how crappy the peal server's response to them is.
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

		// We just override the primitive Bar Width to let the base cache know
		// how to request the proper data
		protected override BaseInst.PrimitiveBarWidth PrimitiveBW
		{
			get
			{
			  if (BarWidth.PFMethod == BarWidthVal.PointAndFigureMethod.DAILY)
			  {
			    return BaseInst.PrimitiveBarWidth.DAILY;
			  }
			  return BaseInst.PrimitiveBarWidth.ZERO_MINUTE;
			}
		}

		// Here we see sender of the form BaseInst, and parms of the form BarUpdateArgs
		protected override void OnBarCacheChanged(IAspenDisposable sender, Object parms)
		{
			try
			{
				if (isDisposed == true)
				{
					return;
				}

				BarCacheEventArgs args = (BarCacheEventArgs) parms;
				if (log.IsDebugEnabled == true)
				{
					log.Debug("OnBarCacheChanged called");
				}

				UpdateInstEntries((BaseInst)sender, args.InstList);

				switch (args.ChangedVal)
				{
					case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED:
					case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
						DataEventArgs update = null;
						// Only add stuff after you have your first build.
						if (timeMgr == null)
						{
							return;
						}
						update = AddTick((BaseInst) sender, args);

						if(update != null)
						{
							tscParent.SendDataEventToStudiesAndParent(update);
						}
						break;
					case BarCacheEventArgs.ChangedVals.REPLACE:
						// Replaces only occur while old data is coming back, for the most part
						// When they do we want to rebuild when our last data set is back.
						if (args.RequestID == 0)
						{
							HandleDataResponse();
						}
						break;
					case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
						if (log.IsDebugEnabled == true)
						{
							log.Debug("Got request satisfied: " + args);
						}
						// If this has happened because a request is satisfied then rebuild all
						// (You won't hit this unless all the outstanding requests are satisfied)
						// When they do we want to rebuild when our last data set is back.
						if (outstandingRqstIds.Count > 0)
						{
							// Removing an unknown id leaves the list as it is. Once the list is
							// empty, every further satisfied event triggers a full rebuild.
							outstandingRqstIds.Remove(args.RequestID);
						}
						if (outstandingRqstIds.Count == 0)
						{
							HandleDataResponse();
						}
						break;
					case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
						// RebuildAll resets the multipliers and requests fresh data for all
						// instruments.
						InitBarDateCalculator(sender as BaseInst);
						RebuildAll();
						break;
					default:
						log.Error("Internal error: undefined changed val:" + args.ChangedVal);
						break;
				}
			}
			catch (Exception e)
			{
				log.Warn("Sender:" + sender + ", parms:" + parms + ", exception:" + e, e);
			}
		}

    protected override void OnHolidayInfoChanged (IAspenDisposable sender, Object parms)
    {
      if (isDisposed == true)
      {
        return;
      }
      
      if (log.IsDebugEnabled == true)
      {
        log.Debug ("OnHolidayInfoChanged called");
      }      
    }

		protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, Object parms)
		{
			if (isDisposed == true)
			{
				return;
			}
			
			if (log.IsDebugEnabled == true)
			{
				log.Debug("OnTimeZoneInfoChanged called");
			}
			
			if ((timeMgr != null) && (instToSeries.Count > 0))
			{
				SendDataReplaceUpdate(timeMgr.RefBarIndex);
			}
		}
		
		protected override void OnConnectionInfoChanged(IAspenDisposable sender, Object parms)
		{
			if (isDisposed == true)
			{
				return;
			}
			
			if (log.IsDebugEnabled == true)
			{
				log.Debug("OnConnectionInfoChanged called");
			}
			
			// On READY, all tracked and per-instrument requests are dropped and data is requested
			// again from the starting multipliers.
			if ((ConnectionInfo.ConState) parms == ConnectionInfo.ConState.READY)
			{
				outstandingRqstIds.Clear();
				foreach(BaseInst inst in instToSeries.Keys)
				{
					inst.ClearPreviousBarRequests(this);
				}
				RebuildAll();
			}
		}

		public override void Dispose()
		{
			if (isDisposed == true)
			{
				return;
			}
			
			// Watchers are removed before the map is cleared, while the instruments can still be
			// enumerated. The counter decrement pairs with the constructor's increment.
			foreach (BaseInst inst in instToSeries.Keys)
			{
				inst.RemoveBarCacheWatcher(this);
			}
			instToSeries.Clear();

			outstandingRqstIds.Clear();
			TimeSeriesCache.TSCKagiCounter--;
			base.Dispose();
		}
		
		#endregion
	}	
}
