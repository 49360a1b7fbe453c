/*
 * Handles replies and unsolicited notices from the upstream server for one client session. It
 * turns them into JSON messages that SendDataJsonToNative pushes to the native client, and it
 * builds outgoing requests sent through SendDataToServer. Server time, time-zone text and exchange
 * info keep per-kind retry counters: a failure raises the counter and may retry, and a success
 * resets it to zero. Multi-part replies are gathered in maps keyed by the request object
 * (requestMap, qMacroSet, _TableBBMultipleSeqRequest) until the final part arrives. Quote field
 * changes are queued in _quoteNotifyTable, and _signalSendMsgToClient is set so that a separate
 * sender can flush them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Threading;
using SelreVel.Core;
using SelreVel.Core.Util;
using SelreVel.SQLiteEntity;
using SelreVel.Core.API;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Exchange;
using SelreVel.Core.API.ThaiNews;
using IIQInvestService;

namespace mellaRex
{
	public partial class ServerHandler
    {
		/// <summary>
		/// Answers an XTicker request. On failure the client gets ErrorCode -1 with only the
		/// RequestID. On success it gets the request's Flags and RequestID plus the XTickerID
		/// assigned by the server.
		/// </summary>
		internal void HandleXTickerResponse(GetXTickerResp resp)
		{
			try
			{
				// If Rqst is not a GetXTickerRqst, the cast throws and the catch below only logs
				// it, so the client receives nothing.
				GetXTickerRqst request = (GetXTickerRqst)resp.Rqst;
				XTickerResponse response = new XTickerResponse();
				if (resp.wasSuccessful() == false)
				{
					this.LogDebug("HandleXTickerResponse Unsuccess for Client {0}", m_strLoginName);
					response.ErrorCode = -1;
					response.RequestID = request.RequestID;
					this.SendDataJsonToNative(ClientSession, response);
					return;
				}
				response.ErrorCode = 0;
                response.Flags = request.Flags;
                response.XTickerID = resp.XTickerID;
                response.RequestID = request.RequestID;
                // Subscribers to _eOnMessageResp see the response before it is sent to the native
                // client.
                if (_eOnMessageResp != null)
                    _eOnMessageResp(this, response);
                this.SendDataJsonToNative(ClientSession, response);
                Console.WriteLine("XTickerID = " + resp.XTickerID.ToString() + " Flag = " + request.Flags.ToString());
				this.LogDebug("HandleXTickerResponse Success Flags = {0} XTickerID = {1} for Client {2}", request.Flags, resp.XTickerID, m_strLoginName);
			}
			catch (Exception ex)
			{
				this.LogError("HandleXTickerResponse Error {0} for client [{1}]", ex.ToString(), m_strLoginName);
			}
		}

		/// <summary>
		/// On failure, serverExchangeInfoRetryCount is raised before the comparison, so failures 1
		/// to 3 call sendGetExchangeInfo and the fourth does not. Both cases return true. On
		/// success the result is whatever parsing into the shared ExchangeCollection singleton
		/// returns.
		/// </summary>
		private bool handleGetExchangeInfoResponse(GetExchangeInfoResp resp)
		{
			if (!resp.wasSuccessful())
			{
				if (++serverExchangeInfoRetryCount <= 3)//Error only can try 3 time
					sendGetExchangeInfo();
				return true;
			}
			// Resetting the counter here gives a later run of failures a fresh allowance of three.
			serverExchangeInfoRetryCount = 0;
			if (SelreVel.Core.API.Exchange.ExchangeCollection.Instance.Parse(resp))
            {
                Console.WriteLine("Parse exchange info");
                return true;
            }
            return false;
		}

		private void sendGetExchangeInfo()
		{
		}

		/// <summary>
		/// Counts consecutive failures and calls sendGetServerTime for the first three. On the
		/// fourth failure it logs the error and stops, and the client is never told. A success
		/// resets the counter and sends the server time to the client as UTC.
		/// </summary>
		private void handleGetServerTimeResponse(GetServerTimeResp resp)
		{
			if (!resp.wasSuccessful())
			{
				if (++serverTimeRetryCount > 3)
				{
					LogError("Client[{0}] Faile To GetServerTime", m_strLoginName);
					return;
				}
				sendGetServerTime();
				return;
			}
			serverTimeRetryCount = 0;
			GetServerTimeResponse response = new GetServerTimeResponse();
			// new DateTimeOffset(DateTime) takes its offset from resp.Time.Kind, with Local or
			// Unspecified read as local time. For example, 10:00 Local at UTC+7 becomes ServerTime
			// 03:00 UTC.
			DateTimeOffset dt = new DateTimeOffset(resp.Time);
			response.ServerTime = dt.UtcDateTime;
			this.SendDataJsonToNative(ClientSession, response);
		}

		/// <summary>
		/// Time-zone text arrives in numbered pieces, and each successful piece is appended by
		/// Seqnum to the shared TimeZoneInfoCollection. A non-last piece returns false, meaning
		/// more pieces are expected. The last piece completes the collection and resets the retry
		/// counter. A failure retries up to three times and returns true.
		/// </summary>
		private bool handleServerTimeZoneTextResponse(GetServerTimeZoneTextResp resp)
		{
			if (!resp.wasSuccessful())
			{
				if (++serverTimeZoneTextRetryCount > 3)
				{
					LogError("Client[{0}] Faile To GetServerTimeZone", m_strLoginName);
					return true;
				}
				sendGetServerTimeZone();
				return true;
			}
			// If the collection rejects a piece, the exchange ends with true, without completing
			// the collection or resetting the counter.
			if (!SelreVel.Core.TimeServices.TimeZoneInfoCollection.Instance.AppendTimeZoneTextInfo(resp.Seqnum, resp.Text))
				return true;
			if (!resp.IsLast)
				return false;
			if (resp.wasSuccessful())
			{
				SelreVel.Core.TimeServices.TimeZoneInfoCollection.Instance.CompleteTimeZoneTextInfo();
				serverTimeZoneTextRetryCount = 0;
			}
			return true;
		}

		/// <summary>
		/// Called from the retry path above. It builds a new request on each call.
		/// </summary>
		private void sendGetServerTimeZone()
		{
			GetServerTimeZoneTextRqst rqst = new GetServerTimeZoneTextRqst(3);
			this.SendDataToServer(rqst);
		}

		/// <summary>
		/// The client ID is stamped on the shared quote table before each add, so queued fields are
		/// tagged with this session. Setting the signal wakes whatever flushes the table to the
		/// client.
		/// </summary>
		public void AddFieldToQuoteTable(string symbol, string id, string value)
		{
			_quoteNotifyTable._ClientID = this.ClientSession.ClientID;
			_quoteNotifyTable.Add(symbol, id, value);
			_signalSendMsgToClient.Set();
		}

		private void sendGetServerTime()
		{
			GetServerTimeRqst rqst = new GetServerTimeRqst(6);
			this.SendDataToServer(rqst);
		}

		/// <summary>
		/// Turns one batch of instrument field changes into quote-table entries. Every entry uses
		/// the symbol of the first element. If that element is null or its symbol is stale, the
		/// whole batch is dropped. Each field's InvariantName is mapped through
		/// InstField.FieldIDDic to a numeric ID written with three digits, so ID 7 is queued as
		/// "007".
		/// </summary>
		private void baseInst__eOnNotifyFieldChange(SelreVel.Core.API.Instruments.InstFieldUpdate[] fieldUpdate)
		{
			BitArray bitArray = new BitArray(8);
			BitArray isOKArry = new BitArray(8);
			NotifyQuoteSymbol response = new NotifyQuoteSymbol();

			if (fieldUpdate[0] != null)
			{
				response.Symbol = fieldUpdate[0].Symbol;
				// FindSymbol's result is used directly, so this check depends on the symbol being
				// present in instCollection.
				if (instCollection.FindSymbol(response.Symbol).IsStale)
				{
					return;
				}
			}
            else
            {
                return;
            }

			for (int i = 0; i < fieldUpdate.Length; i++)
			{
				string value = "";
				isOKArry.SetAll(false);
				bitArray.SetAll(false);
				int nKey = 0;
				if (fieldUpdate[i] != null)
				{
					// A name missing from the dictionary keeps nKey at 0, so its value is queued
					// under "000".
					if (InstField.FieldIDDic.ContainsKey(fieldUpdate[i].InstrumentField.InvariantName))
					{
						nKey = InstField.FieldIDDic[fieldUpdate[i].InstrumentField.InvariantName];
					}

					value = fieldUpdate[i].FieldUpdate.ToString();
					// The client receives the single character U+0000 in place of the text "Gap".
					if (value == "Gap") value = "\x0000"; //null
					_quoteNotifyTable._ClientID = this.ClientSession.ClientID;
					_quoteNotifyTable.Add(response.Symbol, nKey.ToString("000"), value);
					_signalSendMsgToClient.Set();
				}
			}
		}

		/// <summary>
		/// Reassembles client-data replies into the response field; nothing is sent from here.
		/// Parts that carry data are collected under their request in arrival order. On the final
		/// part their Data arrays are joined, so parts of 3 and 2 bytes give a 5-byte result with
		/// the first part at indexes 0 to 2. Non-final parts leave response unchanged.
		/// </summary>
		private void OnCDResponse(ClientDataResp resp)
		{
			BaseClientDataRqst request = null;
			try
			{
				request = (BaseClientDataRqst)resp.Rqst;
				if (resp.wasSuccessful() == false)
				{
					// Dropping the collected parts keeps a failed request from leaving its buffers
					// in requestMap.
					requestMap.Remove(request);
					response = new SelreVel.IO.ClientDataResponse(false);
					return;
				}

				if (request.getClientDataMsgType().HasResponseData())
				{
					// The first part for a request creates its list, and later parts append to it.
					if (!requestMap.ContainsKey(request))
						requestMap.Add(request, new List<ClientDataResp>());
					requestMap[request].Add(resp);
				}

				if (resp.isFinal())
				{
					byte[] result = null;
					if (request.getClientDataMsgType().HasResponseData())
					{
						int length = 0;
						// The first pass sums the lengths so the array is sized exactly; the
						// second pass copies the bytes in order.
						foreach (ClientDataResp data in requestMap[request])
							length += data.Data.Length;
						result = new byte[length];
						int i = 0;
						foreach (ClientDataResp data in requestMap[request])
						{
							byte[] byteData = data.Data;
							for (int j = 0; j < byteData.Length; j++)
								result[i++] = byteData[j];
						}
						// The entry is removed once assembled, so requestMap holds only requests
						// still in progress.
						requestMap.Remove(request);
					}

					// For message types with file info, the response carries the final part's file
					// metadata and the assembled bytes are not used.
					if (request.getClientDataMsgType().HasFileInfo())
					{
						response = new SelreVel.IO.ClientDataResponse(resp.fileExists(), resp.isDirectory(), resp.modDateLow(), resp.modDateHigh(), resp.fileSize());
					}
					else
					{
						response = new SelreVel.IO.ClientDataResponse(result);
					}
				}
			}
			catch (Exception)
			{
				// Any exception, including a failed cast of Rqst, leaves a failed
				// ClientDataResponse.
				response = new SelreVel.IO.ClientDataResponse(false);
			}
		}
        
		/// <summary>
		/// Decodes a news reply with TQNewsMessageBase.factory, passing IsSupportSymbolInHeadline,
		/// and acts on its type. An open-service reply stores the session details and reports the
		/// download URL. A headline reply sends the headline list, and a story reply sends the
		/// story text. Headline replies return thaiNewsResp.SignalBit; every other path returns
		/// true.
		/// </summary>
		internal bool HandleThaiNewsResponse(BaseServerSynchResp resp)
		{
			ThaiNewsRqst request = resp.Rqst as ThaiNewsRqst;
			ThaiNewsHandler newsHandler = request.ThaiNewsHandler;
			if (!resp.wasSuccessful())
			{
				if (request != null && newsHandler != null)
				{
					// After a failed open-service request, -1 marks the handler as having no news
					// client ID.
					if (request.TQMsg.getMessageType() == TQMessageType.OpenServiceRequest)
						newsHandler.TQClientID = -1;
				}
				return true;
			}

			if (newsHandler != null)
			{
				ThaiNewsResp thaiNewsResp = (ThaiNewsResp)resp;
				TQNewsMessageBase message = TQNewsMessageBase.factory(thaiNewsResp.getResponseData(), IsSupportSymbolInHeadline);
				if (message.getMessageType() == TQMessageType.OpenServiceResponse)
				{
					//*** Client ID for Headline Issue
					SelreVel.Core.API.ThaiNews.TQOpenServiceResp tqOpenServResp = (SelreVel.Core.API.ThaiNews.TQOpenServiceResp)message;
					newsHandler.TQClientID = tqOpenServResp.ClientID;
					this.NewsClientID = tqOpenServResp.ClientID;
					this.DownloadURL = tqOpenServResp.DownloadURL;
					this.QueryList = tqOpenServResp.QueryList;
					this.OpenWebKeyword = tqOpenServResp.OpenWebKeyword;
					// Only the key IsSymbolInHeadlineReturn with the exact value "1" enables
					// symbol-in-headline support. Empty info, a parse failure (null), a missing
					// key or any other value all disable it. The flag decides how later news
					// replies and notices are decoded.
					if (!String.IsNullOrEmpty(tqOpenServResp.JACCAdapterInfo))
					{
						Dictionary<string, string> dicAdapterInfo = this.GetJACCAdapterInfo(tqOpenServResp.JACCAdapterInfo);
						if (dicAdapterInfo != null && dicAdapterInfo.ContainsKey("IsSymbolInHeadlineReturn"))
						{
							if (dicAdapterInfo["IsSymbolInHeadlineReturn"] == "1")
								this.IsSupportSymbolInHeadline = true;
							else
								this.IsSupportSymbolInHeadline = false;
						}
						else
						{
							this.IsSupportSymbolInHeadline = false;
						}
					}
					else
					{
						this.IsSupportSymbolInHeadline = false;
					}
                    this.newsOpenServiceState = NewsOpenServiceState.Opening;
                    OpenNewsServiceResponse response = new OpenNewsServiceResponse();
                    response.ErrorCode = 0;
                    response.DownloadURL = DownloadURL;
					// The state ends as Opened before the response reaches the client.
					this.newsOpenServiceState = NewsOpenServiceState.Opened;
					this.SendDataJsonToNative(ClientSession, response);
				}
				else if (message.getMessageType() == TQMessageType.OpenServiceNotice)
				{
                    
				}
				else if (message.getMessageType() == TQMessageType.HeadlineResponse)
				{
					LogInfo("News Headline Response for client [{0}]", m_strLoginName);
					SelreVel.Core.API.ThaiNews.TQHeadlineReturn tqHeadReturn = (SelreVel.Core.API.ThaiNews.TQHeadlineReturn)message;
					// A non-zero error code is passed to InvalidHeadlineRequest, and no
					// HeadlineResponse is sent from here.
					if (tqHeadReturn.ErrorCode != 0)
					{
						InvalidHeadlineRequest(tqHeadReturn);
						return true;
					}
					
					HeadlineResponse headlineResponse = new HeadlineResponse();
					headlineResponse.ClientSessionID = this.ClientSession.ClientID;
					headlineResponse.ErrorCode = tqHeadReturn.ErrorCode;
					headlineResponse.IsAlert = tqHeadReturn.IsAlert;
					headlineResponse.SessionID = tqHeadReturn.SessionID;
					headlineResponse.TurnAround = tqHeadReturn.QueryID;
					headlineResponse.Flag = tqHeadReturn.Flag;
					// With headlines, each one is converted, Count is set and the list is sent.
					// With none, the same response is sent with Count and News left at their
					// defaults.
					if (((SelreVel.Core.API.ThaiNews.TQHeadlineReturn)message).Headlines != null && ((SelreVel.Core.API.ThaiNews.TQHeadlineReturn)message).Headlines.Count > 0)
					{
						headlineResponse.Count = tqHeadReturn.Headlines.Count;
						headlineResponse.News = new List<IIQInvestService.HeadlineProperty>();
						for (int count = 0; count < tqHeadReturn.Headlines.Count; count++)
						{
							IIQInvestService.HeadlineProperty news = new IIQInvestService.HeadlineProperty();
							news.NewsID = this.Byte2Hex(tqHeadReturn.Headlines[count].NewsID);
							news.Headline = tqHeadReturn.Headlines[count].Headline;
							news.ProductCode = tqHeadReturn.Headlines[count].Source;
							news.Symbol = tqHeadReturn.Headlines[count].Symbol;
							news.Categories = tqHeadReturn.Headlines[count].Categories;
							news.Keywords = tqHeadReturn.Headlines[count].Keywords;

							// The zero-offset DateTimeOffset keeps the clock value that
							// GetDateFromTime_T produced. Its DateTime property gives that value
							// back with Kind Unspecified.
							news.DisplayTime = this.GetDateFromTime_T(tqHeadReturn.Headlines[count].DisplayTime);
							DateTimeOffset newDateTimeOffSet = new DateTimeOffset(news.DisplayTime, new TimeSpan(0));
							news.DisplayTime = newDateTimeOffSet.DateTime;
                            
							headlineResponse.News.Add(news);
						}
						this.SendDataJsonToNative(ClientSession, headlineResponse);
						return true;
					}
					
					this.SendDataJsonToNative(ClientSession, headlineResponse);
				}
				else if (message.getMessageType() == TQMessageType.Story)
				{
					SelreVel.Core.API.ThaiNews.TQStoryResp tqStoryResp = (SelreVel.Core.API.ThaiNews.TQStoryResp)message;
					StoryResponse response = new StoryResponse();
					response.ClientSessionID = this.ClientSession.ClientID;
					response.SessionID = tqStoryResp.SessionID;
					response.TurnAround = tqStoryResp.QueryID;
					response.ErrorCode = tqStoryResp.ErrorCode;
					response.HeadlineText = tqStoryResp.Headline;
					// Highlight positions refer to the headline as received, so markers go in
					// before the non-breaking spaces are removed, which would otherwise shift
					// those positions.
					ReplaceHiliteText(ref response.HeadlineText, tqStoryResp.HilitesHeadline);

					// Remove non-breaking spaces
					response.HeadlineText = response.HeadlineText.Replace("\u00A0", "");

					response.ProductName = tqStoryResp.Source;
					response.StoryText = tqStoryResp.Story;
					// Remove non-breaking spaces
					response.StoryText = response.StoryText.Replace("\u00A0", "");

					response.Symbol = tqStoryResp.Symbol;
					response.Categories = tqStoryResp.Categories;
					response.Keywords = tqStoryResp.Keywords;
					// The download tag is searched for before highlight markers are inserted, so
					// the control characters cannot break the tag pattern.
					FindDownloadTagInStory(response.StoryText, out response.DownloadFileSource, out response.DownloadFilename);

					ReplaceHiliteText(ref response.StoryText, tqStoryResp.HilitesStory);

					response.IsUseFixedFont = tqStoryResp.IsUseFixedFont;
					response.HeadlineDisplayTime = this.GetDateFromTime_T(tqStoryResp.DisplayTime);
					DateTimeOffset newDateTimeOffSet = new DateTimeOffset(response.HeadlineDisplayTime, new TimeSpan(0));
					response.HeadlineDisplayTime = newDateTimeOffSet.DateTime;
					LogDebug("News Story Response for client [{0}], data [{1}]", m_strLoginName, response);
					this.SendDataJsonToNative(ClientSession, response);
				}
				// Returning SignalBit for headline replies lets the caller keep expecting further
				// headline pages until the bit is set.
				return message.getMessageType() != TQMessageType.HeadlineResponse || thaiNewsResp.SignalBit;
			}
			return true;
		}

		/// <summary>
		/// Splits the text on "&lt;:d:&gt;" into entries and each entry on "&lt;:c:&gt;" into a key
		/// and a value. An entry without exactly two non-empty parts is skipped. For example,
		/// "A&lt;:c:&gt;1&lt;:d:&gt;B&lt;:c:&gt;0" gives A→"1" and B→"0". A duplicate key or a null
		/// input throws, and the catch returns null.
		/// </summary>
		private Dictionary<string, string> GetJACCAdapterInfo(string strInfo)
		{
			try
			{
				Dictionary<string, string> AdapterInfo = new Dictionary<string, string>();
				string[] separator = { "<:d:>" };
				string[] whoData = strInfo.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string who in whoData)
				{
					string[] filter = { "<:c:>" };
					string[] info = who.Split(filter, StringSplitOptions.RemoveEmptyEntries);
					if (info.Length == 2)
					{
						AdapterInfo.Add(info[0], info[1]);
					}
				}
				return AdapterInfo;
			}
			catch (Exception)
			{
				return null;
			}
		}

		// Replace start highlight string and stop highlight string
		private int ReplaceHiliteText(ref string str, List<SelreVel.Core.API.ThaiNews.TQHilite> HLList)
		{
			// Each highlight's Position counts in the text before any insertion, so earlier pairs
			// shift later ones by startLen+stopLen each. With both lengths 1, highlights (2,3) and
			// (10,1) insert at 2 and 6, then at 12 and 14. A start beyond the text returns before
			// str is assigned, so no markers are applied. The return value is 0 in every case.
			int sizeHL = 0;
			StringBuilder strBuilder = new StringBuilder();
			int intStartPos = 0;
			int intEndPos = 0;
			strBuilder.Append(str);
			for (int count = 1; count <= HLList.Count; count++)
			{
				intStartPos = HLList[count - 1].Position + ((count - 1) * (_strStartHighlight.Length + _strStopHilight.Length));
				intEndPos = intStartPos + HLList[count - 1].Length + _strStartHighlight.Length;
				if (intStartPos > strBuilder.Length)
                    return 0;
				strBuilder.Insert(intStartPos, '\u0002');
				strBuilder.Insert(intEndPos, '\u0003');
			}
			str = strBuilder.ToString();
            return 0;
		}

		/// <summary>
		/// Takes the text from the first "--" to the end of the story. It accepts that text only if
		/// it also ends with "--" and matches a word, a colon, a space and a .doc, .pdf or .zip
		/// file name, in any case. "Report --PDF: q1.pdf--" gives source "PDF" and filename
		/// "q1.pdf". Otherwise both outputs stay null.
		/// </summary>
		private void FindDownloadTagInStory(string story, out string strDownloadFileSource, out string strDownloadFilename)
		{
			strDownloadFileSource = null;
			strDownloadFilename = null;
			string tagPattern = @"^--(?<type>\w+): (?<filename>(\w+\.(doc|pdf|zip)))--";
			if (story != null && story.Contains("--"))
			{
				string tagText = story.Substring(story.IndexOf("--"));
				if (tagText.StartsWith("--") && tagText.EndsWith("--") && tagText.Contains(":") && System.Text.RegularExpressions.Regex.Match(tagText, tagPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
				{
					tagText = tagText.TrimStart("-".ToCharArray());
					tagText = tagText.TrimEnd("-".ToCharArray());
					string[] values = tagText.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					if (values.Length == 2)
					{
						strDownloadFileSource = values[0].Trim();
						strDownloadFilename = values[1].Trim();
					}
				}
			}
		}

		/// <summary>
		/// Dispatches a server notice by its runtime type. Contract, flex-contract and fund notices
		/// also go to the chart handler. Several notice types are deliberately ignored, and any
		/// type not listed is logged as an error.
		/// </summary>
		private void HandleNotice(string strLoginName, BaseServerNotice aspenMsg)
		{
			if (aspenMsg is ContractUpdateNotice)
			{
                AspenChart.HandleAspenChartMsgWSAndNative(this.ClientSession, aspenMsg);
                // The chart always receives the update, but the contract handler runs only while
                // AspenQuote.UseActualShare is false.
                if (AspenQuote.UseActualShare == false)
                {
                    HandleContractUpdateNotice((SelreVel.Core.Msg.asapNotice.ContractUpdateNotice)aspenMsg);
                }
			}
			else if (aspenMsg is FlexContractUpdateNotice)
			{
                AspenChart.HandleAspenChartMsgWSAndNative(this.ClientSession, aspenMsg);
                if (AspenQuote.UseActualShare == false)
                {
                    HandleFlexContractUpdateNotice((SelreVel.Core.Msg.asapNotice.FlexContractUpdateNotice)aspenMsg);
                }
			}
			else if (aspenMsg is AlertNotice)
			{
				AlertNotice an = (AlertNotice)aspenMsg;
                Console.WriteLine("AlertNotice");
                // An alert whose text is empty or only whitespace sends nothing to the client.
                if (an.Text == "")
                {
					return;
				}
				if (!String.IsNullOrEmpty(an.Text.Trim()))
				{
					RedAlertMessage raMsg = new RedAlertMessage();
					raMsg.Handle = an.Handle;
					raMsg.Text = an.Text;
					raMsg.BrushForeGround = an.BrushForeGround;
					raMsg.BrushBackGround = an.BrushBackGround;
					raMsg.Timeout = an.Timeout;
					raMsg.Erase = an.Erase;
					this.SendDataJsonToNative(ClientSession, raMsg);
                    return;
                } 
			}
			else if (aspenMsg is ClosureNotice)
			{
				// Tells the native client to log out with code "-1" and marks the session as
				// kicked by the server. The news service state is set to Closed.
				LogInfo("Force logout Client[{0}]", strLoginName);
				LogoutRequest logoutResponse = new LogoutRequest();
				logoutResponse.LogoutCode = "-1";
				logoutResponse.LogoutMessage = "Logged is elsewhere";
                SendDataJsonToNative(ClientSession, logoutResponse);
				this._iskickByServer = true;
				this.newsOpenServiceState = NewsOpenServiceState.Closed;
			}
			else if (aspenMsg is HistoricalUpdateNotice ||
				aspenMsg is SymbolChangeNotice ||
				aspenMsg is NewsNotice ||
				aspenMsg is NewsDeleteNotice ||
				aspenMsg is NewsNotifyNotice)
			{
				//NOTHING
			}
			else if (aspenMsg is ThaiNewsNotice)
			{
                HandleThaiNewsNotice((ThaiNewsNotice)aspenMsg);
			}
			else if (aspenMsg is TimeSetNotice)
			{
			}
			else if (aspenMsg is FixedFormatNotice)
			{
				FixedFormatNotice ffn = (FixedFormatNotice)aspenMsg;
				IIQInvestService.FFNotice response = new IIQInvestService.FFNotice();
				response.PageID = ffn.Page;
				response.PageType = ffn.PageType.ToString();
				SendDataJsonToNative(this.ClientSession, response);
			}
			else if (aspenMsg is ObjectNotice)
			{
			}
			else if (aspenMsg is FundNotice)
			{
                AspenChart.HandleAspenChartMsgWSAndNative(this.ClientSession, aspenMsg);
                HandleFundNotice(aspenMsg as FundNotice);
            }
			else if (aspenMsg is BlackboxNotice)
			{
				HandleBlackboxNotice((BlackboxNotice)aspenMsg);
			}
			else if (aspenMsg is XTickerNotice)
			{
				HandleXTickerNotice(aspenMsg as XTickerNotice);
			}
			else
				LogError("Unhandled notice:" + aspenMsg);
		}

		/// <summary>
		/// Finds the builder for the request in qMacroSet. A reply with no builder is ignored and
		/// returns true. A failure removes the builder, sends ErrorCode -1 with the symbols
		/// gathered so far, and returns false. On success the data is added to the builder. When
		/// the builder reports completion, the symbol list is sent, the entry is removed and true
		/// is returned; otherwise false awaits more parts.
		/// </summary>
		internal bool HandleQMacroResponse(QMacroResp resp)
		{
			QMacrosRqst request = (QMacrosRqst)resp.Rqst;
			QMacroBuilder builder = null;
            GetSymbolResponse data = new GetSymbolResponse();

			if (qMacroSet.ContainsKey(request))
				builder = qMacroSet[request];

			if (builder == null)
			{
				resp.wasSuccessful();
				return true;
			}

			if (!resp.wasSuccessful())
			{
				qMacroSet.Remove(request);
				data.ErrorCode = -1;
				data.ErrorMessage = "Symbol not found";
				data.LookupSymbol = request.MacroSymbol;
				data.Symbols = builder.GetSymbolList();
				this.SendDataJsonToNative(this.ClientSession, data);
				return false;
			}
				

			if (builder.AddData(resp))
			{
				if (builder.IsOptList)
				{
					// For option lists, only each item's Symbol is sent.
					List<QMacroOptList> list = builder.GetOptList();
					List<string> names = new List<string>(list.Count);
					foreach (QMacroOptList optItem in list)
						names.Add(optItem.Symbol);
					data.ErrorCode = 0;
					data.ErrorMessage = "Valid";
					data.LookupSymbol = request.MacroSymbol;
					data.Symbols = names;
					this.SendDataJsonToNative(this.ClientSession, data);
				}
				else
				{
					data.ErrorCode = 0;
					data.ErrorMessage = "Valid";
					data.LookupSymbol = request.MacroSymbol;
					data.Symbols = builder.GetSymbolList();
					this.SendDataJsonToNative(this.ClientSession, data);
				}
				qMacroSet.Remove(request);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pushes a single headline notice to the client as an alert HeadlineResponse with Count 1.
		/// A notice that does not decode to a TQHeadlineNotice sends nothing.
		/// </summary>
		internal void HandleThaiNewsNotice(ThaiNewsNotice notice)
		{
            TQHeadlineNotice tqHeadNotice = TQNewsMessageBase.factory(notice.getNoticeData(), this.IsSupportSymbolInHeadline) as TQHeadlineNotice;
            HeadlineResponse headlineResponse = null;
			HeadlineProperty headline = null;
			if (tqHeadNotice != null)
			{
				int clientIDinHead = tqHeadNotice.ClientID;
				headlineResponse = new HeadlineResponse();
				headlineResponse.ClientSessionID = ClientSession.ClientID;
				headlineResponse.Count = 1;
				headlineResponse.ErrorCode = 0;
				headlineResponse.IsAlert = true;
				headlineResponse.SessionID = tqHeadNotice.SessionID;
				headlineResponse.TurnAround = tqHeadNotice.QueryID;
				headlineResponse.Flag = tqHeadNotice.Flag;
				headlineResponse.News = new List<IIQInvestService.HeadlineProperty>();
				
				headline = new IIQInvestService.HeadlineProperty();
				headline.NewsID = this.Byte2Hex(tqHeadNotice.Headline.NewsID);
				headline.DisplayTime = this.GetDateFromTime_T(tqHeadNotice.Headline.DisplayTime);
                DateTimeOffset newDateTimeOffSet = new DateTimeOffset(headline.DisplayTime, new TimeSpan(0));
                headline.DisplayTime = newDateTimeOffSet.DateTime;

				// Only the text after the first '>' is kept and trimmed, so "X> Market opens"
				// becomes "Market opens". Without a '>', Headline stays unset.
				int startPos = tqHeadNotice.Headline.Headline.IndexOf('>');
				if (startPos > -1)
				{
					headline.Headline = tqHeadNotice.Headline.Headline.Substring(startPos + 1).Trim();
				}
				
                headline.ProductCode = tqHeadNotice.Headline.Source;
                headline.Symbol = tqHeadNotice.Headline.Symbol;
				headline.Categories = tqHeadNotice.Headline.Categories;
				headline.Keywords = tqHeadNotice.Headline.Keywords;
				headlineResponse.News.Add(headline);

				// send headline
				SendDataJsonToNative(ClientSession, headlineResponse);
			}
		}

		/// <summary>
		/// Sends the stored _hb message through the same path as other requests.
		/// </summary>
		public bool SendHBRequest()
		{
			return SendDataToServer(_hb);
		}

		/// <summary>
		/// Sets sequence numbers before sending. A write-file chunk linked to an initial request
		/// reuses that request's Seqnum, so all its chunks share one number. Synch requests for
		/// service 145 keep their existing Seqnum, and other synch requests get a new one from
		/// _seqNumHandler. Both kinds of synch request start their timer. Returns false when there
		/// is no socket; otherwise it returns SendMessage's result.
		/// </summary>
		public bool SendDataToServer(AspenMsg msg)
		{
			if (msg is GetExchangeInfoRqst)
				Console.WriteLine("XXXXX");

			LogDebug("Client[{0}], send data to server ...  ArgMsg: {1}", m_strLoginName, msg.GetType().Name);
			if (msg is ClientDataWriteFileRqst && ((ClientDataWriteFileRqst)msg).InitRqst != null)
			{
				ClientDataWriteFileRqst cdWriteFile = (ClientDataWriteFileRqst)msg;
				cdWriteFile.Seqnum = cdWriteFile.InitRqst.Seqnum;
				Console.WriteLine(string.Format("=====Request SeqNum: {0}=====", cdWriteFile.Seqnum));
			}
			else if (msg is BaseClientSynchRqst)
			{
				if (((BaseClientSynchRqst)msg).Service == 145)
				{
					BaseClientSynchRqst bcs = (BaseClientSynchRqst)msg;
					Console.WriteLine(string.Format("=====Request SeqNum: {0}=====", bcs.Seqnum));
					bcs.CheckSetTimer();
				}
				else
				{
					BaseClientSynchRqst bcs = (BaseClientSynchRqst)msg;
					int seqNum = _seqNumHandler.addNewSeqNum(bcs);
					Console.WriteLine(string.Format("=====Request SeqNum: {0}=====", seqNum));
					bcs.CheckSetTimer();
				}
			}

			return (ServerSocket == null) ? false : ServerSocket.SendMessage(msg.Bytes);
		}

		/// <summary>
		/// Sends only ClientCloseSSL upstream; the fields of the logout request are not read.
		/// </summary>
		public void ProcessLogout(LogoutRequest logoutReq)
		{
			ClientCloseSSL response = new ClientCloseSSL();
			SendDataToServer(response);
		}
		/// <summary>
		/// The reply is handled by handleGetServerTimeResponse, which forwards the time to the
		/// client.
		/// </summary>
		public void ProcessGetServerTime(GetServerTimeRequest serverTimeReq)
		{
			sendGetServerTime();
		}

		/// <summary>
		/// Packs IsLast into bit 0 and IsCompress into bit 1 of one byte written at
		/// request.Bytes[5]. BitArray.CopyTo puts index 0 in the lowest bit, so both flags set give
		/// 0x03 and compression alone gives 0x02. A request with no RequestID is dropped unless it
		/// is the last part.
		/// </summary>
		public void ProcessBlackbox(BlackboxRequest blackboxRqst, bool isWorkerThread = false)
		{
			try
			{
				BitArray flags = new BitArray(8);
				flags[0] = blackboxRqst.IsLast;
				flags[1] = blackboxRqst.IsCompress;
				byte[] flagsByte = new byte[1];
				flags.CopyTo(flagsByte, 0);

				if (blackboxRqst.RequestID == null && blackboxRqst.IsLast == false)
					return;

				if (blackboxRqst.IsCompress)
				{
					// The UTF-8 bytes are read as code page 1252 characters for LZW encoding. The
					// encoded bytes are then mapped back through code page 1252 to a string.
					byte[] arry = Encoding.UTF8.GetBytes(blackboxRqst.Data);
					byte[] bytes = LZWEncoder.EncodeToByteList(Encoding.GetEncoding(1252).GetString(arry));
					blackboxRqst.Data = Encoding.GetEncoding(1252).GetString(bytes);
				}
				BlackboxRqst request = new BlackboxRqst(blackboxRqst.Data.ToString(), blackboxRqst.TypeOfService);
				request.RequestID = blackboxRqst.RequestID;
				request.Bytes[5] = flagsByte[0];
				// The first request for a RequestID gets a new sequence number and stores it.
				// Later parts reuse it, so one multi-part payload shares a single number.
				if (_TableBBMultipleSeqRequest.ContainsKey(request.RequestID) == false)
				{
					int seqNum = GenerateSeqNumForBlackbox(request);
					_TableBBMultipleSeqRequest.Add(request.RequestID, seqNum);
					request.Seqnum = seqNum;
				}
				else
				{
					request.Seqnum = _TableBBMultipleSeqRequest[request.RequestID];
				}
				SendDataToServer(request);
				LogBlackbox(string.Format("Blackbox Request to WSA Type : {0} ,Data : {1}", request.Type_Service, request.Service));
			}
			catch (Exception)
			{
				// On any exception the request is not sent; only the service type and data are
				// logged.
				LogError(string.Format("Process Blackbox Request Error : {0} ,Data : {1}", blackboxRqst.TypeOfService, blackboxRqst.Data));
			}
		}
		/// <summary>
		/// Registers the request with _seqNumHandler through its base type, and the value returned
		/// becomes its sequence number.
		/// </summary>
		private int GenerateSeqNumForBlackbox(BlackboxRqst bb)
		{
			BaseClientSynchRqst baseClient = bb;
			int seqNum = _seqNumHandler.addNewSeqNum(baseClient);
			return seqNum;
		}
	}
}
