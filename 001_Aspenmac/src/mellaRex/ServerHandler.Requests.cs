/*
 * Converts client requests into server request messages and sends client-bound replies back
 * through a single queue. Server info, password change, X-Ticker, news and symbol or quote
 * requests each build a request object and pass it to SendDataToServer, or answer at once from
 * cached state. Every reply goes through SendDataJsonToNative into _qOfAspenMsg, which a
 * background loop in SendAspenMsgToJSB drains, serializes to JSON and hands to JsonString, taking
 * turns with quote notifications from _quoteNotifyTable. Symbol registration shares
 * instCollection, which is locked around lookups and inserts, and also uses multiFindMap for
 * batched finds. Client field selections arrive as character pairs that are decoded bit by bit
 * into field ids.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.IO; 

using SelreVel.Core.Util;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.ThaiNews;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;

using Newtonsoft.Json;

using IIQInvestService;

namespace mellaRex
{
    #region ServerHandler
    public partial class ServerHandler
    {
        #region -Private Method-
        /// <summary>
        /// Returns the absolute form of strPath with a trailing backslash, creating the directory
        /// first if it does not exist, so callers can append a file name directly.
        /// </summary>
        private string GetPath(string strPath)
        {
            DirectoryInfo di = null;

            //If Not available, create folder
            if (Directory.Exists(strPath) == false)
            {
                di = Directory.CreateDirectory(strPath);
            }
            else
            {
                di = new DirectoryInfo(strPath);
            }

            // FullName resolves a relative input against the current directory, so "logs" becomes
            // an absolute path here.
            strPath = di.FullName;

            // Declare to dispose
            di = null;

            //Final Check
            if (strPath.EndsWith("\\") == false)
            {
                //Not Correct
                strPath += "\\";
            }
            return strPath;
        }
        #endregion -Private Method-

        #region -ProcessGetServerInfo-
        public void ProcessGetServerInfo(GetServerInfoRequest serverInfoReq)
        {
            // Starts from defaults (not device optimized, version 4.5) so a session with no chart
            // client still gets a complete answer.
            GetServerInfoResponse resp = new GetServerInfoResponse();
            resp.ServerName = _svrName;
            resp.IsDeviceOptimized = false;
            resp.MtabVersion = 4.5d;
            if (clientSession.AspenChartClient != null)
            {
                resp.IsDeviceOptimized = clientSession.AspenChartClient.IsDeviceOptimized;
                // Only a chart client that reports IsFlexV6 raises the advertised version to 6.0;
                // any other client keeps 4.5.
                if (clientSession.AspenChartClient.Client.IsFlexV6 == true)
                {
                    resp.MtabVersion = 6.0;
                }
            }
            SendDataJsonToNative(this.ClientSession, resp);
        }
        #endregion -ProcessGetServerInfo-
        #region-Change Password -

        public void ChangePassword(ChangePasswordRequest changePassword)
        {
            // Login name, current password and new password travel together in one validation
            // request, and the reply arrives through the server response path rather than from
            // this method.
            ValidateLongUserRqst longUser = new ValidateLongUserRqst(changePassword.LoginName, changePassword.Password, changePassword.NewPassword, 0);
            SendDataToServer(longUser);
        }

        #endregion -Change Password -


        #region-X-Ticker and News
        public void XTickerRequest(RegisterXTicker regisXticker)
        {
            try
            {
                // All registration settings, including the caller's Flags and RequestID, are
                // copied unchanged into the server request.
                GetXTickerRqst rq = new GetXTickerRqst(regisXticker.XTickerID, regisXticker.Flags, regisXticker.CoalesceTimer,
                regisXticker.InstConflactionTimer, regisXticker.RefreshTimer, regisXticker.Type,
                regisXticker.InstList, regisXticker.RequestID);
                // Writes to the console rather than through LogDebug, so this line does not reach
                // the _eOnMessagelog handlers.
                Console.WriteLine("Regist X-Ticker: {0}", regisXticker.XTickerID);
                SendDataToServer(rq);
            }
            catch (Exception)
            {
            }
        }

        public void UnRegisterXTicker(UnRegisterXTicker unregisXticker)
        {
            try
            {

                // Unregistering reuses the same request type as registering and differs only in
                // the fixed flag value passed in place of the caller's Flags.
                GetXTickerRqst rq = new GetXTickerRqst(unregisXticker.XTickerID, 0x00004000, unregisXticker.CoalesceTimer,
                    unregisXticker.InstConflactionTimer, unregisXticker.RefreshTimer, unregisXticker.Type,
                    unregisXticker.InstList, unregisXticker.RequestID);
                Console.WriteLine("UnRegist X-Ticker: {0}", unregisXticker.XTickerID);
                SendDataToServer(rq);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a story request for one news ID and reports a bad ID back to the caller through
        /// _eOnMessageResp; it returns 0 whether the request was sent or rejected.
        /// </summary>
        public int RequestStory(string strNEWSID, int nSessionID, int nSEQ, DateTime dHDLDisplayTime, string strExpression)
        {
            //convert strNEWSID from String 44:ABCDEF to Bnary of NEWSID
            if (HexUtils.HexToByteArray(strNEWSID) == null)
            {
                // The error response carries the caller's session ID and sequence number as
                // TurnAround so the client can match it to its request.
                StoryResponse storyRes = new StoryResponse();
                storyRes.ErrorCode = -1;
                storyRes.SessionID = nSessionID;
                storyRes.TurnAround = nSEQ;
                storyRes.ErrorDescription = "News ID Incorrect";

                // If no handler is attached, a malformed ID is dropped with no response at all.
                if (_eOnMessageResp != null)
                {
                    _eOnMessageResp(this, storyRes);
                }

                return 0;
            }
            // The hex ID is decoded a second time here; the check above has already shown it is
            // not null.
            TQStoryRqst story = new TQStoryRqst(NewsClientID, nSessionID, nSEQ, HexUtils.HexToByteArray(strNEWSID), false, IsSupportSymbolInHeadline, true, true, true, strExpression);
            // The story query is serialized into story.Data and wrapped in a ThaiNewsRqst bound to
            // ThaiNewsHandler, the same wrapping used by the cancel and close requests below.
            ThaiNewsRqst req = new ThaiNewsRqst(story.Data, 1, ThaiNewsHandler);
            SendDataToServer(req);
            return 0;
        }


        public void CloseNewsSession(CloseNewsSessionRequest msg)
        {
            // With no news handler there is nothing to route the cancel through, so the call does
            // nothing.
            if (ThaiNewsHandler == null) { return; }

            // Cancels the query identified by the client's session ID under this handler's
            // NewsClientID.
            var QCancelRqst = new TQQueryCancelRqst(NewsClientID, msg.SessionID);
            ThaiNewsRqst req = new ThaiNewsRqst(QCancelRqst.Data, 1, ThaiNewsHandler);
            SendDataToServer(req);
        }

        public void CloseNewsService()
        {
            // Does nothing when no news handler exists, and in that case newsOpenServiceState is
            // left as it was.
            if (ThaiNewsHandler == null) { return; }

            var CSrvRqst = new TQCloseServiceRqst(NewsClientID);
            ThaiNewsRqst req = new ThaiNewsRqst(CSrvRqst.Data, 1, ThaiNewsHandler);
            SendDataToServer(req);
            // The state is marked Closed as soon as the close request is queued, without waiting
            // for a server reply.
            newsOpenServiceState = NewsOpenServiceState.Closed;
        }

        #endregion -X-Ticker and News-

        #region-Internal Method For Sending Msg-

        #region -GetSymbolRequest - 
        public static bool IsQMacroSymbol(String symbol)
        {
            try
            {
                symbol = symbol.ToUpper();
                // skip leading '@'s
                int i;
                // After this loop i is the index of the first character that is not '@', or the
                // length if every character is '@'.
                for (i = 0; i < symbol.Length; i++)
                {
                    if (symbol[i] != '@')
                    {
                        break;
                    }
                }
                // Needs at least two characters after the leading '@'s; "@X" gives i = 1 and
                // length - 1 = 1, so it is rejected.
                if (i >= symbol.Length - 1)
                {
                    return false;         // leading '@' but not enough length
                }
                // any '.'s in string?
                if (symbol.IndexOf('.') > 0)
                {
                    // The dot search covers the whole string, so a dot anywhere except index 0
                    // makes this a qmacro.
                    return true;         // qmacro with '.'s
                }
                // A '@' embedded in string?
                int pos = symbol.IndexOf('@', i); // skip any leading '@'s
                // The search starts at i, so an '@' counts only when it follows a character that
                // is not '@'.
                if (pos <= 0)                   // pos = 0 means an instrument like @EURG10
                {
                    return false;            // no embedded '@' signs
                }
                // a valid embedded '@'
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// For ASK and BID the trade rules decide whether the bate can set a new high; any other
        /// bate code always can.
        /// </summary>
        bool CanMakeHigh(AspenBate.BateCode bateCode, InstEnums.TradeRules trule)
        {
            if (bateCode == AspenBate.BateCode.ASK)
                return InstEnums.AskCanMakeHigh(trule);
            else if (bateCode == AspenBate.BateCode.BID)
                return InstEnums.BidCanMakeHigh(trule);
            return true;
        }

        /// <summary>
        /// Mirror of CanMakeHigh for the low, with the same default of true for codes other than
        /// ASK and BID.
        /// </summary>
        bool CanMakeLow(AspenBate.BateCode bateCode, InstEnums.TradeRules trule)
        {
            if (bateCode == AspenBate.BateCode.ASK)
                return InstEnums.AskCanMakeLow(trule);
            else if (bateCode == AspenBate.BateCode.BID)
                return InstEnums.BidCanMakeLow(trule);
            return true;
        }

        #endregion -GetSymbolRequest - 

        #region -Common PriceBar Util-

        int GetTimeT(DateTime dDateTime)
        {
            // Whole seconds since m_baseTime_T, truncated toward zero, so a gap of 90.7 seconds
            // gives 90 and earlier dates give negative values.
            return (int)dDateTime.Subtract(m_baseTime_T).TotalSeconds;
        }

        DateTime GetDateFromTime_T(int nSeconds)
        {
            // Inverse of GetTimeT, except that any fraction of a second dropped there is not
            // recovered.
            return m_baseTime_T.AddSeconds(nSeconds);
        }

        #endregion -Common PriceBar Util-

        #region -Common Convert Util-

        string Byte2Hex(byte[] b)
        {
            // Writes two uppercase hex digits per byte, so { 0x0A, 0xFF } becomes "0AFF"; an empty
            // array gives an empty string.
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                s.Append(b[i].ToString("X2"));
            }
            return s.ToString();
        }

        #endregion -Common Convert Util-

        #region -News Util-

        private void InvalidHeadlineRequest(TQHeadlineReturn TqH)
        {
            // Answers a rejected headline query with error code -1, echoing the alert flag,
            // session, query ID and flag so the client can tell which query failed.
            HeadlineResponse resp = new HeadlineResponse();
            resp.ErrorCode = -1;
            resp.ErrorMessage = "Invalid query";
            resp.ClientSessionID = ClientSession.ClientID;
            resp.IsAlert = TqH.IsAlert;
            resp.SessionID = TqH.SessionID;
            resp.TurnAround = TqH.QueryID;
            resp.Flag = TqH.Flag;
            SendDataJsonToNative(ClientSession, resp);
        }
        #endregion -News Util-

        #region-JSON Serialize and DeSerialize-

        /* ***************************************************************** */
        /* **********  All message response should send via this function. */
        /* ***************************************************************** */

        public void SendDataJsonToNative(ClientSession cs, BaseAspenMessage msg)
        {
            // Stamps the reply with the session's client ID before queuing, so the sender loop can
            // use the message as it is.
            msg.ClientSessionID = cs.ClientID;

            // The queue is shared with the sender thread, which dequeues under the same lock.
            lock (_qOfAspenMsg)
            {
                _qOfAspenMsg.Enqueue(msg);

            }
            // Wakes the sender loop, which otherwise waits up to two seconds when it finds nothing
            // to send.
            _signalSendMsgToClient.Set();
        }

        #region - SendAspenMsgToJSB -
        /// <summary>
        /// Body of the sender thread. It runs until _isSendMessageThreadAlive turns false and takes
        /// turns between queued replies and quote notifications, up to 20 sends from one source
        /// before the other gets priority. When neither has work it raises a notification trigger
        /// if needed and then waits on _signalSendMsgToClient.
        /// </summary>
        private void SendAspenMsgToJSB()
        {
            String jsonString = null;
            String strJsonInfo = null;

            BaseAspenMessage queryMsg;

            int loopCount = 0;
            int loopPriority = 0;
            DateTime tempthinkingtime = DateTime.MinValue;
            DateTime gctime = DateTime.Now;
            bool ismsg = true;
            // Cleared at start and set again only when the loop ends normally, so other code can
            // tell whether the thread has finished.
            _isSendMessageThreadStop = false;
            while (_isSendMessageThreadAlive)
            {
                try
                {
                    // Forces a garbage collection at most once every 30 seconds of loop time.
                    if (((TimeSpan)(DateTime.Now - gctime)).TotalSeconds >= 30)
                    {
                        GC.Collect();
                        gctime = DateTime.Now;
                    }

                    // After 20 queued replies the flag hands priority to quote notifications, and
                    // if the last send was under 200 ms ago the loop pauses 50 ms. For example, 20
                    // replies sent in a quick burst are followed by a short sleep and then by
                    // quote sends.
                    if (loopCount >= 20)
                    {
                        ismsg = false;
                        loopCount = 0;
                        if (DateTime.Now.Subtract(tempthinkingtime).TotalMilliseconds < 200)
                        {
                            Thread.Sleep(50);
                            continue;
                        }
                    }

                    // Queued replies are sent while they hold priority, or at any time when no
                    // quote notifications are waiting, so replies are never blocked by an empty
                    // quote table.
                    if (_qOfAspenMsg.Count > 0 && (ismsg == true || _quoteNotifyTable.Count() == 0))
                    {
                        // Pop message from queue
                        lock (_qOfAspenMsg)
                        {
                            queryMsg = _qOfAspenMsg.Dequeue();
                        }
                        loopCount++;
                        jsonString = null;
                        strJsonInfo = null;

                        if (queryMsg == null)
                        {
                            continue;
                        }

                        // Chart messages that already hold JSON text are passed through as they
                        // are, other chart messages go through the chart converter, and every
                        // other message uses the generic serializer.
                        if (queryMsg is AspenChartJsonMessage)
                        {
                            jsonString = ((AspenChartJsonMessage)queryMsg).AspenChartMsg;
                        }
                        else if (queryMsg is AspenChartMessage)
                        {
                            jsonString = AspenChart.ConvertAspenObjectToJSON((AspenChartMessage)queryMsg);
                        }
                        else
                        {
                            // Quote notifications are left out of the debug log because of how
                            // often they occur.
                            if (!(queryMsg is NotifyQuoteSymbol))
                                LogDebug("MsgName : [{0}]", queryMsg.GetType().Name);

                            // Convert C# message class to JSON text.
                            jsonString = JSONTools.ObjectToJSON(queryMsg, out strJsonInfo, true);
                        }

                        if (jsonString == null || queryMsg == null)
                        {
                            // if the message name is not registered in the dictionary, the json string will be null.
                            continue;
                        }
                        // Records the send time that the 200 ms pacing checks compare against.
                        tempthinkingtime = DateTime.Now;
                        // Pass message to server socket module to Send to flash client
                        JsonString(jsonString, queryMsg);

                        continue;
                    }


                    // Quote notifications use the same counter-and-pause scheme in reverse: after
                    // 20 of them, priority returns to queued replies.
                    if (_quoteNotifyTable.Count() > 0)
                    {
                        if (loopPriority >= 20)
                        {
                            ismsg = true;
                            loopPriority = 0;
                            if (DateTime.Now.Subtract(tempthinkingtime).TotalMilliseconds < 200)
                            {
                                Thread.Sleep(50);
                                continue;
                            }
                        }
                        tempthinkingtime = DateTime.Now;
                        loopPriority++;

                        NotifyQuoteSymbol gotNotify = null;
                        _quoteNotifyTable.GetNotifyQuoteMessage(ref gotNotify);
                        // Takes the next pending notification from the table; a missing one ends
                        // in an exception that the catch below absorbs, and the loop tries again.
                        queryMsg = gotNotify;

                        // Quote notifications do not pass through SendDataJsonToNative, so their
                        // client ID comes from the table.
                        queryMsg.ClientSessionID = _quoteNotifyTable._ClientID;

                        // Convert C# message class to JSON text.
                        jsonString = JSONTools.ObjectToJSON(queryMsg, out strJsonInfo, true);

                        if (jsonString == null || queryMsg == null)
                        {
                            continue;
                        }
                        JsonString(jsonString, queryMsg);
                        continue;
                    }
                    else
                    {
                        // With no quotes pending, replies get priority again for the next pass.
                        ismsg = true;
                        if (_qOfNotification.Count > 0)
                        {
                            // Sends a notification trigger at most once every 500 ms while
                            // notifications are waiting, so a growing backlog does not flood the
                            // client with triggers.
                            if (DateTime.Now.Subtract(_dtLastSendNotificationSignal).TotalMilliseconds > 500)
                            {

                                // The trigger carries only the kind "Notification" and the current
                                // backlog count, serialized as a small JSON object and sent as a
                                // BlackboxNotice.
                                Dictionary<string, string> msgDict = new Dictionary<string, string>();
                                msgDict.Add("TriggerType", "Notification");
                                msgDict.Add("Count", _qOfNotification.Count.ToString());
                                jsonString = JsonConvert.SerializeObject(msgDict);
                                BlackboxNotice bn = new BlackboxNotice(jsonString, 25);
                                HandleBlackboxNotice(bn);
                                _dtLastSendNotificationSignal = DateTime.Now;

                            }
                        }

                        // Sleeps until SendDataJsonToNative signals new work, or for at most two
                        // seconds so the loop can still check the alive flag and the notification
                        // backlog.
                        _signalSendMsgToClient.WaitOne(2000, true);
                    }



                }

                catch (ThreadAbortException)
                {
                    // An aborted thread returns at once, skipping the line that sets
                    // _isSendMessageThreadStop.
                    return; //thread killing engine
                }
                catch (Exception)
                {
                    // Do nothing and continue sending next message.
                }
            }
            // Reached only after the alive flag is cleared and the current pass completes.
            _isSendMessageThreadStop = true;
        }
        #endregion

        #endregion -JSON Serialize and DeSerialize-

        #region --- write to Log module -----

        void LogBlackbox(string strMessage)
        {
            // Blackbox logging is optional and is skipped when no handler is attached.
            if (_eOnMessageBlackboxLog != null)
            {
                _eOnMessageBlackboxLog("LogBlackbox", strMessage);
            }
        }

        void LogDebug(string strFormat, params object[] str)
        {

            // The format overloads expand arguments with string.Format and forward to the
            // single-string overload, which raises _eOnMessagelog with the level name.
            LogDebug(string.Format(strFormat, str));
        }

        void LogDebug(string strMessage)
        {
            _eOnMessagelog("LogDebug", strMessage);
        }

        void LogInfo(string strFormat, params object[] str)
        {
            LogInfo(string.Format(strFormat, str));
        }

        /// <summary>
        /// With one string argument the compiler picks this overload over the params version; both
        /// end in the same string.Format call.
        /// </summary>
        void LogInfo(string strFormat, string component)
        {
            LogInfo(string.Format(strFormat, component));
        }

        void LogInfo(string strMessage)
        {
            _eOnMessagelog("LogInfo", strMessage);
        }

        void LogError(string strFormat, params object[] str)
        {
            LogError(string.Format(strFormat, str));
        }

        void LogError(string strFormat, string component)
        {
            LogError(string.Format(strFormat, component));
        }
        void LogError(string strMessage)
        {
            _eOnMessagelog("LogError", strMessage);
        }

        void LogWarn(string strFormat, params object[] str)
        {
            LogWarn(string.Format(strFormat, str));
        }

        void LogWarn(string strMessage)
        {
            _eOnMessagelog("LogWarn", strMessage);
        }

        #endregion

        #region -Additional Method Form GetSymbolRequest
        /// <summary>
        /// Get symbole with respone is true
        /// </summary>
        public int GetSymbolRequest(String strSymbol, bool isSendResponseToClient, bool isGetFund, String rqstID)
        {
            // A qmacro is registered in qMacroSet with a new builder and then requested from the
            // server; no instrument entry is created for it, and the method returns 0 on every
            // path.
            if (IsQMacroSymbol(strSymbol))
            {
                // it is a qmacro name
                QMacrosRqst qm = new QMacrosRqst(strSymbol.ToUpper());
                qMacroSet.Add(qm, new QMacroBuilder(false));

                // Send server the symbol we want to subscribe. 
                SendDataToServer(qm);

            }
            else
            {
                // Not qmacro and is not find instrument id
                Instrument baseInst;
                // The lookup and the insert of a new instrument share one lock, so two callers
                // cannot both create an entry for the same symbol.
                lock (instCollection)
                {
                    baseInst = instCollection.FindSymbol(strSymbol);

                    if (baseInst == null)
                    {   //don't found baseInst
                        //create new one baseInst; and process to Find
                        baseInst = new Instrument(strSymbol);
                        baseInst.getFundamental = isGetFund;
                        instCollection.Update(baseInst);

                        GetSymbolRqst gsr = new GetSymbolRqst(strSymbol.ToUpper(), baseInst.Id, isSendResponseToClient, rqstID);
                        SendDataToServer(gsr);
                    }
                    else
                    {   //found baseInst
                        // A known instrument is answered from the cache with error code 0 and its
                        // lookup symbol, without contacting the server.
                        GetSymbolResponse resp = new GetSymbolResponse();
                        resp.ErrorCode = 0;
                        resp.LookupSymbol = baseInst.LookupSymbol;
                        resp.Symbols.Add(baseInst.LookupSymbol);
                        resp.ErrorMessage = "Instrument is valid.";
                        resp.RequestID = rqstID;
                        SendDataJsonToNative(this.ClientSession, resp);

                    }
                }
            }
            return 0;
        }
        //Register and Get symbole with fieldList
        public int GetSymbolRequest(String strSymbol, List<InstField> fieldList, bool isSendResponseToClient, bool isGetFund)
        {

            // Unlike the first overload, this one sends the symbol request even when the
            // instrument already exists; an existing entry keeps its current watch list and
            // fundamental setting.
            Instrument baseInst;
            lock (instCollection)
            {
                baseInst = instCollection.FindSymbol(strSymbol);

                if (baseInst == null)
                {   //don't found baseInst
                    //create new one baseInst; and process to Find
                    baseInst = new Instrument(strSymbol);
                    baseInst.getFundamental = isGetFund;
                    baseInst.SetCurrentWatch(fieldList);

                    instCollection.Update(baseInst);
                }

            }
            GetSymbolRqst gsr = new GetSymbolRqst(strSymbol.ToUpper(), baseInst.Id, isSendResponseToClient, null);
            SendDataToServer(gsr);
            return 0;
        }
        //Register and Find Multiple
        public int GetSymbolRequest(RegisterQuoteSymbol quoteReq, string strSymbol, List<InstField> fieldList)
        {
            // Ensures an instrument exists for the symbol, then adds it to a batched multi-find
            // instead of sending a single request.
            Instrument baseInst;
            lock (instCollection)
            {
                baseInst = instCollection.FindSymbol(strSymbol);
                if (baseInst == null)
                {   //don't found baseInst
                    //create new one baseInst; and process to Find
                    baseInst = new Instrument(strSymbol);
                    baseInst.SetCurrentWatch(fieldList);
                    instCollection.Update(baseInst);
                }
            }

            this.QueueMultiFind(quoteReq, baseInst.LookupSymbol, baseInst, true, true);
            return 0;
        }

        /// <summary>
        /// Places an instrument into a pending multi-find batch in multiFindMap. An unsent batch
        /// whose flags cover this request takes the instrument; a request already covered by a sent
        /// batch is dropped; otherwise a new batch is created. Exceptions are discarded.
        /// </summary>
        private void QueueMultiFind(RegisterQuoteSymbol quoteReq, String symbol,
                    Instrument baseInst, bool isFind, bool realTime)
        {
            try
            {
                if (isFind)
                {
                    // A find restarts the lookup, so the instrument's inum is reset to 0 and it is
                    // marked pending under the lookup symbol.
                    instCollection.SwitchInums(baseInst, 0);
                    baseInst.SetPending(symbol);
                    baseInst.LookupInum = 0;
                }
                // Fundamentals are always requested for a batched find, which only batches that
                // also fetch fundamentals can satisfy.
                bool getFund = true;
                if (isFind)
                {
                    baseInst.FindInstRqstOutstanding = true;
                }
                if (realTime)
                {
                    baseInst.GetConRqstOutstanding = true;
                }
                bool foundWork = false;
                // Iterates over a copy of the keys because batches may be removed from the map
                // during the loop; the ContainsKey check guards each key before it is read.
                foreach (int key in new List<int>(multiFindMap.Keys))
                {
                    if (multiFindMap.ContainsKey(key) == true)
                    {
                        MultiFindBatchElement batchElement = multiFindMap[key]; // A MultiFindBatchElement

                        // is the baseinst currently being multifinded?
                        bool baseInstRequested = batchElement.InstrumentSet.Contains(baseInst);
                        // can the multifind requested contain the baseInst?
                        bool compatibleBatchRequest = ((batchElement.IsFind || !isFind)
                                && (batchElement.RealTime || !realTime)
                                && ((batchElement.GetFund == true) || (getFund != true)));

                        // this will keep our batch events within allowed (max 500) limit
                        // unless foundWork is set to true in next iteration when adding to existing batch.
                        if (batchElement.RequestSent)
                        {
                            // A batch already sent only matters if it holds this instrument with
                            // compatible flags, in which case the request is already in flight.
                            if (baseInstRequested && compatibleBatchRequest)
                            {
                                return;       // that is our request
                            }
                            continue;               // continue searching
                        }

                        if (compatibleBatchRequest)
                        {
                            // Adds the instrument to the batch and sends it once the batch holds
                            // as many instruments as the client asked for symbols.
                            if (!baseInstRequested)
                            {
                                // being found, need to add the baseInst
                                batchElement.addInstrument(baseInst);
                                // check if the batch has enough instruments
                                if (batchElement.InstrumentSet.Count == quoteReq.symbol.Count)
                                {
                                    // immediate request force
                                    sendMultiFind(key);
                                }
                            }
                            // flag we found it 
                            foundWork = true;

                            break;
                        }
                        else if (baseInstRequested)
                        {
                            // remove this instrument from that batch
                            // remove the baseInst request from this queue
                            batchElement.InstrumentSet.Remove(baseInst);

                            // The instrument leaves an incompatible batch, and that batch's flags
                            // are merged into this request, so the batch created below covers both
                            // needs.
                            isFind |= batchElement.IsFind;
                            realTime |= batchElement.RealTime;
                            getFund |= batchElement.GetFund;

                            // A batch left empty by the removal is deleted from the map.
                            if (batchElement.InstrumentSet.Count == 0)
                            {
                                multiFindMap.Remove(key);
                            }
                        }
                    }
                }
                if (!foundWork)
                {
                    // The current counter value becomes the new batch's key; on overflow the
                    // counter restarts at 1.
                    int total = nextMultiFindID;
                    nextMultiFindID++;
                    if (nextMultiFindID < 0)
                    {
                        nextMultiFindID = 1; // skip 0 when overflow
                    }

                    MultiFindBatchElement batchElement = new MultiFindBatchElement(baseInst, isFind, realTime, getFund);
                    multiFindMap.Add(total, batchElement); ;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Send out batched requests for a find
        /// </summary>
        private void sendMultiFind(int id)
        {
            // Ignores unknown IDs and batches already sent, so calling this twice for one batch
            // sends at most one request.
            if (!multiFindMap.ContainsKey(id))
            {
                return;
            }
            MultiFindBatchElement batchElement = multiFindMap[id];
            if (batchElement.RequestSent)
            {
                return;
            }

            // The batch is marked sent before the request is built, which is what lets
            // QueueMultiFind treat it as in flight.
            batchElement.RequestSent = true;

            bool realTime = batchElement.RealTime;
            bool binary = false;
            // Find batches are keyed by lookup symbol, while the other batches use lookup inums;
            // both build non-binary requests with the batch's real-time and fundamental flags.
            if (batchElement.IsFind)
            {
                ICollection<String> symbolSet = new List<String>();
                foreach (Instrument instrument in batchElement.InstrumentSet)
                {
                    symbolSet.Add(instrument.LookupSymbol);
                }
                FindMultipleRqst findMultiple = FindMultipleRqst.symbolFactory(id, symbolSet, realTime, binary, batchElement.GetFund);
                SendDataToServer(findMultiple);
            }
            else
            {
                ICollection<int> inumSet = new List<int>();
                foreach (Instrument instrument in batchElement.InstrumentSet)
                {
                    inumSet.Add(instrument.LookupInum);
                }
                FindMultipleRqst.inumFactory(id, inumSet, realTime, binary, batchElement.GetFund);
            }
        }

        #endregion -Additional Method Form GetSymbolRequest

        #endregion -Internal Method For Sending Msg-

        #region- Message Resp-

        #region - RegisterQuoteSymbol-
        /// <summary>
        /// Registers every symbol in the request, sending qmacros through InitialQmacro and others
        /// through InitialInstrument under the instCollection lock. A null entry stops processing
        /// at that point, so symbols before it stay registered. The return value is always 0.
        /// </summary>
        public int RegisterQuoteSymbol(RegisterQuoteSymbol quoteReq, bool isSendResponseToClient)
        {
            // isGetFund is passed by value, so each symbol starts from false and any change in the
            // helpers stays local.
            bool isGetFund = false;
            for (int i = 0; i < quoteReq.symbol.Count; i++)
            {
                if (quoteReq.symbol[i] == null)
                {
                    return 0;
                }

                if (IsQMacroSymbol(quoteReq.symbol[i]))
                {
                    InitialQmacro(quoteReq, quoteReq.symbol[i], isSendResponseToClient, isGetFund);
                }
                else
                {
                    lock (instCollection)
                    {
                        // The helpers call GetSymbolRequest, which takes the same lock again;
                        // Monitor locks are reentrant, so the same thread does not block on
                        // itself.
                        InitialInstrument(quoteReq, quoteReq.symbol[i], isSendResponseToClient, isGetFund);
                    }
                }
            }

            return 0;
        }
        //Initial Qmacro
        private void InitialQmacro(RegisterQuoteSymbol quoteReq, string symbol, bool isSendResponseToClient, bool isGetFund)
        {
            // Requests a qmacro only when _qMacroCollection does not already know the symbol.
            if (_qMacroCollection.FindSymbol(symbol) == null)
            {
                GetSymbolRequest(symbol, isSendResponseToClient, isGetFund, null);
            }
        }
        //Initial Instrument
        private void InitialInstrument(RegisterQuoteSymbol quoteReq, string symbol, bool isSendResponseToClient, bool isGetFund)
        {
            // Decodes the client's field selection into fieldList, then either requests a new
            // instrument or refreshes a known one according to its state.
            List<InstField> fieldList = new List<InstField>(); //Intrument field that we are requested for
            Dictionary<char, char> tempFieldReq = new Dictionary<char, char>(); //Temporary storage to decode ascii field from client to iidcliend

            if (quoteReq.FieldPositionIDPair != null)
            {
                string strFieldRqst = quoteReq.FieldPositionIDPair.ToString();
                AddTempField(strFieldRqst, ref tempFieldReq);
                // isGetFund turns true when any selected field is a fundamental field.
                isGetFund = ConvertAsciiToInstFieldList(ref fieldList, ref tempFieldReq);
            }

            var inst = instCollection.FindSymbol(symbol);

            if (inst == null)
            {
                // Without a field selection, a new instrument watches every field and asks for
                // fundamentals; with one, it uses the decoded list and flag.
                if (quoteReq.FieldPositionIDPair == null)
                {
                    foreach (var instField in InstField.AllFields)
                    {
                        fieldList.Add(instField);
                    }
                    isGetFund = true;
                    GetSymbolRequest(symbol, fieldList, isSendResponseToClient, isGetFund);
                    return;
                }
                GetSymbolRequest(symbol, fieldList, isSendResponseToClient, isGetFund);
                return;
            }
            // An instrument marked unauthorized is skipped without any reply.
            if (inst.unauthorizeSymbol) return;

            //Register quote symbol without row and last updatefield id
            if (quoteReq.FieldPositionIDPair == null)
            {
                // A known instrument with no field selection also watches every field, then
                // GetMTAB sends requests or pushes current values.
                foreach (var instField in InstField.AllFields)
                {
                    fieldList.Add(instField);
                }
                inst.SetCurrentWatch(fieldList);
                GetMTAB(ref inst, ref isGetFund);	//this will create and send requests as needed
            }
            else // there is fields list.
            {
                // When fundamentals are needed but missing, the request can go straight out only
                // if the instrument has a nonzero inum and is not stale; the flag is then cleared
                // so GetMTAB does not request them again.
                if (fieldList != null && isGetFund && inst.FundData == null)
                {
                    inst.SetCurrentWatch(fieldList);
                    inst.getFundamental = isGetFund;
                    if (inst.LookupInum != 0 && inst.State != InstState.STALE_DATA)
                    {
                        //we have a valid inum but need to get the fundamentals
                        inst.getFundamental = isGetFund;
                        GetFund gfr = new GetFund(inst.LookupInum, BTSearchType.Equal, true);
                        SendDataToServer(gfr); //this will take care of requesting prices
                        isGetFund = false;
                    }
                }
                else
                {
                    inst.SetCurrentWatch(fieldList);
                }
                // A stale instrument is returned to watching and refreshed through GetMTAB.
                if (inst.State == InstState.STALE_DATA)
                {
                    inst.SetWatching();
                    GetMTAB(ref inst, ref isGetFund);    //this will create and send requests as needed
                    return;
                }
                //UPDATE FIELD AUTO UPDATE TO CLIENT.
                if (inst.State == InstState.WATCHING)
                {
                    GetMTAB(ref inst, ref isGetFund);    //this will create and send requests as needed
                    return;
                }
            }

        }

        /// <summary>
        /// Works through three steps in order: fetch fundamentals if they are wanted and missing,
        /// else fetch the contract if instrument data is missing, else push the current value of
        /// every watched field to the client.
        /// </summary>
        private void GetMTAB(ref Instrument inst, ref bool isGetFund)
        {
            // The non-short-circuit & evaluates both sides, which gives the same result here
            // because both sides are plain comparisons.
            if (inst.FundData == null & isGetFund == true)
            {
                inst.getFundamental = isGetFund;
                GetFund gfr = new GetFund(inst.LookupInum, BTSearchType.Equal, true);
                SendDataToServer(gfr);
                return;
            }
            if (inst.InstData == null && isGetFund == false)
            {
                GetContractRqst grq = new GetContractRqst(inst.LookupInum, false, true, inst.Id, false, null);
                SendDataToServer(grq);
                return;
            }
            else
            {
                InstField[] defaultfield = inst.GetCurrentlyWatch();
                if (defaultfield != null && defaultfield.Length > 0)
                {
                    // The array is sized for every watched field, but fundamental fields are
                    // skipped while FundData is null, so trailing slots can stay null.
                    InstFieldUpdate[] update = new InstFieldUpdate[defaultfield.Length];
                    int count = 0;
                    foreach (InstField field in defaultfield)
                    {
                        if (field.IsInstDataField == true)
                        {
                            BaseFieldUpdate instField = inst.GetUpdateField(field);
                            update[count] = new InstFieldUpdate(field, instField);
                            // count++ sets Symbol on the slot just filled and then moves to the
                            // next free slot.
                            update[count++].Symbol = inst.Symbol;
                        }
                        else if (inst.FundData != null)
                        {
                            BaseFieldUpdate instField = inst.GetUpdateField(field);
                            update[count] = new InstFieldUpdate(field, instField);
                            update[count++].Symbol = inst.Symbol;
                        }
                    }
                    baseInst__eOnNotifyFieldChange(update);
                }
                defaultfield = null;
            }
        }
        /// <summary>
        /// Decodes character pairs into numeric field ids. The key character's ASCII byte gives a
        /// group number, and each set bit k of the value byte (bit 0 lowest) gives id k + 8 ×
        /// (group − 1). For example, key byte 2 with value byte 0x05 has bits 0 and 2 set, giving
        /// ids 8 and 10.
        /// </summary>
        internal void ConvertAsciiToID(ref List<int> fieldIdList, ref Dictionary<char, char> tempFieldReq)
        {
            foreach (var kvp in tempFieldReq)
            {
                System.Collections.BitArray binarykey = new System.Collections.BitArray(System.Text.Encoding.ASCII.GetBytes(kvp.Key.ToString()));
                string strbinarykey = "";
                // BitArray stores bit 0 as the lowest bit of the byte, so reading indexes 7 down
                // to 0 writes the bits highest first and the parsed number equals the byte value;
                // 'A' gives "01000001", which is 65.
                for (int i = 0; i < 8; i++)
                {
                    if (binarykey[7 - i])
                    {
                        strbinarykey = strbinarykey + "1";
                    }
                    else
                    {
                        strbinarykey = strbinarykey + "0";
                    }
                }
                int keynum = System.Convert.ToInt32(strbinarykey, 2);//convert a binary string to decimal number.

                // ISO-8859-1 maps each character from 0 to 255 to one byte of the same value, so
                // the value character yields exactly eight bits.
                System.Collections.BitArray binaryvalue = new System.Collections.BitArray(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(kvp.Value.ToString()));
                int indexinbit = 0;

                foreach (Object val in binaryvalue)
                {
                    if (val.ToString().Equals("True"))
                    {
                        int indexfield = indexinbit + 8 * (keynum - 1);
                        fieldIdList.Add(indexfield);
                    }
                    indexinbit++;
                }
            }
        }
        /// <summary>
        /// Uses the same bit decoding as ConvertAsciiToID, but keeps only ids found in
        /// InstField.FieldDic and returns true if any kept field is a fundamental field.
        /// </summary>
        internal bool ConvertAsciiToInstFieldList(ref List<InstField> fieldList, ref Dictionary<char, char> tempFieldReq)
        {
            bool isGetFund = false;
            foreach (var kvp in tempFieldReq)
            {
                System.Collections.BitArray binarykey = new System.Collections.BitArray(System.Text.Encoding.ASCII.GetBytes(kvp.Key.ToString()));
                string strbinarykey = "";
                for (int i = 0; i < 8; i++)
                {
                    if (binarykey[7 - i])
                    {
                        strbinarykey = strbinarykey + "1";
                    }
                    else
                    {
                        strbinarykey = strbinarykey + "0";
                    }
                }
                int keynum = System.Convert.ToInt32(strbinarykey, 2);//convert a binary string to decimal number.

                System.Collections.BitArray binaryvalue = new System.Collections.BitArray(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(kvp.Value.ToString()));
                int indexinbit = 0;

                foreach (Object val in binaryvalue)
                {
                    if (val.ToString().Equals("True"))
                    {
                        int indexfield = indexinbit + 8 * (keynum - 1);
                        if (InstField.FieldDic.ContainsKey(indexfield))
                        {
                            fieldList.Add((InstField)InstField.FieldDic[indexfield]);
                            if (((InstField)InstField.FieldDic[indexfield]).IsFundamentalField)
                            {
                                isGetFund = true;
                            }
                        }
                    }
                    indexinbit++;

                }
            }
            if (isGetFund) return true;
            return false;
        }
        /// <summary>
        /// Splits the string into consecutive two-character pairs, first character as key and
        /// second as value, so "AbCd" gives A→b and C→d. An odd trailing character is ignored, and
        /// a repeated key character makes Dictionary.Add throw.
        /// </summary>
        internal void AddTempField(string strFieldRqst, ref Dictionary<char, char> tempFieldReq)
        {
            int i = 0;
            for (int j = 0; j < strFieldRqst.Length / 2; j++)
            {
                tempFieldReq.Add(strFieldRqst[i], strFieldRqst[i + 1]);
                i = i + 2;
            }
        }
        #endregion - End RegisterQuoteSymbol-

        #endregion -Message Resp-
    }
    #endregion ServerHandler
}
