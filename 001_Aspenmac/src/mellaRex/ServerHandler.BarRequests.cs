/*
 * Turns a client bar request into an upstream tick or bar query, then gathers the replies and
 * sends the client JSON bar responses. GetBarsRequest picks a time window from the request time
 * and bar width. It registers the outbound request with a batch object in getTicksRqsts or
 * getBarsRqsts, then sends it. The three Handle methods find that batch, add each reply, and act
 * once the batch is complete: they update its cache, format text rows through the helper methods,
 * and count responses per RequestID in the shared _dicOfTempcounter. They return true on error, on
 * an unknown request or on a finishing reply, and false while more replies are awaited.
 */
using System;
using SelreVel.Core.Msg;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.BaseCache;
using System.Collections.Generic;
using IMellaRex;
using IIQInvestService;
using System.Linq;
using SelreVel.Core.API.TSC;
using System.Timers;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core;
using Newtonsoft.Json;
using System.Net.Mail;
using SelreVel.Core.API;
using SelreVel.Core.API.Price;

namespace mellaRex 
{
	public partial class ServerHandler
	{
        /// <summary>
        /// Always returns 0, and builds no request when the symbol or its InstData is missing. The
        /// client's BarWidth sets both the window and the upstream path: a width of 0 or a width
        /// that is not a multiple of ServerIntradayBarWidth becomes a tick query, and other widths
        /// become a bar query.
        /// </summary>
        public int GetBarsRequest(GetBarsRequest barRqst)
        {
            LogDebug("GetBarsRequest ... [{0}]", barRqst);

            int width = 1;

            // The Unix epoch serves as the marker for "no request time given", and every window
            // branch below compares RequestTime against it.
            DateTime time = new DateTime(1970, 1, 1);

            Instrument inst = instCollection.FindSymbol(barRqst.Symbol);
            if (inst == null || inst.InstData == null)
            {
                return 0;
            }
            // width is only read by the bar paths, through respBatch.barWidth. If
            // ServerIntradayBarWidth were 15, a 30-minute request keeps width 30, while a 7-minute
            // request leaves width at 1 and goes down the tick path.
            if(barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth == 0 && barRqst.BarWidth > 0  && barRqst.BarWidth < 1440 )
                width = barRqst.BarWidth;
            else if(barRqst.BarWidth >= DefaultConfig.SERVER_DAILY_BAR )//block is to manage 1 day request
                width = barRqst.BarWidth;

            // Both bounds stay DateTime.MinValue when BarBack is not positive or when no branch
            // below matches.
            DateTime start = DateTime.MinValue;
            DateTime end = DateTime.MinValue;
            // Eight branches cover each pairing of request time (given or not) with width class
            // (zero, intraday non-multiple, intraday multiple, daily or above).
            if (barRqst.BarBack > 0)
            {
                // No time and daily width: the last 200 days, ending at 23:59 today, since 1440 -
                // 1 = 1439 minutes after midnight.
                if (barRqst.RequestTime == time && barRqst.BarWidth >= 1440)
                {
                    start = DateTime.Now.Date.AddDays(-200);
                    end = DateTime.Now.Date.AddMinutes((1440 - 1));
                }
                else if (barRqst.RequestTime == time && barRqst.BarWidth > 0 && barRqst.BarWidth < 1440 && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth != 0)
                {
                    // Tick-based intraday widths with no time start now and leave the end open as
                    // MinValue.
                    start = DateTime.Now;
                    end = DateTime.MinValue;
                }
                else if (barRqst.RequestTime == time && barRqst.BarWidth > 0 && barRqst.BarWidth < 1440 && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth == 0)
                {
                    // Server intraday bars with no time run from midnight today up to the
                    // instrument's last known time.
                    start = DateTime.Now.Date;
                    end = inst.InstData.LastTime;
                }
                else if (barRqst.RequestTime == time && barRqst.BarWidth == 0)
                {
                    start = DateTime.Now;
                    end = DateTime.MinValue;
                }
                else if (barRqst.RequestTime != time && barRqst.BarWidth >= 1440)
                {
                    // REQUEST_BACK_DAY is added to the request date to get the start. The end is
                    // SERVER_DAILY_BAR minus one minutes after midnight of that date.
                    start = (barRqst.RequestTime).Date.AddDays(DefaultConfig.REQUEST_BACK_DAY);
                    end = (barRqst.RequestTime).Date.AddMinutes(DefaultConfig.SERVER_DAILY_BAR - 1);
                }
                else if (barRqst.RequestTime != time && barRqst.BarWidth > 0 && barRqst.BarWidth < 1440 && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth != 0)
                {
                    // Drops the seconds of the request time, so 10:42:37 becomes 10:42:00.
                    // Sub-second parts are not cleared.
                    start = barRqst.RequestTime.AddSeconds(-1 * barRqst.RequestTime.Second);
                    end = DateTime.MinValue;
                }
                else if (barRqst.RequestTime != time && barRqst.BarWidth == 0)
                {
                    // Raw ticks with a given time start exactly at that time.
                    start = barRqst.RequestTime;
                    end = DateTime.MinValue;
                }
                   else if (barRqst.RequestTime != time && barRqst.BarWidth > 0 && barRqst.BarWidth < 1440 && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth == 0)
                {
                    // Server intraday bars with a given time cover the ten days before it.
                    start = barRqst.RequestTime.AddDays(-10);
                    end = barRqst.RequestTime;
                }
            }
            else
            {
                // A BarBack of zero or less gets an error reply with ErrorCode -1. The method does
                // not return here, so the dispatch below still runs with MinValue bounds.
                GetBarsResponse errorResponse = new GetBarsResponse();
                errorResponse.ErrorCode = -1;
                errorResponse.Symbol = barRqst.Symbol;
                errorResponse.RequestID = barRqst.RequestID;
                SendDataJsonToNative(ClientSession, errorResponse);
            }

            // Time-and-sales tick queries differ from plain tick queries only in the numeric
            // arguments passed, and in the batch width that later routes replies to TimeAndSale.
            if (barRqst.BarWidth == 0 && barRqst.IsTimeAndSale == true)
            {
                GetTicksRqst rqst = new GetTicksRqst(inst.InstData.ServerInum, start, end, 2048u, (byte)30, 22u, inst.Id, barRqst.RequestID);
                GetTickRespBatch respBatch = new GetTickRespBatch(rqst, BarWidthVal.TimeAndSalesBarWidth);
                respBatch._barRequestParams = barRqst;
                // The batch is registered before sending so that HandleGetTicksResponse can find
                // it. A reply whose request is not in the dictionary is dropped with a true
                // return.
                getTicksRqsts.Add(rqst, respBatch);
                SendDataToServer(rqst);
            }
            else if (barRqst.BarWidth == 0)
            {
                GetTicksRqst rqst = new GetTicksRqst(inst.InstData.ServerInum, start, end, 2048u, (byte)14, 32768u, inst.Id, barRqst.RequestID);
                // This branch only runs for BarWidth 0, so the conditional always yields
                // ZeroMinuteBarWidth, and replies are routed to Tick.
                GetTickRespBatch respBatch = new GetTickRespBatch(rqst, barRqst.BarWidth == 0 ? BarWidthVal.ZeroMinuteBarWidth : BarWidthVal.OneMinuteBarWidth);
                respBatch._barRequestParams = barRqst;
                getTicksRqsts.Add(rqst, respBatch);
                SendDataToServer(rqst);
            }
            else if (barRqst.BarWidth > 0 && barRqst.BarWidth < DefaultConfig.SERVER_DAILY_BAR && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth != 0)
            {
                GetTicksRqst rqst = new GetTicksRqst(inst.InstData.ServerInum, start, end, 2048u, (byte)14, 32768u, inst.Id, barRqst.RequestID);
                 
                // Non-multiple intraday widths fetch ticks, and OneMinuteBarWidth routes their
                // replies to XMinute.
                GetTickRespBatch respBatch = new GetTickRespBatch(rqst, BarWidthVal.OneMinuteBarWidth);
                respBatch._barRequestParams = barRqst;
                getTicksRqsts.Add(rqst, respBatch);
                SendDataToServer(rqst);
            }
            else if (barRqst.BarWidth > 0 && barRqst.BarWidth < 1440 && barRqst.BarWidth % DefaultConfig.ServerIntradayBarWidth == 0) //block is to manage 15 minute request from server
            {

                // Asks the server for bars at ServerIntradayBarWidth granularity.
                // HandleGetBarsResponse later tests the client multiple held in barWidth to choose
                // FiFTeenMinuteAnd15XMinute.
                GetBarsRqst rqst = new GetBarsRqst(inst.InstData.ServerInum, 250u, start, end,(uint)DefaultConfig.ServerIntradayBarWidth, inst.Id, barRqst.RequestID);
                GetBarsRespBatch respBatch = new GetBarsRespBatch(rqst);
                respBatch._barRequestParams = barRqst;
                respBatch.barWidth = width;
                getBarsRqsts.Add(rqst, respBatch);
                SendDataToServer(rqst);  
            }
            else
            {
                // Every remaining width gets daily server bars, including widths at or above
                // SERVER_DAILY_BAR and any width not caught above. The client width, or 1, goes
                // into barWidth.
                GetBarsRqst rqst = new GetBarsRqst(inst.InstData.ServerInum, 250u, start, end, (uint)DefaultConfig.SERVER_DAILY_BAR, inst.Id, barRqst.RequestID);
                GetBarsRespBatch respBatch = new GetBarsRespBatch(rqst);
                respBatch._barRequestParams = barRqst;
                respBatch.barWidth = width;
                getBarsRqsts.Add(rqst, respBatch);
                SendDataToServer(rqst);
            }

            return 0;
        }

