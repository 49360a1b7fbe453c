using System;
using System.Diagnostics;
using System.Collections.Generic;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;


using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;



namespace SelreVel.Core.BaseCache.TimeSeries {

 /// <summary>
 ///    This time series is different from the others in that 
 ///   it always works on zero minute bars: 
 ///  new ticks are added as they come in from the attached instruments
 /// </summary>
internal class TSCZMinute : TSCBarTypeBase {
    

    /// <summary>
    /// After more than this many core requests, CheckDataDepth stops doubling unless the window
    /// shrank.
    /// </summary>
    private const int MAX_BAR_REQUEST_COUNT = 3;

    internal ZMinuteTimeMgr timeMgr;
    private ZMinuteDataMgr dataMgr;
    internal int curRefBarIndex;

    /// <summary>
    /// Set to twice the time array size at the last timeline build. Reaching it makes
    /// OnBarCacheChanged discard everything and re-request.
    /// </summary>
    private int zeroMinuteArraySizeLimit;

    internal List<int> outstandingRqstIds;

    /// <summary>
    /// These mechanisms are to pursue more data, when a barCache has more section than necessary. 
	/// For example, equitick 10 & R5,if there is a gaps and the first two sections aren't enough,
	/// the cache keeps request more zero minutes until it gets surpass the first gap and gets enough data
	/// for equitick 10 & R5.
	/// 
	/// At the beginning of initialization, we initialize these numbers.
	/// 
	/// if there's no data during the past period of time, the multiplier is doubled
	/// because we assume the previous request wasn't enough, we need to double the request in order to get more data
	/// When there's a gap in data, it forces the program to choose a larger multiplier.
	/// Otherwise, we assume that we have enough data and keep track of the count numbers
	/// </summary>
	private int priorBackCount;     
	private int priorForwardCount;  
	private int barsBackMultiplier; 
	private int barsForwardMultiplier; 
	private int barRequestCount;

 

		

		/// <summary>
		/// Constructor, returns new ZMinuteTSC
		/// </summary>
        /// <param name="tscParent">the parent time series cache</param>
	    internal TSCZMinute(TimeSeriesCache tscParent) : base(tscParent){
            // Must exist before any request is made; RequestData clears it and RequestCoreData
            // adds to it.
            outstandingRqstIds = new List<int>();
            dataMgr = new ZMinuteDataMgr(this);
            
            // keep track of number of instances of this class
            TimeSeriesCache.TSCZMinuteCounter++;
        }


        /// <summary>
        /// Rebuilds the TSC completely
        /// </summary>
		internal override void BarWindowChanged() {
			RebuildAll();
		}
        
        /// <summary>
        /// No-op
        /// </summary>
		internal override void DataRulesChanged() {
        }
        
		/// <summary>
		/// Clears the time manager.
		/// </summary>
        protected override void ClearTimeManager(){
		    timeMgr = null;
		}

		/// <summary>
		/// Discards and rebuilds the entire TSC
		/// </summary>
		protected override void RebuildAll() {
			// The depth search restarts from a multiplier of 1 on every full rebuild. Nothing is
			// built here: the timeline and data are rebuilt from HandleDataResponse as
			// REQUEST_SATISFIED events arrive.
			priorBackCount = 0;
			priorForwardCount = 0;
			// start increasing request by one BarWidthVal.BarWidth
			barsBackMultiplier = 1;
			barsForwardMultiplier = 1;
			barRequestCount = 0;
			RequestData();
			// no data to build, so send a clear message, if necessary and return
            if (instToSeries.Count == 0) {
                DataEventArgs clearDea = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
                tscParent.SendDataEventToStudiesAndParent(clearDea);
                return;
            }
		}


        /// <summary>
        /// Rebuilds the big arrays for datas, by calling RebuildData(true).
        /// </summary>
        protected override void RebuildData() {
            RebuildData(true);
        }

