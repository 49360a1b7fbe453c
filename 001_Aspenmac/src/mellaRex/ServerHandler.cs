/*
 * Supplies the historical-bar helpers of a partial server handler. They issue tick requests to the
 * server, decide when repeated empty answers should stop re-requests, pick the earlier trading day
 * to re-request from, and slice time into bar ranges. Bars from the server cache or from
 * TimeSeries lists are merged into wider bars or formatted as comma-separated lines with scaled
 * prices. NextRqstTick registers each batch in the class field getTicksRqsts before sending and
 * bumps the request's counter in _dicOfTempcounter, so a reply can be matched to its batch.
 * Empty-answer counts live on the TempCounter passed in, and the caps come from DefaultConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelreVel;
using SelreVel.Core.API.TSC;
using System.Net.Sockets;
using SelreVel.Core.BaseCache;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.BaseCache.BarCacheHandler;
using System.Xml.Serialization;
using System.ServiceModel;
using System.IO;
using SQLiteEntity;
using System.Linq.Expressions;
using SelreVel.Core.API.Price;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Collections;
using System.Net.Mail;
using System.Net.Mime;
using IMellaRex;
using IIQInvestService;


namespace mellaRex
{
	/// <summary>
	/// Server handler.
	/// </summary>
	public partial class ServerHandler
	{

		public delegate void OnMessageResponse (ServerHandler e, BaseAspenMessage msg);
		public delegate void OnMessageResponseNative (string jsonString, BaseAspenMessage msg);
		public delegate void OnLog (AbstractLog.Type type, string strMessage);
		public delegate void OnGetLogForWebAdmin (ref string log);
		public delegate void OnConnectionDownEventHandler (ServerHandler e, BaseAspenMessage msg);
		public delegate void OnIpConnectedServer (string ipServer);
		public delegate void OnMessageChangeStateisRetry(string Title,string message);
		public delegate void OnOpenLogConsole();
		public delegate void OnMessageResponseForLogConsole(string typeMsg, string msg);
		public delegate void OnMessageResponseForBlackboxExtraConsole(string typeMsg, string msg);
		public delegate void OnStatusResponseForLogConsole(string type, int length, int packet);
		public delegate void OnSendMailConnectServiceBackendError(string service, string msg, string ip);
		public delegate void OnSetMailFlagServiceBackend(string service, bool flag, string ip);
		public delegate void OnSendMailConncetJaccError(string serverIP);

		/// <summary>
		/// Static, so one queue is shared by every ServerHandler in the process; Queue&lt;T&gt;
		/// itself does no locking.
		/// </summary>
		public static Queue<string> _qOfNotification = new Queue<string>();	

		static string _strStartHighlight		= " ";
		static string _strStopHilight			= " ";
		#region
		

		/// <summary>
		/// Wraps a tick request for the instrument over startTime..endTime in a batch carrying the
		/// bar request, running tick count and build state, and stores it in getTicksRqsts before
		/// sending. The batch reaches later code through getTicksRqsts, not through the tickBatch
		/// parameter, which is passed by value. An entry for req.RequestID must already exist in
		/// _dicOfTempcounter.
		/// </summary>
		private void NextRqstTick(DateTime startTime, DateTime endTime, GetBarsRequest req, int temptickINRequest, 
			GetTickRespBatch tickBatch, Instrument inst, BarWidthVal barWidthVal, int GetNotHaveDataTime=0, BarBuildState barState= null)
		{
			var wServerRqst = new GetTicksRqst(inst.InstData.ServerInum, startTime, endTime,
				2048u, (byte)14,
				32768u,
				inst.Id, req.RequestID);

			// The final flag is false only when GetNotHaveDataTime is 1; the default 0, or any
			// other value, gives true.
			tickBatch = new GetTickRespBatch(wServerRqst, barWidthVal, 2147483647u, GetNotHaveDataTime == 1 ? false : true);
			tickBatch._barRequestParams = req;
			tickBatch._count = temptickINRequest;
			tickBatch._barBuildState = barState;
			tickBatch.GetNotHaveDataTimes = GetNotHaveDataTime;
			getTicksRqsts.Add(wServerRqst, tickBatch);
			SendDataToServer(wServerRqst);
			_dicOfTempcounter[req.RequestID].rqstCounter = 
			_dicOfTempcounter[req.RequestID].rqstCounter +1;
		}

		private void BuildMonthly(GetBarsRespBatch barBatch)
		{
			var ts = GenTimeRange(barBatch.BatchBarCache.OldestBar.Time, barBatch.BatchBarCache.NewestBar.Time, INumTypeOfTimeSeries.BarWidth.Monthly);
			if (barBatch.BatchBarCache.Count != 0 && barBatch.BatchBarCache[0].Time != ts[0].StartTime)
			{
				ts.RemoveAt(0);
			}
		}	

		/// <summary>
		/// Counts empty answers on tempcounter.counterFor5year and reports whether the cap for the
		/// bar width has been reached. The count grows when no result list came back and the cache
		/// is empty, or when no cache came back and the result list is empty.
		/// </summary>
		private bool checkOverTimeInSymbol(TempCounter tempcounter, List<TimeSeries> lstOfResult, 
			BarCache cache, INumTypeOfTimeSeries.BarWidth bw)
		{
			if (lstOfResult == null)
			{
				if (cache.Count == 0)
				{
					tempcounter.counterFor5year = tempcounter.counterFor5year + 1;			
				}
				LogDebug("NOT DATA Request = {0}, ClientId = {1}", tempcounter.counterFor5year, ClientSession.ClientID);
			}
			else if (cache == null && lstOfResult.Count == 0)
			{
				
				tempcounter.counterFor5year = tempcounter.counterFor5year + 1;
			}

			// Caps: one-minute 180, daily 10, intraday 60, yearly 70; any other width never stops
			// here. Example: a daily request at 9 that gets another empty cache reaches 10 and
			// returns true.
			if(bw == INumTypeOfTimeSeries.BarWidth.OneMinute)
			{
				if (tempcounter.counterFor5year >= DefaultConfig.MAX_DAY_OF_REQUEST)
				{
					return true;
				}
			}
			else if (bw == INumTypeOfTimeSeries.BarWidth.Daily)
			{
				if (tempcounter.counterFor5year >= DefaultConfig.MAX_GAP_REQUEST)
					{
					return true;
				}
			}
			else if (bw == INumTypeOfTimeSeries.BarWidth.IntraDay)
			{
				if (tempcounter.counterFor5year >= DefaultConfig.MAX_INTRADAY_OF_REQUEST)
				{
					return true;
				}
			}
			else if (bw == INumTypeOfTimeSeries.BarWidth.Year)
			{
				if (tempcounter.counterFor5year >= DefaultConfig.MAX_YEAR_OF_REQUEST)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Picks the day to re-request from, one day before the data already seen, then moves a
		/// weekend result back to Friday.
		/// </summary>
		private DateTime setTimeForRErequestBar(GetTickRespBatch tickBatch, GetBarsRespBatch barBatch,
			BarCache cacheData, List<TimeRange>ts,DateTime date)
		{
			DateTime date1;
			if (barBatch != null)
			{
				// Multi-day widths such as 2880 take the day before date. The yearly 525600 (365
				// days) and the codes 1441–1444, which are not multiples of 1440, fall to the else
				// branch.
				if (barBatch.barWidth % DefaultConfig.SERVER_DAILY_BAR == 0
					&& barBatch.barWidth > 1440 && barBatch.barWidth / DefaultConfig.SERVER_DAILY_BAR != 365)
				{
					date1 = date.Date.AddDays(-1);
				}
				else
				{
					if (barBatch.BatchBarCache.Count == 0)
					{
						date1 = barBatch.StartTime.AddDays(-1).Date;
					}
					else
					{
						date1 = date.AddDays(-1).Date;
					}					
				}				
			}
			else
			{
				if (tickBatch.BatchBarCache.Count == 0)
				{
					date1 = tickBatch.FirstTime.AddDays(-1).Date;
				}
				else
				{
					date1 = cacheData[0].Time.AddDays(-1).Date;
				}
			}
			// Example: a Sunday becomes the Friday two days earlier, and a Saturday becomes the
			// Friday one day earlier.
			if (date1.Date.DayOfWeek == DayOfWeek.Sunday)
			{
				date1 = date1.AddDays(-2).Date;
			}
			else if (date1.Date.DayOfWeek == DayOfWeek.Saturday)
			{
				date1 = date1.AddDays(-1).Date;
			}
			return date1;
		}

		/// <summary>
		/// Calculates the date time.
		/// </summary>
		/// <returns>The date time.</returns>
		/// <param name="barwidth">Barwidth.</param>
		public List<TimeRange> calDateTime(int barwidth, List<Dt> lstOfStarEndTime)
		{
			List<DateTime> lstOfDate = new List<DateTime>();			
			DateTime open = lstOfStarEndTime[0].open.AddHours(-10);
			DateTimeOffset date2=new DateTimeOffset(open.Year,open.Month,open.Day,00,00,00,new TimeSpan(-10,0,0));
			DateTimeOffset dto;
			List<TimeRange> tmRange=new List<TimeRange>();
			TimeRange tm;
			int count = 0;
			// count advances only once a session is finished; the continue keeps stepping toward
			// the current session's open without moving on.
			while (count < lstOfStarEndTime.Count)
			{			
				dto = incrementData(date2, barwidth);
				if (dto.UtcDateTime <= lstOfStarEndTime[count].open)
				{
					date2 = dto;
					continue;
				}
				else
				{
					if (!lstOfDate.Contains(date2.UtcDateTime))
					{
						tm = new TimeRange();
						tm.StartTime = date2.UtcDateTime;
						tm.EndTime = dto.UtcDateTime.AddTicks(-1);
						tmRange.Add(tm);
						lstOfDate.Add(date2.UtcDateTime);
					}
				}
				dto = incrementData(date2, barwidth);
				// Each pass emits one range ending one second before start plus barwidth, then
				// advances one step. The test runs before the step, so the last range may start at
				// or after close.
				while (date2.UtcDateTime < lstOfStarEndTime[count].close)
				{
					date2 = dto;
					if (!lstOfDate.Contains(date2.UtcDateTime))
					{
						tm = new TimeRange();
						tm.StartTime = date2.UtcDateTime;
						tm.EndTime = dto.UtcDateTime.AddMinutes(barwidth).AddSeconds(-1);
						tmRange.Add(tm);																			
						lstOfDate.Add(date2.UtcDateTime);
					}
					dto = incrementData(date2, barwidth);
					date2 = dto;
				}
				count++;				
			}
			return tmRange;
		}

		/// <summary>
		/// Incrementing the date time offset.
		/// </summary>
		/// <returns>The date time offset.</returns>
		/// <param name="oldDate">Old date.</param>
		/// <param name="BarWidth">Bar width.</param>

		public DateTimeOffset incrementData(DateTimeOffset oldDate, int BarWidth)
		{
			DateTimeOffset newDate = oldDate.AddMinutes(BarWidth);
			if (newDate.Date != oldDate.Date)
			{
				return new DateTimeOffset(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0, newDate.Offset);
			}
			return newDate;
		}

		/// <summary>
		/// Merges one-minute bars, taken in ascending time order, into one bar per entry of
		/// lstofDateTime. Each window runs from its entry to one minute before the next entry; the
		/// last entry's window is that instant alone. The whole xMinute list is rescanned for every
		/// window.
		/// </summary>
		private BarCache BuildXXMinuteBarsFromOneMinute(Instrument instrument, BarCache xMinute, List<DateTime> lstofDateTime)
		{
			BarCache _barCache = new BarCache(BarWidthVal.XMinuteBarWidth);
			PlainBar pb;
			PlainBar pbClone;
			DateTime startTimeOfBar, endTimeOfBar;
			for (int i = 0; i < lstofDateTime.Count; i++)
			{
				 startTimeOfBar = lstofDateTime[i];
				if (i+1>=lstofDateTime.Count)
				{
					endTimeOfBar = lstofDateTime[i];
				}
				else
				{
					endTimeOfBar = lstofDateTime[i + 1].AddMinutes(-1);
				}
				pbClone = new PlainBar(AspenDate.TruncateToMinute(lstofDateTime[i]));	
				for (int j = 0; j < xMinute.Count; j++ )
				{
					pb =(PlainBar) xMinute[j];
					// Raising the cursor to each later bar time makes every bar at or after the
					// window start match, while earlier bars are skipped.
					if (startTimeOfBar < xMinute[j].Time)
					{
						startTimeOfBar = xMinute[j].Time;
					}
					if(xMinute[j].Time==startTimeOfBar)
					{
					// The first matched bar seeds open and low while Open still holds
					// int.MinValue. After that, high and low widen, close and open interest take
					// the latest bar, and only positive volumes are added.
					if (pbClone.Open == int.MinValue)
					{
						pbClone.Open = pb.Open;
						pbClone.Low = pb.Low;
						pbClone.TicksOrVol = 0;
					}
					
					if (pb.High > pbClone.High)
					{
						pbClone.High = pb.High;
					}
					if (pb.Low < pbClone.Low)
					{
						pbClone.Low = pb.Low;
					}
					pbClone.Close = pb.Close;
					if (pb.TicksOrVol > 0)
					{
						pbClone.TicksOrVol += pb.TicksOrVol;
					}
					pbClone.OpenInterest = pb.OpenInterest;
					}
				// The end check comes after merging, so the first bar at or past the window end is
				// included; for example, window 09:30–09:44 takes bars 09:30 through 09:44. An
				// empty xMinute adds nothing.
				if (startTimeOfBar == endTimeOfBar||startTimeOfBar>endTimeOfBar)
					{
						_barCache.AddBar(pbClone);
					break;
				}
				if (j==xMinute.Count-1)
				{
					_barCache.AddBar(pbClone);
					break;
				}
				}
			}

			return _barCache;
		}

		/// <summary>
		/// Cuts startTime..endTime into calendar ranges of the given width. Any other width ends
		/// the loop and returns what has been built so far, which is empty on the first pass.
		/// </summary>
		private List<TimeRange> GenTimeRange(DateTime startTime, DateTime endTime, INumTypeOfTimeSeries.BarWidth bw)
		{
			TimeRange tm;
			List<TimeRange> lst = new List<TimeRange>();
			while (startTime < endTime)
			{
				tm = new TimeRange();
				switch (bw)
				{
					case INumTypeOfTimeSeries.BarWidth.OneMinute:
						tm.StartTime = startTime.Date.Add(new TimeSpan(startTime.Hour, startTime.Minute, 0));
						tm.EndTime = startTime.Date.Add(new TimeSpan(startTime.Hour, startTime.Minute, 59));
						startTime = startTime.AddMinutes(1);
						break;
					case INumTypeOfTimeSeries.BarWidth.Weekly:
						// Weekly ranges start on Monday: Wednesday (3) moves back 2 days, but
						// Sunday (0) moves forward 1 day to the following Monday.
						tm.StartTime = startTime.Date.AddDays((int)startTime.DayOfWeek * -1 + 1);
						tm.EndTime = startTime.Date.AddDays((int)startTime.DayOfWeek * -1 + 7).Add(new TimeSpan(23, 59, 59));
						startTime = startTime.AddDays(7);
						break;
					case INumTypeOfTimeSeries.BarWidth.Monthly:
						// Month, quarter and year ranges end on the last day at midnight, with no
						// time of day.
						tm.StartTime = new DateTime(startTime.Year, startTime.Month, 1);
						tm.EndTime = new DateTime(startTime.Year, startTime.Month, DateTime.DaysInMonth(startTime.Year, startTime.Month));
						startTime = tm.EndTime.AddDays(1);
						break;
					case INumTypeOfTimeSeries.BarWidth.Quarter:
						tm.StartTime = new DateTime(startTime.Year, GetStartMonthOfQuarter(startTime), 1);
						tm.EndTime = new DateTime(startTime.Year, GetStartMonthOfQuarter(startTime) + 2, DateTime.DaysInMonth(startTime.Year, GetStartMonthOfQuarter(startTime) + 2));
						startTime = startTime.AddMonths(3);
						break;
					case INumTypeOfTimeSeries.BarWidth.Year:
						tm.StartTime = new DateTime(startTime.Year, 1, 1);
						tm.EndTime = new DateTime(startTime.Year, 12, DateTime.DaysInMonth(startTime.Year, 12));
						startTime = startTime.AddYears(1);
						break;
					default:						
						return lst;
				}
				lst.Add(tm);
			}
			if (lst.Count == 0)
			{
				return lst;
			}
			else if (lst[lst.Count - 1].EndTime < endTime)
			{
				tm = new TimeRange();
				switch (bw)
				{
					case INumTypeOfTimeSeries.BarWidth.OneMinute:
						tm.StartTime = startTime.Date.Add(new TimeSpan(startTime.Hour, startTime.Minute, 0));
						tm.EndTime = startTime.Date.Add(new TimeSpan(startTime.Hour, startTime.Minute, 59));
						startTime = startTime.AddMinutes(1);
						break;
					case INumTypeOfTimeSeries.BarWidth.Weekly:
						tm.StartTime = startTime.Date.AddDays((int)startTime.DayOfWeek * -1 + 1);
						tm.EndTime = startTime.Date.AddDays((int)startTime.DayOfWeek * -1 + 7).Add(new TimeSpan(23, 59, 59));
						startTime = startTime.AddDays(7);
						break;
					case INumTypeOfTimeSeries.BarWidth.Monthly:
						tm.StartTime = new DateTime(startTime.Year, startTime.Month, 1);
						tm.EndTime = new DateTime(startTime.Year, startTime.Month, DateTime.DaysInMonth(startTime.Year, startTime.Month));
						startTime = tm.EndTime.AddDays(1);
						break;
					case INumTypeOfTimeSeries.BarWidth.Quarter:
						tm.StartTime = new DateTime(startTime.Year, GetStartMonthOfQuarter(startTime), 1);
						tm.EndTime = new DateTime(startTime.Year, GetStartMonthOfQuarter(startTime) + 2, DateTime.DaysInMonth(startTime.Year, GetStartMonthOfQuarter(startTime) + 2));
						startTime = startTime.AddMonths(3);
						break;
					case INumTypeOfTimeSeries.BarWidth.Year:
						tm.StartTime = new DateTime(startTime.Year, 1, 1);
						tm.EndTime = new DateTime(startTime.Year, 12, DateTime.DaysInMonth(startTime.Year, 12));
						startTime = startTime.AddYears(1);
						break;
					default:						
						return lst;
				}
				lst.Add(tm);
			}
			return lst;
		}

		/// <summary>
		/// Example: May returns 4, and December returns 10.
		/// </summary>
		private int GetStartMonthOfQuarter(DateTime dateTime)
		{
			if (dateTime.Month <= 3)
				return 1;
			else if (dateTime.Month <= 6)
				return 4;
			else if (dateTime.Month <= 9)
				return 7;
			else
				return 10;
		}

		/// <summary>
		/// Copies bars into TimeSeries; open interest and volume are copied only when positive,
		/// otherwise they keep the TimeSeries defaults.
		/// </summary>
		private List<TimeSeries> gentTimeSeries(BarCache cache)
		{
			List<TimeSeries> lstOfResult = new List<TimeSeries>();			
			TimeSeries ts;
			for (int i = 0; i < cache.Count; i++)
			{
				PlainBar p = (PlainBar)cache[i];
				ts = new TimeSeries();
				ts.dt = p.Time;
				ts.Open = p.Open;
				ts.Close = p.Close;
				ts.High = p.High;
				ts.Low = p.Low;
				if (p.OpenInterest > 0)
				{
					ts.OpenInterest = p.OpenInterest;
				}
				if (p.TicksOrVol > 0)
				{
					ts.TicksOrVol = p.TicksOrVol;
				}
				lstOfResult.Add(ts);
			}
			return lstOfResult;
		}
		
		/// <summary>
		/// Maps response counters to a status code. When flag is 8, responseToClient decides
		/// between 12 and 8. Otherwise the first response gives 1 if fewer than barback bars were
		/// gathered and 5 if enough were, and later responses give 2 or 4 the same way. With flag 9
		/// the first response is respCounter 2 and unmatched cases give 1; elsewhere unmatched
		/// cases give int.MinValue. Example: flag 0, respCounter 1 and 50 bars against barback 100
		/// gives 1.
		/// </summary>
		private int chkFirstAndLastResp(int tempcountAllData, int barback, TempCounter rs, int flag)
		{
			int whatStatusboxType = int.MinValue;
			if (flag == 9)
			{
				if (flag == 8 && rs.responseToClient > 1)
				{
					return whatStatusboxType = 12;
				}
				else if (flag == 8 && rs.responseToClient == 1)
				{
					return whatStatusboxType = 8;
				}
				else if (rs.respCounter == 2
					&& tempcountAllData < barback)
				{
					return whatStatusboxType = 1;
				}
				else if (rs.respCounter == 2
					&& tempcountAllData >= barback)
				{
					return whatStatusboxType = 5;
				}
				else if (rs.respCounter > 1
					&& tempcountAllData < barback)
				{
					return whatStatusboxType = 2;
				}
				else if (rs.respCounter > 1
					&& tempcountAllData >= barback)
				{
					return whatStatusboxType = 4;
				}
				return 1;
			}
			else
			{ 
				if (flag == 8 && rs.responseToClient > 1)
				{
					return whatStatusboxType = 12;
				}
				else if (flag == 8 && rs.responseToClient == 1)
				{
					return whatStatusboxType = 8;
				}
				else if (rs.respCounter == 1
					&& tempcountAllData < barback)
				{
					return whatStatusboxType = 1;
				}
				else if (rs.respCounter == 1
					&& tempcountAllData >= barback)
				{
					return whatStatusboxType = 5;
				}
				else if (rs.respCounter > 1
					&& tempcountAllData < barback)
				{
					return whatStatusboxType = 2;
				}
				else if (rs.respCounter > 1
					&& tempcountAllData >= barback)
				{
					return whatStatusboxType = 4;
				}
				return whatStatusboxType;
			}
		}

		/// <summary>
		/// Turns a volume or open-interest value into text. Int64.MinValue, zero, or a value whose
		/// low 32 bits equal 2147483650 becomes a newline instead of digits.
		/// </summary>
		private string CheckNoNumAndintMinvalue(long t)
		{
			string s = "";
			if (t == Int64.MinValue || (uint)t == 2147483650u || t == 0)
			{
				s = "\n";
			}
			else
			{
				s = t.ToString();
			}
			return s;
		}

		/// <summary>
		/// Formats the last tempForGetresp bars as time,open,high,low,close,volume,openInterest
		/// lines, with prices scaled for the instrument. It prefers barCache over lstOfResult and
		/// returns an empty list when both are null. tempForGetresp must not exceed the source's
		/// count; for example, 3 of 10 bars reads indexes 7, 8 and 9. Bars with any NoNum price are
		/// left out, so fewer lines than requested can come back.
		/// </summary>
		private List<string> setGetBarRespTimeSeries(int tempForGetresp, BarCache barCache, List<TimeSeries> lstOfResult,Instrument inst)
		{            
			AspenScale scale = AspenScale.scaleFactory(inst.InstData.Scale);
			List<string> lstResult = new List<string>();
			TimeSeries timeSeries;
			PlainBar pb; string open = "", high = "", low = "", close = "", ticksOrVol = "",openint="";
			if (barCache != null)
			{
				for (int i = barCache.Count - tempForGetresp; i < barCache.Count; i++)
				{					
					pb = (PlainBar)barCache[i];                    
                    if (pb.Open != Instrument.NoNum && pb.Close != Instrument.NoNum
                        && pb.High != Instrument.NoNum && pb.Low != Instrument.NoNum)
					{
						open = inst.priceFactory2(pb.Open, scale);
						high = inst.priceFactory2(pb.High, scale);
						low = inst.priceFactory2(pb.Low, scale);
						close = inst.priceFactory2(pb.Close, scale);
						ticksOrVol = CheckNoNumAndintMinvalue(pb.TicksOrVol);
						openint = CheckNoNumAndintMinvalue(pb.OpenInterest);

						// Times use a fixed pattern and _enUS, so the text does not depend on the
						// machine's culture.
						lstResult.Add(string.Format("{0},{1},{2},{3},{4},{5},{6}", pb.Time.ToString("yyyy-MM-dd HH:mm:ss", _enUS), open, high, low, close, ticksOrVol, openint));
					}
				}
			}
			else if (lstOfResult != null)
			{
				for (int i = lstOfResult.Count - tempForGetresp; i < lstOfResult.Count; i++)
				{
					timeSeries = lstOfResult[i];
                    if (timeSeries.Open != Instrument.NoNum && timeSeries.Close != Instrument.NoNum
                        && timeSeries.High != Instrument.NoNum && timeSeries.Low != Instrument.NoNum)
					{
						open = inst.priceFactory2(timeSeries.Open, scale);
						high = inst.priceFactory2(timeSeries.High, scale);
						low = inst.priceFactory2(timeSeries.Low, scale);
						close = inst.priceFactory2(timeSeries.Close, scale);
						ticksOrVol = CheckNoNumAndintMinvalue(timeSeries.TicksOrVol);
						openint = CheckNoNumAndintMinvalue(timeSeries.OpenInterest);

                        lstResult.Add(string.Format("{0},{1},{2},{3},{4},{5},{6}", timeSeries.dt.ToString("yyyy-MM-dd HH:mm:ss", _enUS), open, high, low, close, ticksOrVol, openint));
					}
				}
			}
			else
			{
				return lstResult;
			}
			return lstResult;
		}

		/// <summary>
		/// Appends a header line and a bytes,time line to DataByte.txt in the working directory.
		/// Failures are written to the console, and the writer is closed in finally.
		/// </summary>
		private void writeData(int bytedata, string time)
		{
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(@"DataByte.txt", true);
				sw.WriteLine("[byte][time]");
				sw.WriteLine("{0},{1}", bytedata, time);
			}
			catch (Exception Ex)
			{
				Console.WriteLine(Ex);
			}
			finally
			{
				if (sw != null)
				sw.Close();
			}
		}
		#endregion
	}
}