		internal bool HandleGetTicksResponse(GetTicksResp resp)
        {
		    LogDebug("Handle Tick response for client [{0}], data [{1}]", m_strLoginName, resp);

		    // The reply carries the request object it answers, and that object is the key into
		    // getTicksRqsts.
		    GetTicksRqst rqst = (GetTicksRqst)resp.Rqst;
		    Instrument inst = instCollection.Find(rqst.InstID);

            // On a system error the entry stays registered and nothing is sent to the client.
            if (resp.SystemRetCode != 0)
            {
                return true;
            }
            else if (resp.ServiceRetCode != 0)
            {
	            // On a service error the entry is removed first, so later replies to this request
	            // fall into the unknown-request path.
	            getTicksRqsts.Remove(rqst);
	            if (resp.ServiceRetCode == (int) RetCodes.SubscriptionCCy)	{ // 107
	                HandleBadGetConResponse(resp, inst);
	            }
			    return true;
            }
            else
            {
		        if (getTicksRqsts.ContainsKey(rqst))
                {
		            GetTickRespBatch respBatch = getTicksRqsts[rqst];
                    GetBarsRequest barRequest = respBatch._barRequestParams;
		            respBatch.Add(resp);
		            // Replies pile up in the batch until it reports completion. Until then
		            // CheckSetTimer is called on the request and false is returned.
		            if (respBatch.IsCompletedBatch())
                    {
		                // The batch cache is updated before formatting, because the helpers read
		                // BatchBarCache.
		                respBatch.UpdateBarCache();

		                // The symbol from the client request is used for price scaling, while the
		                // response symbol comes from the instrument found by InstID.
		                Instrument instQry = instCollection.FindSymbol(barRequest.Symbol);

		                GetBarsResponse response = new GetBarsResponse();
		                response.Symbol = inst.InstData.Symbol;
		                response.NextTime = respBatch.NextStartTime;
			            response.RequestID = barRequest.RequestID;

				        // Counters are created on first use per RequestID and shared with the bar
				        // handler and with checkOverTimeInSymbol.
				        if (!_dicOfTempcounter.ContainsKey(barRequest.RequestID))
					         _dicOfTempcounter.Add(barRequest.RequestID, new TempCounter());
                        	
			            // The width set on the batch in GetBarsRequest chooses the formatter. A
			            // batch with any other width leaves TimeSeries untouched.
			            if (respBatch.BarWidth == BarWidthVal.TimeAndSalesBarWidth)
                            TimeAndSale(respBatch, barRequest, instQry, response, rqst);
			            else
			                if (respBatch.BarWidth == BarWidthVal.ZeroMinuteBarWidth)
                                Tick(respBatch, barRequest, instQry, response, rqst);
				            else
                                if (respBatch.BarWidth == BarWidthVal.OneMinuteBarWidth)
                                    XMinute(respBatch, barRequest, instQry, response, rqst);

				        // respCounter counts every completed batch, while responseToClient counts
				        // only those that produced rows.
				        _dicOfTempcounter[barRequest.RequestID].respCounter ++;				
				        if (response.TimeSeries.Count > 0)
					         _dicOfTempcounter[barRequest.RequestID].responseToClient++;
	 		        
				        // chkFirstAndLastResp derives the flag from the rows counted so far,
				        // BarBack and the counters. An int.MinValue result is only printed, and
				        // processing continues.
				        response.Flag = chkFirstAndLastResp (respBatch._count, barRequest.BarBack, _dicOfTempcounter[barRequest.RequestID], response.Flag);
			           if ( response.Flag == (int.MinValue))
				            Console.WriteLine("Error");
                        
				        // A reply goes out if it has rows, carries the AboveMaxSymbolsMessage bit,
				        // or has a flag of exactly 1. Otherwise it is silently skipped.
				        if (response.TimeSeries.Count > 0 || (response.Flag & ServerBarResponseMessageFlags.AboveMaxSymbolsMessage) == ServerBarResponseMessageFlags.AboveMaxSymbolsMessage || response.Flag == 1)	
				            SendDataJsonToNative (ClientSession, response); 
				
				        // Only a final batch drops the entry. Otherwise false is returned and the
				        // entry stays for further replies.
				        if (respBatch.IsFinal)
				        {
					        getTicksRqsts.Remove(rqst);
					        return true;
				        }
		            }
		            else
		                rqst.CheckSetTimer();
		        }
		        else
		            return true;
            }
		    return false;
        }