        /// <summary>
        /// Rebuilds the big CASH arrays
        /// </summary>
        /// <param name="doCheckDataDepth">flag to shortcircuit the datadepth checking (== false 
        ///  when calling from rebuildtime) </param>
        private void RebuildData(bool doCheckDataDepth) {
            try {
                if (log.IsDebugEnabled) {
                    log.Debug("RebuildData called");
                }
                if (instToSeries.Count == 0) {
                    DataEventArgs clearDea = new DataEventArgs(null, null, 0, DataEventArgs.DataEventType.CLEAR);
                    tscParent.SendDataEventToStudiesAndParent(clearDea);
                    return;
                }
                if (timeMgr == null) {
                    return;
                }
                
                int refBarIndex = timeMgr.RefBarIndex;
                int endIndex = refBarIndex + timeMgr.BarsForward;
                // With too few entries, endIndex is clamped to the array size. An empty time array
                // returns without sending any event.
                if (endIndex >= timeMgr.TimeArray.Count) {
                    // not enough data, set end index (down) to the array size
                    if (instToSeries.Count > 0) {
                        if (timeMgr.TimeArray.Count == 0) {
                            return;
                        }
                        endIndex = timeMgr.TimeArray.Count;
                    }
                }
                foreach (BaseInst inst in instToSeries.Keys) {
                    // this resets the values in the close arrays to be all Double.NaN as necessary
                    // down side -- this WILL cause as certain amount of redundant work 
                    List<TSCSeries> tscList = instToSeries[inst];
                    for (int i = 0; i < tscList.Count; i++) {
                        // Fresh series replace the old ones so that values from a previous build
                        // don't survive. Instruments that are not watching keep empty series.
                        tscList[i] = new TSCSeries(tscList[i].Descriptor);
                    }

                    if (inst.IsWatching) {
                        dataMgr.BuildBarsFromInstrument(inst, endIndex);
                        // Records the cache counter this build used, so REQUEST_SATISFIED can skip
                        // rebuilds when nothing has changed since.
                        getBarTypeCounters(inst).ZeroMinuteCounter = inst.ZeroMinuteCache.HistoricalModificationCounter;
                    }
                }
                // False while requests are still outstanding, so the depth check, which may issue
                // new requests, runs only on the last response.
                if (doCheckDataDepth) {
                    CheckDataDepth();

                }
                SendDataReplaceUpdate(refBarIndex);
            } catch (Exception e) {
                log.Warn(e.StackTrace, e);
            }
        }

        /// <summary>
        /// Sends a data replace event.
        /// </summary>
        protected override void SendDataReplaceUpdate() {
            SendDataReplaceUpdate(timeMgr.RefBarIndex);
        }
        
        /// <summary>
        /// Sends a data replace event.
        /// </summary>
        /// <param name="refBarIndex">the new ref bar index</param>
        private void SendDataReplaceUpdate(int refBarIndex) {
            if (timeMgr == null || instToSeries.Count == 0) {
                return;

            }
            InstUpdateCollection iuc = new InstUpdateCollection();
            foreach (BaseInst inst in instToSeries.Keys) {
                InstEntry[] insts = GetInstEntries(inst);
                InstUpdate iu = new InstUpdate(inst, insts);
                List<TSCSeries> tscList = instToSeries[inst];
                foreach (TSCSeries s in tscList) {
                    // we don't have any 'bad' sections here, because each refbar has its own tscseries
                    // response
                    SeriesUpdate su = new SeriesUpdate(inst, s, -1, true, insts);
                    iu.Add(su);
                }
                iuc.Add(iu);
            }
            // if there are no series to report, we just won't send.
            if (iuc.Count > 0) {
                DataEventArgs dea = new DataEventArgs(timeMgr.TimeArray,
                    iuc, refBarIndex, DataEventArgs.DataEventType.REPLACE);
                tscParent.SendDataEventToStudiesAndParent(dea);
            }
        }

        
        /// <summary>
        /// Requests data from all of the associated instruments
        /// </summary>
        private void RequestData() {
            if (log.IsDebugEnabled) {
                log.Debug("RequestData called");
            }
            // request new data, if there are any instruments to work vith
            if (instToSeries.Count > 0) {
                // Old ids are dropped first so that responses to earlier requests cannot hold
                // completion back.
                outstandingRqstIds.Clear();
                zeroBarTypeCounters();
                foreach (BaseInst inst in instToSeries.Keys) {
                    inst.ClearPreviousBarRequests(this);
                }
                RequestCoreData(instToSeries.Keys);
            }
        }