        private bool HandleGetBarsResponse(GetBarsResp resp)
        {
            LogDebug("Handle bars response for client [{0}], data [{1}]", m_strLoginName, resp);

            GetBarsRqst rqst = (GetBarsRqst)resp.Rqst;
            // Unlike the tick handler, an unknown instrument makes this return false before any
            // error handling.
            Instrument inst = instCollection.Find(rqst.InstID);
			if (inst == null) 
				return false;
			
            // The system-error path also calls BarRequestFulfilled, which the service-error path
            // below does not.
            if (resp.SystemRetCode != 0)
            {
	            getBarsRqsts.Remove(rqst);
	            inst.BarRequestFulfilled(rqst.RequestID);
				if (resp.ServiceRetCode == (int) RetCodes.SubscriptionCCy)  { // 107
					HandleBadGetConResponse(resp, inst);
				}
				return true;
            }
            else if (resp.ServiceRetCode != 0)
            {
	            getBarsRqsts.Remove(rqst);
	            if (resp.ServiceRetCode == (int) RetCodes.SubscriptionCCy)  { // 107
		            HandleBadGetConResponse(resp, inst);
				}
	            return true;
            }
            else
            {
				// Any exception is logged and reported as handled with true, without removing the
				// entry.
				try
				{	            
		            if (getBarsRqsts.ContainsKey(rqst)) {
						
						GetBarsRespBatch respBatch = getBarsRqsts[rqst];
						GetBarsRequest barRequest = respBatch._barRequestParams;
						
		                Instrument instQry = instCollection.FindSymbol(barRequest.Symbol);
								
						// Tells the batch whether it is collecting daily bars, by comparing the
						// server width sent in the request with SERVER_DAILY_BAR.
						bool isDailyBar = (rqst.BarWidth == DefaultConfig.SERVER_DAILY_BAR);

						respBatch.AddGetBarsResp(resp, isDailyBar);

		                if (respBatch.IsCompletedBatch())
						{
							respBatch.UpdateBarCache();

							// When the server holds more data, the same registered request object
							// is resent with a later StartTime. No client reply is sent on this
							// path, and only respCounter grows.
							if (respBatch.MoreDataOnServer()) {
									// need to add next batches to respBatch until the right time
									DateTime newStart = respBatch.GetNextStartTime();
									rqst.StartTime = newStart;
									
									SendDataToServer(rqst);
								if (!_dicOfTempcounter.ContainsKey(barRequest.RequestID))
									_dicOfTempcounter.Add(barRequest.RequestID, new TempCounter());

								_dicOfTempcounter[barRequest.RequestID].respCounter ++;
							} else {
								GetBarsResponse response = new GetBarsResponse();
								response.Symbol = inst.InstData.Symbol;
			                    response.RequestID = barRequest.RequestID;
							    if (!_dicOfTempcounter.ContainsKey(barRequest.RequestID))
									_dicOfTempcounter.Add(barRequest.RequestID, new TempCounter());

				                // The first two tests use the client width, and the third uses
				                // respBatch.barWidth. Widths matching none of them, such as those
				                // above BAR_WIDTH_YEAR, leave TimeSeries empty.
				                if (barRequest.BarWidth == DefaultConfig.SERVER_DAILY_BAR)
                                    DailyBar(respBatch, barRequest, instQry, response, rqst);
					            else 
                                    if (barRequest.BarWidth > DefaultConfig.SERVER_DAILY_BAR && barRequest.BarWidth < DefaultConfig.BAR_WIDTH_YEAR)
					                    WeekyMonthlyQuarter(respBatch, barRequest, instQry, response, rqst);
				                    else
                                        if ((respBatch.barWidth % DefaultConfig.ServerIntradayBarWidth) == 0 && respBatch.barWidth < 1440 && respBatch.barWidth > 0)
					                        FiFTeenMinuteAnd15XMinute(respBatch, barRequest, instQry, response, rqst);
							            else
                                            if (barRequest.BarWidth == DefaultConfig.BAR_WIDTH_YEAR)
                                                Year(respBatch, barRequest, instQry, response, rqst);

				                _dicOfTempcounter[barRequest.RequestID].respCounter ++;				
				                if (response.TimeSeries.Count > 0)
					                _dicOfTempcounter[barRequest.RequestID].responseToClient++;
							
									// Bar batches feed _counterBar to the flag logic, where the
									// tick path uses _count.
									response.Flag = chkFirstAndLastResp (respBatch._counterBar, barRequest.BarBack, _dicOfTempcounter[barRequest.RequestID], response.Flag);

				                if ( response.Flag == (int.MinValue))
					                Console.WriteLine("Error");
                    
								if (response.TimeSeries.Count > 0 || (response.Flag & ServerBarResponseMessageFlags.AboveMaxSymbolsMessage) == ServerBarResponseMessageFlags.AboveMaxSymbolsMessage || response.Flag == 1)	
							    {
				                    SendDataJsonToNative (ClientSession, response); 
				                    LogDebug("Client = {0}, Flag = {1}, Barcount = {2}, RequestId = {3},", barRequest.RequestID, response.Flag, response.TimeSeries.Count, response.RequestID);
				                }
				
							    // True is returned once a completed batch has no further server
							    // data, whether or not a reply was sent.
							    return true;
							}
						}
		                else
		                    rqst.CheckSetTimer();
		            }
		            else
		                return true;
				} catch(Exception ex)
				{
					LogError("Error in GetBarsResponse for inst: {0}, {1}", inst, ex);
					return true;
				}				
				// False here means the batch is still incomplete or a follow-up request was just
				// sent.
				return false;
            }
        }