        /// <summary>
        /// Checks the current data depth. If the post data depth is less than requested data depth
        /// when the data come in a cycle by cycle manner, we will increase the amount of bars in the middle
        /// of each stage of cycle operation. The time condition takes as a factor to make the change more
        /// comprehensive and cohesive.
        /// </summary>
        private void CheckDataDepth() {
		    // Only EQUIVOL windows grow their request depth. Other widths keep a multiplier of 1.
		    if (BarWidth.WidthType != BarWidthVal.BarWidthType.EQUIVOL)
				return;

            bool forceRequestChange = false; // flag to control request change based on request time
            if (barRequestCount > MAX_BAR_REQUEST_COUNT) {
                forceRequestChange = true;
            }
            // flag to control request change based on the bar back and for comparison
            bool changedBarsBack = false; 
            // Number of bars up to and including the ref bar. For example, RefBarIndex 4 gives 5
            // bars; with BarsBack 10 the back request is too short.
            int curRefBarIndex = timeMgr.RefBarIndex + 1;

            // Check the related time information to see whether the request depth is not enough here
            // if the calculated time index is larger than the current index of ref bar, the request depth is definitely not enough
            // In terms of the previous comparison of bar back and forward, we either double it  or keep track of its count
            if (BarWindow.BarsBack > 0 && curRefBarIndex < BarWindow.BarsBack) {
				// Up to MAX_BAR_REQUEST_COUNT requests, a short result always doubles. After that,
				// it doubles only if BarsBack dropped below the value seen on the previous check.
				if (BarWindow.BarsBack < priorBackCount || !forceRequestChange) {
					barsBackMultiplier *= 2;
					changedBarsBack = true;
					}
				}
            // Same procedures to check the amount of overall barsforward for the time series
			if (BarWindow.BarsForward > 0 && timeMgr.TimeArray.Count - curRefBarIndex < BarWindow.BarsForward) {
				if (BarWindow.BarsForward < priorForwardCount || !forceRequestChange) {
					barsForwardMultiplier *= 2;
					changedBarsBack = true;
					}
				}
            // A doubled multiplier leads to a fresh request. The response rebuilds again and
            // repeats this check.
            if (changedBarsBack) {
                RequestData();
            }
            // Update the prior back and prior for value
			priorForwardCount = BarWindow.BarsForward;
			priorBackCount = BarWindow.BarsBack;
		}

		private int BarWidthCount {
			get {
			    // EQUITICK requests are scaled by BarWidth; all other widths use 1.
			    if (BarWidth.WidthType == BarWidthVal.BarWidthType.EQUITICK) {
					return BarWidth.BarWidth;
				}
			    return 1;
			}
		}