        /// <summary>
        /// Native requests keep their batches in _lstgetBarsNativeRqsts. _lstrespBarNatives keeps
        /// the first reply seen for each request.
        /// </summary>
        internal bool HandleGetNativeResponse(GetBarsNativeResp resp)
        {
            GetBarsNativeRqst rqst = (GetBarsNativeRqst)resp.Rqst;
            Instrument inst = instCollection.Find(rqst.InstID);
            if (resp.SystemRetCode != 0)
            {
                _lstgetBarsNativeRqsts.Remove(rqst);
                inst.BarRequestFulfilled(rqst.RequestID);
                if (resp.ServiceRetCode == (int)RetCodes.SubscriptionCCy)
                {
                    HandleBadGetConResponse(resp, inst);
                }
                return true;
            }
            else if (resp.ServiceRetCode != 0)
            {
                _lstgetBarsNativeRqsts.Remove(rqst);
                if (resp.ServiceRetCode == (int)RetCodes.SubscriptionCCy)
                {
                    HandleBadGetConResponse(resp, inst);
                }
                return true;
            }
            else
            {
                try
                {
                    if (_lstgetBarsNativeRqsts.ContainsKey(rqst))
                    {
                        GetBarsRespBatch respBatch = _lstgetBarsNativeRqsts[rqst];
                        // The reply is added to the batch before any branch, so both the
                        // time-and-sales and the bar paths see it.
                        respBatch.AddGetBarsRespNative(resp, false);
                        Instrument instQry = instCollection.FindSymbol(rqst.Symbol);

                        // Only the first reply per request is stored. The Error, and on the bar
                        // path the Flag, sent to the client are read from that stored reply, not
                        // from the current one.
                        if (!_lstrespBarNatives.ContainsKey(rqst))
                        {
                            _lstrespBarNatives.Add(rqst, resp);
                        }

                        // Time-and-sales native replies are forwarded one by one with their own
                        // ready-made TimeSeriesString and Flag, without waiting for batch
                        // completion.
                        if (rqst.IsTimeAndSale == 1)
                        {
                            GetBarsResponse response = new GetBarsResponse();
                            response.NextTime = respBatch.NextStartTime;
                            response.RequestID = rqst.RequestID;
                            response.Symbol = rqst.Symbol;
                            response.Flag = resp.Flag;
                            response.ErrorCode = _lstrespBarNatives[rqst].Error;
                            ((BaseAspenMessage)response).ClientSessionID = ClientID;
                            response.TimeSeries = resp.TimeSeriesString;
                            SendDataJsonToNative(ClientSession, response);
                            // When the LastMessage bit is set, the batch cache and the stored
                            // first reply are cleared, and true is returned.
                            if ((resp.Flag & ServerBarResponseMessageFlags.LastMessage) == ServerBarResponseMessageFlags.LastMessage)
                            {
                                respBatch.clearBatchBarCache((GetBarsNativeRqst)resp.Rqst);
                                _lstrespBarNatives.Remove(rqst);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }


                        // A completed bar batch is formatted from BatchBarCache. The cache and the
                        // stored reply are cleared before sending, so the next batch stores a
                        // fresh first reply.
                        if (respBatch.IsCompletedBatch())
                        {
                            respBatch.UpdateBarCache();
                            GetBarsResponse response = new GetBarsResponse();
                            response.NextTime = respBatch.NextStartTime;
                            response.RequestID = rqst.RequestID;
                            response.Symbol = rqst.Symbol;
                            response.Flag = _lstrespBarNatives[rqst].Flag;
                            response.ErrorCode = _lstrespBarNatives[rqst].Error;
                            ((BaseAspenMessage)response).ClientSessionID = ClientID;
                            response.TimeSeries = setTimeSeriesForNative(respBatch.BatchBarCache, instQry);
                            respBatch.clearBatchBarCache((GetBarsNativeRqst)resp.Rqst);
                            _lstrespBarNatives.Remove(rqst);
                            SendDataJsonToNative(ClientSession, response);
                            // The request stays registered unless the flag carries LastMessage or
                            // AboveMaxSymbolsMessage.
                            if ((response.Flag & ServerBarResponseMessageFlags.LastMessage) == ServerBarResponseMessageFlags.LastMessage || (response.Flag & ServerBarResponseMessageFlags.AboveMaxSymbolsMessage) == ServerBarResponseMessageFlags.AboveMaxSymbolsMessage)
                            {
                                _lstgetBarsNativeRqsts.Remove(rqst);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                            return false;
                    }
                    else
                        return true;
                }
                catch (Exception ex)
                {
                    LogError("Error in GetBarsResponse for inst: {0}, {1}", inst, ex);
                    return true;
                }
            }
        }

        /// <summary>
        /// Produces one "time,open,high,low,close,ticksOrVol,openInterest" row per bar, with prices
        /// scaled by the instrument's scale. A null cache yields an empty list.
        /// </summary>
        private List<string> setTimeSeriesForNative(BarCache barCache, Instrument inst) {
            AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
            List<string> barSeries = new List<string>();
            PlainBar currbar;
            string strOpen = "";
            string strHigh = "";
            string strLow = "";
            string strClose = "";
            string strtickVol = "";
            string strOpenInt = "";
            if (barCache != null)
            {
                for (int i = 0; i < barCache.Count; i++)
                {
                    // Every entry is cast to PlainBar, so any other bar type in the cache throws
                    // InvalidCastException.
                    currbar = (PlainBar)barCache[i];
                    // Bars whose open or close is Instrument.NoNum are skipped entirely, not
                    // written with blanks.
                    if (currbar.Open != Instrument.NoNum && currbar.Close != Instrument.NoNum)
                    {
                        strOpen = inst.priceFactory2(currbar.Open, scale);
                        strHigh = inst.priceFactory2(currbar.High, scale);
                        strLow = inst.priceFactory2(currbar.Low, scale);
                        strClose = inst.priceFactory2(currbar.Close, scale);
                        strtickVol = CheckNoNumAndintMinvalue(currbar.TicksOrVol);
                        strOpenInt = CheckNoNumAndintMinvalue(currbar.OpenInterest);
                        // The time uses a 24-hour pattern under _enUS, so 2:05 PM prints as
                        // 14:05:00.
                        barSeries.Add(string.Format("{0},{1},{2},{3},{4},{5},{6}", currbar.Time.ToString("yyyy-MM-dd HH:mm:ss", _enUS), strOpen, strHigh, strLow, strClose, strtickVol, strOpenInt));
                    }
                }
            }
            return barSeries;

        }

		/// <summary>
		/// barBack is how many ticks are still wanted before this batch, and barBackC caps it at
		/// the batch size. Example: with BarBack 100 and _count 0, a batch of 30 sends all 30 and
		/// sets _count to 30. A following batch of 80 gives barBack 70, so output starts at the
		/// minute of index 10.
		/// </summary>
		private void TimeAndSale(GetTickRespBatch tickBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetTicksRqst rqst) {

		    int barBack = 0;
			int respCount = 0;
			
			barBack = req.BarBack - tickBatch._count;
			tickBatch._count = tickBatch._count + tickBatch.BatchBarCache.Count;
			int barBackC;
			if(barBack > tickBatch.BatchBarCache.Count)
                barBackC = tickBatch.BatchBarCache.Count; 
			else
			  barBackC = barBack;

			respCount =	tickBatch._count;

			DateTime lastReplyBar;
		    if(tickBatch.BatchBarCache.Count != 0)
			{
				TimeAndSalesTick bar;


				AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
				DateTime utcTime = tickBatch.BatchBarCache[tickBatch.BatchBarCache.Count - barBackC].Time;
				// Truncating to the minute also takes in earlier ticks from that same minute, so a
				// reply can hold more than barBackC rows.
				utcTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, 00);

				for (int i = 0; i < tickBatch.BatchBarCache.Count; i++)
                {
					if (utcTime.Subtract(tickBatch.BatchBarCache[i].Time).TotalMilliseconds <= 0)
                    {				
						bar = (TimeAndSalesTick) tickBatch.BatchBarCache[i];
						string strOpen = inst.priceFactory2(bar.Price, scale);
						// The code column is the first character of the code enum's name. The
						// extension is blank for NO_EXTENSION, B or S for buy or sell side, or
						// otherwise the enum name itself.
						string openInt = bar.Bate.MyBateCode.ToString().Substring(0,1);
						string extOpenInt = bar.Bate.MyBateExtension.ToString();
						extOpenInt = extOpenInt == "NO_EXTENSION" ? "" : extOpenInt;
						extOpenInt = extOpenInt == "BUYSIDE" ? "B" : extOpenInt;
						extOpenInt = extOpenInt == "SELLSIDE" ? "S" : extOpenInt;
						getBarResp.TimeSeries.Add (string.Format("{0},{1},{2},{3},{4}", bar.Time.ToString("yyyy-MM-dd HH:mm:ss", _enUS), strOpen, bar.Size,openInt ,extOpenInt));
                    }
                }
                // NextTime is one minute before the earliest included minute. utcTime was rebuilt
                // with Kind Unspecified, so the zero offset is accepted, and UtcDateTime gives the
                // same clock time marked as UTC.
                lastReplyBar = utcTime.AddMinutes(-1);
                DateTimeOffset originalDateTimeOffset = new DateTimeOffset(lastReplyBar, new TimeSpan(0));
                getBarResp.NextTime =originalDateTimeOffset.UtcDateTime;
			}
			else
			{
				// An empty batch sets lastReplyBar to midnight of the day before the request start
				// and sets NextTime to MinValue.
				lastReplyBar = rqst.StartTime.Date;
				lastReplyBar = lastReplyBar.AddDays(-1);
				getBarResp.NextTime = DateTime.MinValue;
			}


            // When checkOverTimeInSymbol reports too much data, the reply is flagged
            // AboveMaxSymbolsMessage. Both counts are pushed past BarBack, so no follow-up request
            // is made.
            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID],null , tickBatch.BatchBarCache, INumTypeOfTimeSeries.BarWidth.Tick))
            {
				getBarResp.Flag = ServerBarResponseMessageFlags.AboveMaxSymbolsMessage;
				respCount = req.BarBack + 1;
				tickBatch._count = req.BarBack + 1;
			}

		    // A follow-up request is issued only while fewer ticks than BarBack have been counted,
		    // and it is passed lastReplyBar and MinValue.
		    if (tickBatch._count < req.BarBack)
                NextRqstTimeAndSale(lastReplyBar, DateTime.MinValue, req, respCount, tickBatch, inst);

		}


		/// <summary>
		/// Follows the same counting and minute-window rules as TimeAndSale. The differences are
		/// that rows are "time,price,size" only, and that an empty batch moves back one day from
		/// the request start while keeping its time of day.
		/// </summary>
		private void Tick(GetTickRespBatch tickBatch, GetBarsRequest req, Instrument inst, GetBarsResponse getBarResp, GetTicksRqst rqst)
        {

            int barBack = 0;
			int barBackC = 0;
			int respCount = 0;

			barBack = req.BarBack - tickBatch._count;
			tickBatch._count = tickBatch._count + tickBatch.BatchBarCache.Count;


			if(barBack > tickBatch.BatchBarCache.Count)
				barBackC = tickBatch.BatchBarCache.Count; 
			else
				barBackC = barBack;

			respCount =	tickBatch._count;

			DateTime lastReplyBar;
		    if(tickBatch.BatchBarCache.Count != 0)
        	{
                AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
	            DateTime utcTime = tickBatch.BatchBarCache[tickBatch.BatchBarCache.Count - barBackC].Time;
				utcTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, 00);
				TimeAndSalesTick bar;

				for (int i = 0; i < tickBatch.BatchBarCache.Count; i++)
                {
					if (utcTime.Subtract(tickBatch.BatchBarCache[i].Time).TotalMilliseconds <= 0)
                    {
						bar = (TimeAndSalesTick) tickBatch.BatchBarCache[i];
                        string strOpen = inst.priceFactory2(bar.Price, scale);
                        getBarResp.TimeSeries.Add (string.Format("{0},{1},{2}", bar.Time.ToString("yyyy-MM-dd HH:mm:ss", _enUS), strOpen, bar.Size));
                    }
                 }

                lastReplyBar = utcTime.AddMinutes(-1);
                DateTimeOffset originalDateTimeOffset = new DateTimeOffset(lastReplyBar, new TimeSpan(0));
                getBarResp.NextTime = originalDateTimeOffset.UtcDateTime;
			}
			else
			{
				lastReplyBar = rqst.StartTime.AddDays(-1);
				getBarResp.NextTime = DateTime.MinValue;
			}


            if (checkOverTimeInSymbol(_dicOfTempcounter[req.RequestID], null, tickBatch.BatchBarCache, INumTypeOfTimeSeries.BarWidth.Tick))
            {
				getBarResp.Flag = ServerBarResponseMessageFlags.AboveMaxSymbolsMessage;
				respCount = req.BarBack + 1;
				tickBatch._count = req.BarBack + 1;
			}

			// Follow-ups go through NextRqstTick marked ZeroMinuteBarWidth, so their replies route
			// back to this method.
			if (tickBatch._count < req.BarBack)
				NextRqstTick (lastReplyBar, DateTime.MinValue, req, respCount, tickBatch, inst, BarWidthVal.ZeroMinuteBarWidth, 0, null);
       } 
	}
}