		/// <summary>
		/// Requests the bar window, and stores the outstanding request ids in the CacheManager
		/// class
		/// </summary>
		private void RequestCoreData(ICollection<BaseInst> insts) {
            // Counted once per call, not per instrument; CheckDataDepth compares it with
            // MAX_BAR_REQUEST_COUNT.
            barRequestCount++;
            foreach (BaseInst inst in insts) {
                if (BarWindow.BarsBack != 0) {
				    // For example, BarsBack 20, EQUITICK width 10 and multiplier 2 request 400
				    // zero-minute bars.
				    int barsBack = BarWindow.BarsBack * BarWidthCount * barsBackMultiplier;
                    BarWindowState bws = new BarWindowState(
                        BarWindow.RefBarTime, barsBack, 0);
				    int rqstID = inst.RequestBarWindow(this, bws, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    // A request id of 0 is not tracked, so it never holds back completion.
                    if (rqstID != 0) {
                        outstandingRqstIds.Add(rqstID);
                    }
                }
                if (BarWindow.BarsForward != 0) {
				    int barsForward = BarWindow.BarsForward * BarWidthCount * barsForwardMultiplier;
                    BarWindowState bws = new BarWindowState(
                        BarWindow.RefBarTime, 0, barsForward);
                    int rqstID = inst.RequestBarWindow(this, bws, BaseInst.PrimitiveBarWidth.ZERO_MINUTE);
                    if (rqstID != 0) {
                        outstandingRqstIds.Add(rqstID);
                    }
				}
            }
		}

		/// <summary>
		/// This is the core timeline construction function for the TSCZMinutes class
		/// </summary>
		private void RebuildTime() {
            try {
            	
            if (log.IsDebugEnabled) {
                log.Debug("RebuildTime called");
            }

			// Cleared first, so an exception or a lack of watching instruments leaves it null, and
			// RebuildData then returns early.
			timeMgr = null;
			if (instToSeries.Count == 0) {
				return;
            }
            // build the requested time line
            List<BaseInst> liTemp = new List<BaseInst>();
			foreach (BaseInst inst in instToSeries.Keys) {
				if (inst.IsWatching) {
					liTemp.Add(inst);
                }
            }
            if (liTemp.Count > 0) {
                timeMgr = new ZMinuteTimeMgr(BarWindow, BarWidth, TimeKeeper, liTemp);
                timeMgr.Initialize();

                // For example, 500 entries after the build allow ticks to grow the array to 1000
                // before a full rebuild.
                zeroMinuteArraySizeLimit = timeMgr.TimeArray.Count * 2;
                if (log.IsDebugEnabled) {
                    log.Debug("Zero Minute array limit is " + zeroMinuteArraySizeLimit);
                }
            }
            } catch (Exception e) {
                log.Error(e);
            }
		}

        private void HandleDataResponse(bool lastResponse) {
            if (log.IsDebugEnabled) {
                log.Debug("HandleDataResponse called");
            }
            RebuildTime();
            // lastResponse controls the depth check, so extra data is requested only once all
            // outstanding requests have answered.
            RebuildData(lastResponse);
        }
        
        /// <summary>
        /// For TimeSeriesZMinutes, new bars are handled as they arrive from the bar caches,
        /// so this check does nothing.
        /// </summary>
        /// <returns>always null</returns>
        protected override DataEventArgs CheckNewBar() {
            /* do nothing, except override the TSCBarTypeBase method,
               because this class doesn't check for new bar according to ref bar index
               like TSCBarTypeBase-derived classes do -- it just asks
               for the next zero minute, and then checks against historical index
               */
            return null;
        }

  

		
		/// <summary>
		/// This function defines if it is absolutely necessary that we have data from 
		/// Zero-Minute Bars for this class
		/// </summary>
		protected override bool RequiresZeroMinute {
            get { return false; }
        }
		
		/// <summary>
		/// This function returns if we should wait for a request when requesting data
		/// </summary>
		protected override bool WaitRequestOutstanding {
            get { return false; }
        }

        /// <summary>
        /// Returns the ZeroMinuteBar
        /// </summary>
		protected override BaseInst.PrimitiveBarWidth PrimitiveBW {
            get { return BaseInst.PrimitiveBarWidth.ZERO_MINUTE; }
        }

        /// <summary>
        /// Handles the bar cache changed event.
        /// </summary>
        /// <param name="sender">the bar cache that changed</param>
        protected override void OnBarCacheChanged(IAspenDisposable sender, Object parms) {
            try {
                if (isDisposed) {
                    return;
                }
                BaseInst bi = sender as BaseInst;
                if (bi == null) {
                    log.Error("Sender isn't BaseInst: " + sender);
                    return;
                }
                
                BarCacheEventArgs bcea = (BarCacheEventArgs)parms;
                if(log.IsDebugEnabled) {
                    log.Debug("OnBarCacheChanged called");
                }

                // #2839 - always have to update inst entries
                UpdateInstEntries(bi, bcea.InstList);

                switch (bcea.ChangedVal) {
                        case BarCacheEventArgs.ChangedVals.NEW_BAR_ADDED:
                        case BarCacheEventArgs.ChangedVals.CUR_BAR_CHANGED: {
                            DataEventArgs deaTemp = null;
                            if (timeMgr == null) {
                                // Ticks arriving before a timeline exists are dropped; the next
                                // rebuild takes them from the cache.
                                return;
                            }
                            // #2874 check if we need to prune lists
                            if (timeMgr != null && timeMgr.TimeArray.Count >= zeroMinuteArraySizeLimit) {
                                if(log.IsDebugEnabled) {
                                    log.Debug("Pruning zero minute count=" + timeMgr.TimeArray.Count);
                                }
                                RebuildAll();
                            } else {
                                deaTemp = dataMgr.AddTick(bi, bcea);
                            }
                            if (deaTemp != null) {
                                tscParent.SendDataEventToStudiesAndParent(deaTemp);
                            }
                            break;
                            }
                        case BarCacheEventArgs.ChangedVals.REPLACE:
                            // Only a replace with no request id causes a full rebuild. Replaces
                            // that answer our own requests are handled through REQUEST_SATISFIED.
                            if (bcea.RequestID == 0) {
                                RebuildAll();
                            }
                            break;
                        case BarCacheEventArgs.ChangedVals.REQUEST_SATISFIED:
                            if (log.IsDebugEnabled) {
                                log.Debug("Got request satisfied: " + bcea);
                            }
                            if (outstandingRqstIds.Count != 0) {
                                outstandingRqstIds.Remove(bcea.RequestID);
                            }
                            BarTypeCounters btc = getBarTypeCounters(bi);
                            bool rqstsCompleted = (outstandingRqstIds.Count == 0);
                            // Rebuilds when all requests are answered, or earlier when this
                            // instrument's cache changed since the last build, so partial data
                            // shows up before the rest arrives.
                            if (rqstsCompleted ||
                                 (bi.ZeroMinuteCache != null
                                    && bi.ZeroMinuteCache.HistoricalModificationCounter != btc.ZeroMinuteCounter)) {
                                HandleDataResponse(rqstsCompleted);               
                            } else {
                              if (log.IsDebugEnabled) {
                                  log.Debug("Skipping rebuild:" + bcea +
                                     ", zeroCtr:" + btc.ZeroMinuteCounter +
                                     ", inst:" + bi + ", hc:" + GetHashCode());
                               }
                            }
                            break;
                        case BarCacheEventArgs.ChangedVals.VOCV_CHANGED:
                            // #2689 - we don't rebuild time, we just rebuild data on vocv change
                            if (InitBarDateCalculator(bi)) {
                                if (log.IsDebugEnabled) {
                                    log.Debug("VOCV_CHANGED causing BarDateCalculator re-init: calling ReBuildAll()");
                                }
                                RebuildAll();
                            }
                            break;
                        default:
                        log.Error("Internal error: undefined changed val:" + bcea.ChangedVal);
                        break;
                }
            } catch (Exception e) {
                log.Warn("Sender:" + sender + ", parms:" + parms + ", exception:" + e, e);
            }
        }

   
 
        /// <summary>
        /// Handles a holiday information change event.
        /// </summary>
        /// <param name="sender">the sender</param>
        protected override void OnHolidayInfoChanged(IAspenDisposable sender, Object parms){
		}

        /// <summary>
        /// Handles a time zone information change event.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="parms">parms (unused)</param>
        protected override void OnTimeZoneInfoChanged(IAspenDisposable sender, Object parms) {
            if (isDisposed) {
                return;
            }
            if (log.IsDebugEnabled) {
                log.Debug("OnTimeZoneInfoChanged called");
            }
            if (timeMgr != null && instToSeries.Count > 0) {
                // Resends the current series with the existing timeline and data; nothing is
                // rebuilt or re-requested.
                SendDataReplaceUpdate(timeMgr.RefBarIndex);
            }
        }

        /// <summary>
        /// Handles a connection information change event.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="parms">the connection state of type ConState(CONNECTED, DISCONNECTED)</param>
        protected override void OnConnectionInfoChanged(IAspenDisposable sender, Object parms) {
            if (isDisposed) {
                return;
            }
            if (log.IsDebugEnabled) {
                log.Debug("OnConnectionChanged, connected = " + parms);
            }
            // parms must be a ConState; a null or another type throws at this unboxing cast.
            if ((ConnectionInfo.ConState)parms == ConnectionInfo.ConState.READY) {
                // Make sure that we still have insts
                if (instToSeries != null && instToSeries.Count > 0) {
                    foreach (BaseInst inst in instToSeries.Keys) {
                        inst.ClearPreviousBarRequests(this);
                    }
                }

                RequestData();

            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public override void Dispose() {
            if (isDisposed) {
                return;
            }
            // Watchers are removed while the instrument keys are still available; the map is
            // cleared afterwards.
            foreach (BaseInst inst in instToSeries.Keys) {
                inst.RemoveBarCacheWatcher(this);
            }
            instToSeries.Clear();
            outstandingRqstIds.Clear();
            timeMgr = null;
            dataMgr = null;
            TimeSeriesCache.TSCZMinuteCounter--;
            base.Dispose();
        }
    }
}
