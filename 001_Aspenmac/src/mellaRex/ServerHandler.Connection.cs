/*
 * Logs a client in to the server over a new CClientSocket, routes every message the socket raises,
 * and turns server replies and notices into JSON messages for the native side through
 * SendDataJsonToNative. Authentication must run first: it creates ServerSocket, hooks
 * socket__eReceive and the connection-down and log handlers, sends the validate request, and
 * starts the receive loop. socket__eReceive dispatches on message type. Synchronous responses go
 * to HandleServerSynchResponse, which finds the outstanding request by sequence number in
 * _seqNumHandler, calls a per-request handler, and clears the number once the last part has
 * arrived. Blackbox and ticker payloads are decoded into BlackboxResponse and NotifyXTicker
 * objects. Connection-state messages are deduplicated through _strLastConnectionStateID under
 * lock(this).
 */
using System;
using System.Net;
using System.Text;
using SelreVel.IO;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.asapClientRqst;
using asapServerResp = SelreVel.Core.Msg.asapServerResp;
using asapClientRqst = SelreVel.Core.Msg.asapClientRqst;
using System.Security.Cryptography;
using SelreVel.Core.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TSNS;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.API;
using SelreVel.Core.API.XTicker;
using SelreVel.SQLiteEntity;
using IIQInvestService;
using ELNODOR.ChartAdapter;

namespace mellaRex
{
    public partial class ServerHandler
    {
        /// <summary>
        /// Returns 0 when the login succeeds or when the login name is empty. Returns -2 for
        /// service codes 117 or 101, -1 for 115, and the server's ServiceRetCode for any other
        /// rejected validate. Returns -3 when the socket cannot connect or no validate response
        /// comes back. If an exception is thrown after a response was parsed, it returns that
        /// response's ServiceRetCode instead of -3.
        /// </summary>
        public int Authentication()
        {
            // OpenSSLReq only seeds tmpByteArr. That buffer is replaced by the validate request's
            // bytes before anything is sent.
            ClientOpenSSL OpenSSLReq = new ClientOpenSSL(_sesId);
            asapClientRqst.ValidateLongUserRqst validReq = null;
            asapServerResp.ValidateResponse validResp = null;
            string strError = null;
            byte[] tmpByteArr = OpenSSLReq.Bytes;
            byte[] outBuff = null;

            try
            {
                LogInfo("Client[{0}] login...", m_strLoginName);
                LogDebug("Client login request [{0}]", m_platFormInfo);
                //////////////////////////////////////////
                //Create ClientSocket connection
                //////////////////////////////////////////
                ServerSocket = new CClientSocket(m_strLoginName);
                // These handlers are attached before Connect, so drops and log lines raised during
                // the connect attempt already reach this handler.
                ServerSocket._eReceive += new OnReceive(socket__eReceive);
                ServerSocket._eConnectionDown += new OnConnectionDown(ServerSocket__eConnectionDown);
                ServerSocket._eLogInfoNative += new OnLogInfoNative(LogInfo);
                ServerSocket._eLogErrorNative += new OnLogErrorNative(LogError);
                ServerSocket._eLogDebugNative += new OnLogDebugNative(LogDebug);
                ServerSocket._eOnSendMailConnectServerError += new OnSendMailConnectServerError(SendMailConnectJaccError);

                //Connect to WSA
                string strAspenSvr = (m_strServerAddress == null) ? Config.AspenServer : m_strServerAddress;

                // strError is filled by Connect on failure and is written to the -3 log line
                // below.
                if (ServerSocket.Connect(strAspenSvr, ref strError) == true)
                {

                    int sn = 0;
                    // An empty login name skips credential validation. The socket still gets the
                    // session and starts receiving, and the method reports success.
                    if (m_strLoginName == "")
                    {
                            ServerSocket.Session = this.ClientSession;
                            ServerSocket.BeginReceiveMessage();
                            return 0;
                    }
                    ///////////////////Login With Long Username/////////////
                    if (m_platFormInfo.Server_Url == null)
                    {
                        // Without a Server_Url, the shorter constructor is used. Otherwise the
                        // server URL, the literal "OA" and the socket's local IP are sent as well.
                        validReq = new asapClientRqst.ValidateLongUserRqst(m_strLoginName, m_strPassword,
                              m_strNewPassword, 2);

                    }
                    else
                    {
                        validReq = new asapClientRqst.ValidateLongUserRqst(m_strLoginName, m_strPassword,
                                m_strNewPassword, 2, m_platFormInfo.Server_Url, "OA", ServerSocket.LocalIPAddr);

                    }
                    tmpByteArr = validReq.Bytes;
                    BaseClientSynchRqst tmpRequest = validReq;
                    // The request is registered with _seqNumHandler before sending. The slot is
                    // cleared right after the synchronous reply, so the receive path never sees it
                    // as an outstanding request.
                    sn = _seqNumHandler.addNewSeqNum(tmpRequest);
                    //Send validate request to WSA
                    if (ServerSocket.SendMessageAndWaitForResponseData(tmpByteArr, out outBuff))
                    {
                        // Every validate reply, successful or not, resets the news service state
                        // to Closed.
                        newsOpenServiceState = NewsOpenServiceState.Closed;
                        _seqNumHandler.clearSeqNum(sn);
                        //received response
                        validResp = new asapServerResp.ValidateResponse(outBuff);
                        /////////////////////////////////////////
                        //Authentication Success 
                        /////////////////////////////////////////
                        if (validResp.wasSuccessful())
                        {
                            // Chart initialisation needs both this handler and the validate
                            // response, so it runs only when a session exists.
                            if (this.ClientSession != null)
                            {
                                AspenChart.InitAspenChartInstance(this, validResp);  
                            }
                            Profile = validResp.ProfileLabel;
                            FeatureBit = validResp.FeatureBits;
                            // The session is attached to the socket before BeginReceiveMessage, so
                            // messages read by the receive loop already have a session to be
                            // delivered to.
                            ServerSocket.Session = this.ClientSession;


                            if (EnableTSE)
                            {
                                // The local database is pre-processed only when EnableTSE is set,
                                // and before the receive loop starts.
                                AspenChart.PreProcessLocalDatabase(ServerSocket.Session);
                            }

                            //begin receive message 
                            ServerSocket.BeginReceiveMessage(); 
                            // This blocks until the chart client reports a ready connection state.
                            // Only then is the server-info request sent.
                            this.ClientSession.AspenChartClient.WaitForConStateReady(); 

                            LogInfo("Client[{0}] login success", m_strLoginName);

                            //send request for server information
                            GetServerInfoRqst getSvrInfoRqst = new GetServerInfoRqst(2);
                            // The reply to this request arrives asynchronously through
                            // HandleServerSynchResponse, which retries it up to three times on
                            // failure.
                            SendDataToServer(getSvrInfoRqst);

                            return 0;
                        }
                        else
                        {
                            // Closing errors are swallowed, so a failed close never hides the
                            // login result computed below.
                            try
                            {
                                if (ServerSocket.Connected)
                                    ServerSocket.Close();
                            }
                            catch (Exception e)
                            {
                            }
                            // These two service codes are reported as a credential failure (-2).
                            // 115 is reported as -1, and every other code is passed through
                            // unchanged.
                            if (validResp.ServiceRetCode == 117 || validResp.ServiceRetCode == 101)
                            {
                                LogError("Client[{0}] login failed", m_strLoginName);
                                return -2;
                            }
                            else if (validResp.ServiceRetCode == 115)
                            {
                                LogError("Client[{0}] Cannot connect Server", m_strLoginName);
                                return -1;
                            }
                            else
                            {
                                LogError("Client[{0}] Service in Server Error", m_strLoginName);
                                return validResp.ServiceRetCode;
                            }
                        }
                    }
                    else
                    {
                        // A failed send-and-wait leaves validResp null. Execution therefore falls
                        // through to the final -3 return after the socket is closed.
                        try
                        {
                            if (ServerSocket.Connected)
                                ServerSocket.Close();
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                else
                {
                    // Connect failed, so the socket is closed and -3 is returned without sending
                    // any request.
                    if (ServerSocket != null)
                        ServerSocket.Close();

                    LogError("Client[{0}] Cannot Connect to WSA[{2}]: {1}", m_strLoginName, strError, strAspenSvr);

                    return -3;
                }
            }
            catch (Exception e)
            {
                LogError("Authentication: {0}", e.ToString());
            }
            // This is reached after an exception or a failed send. A parsed response means the
            // server answered, so its code is returned instead of -3.
            if (validResp != null)
            {
                LogError("Client[{0}] Service in Server Error", m_strLoginName);
                return validResp.ServiceRetCode;
            }
            LogError("Client[{0}] Cannot Connect WSA", m_strLoginName);
            return -3;
        }

        /// <summary>
        /// Sends a service-18 subscribe message for this device through the session's blackbox
        /// path, as one uncompressed part. The built-in metadata keys always win over keys of the
        /// same name supplied in data["MetaData"].
        /// </summary>
        public void SendDesktopSubscribeNotificationMessage(ClientSession cs, JsonObject data)
        {
            string settingStr = null;
            string error = null;

            SubscribeMessage message = new SubscribeMessage();

            message.ServiceID = 18;
            message.ProductionFlag = true;
            message.GroupID = 1;
            message.DeviceName = Environment.MachineName;
            // M_platFormInfo supplies the device token. The remaining device fields come from the
            // running environment and the given session.
            message.DeviceTokenID = M_platFormInfo.DeviceTokenID;
            message.OSVersion = Environment.OSVersion.Version.ToString();
            message.OSName = "MacOS";
            message.Username = cs.LoginName;
            message.ServerName = cs.ServerName;

            Dictionary<string, string> metaData = new Dictionary<string, string>();
            metaData.Add("AppName", "AM_IQ_MAC");
            metaData.Add("AppVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            metaData.Add("AppPath", Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            metaData.Add("AGChartVersion", AGChartInfo.GetVersion());
            metaData.Add("IPAddress", cs.DeviceEndPoint());
            metaData.Add("DeviceType", "Mac");

            // The caller's MetaData must be a flat JSON object of string values so it can
            // deserialize into a string dictionary. A built-in key with the same name, for example
            // "DeviceType", keeps its built-in value.
            if (data != null && data["MetaData"] != null)
            {
                Dictionary<string, string> extendedMetaData = JsonConvert.DeserializeObject<Dictionary<string, string>>(data["MetaData"].ToString());

                foreach (var keyPair in extendedMetaData)
                {
                    if (!metaData.ContainsKey(keyPair.Key))
                        metaData.Add(keyPair.Key, keyPair.Value);
                }
            }

            // The metadata is serialised to a JSON string and stored as one string property, so
            // the message JSON built next contains it as nested text.
            settingStr = JsonConvert.SerializeObject(metaData);

            message.MetaData = settingStr;

            settingStr = JSONTools.ObjectToJSON(message, ref error);
            // If the message cannot be serialised, JSONTools returns null and nothing is sent. The
            // error text is not logged.
            if (settingStr == null) return;

            //send to Server
            BlackboxRequest request = new BlackboxRequest()
            {
                IsLast = true,
                RequestID = Guid.NewGuid().ToString("N"),
                IsCompress = false,
                TypeOfService = 18,
                ClientSessionID = cs.ClientID,
                Data = settingStr,
            };

            cs.Server.ProcessBlackbox(request, false);
        }


        public void ConnectedServer(string connectedIP)
        {
        }

        /// <summary>
        /// Forwards the socket's connect-error notification, with the server IP, to
        /// _eOnSendMailConncetJaccError.
        /// </summary>
        public void SendMailConnectJaccError(string serverIP)
        {
            _eOnSendMailConncetJaccError(serverIP);

        }

        /// <summary>
        /// Raised by the socket when the link drops. The parameter shadows the field of the same
        /// name and is not used.
        /// </summary>
        public void ServerSocket__eConnectionDown(string m_strLoginName)
        {
            lock (this)
            {
                // A drop is reported only when the server did not kick the client, the socket is
                // not in its retry-login phase, and this connection-state ID has not been reported
                // yet. CheckSocketConnection shares the same ID, so whichever path reports a given
                // drop first suppresses the other.
                if (_iskickByServer == false && ServerSocket._isRetryLogging == false &&
                     _strLastConnectionStateID != ServerSocket._strConnectionStateID)
                {
                    _strLastConnectionStateID = ServerSocket._strConnectionStateID;

                    //display connection down
                    ConnectionResponse newCon = new ConnectionResponse();
                    newCon.ErrorCode = -1;
                    newCon.Description = "Connection Down";
                    // The chart layer is told about the drop before the native side gets the -1
                    // "Connection Down" message.
                    AspenChart.ProcessConnectionDown(clientSession);
                    SendDataJsonToNative(ClientSession, newCon);
                }
            }
        }


        /// <summary>
        /// Reports the link state to the native side. 0 means connected, -2 means session timeout,
        /// and -1 means down. Connected and timeout replies are sent on every call, while a down
        /// reply is sent once per connection-state ID.
        /// </summary>
        public void CheckSocketConnection(ClientSession cs, bool IsSessionTimeout)
        {
            if (ServerSocket.Connected)
            {
                ConnectionResponse newCon = new ConnectionResponse();
                newCon.ErrorCode = 0;
                newCon.Description = "Connected";
                SendDataJsonToNative(cs, newCon);
            }
            else if (IsSessionTimeout)
            {

                ConnectionResponse newCon = new ConnectionResponse();
                newCon.ErrorCode = -2;
                newCon.Description = "Session time out";
                SendDataJsonToNative(cs, newCon);
            }
            else
            {

                // The lock and the ID comparison match ServerSocket__eConnectionDown, so both
                // paths together produce one -1 message per drop.
                lock (this)
                {
                    //display connection down
                    if (_strLastConnectionStateID != ServerSocket._strConnectionStateID)
                    {
                        _strLastConnectionStateID = ServerSocket._strConnectionStateID;

                        ConnectionResponse newCon = new ConnectionResponse();
                        newCon.ErrorCode = -1;
                        newCon.Description = "Connection Down";
                        SendDataJsonToNative(cs, newCon);
                    }
                }
            }

        }

        /// <summary>
        /// Receive callback from the socket. The type checks run in order and the first match
        /// handles the message. Any exception is logged here and not passed back to the socket.
        /// </summary>
        private void socket__eReceive(String strLoginName, AspenMsg aspenMsg)
        {
            try
            {
                if (aspenMsg is BaseServerNotice)
                {
                    HandleNotice(strLoginName, (BaseServerNotice)aspenMsg);
                }
                else if (aspenMsg is BaseSSL)
                {
                    Console.WriteLine("BaseSSL");
                }
                else if (aspenMsg is KeepAlive)
                {
                    // Each server heartbeat is answered by sending a KeepAliveResponse to the
                    // native side, not back to the server.
                    KeepAliveResponse keepLiveResponse = new KeepAliveResponse();
                    SendDataJsonToNative(ClientSession, keepLiveResponse);
                    Console.WriteLine("KeepAlive");
                    LogDebug("Server send heartbeat to Client[{0}]", strLoginName);
                }
                else if (aspenMsg is SocketClose)
                {
                    LogDebug("Aspen Socket Close for client [{0}]", m_strLoginName);
                }
                else if (aspenMsg is asapServerResp.BaseServerSynchResp)
                {
                    HandleServerSynchResponse((BaseServerSynchResp)aspenMsg);
                }
                else
                {
                    LogError("Unexpected message from server: ClientName[{0}] {1}", strLoginName, aspenMsg);
                }
            }
            catch (Exception ex)
            {
                LogError("socket_eReceive: {0}", ex.ToString());
            }
        }

        #region handle asapserverresponse
        /// <summary>
        /// Matches a synchronous response to its outstanding request by sequence number. It then
        /// builds the typed response for that request's service and calls the matching handler. The
        /// number is cleared from _seqNumHandler only when the handler reports the last part
        /// (isLastResp), so multi-part replies keep the slot open.
        /// </summary>
        private void HandleServerSynchResponse(BaseServerSynchResp tempResp)
        {
            int sn = tempResp.Seqnum;
            string strClsName = tempResp.GetType().Name;
            BaseClientSynchRqst request = _seqNumHandler.getOutSeqNum(sn);
            Console.WriteLine(string.Format("=====Response SeqNum:{0}=====", sn));

            if (request == null)
            {
                // Sequence numbers at or above MaxSeqNo are not stored by _seqNumHandler.
                // Unmatched responses in that range are passed to the chart layer instead of being
                // logged as errors.
                if (sn >= _seqNumHandler.MaxSeqNo)
                {
                    //AspenChart Message
                    AspenChart.HandleAspenChartMsgWSAndNative(this.ClientSession, tempResp);
                    return;
                }

                LogError("LoginName: {0} Can't match sequence number:{1}  for msg: {2}", m_strLoginName, sn, tempResp.ToDebugString());
                Console.WriteLine("LoginName: {0} Can't match sequence number:{1}  for msg: {2}", m_strLoginName, sn, tempResp.ToDebugString());
                Console.WriteLine("Not Match = {0}", tempResp);
                return;
            }

            tempResp.Rqst = request;

            // A timed-out request is dropped here and its slot is not cleared. Otherwise its timer
            // is cancelled before the response is processed.
            if (request.IsTimedOut)
            {
                LogError("LoginName: {0} Request timed out:", m_strLoginName, request);
                return;
            }
            else
            {
                request.CancelTimer();
            }

            // The factory re-creates the raw response as the concrete type for request.Service. A
            // null result clears the slot so it cannot match again.
            BaseServerSynchResp resp = asapServerResp.ServerSynchRespFactory.create(tempResp, request.Service);
            if (resp != null)
            {
                string strRespCls = resp.GetType().Name;
            }

            if (resp == null)
            {
                LogError("LoginName: {0} Unable to create response for {1}", m_strLoginName, request);
                _seqNumHandler.clearSeqNum(sn);
                return;
            }

            bool isLastResp = false;
            resp.Rqst = request;


            // The request type is checked in several independent chains. A later chain can
            // overwrite isLastResp set by an earlier one, and a request matching none of them
            // leaves it false.
            if (request is FindMultipleRqst)
            {
                isLastResp = HandleFindMultipleResponse((FindMultipleResp)resp);
            }

            if (request is GetBarsRqst)
            {
                // Bar responses never set isLastResp. The slot stays open, and CheckSetTimer
                // re-arms the request's timer after each part.
                HandleGetBarsResponse((GetBarsResp)resp);
                request.CheckSetTimer();
            }
            else if (request is GetBarsNativeRqst)
            {
                isLastResp = HandleGetNativeResponse((GetBarsNativeResp)resp);
            }
            else if (request is asapClientRqst.GetTicksRqst)
            {
                isLastResp = HandleGetTicksResponse((GetTicksResp)resp);
            }
            else if (request is BlackboxRqst)
            {
                //response                
                isLastResp = HandleBlackboxResp((BlackboxResp)resp); //return if last response or not
                Console.WriteLine(string.Format("=====Response SeqNum:{0},LastResp:{1} =====", sn, isLastResp.ToString()));
            }

            // Symbol, contract and ticker lookups are single-reply requests, so isLastResp is
            // forced true after handling.
            if (request is GetSymbolRqst)
            {
                string strSymbolInRequest = ((GetSymbolRqst)request).Symbol;
                LogInfo("Client[{0}] Get first response for symbol[{1}]", m_strLoginName, strSymbolInRequest);
                HandleFindInstrumentResponse((GetSymbolResp)resp);
                isLastResp = true;
            }
            else if (request is GetContractRqst)
            {
                HandleGetContractResponse((GetContractResp)resp);
                isLastResp = true;
            }
            else if (request is QMacrosRqst)
            {
                isLastResp = HandleQMacroResponse((QMacroResp)resp);
            }
            else if (request is GetXTickerRqst)
            {
                HandleXTickerResponse((GetXTickerResp)resp);
                isLastResp = true;
            }
            // News and fixed-format responses leave isLastResp unchanged, so their slots are not
            // cleared here.
            if (request is ThaiNewsRqst)
            {
                LogInfo("Client[{0}] Get news response", m_strLoginName);
                HandleThaiNewsResponse(resp);
            }
            else if (request is GetServerInfoRqst)
            {
                GetServerInfoResp getSvrInforResp = (GetServerInfoResp)resp;

                // On failure the slot is kept and the request is resent. serverInfoRetryCount goes
                // 1, 2, 3 across the resends, and the fourth consecutive failure sends nothing
                // more. Success resets the count to 0.
                if (!resp.wasSuccessful())
                {
                    if (++serverInfoRetryCount <= 3)
                    {
                        //send request for server information
                        GetServerInfoRqst getSvrInfoRqst = new GetServerInfoRqst(2);
                        SendDataToServer(getSvrInfoRqst);
                    }
                    return;
                }

                _timeOfServer = getSvrInforResp.Time;
                _svrName = getSvrInforResp.ServerName;
                LogInfo("Client[{0}] got server information from {1}", m_strLoginName, _svrName);
                serverInfoRetryCount = 0;
                isLastResp = true;
            }
            else if (request is GetServerTimeRqst)
            {
                handleGetServerTimeResponse((GetServerTimeResp)resp);
                isLastResp = true;
                Console.WriteLine("GetServerTimeRqst");
            }
            else if (request is GetServerTimeZoneTextRqst)
            {
                isLastResp = handleServerTimeZoneTextResponse((GetServerTimeZoneTextResp)resp);
                Console.WriteLine("GetServerTimeZoneTextRqst");
            }
            else if (request is GetServerVersionRqst)
            {
                isLastResp = true;
                Console.WriteLine("GetServerVersionRqst");
            }
            else if (request is GetExchangeInfoRqst)
            {
                isLastResp = handleGetExchangeInfoResponse((GetExchangeInfoResp)resp);
            }
            else if (request is BaseFFRqst)
            {
                LogDebug("Handle fixed format response for client [{0}]", m_strLoginName);
                HandleFFResponse(resp);
            }
            else if (request is BaseClientDataRqst)
            {
                isLastResp = HandleCDResponse(resp);
            }
            else if (request is GetFund)
            {
                HandleGetFundResponse((resp as GetFundResp));
                isLastResp = true;
            }
            else if (request is ValidateLongUserRqst)
            {
                HandleChangePassword((ValidateResponse)resp);
                isLastResp = true;
            }

            if (isLastResp)
                _seqNumHandler.clearSeqNum(sn);

        }

        #endregion

        #region Handle Response
        /// <summary>
        /// Converts a validate response into a ChangePasswordResponse for the native side:
        /// ErrorCode 0 on success, -1 otherwise, both tagged with this handler's ClientID.
        /// </summary>
        private void HandleChangePassword(ValidateResponse resp)
        {
            ChangePasswordResponse wlResponse = new ChangePasswordResponse();

            if (resp.wasSuccessful())
            {
                wlResponse.ErrorCode = 0;
                wlResponse.ErrorMessage = "Change password success";
                wlResponse.ClientSessionID = ClientID;
            }
            else
            {
                wlResponse.ErrorCode = -1;
                wlResponse.ErrorMessage = "Fail";
                wlResponse.ClientSessionID = ClientID;
            }


            SendDataJsonToNative(ClientSession, wlResponse);
        }

        public void SendResponseToClient(BaseAspenMessage respMsg)
        {
            SendDataJsonToNative(ClientSession, respMsg);
        }


        /// <summary>
        /// Converts one blackbox response part into a BlackboxResponse for the native side and
        /// returns whether it is the last part. Any exception is logged and returns true, so the
        /// caller clears the sequence number instead of waiting for more parts.
        /// </summary>
        private bool HandleBlackboxResp(BlackboxResp resp)
        {
            try
            {
                BlackboxRqst req = (BlackboxRqst)resp.Rqst;
                BlackboxResp blackboxResp = resp;






                BlackboxResponse response = new BlackboxResponse();
                response.TypeOfService = blackboxResp.Type_Service;
                response.Data = blackboxResp.Service;
                response.RequestID = req.RequestID;

                // The request ID is removed from _TableBBMultipleSeqRequest as soon as any part of
                // its response arrives.
                if (_TableBBMultipleSeqRequest.ContainsKey(req.RequestID))
                    _TableBBMultipleSeqRequest.Remove(req.RequestID);

                LogBlackbox(string.Format("Blackbox Response from WSA Type : {0} , Message Byte : {1} ", response.TypeOfService, resp.Bytes.Length));

                // Type 8 replies are not forwarded and count as final.
                if (response.TypeOfService == 8)
                    return true;

                // Type 44 data goes to the chart client's SQLite manager, together with the
                // response's own IsLast, and is not sent to the native side here.
                if (response.TypeOfService == 44)
                {
                    if (ClientSession.AspenChartClient != null)
                        ClientSession.AspenChartClient.SQLiteMgr.HandleTSSResponse(req.Service, response.Data, blackboxResp.IsLast);

                    return response.IsLast;
                }


                // Byte 5 of the raw message holds the flags. BitArray maps its least significant
                // bit to index 0, so a byte of 0x03 gives IsLast true and IsCompress true, and
                // 0x01 gives IsLast only.
                byte[] bitcode = new byte[] { blackboxResp.Bytes[5] };
                BitArray ba = new BitArray(bitcode);
                response.IsLast = ba[0];
                response.IsCompress = ba[1];

                if (response.IsCompress)
                {
                    LogBlackbox(string.Format("Decompress Blackbox Response from WSA Type : {0} , Message Byte : {1} ", response.TypeOfService, resp.Bytes.Length));
                    // Compressed data is turned back into bytes through code page 1252,
                    // LZW-decoded, converted to bytes again through 1252, and then read as UTF-8
                    // text.
                    var bytesWindows1252 = Encoding.GetEncoding(1252).GetBytes(blackboxResp.Service);
                    string fromWSA = LZWDecoder.DecodeFromCodes(bytesWindows1252);
                    byte[] bytesToJson = Encoding.GetEncoding(1252).GetBytes(fromWSA);
                    response.Data = Encoding.UTF8.GetString(bytesToJson);
                    LogBlackbox(string.Format("Decompress Finish Blackbox Response from WSA Type : {0} , Message Byte : {1} ", response.TypeOfService, resp.Bytes.Length));
                }

                SendDataJsonToNative(ClientSession, response);

                // Type 1 parts are concatenated per RequestID in _SILMsg. The joined text is
                // parsed as JSON only once the last part arrives.
                if (blackboxResp.Type_Service == 1)
                {
                    if (!_SILMsg.ContainsKey(response.RequestID))
                    {
                        _SILMsg.Add(response.RequestID, response.Data);
                    }
                    else
                    {
                        _SILMsg[response.RequestID] += response.Data;
                    }

                    if (response.IsLast == true)
                    {
                        JObject outputData = JObject.Parse(_SILMsg[response.RequestID]);
                        Console.WriteLine(_SILMsg[response.RequestID]);

                    }
                }



                return response.IsLast;
            }
            catch (Exception ex)
            {
                LogError("HandleBlackboxResp Error {0} for client [{1}]", ex.ToString(), m_strLoginName);
                return true;

            }

        }

        /// <summary>
        /// Routes a blackbox notice by service type. Type 0 goes to the web-admin handler. Type 34
        /// becomes a notification payload placed on _qOfNotification. Every other type is decoded
        /// and forwarded to the native side. Errors are logged and the notice is dropped.
        /// </summary>
        private void HandleBlackboxNotice(BlackboxNotice notice)
        {
            try
            {
                if (notice.Type_Service == 0)
                {
                    HandleDeviceFromWebAdmin(notice);
                }
                else if (notice.Type_Service == 34)
                {


                    JObject resData = new JObject();
                    Dictionary<string, string> _metaToAPS = new Dictionary<string, string>();
                    Dictionary<string, JToken> _alert = new Dictionary<string, JToken>();
                    Dictionary<string, object> aps = new Dictionary<string, object>();

                    JObject jsonData = JObject.Parse(notice.Data);
                    string dataToIOS;

                    // Date values are kept in ISO format while the notice JSON is converted to a
                    // dictionary of tokens.
                    foreach (KeyValuePair<string, JToken> dataPair in jsonData.ToObject<Dictionary<string, JToken>>(new JsonSerializer { DateFormatHandling = DateFormatHandling.IsoDateFormat }))
                    {
                        // The "alert" key, matched ignoring case, is moved into a nested
                        // {"aps":{"alert":...}} entry. Every other key is copied to the top level.
                        // Add throws on a repeated key, so the catch below would log it and
                        // enqueue nothing.
                        if (string.Compare(dataPair.Key, "alert", true) == 0)
                        {
                            _alert.Add("alert", dataPair.Value);
                            aps.Add("aps", _alert);
                        }
                        else
                        {
                            aps.Add(dataPair.Key, dataPair.Value);
                        }
                    }

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    // The built payload is serialised into a string and then wrapped as the value
                    // of "APS". The queued text therefore carries it as nested JSON text.
                    data.Add("APS", JsonConvert.SerializeObject(aps, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat }));

                    dataToIOS = JsonConvert.SerializeObject(data);
                    _qOfNotification.Enqueue(dataToIOS);

                   
                }
                else
                {

                    BlackboxResponse notifyResponse = new BlackboxResponse();

                    notifyResponse.TypeOfService = notice.Type_Service;
                    notifyResponse.Data = notice.Data;

                    // The same byte-5 flag layout as in HandleBlackboxResp applies here. Only the
                    // compression bit is read, and it is decoded by the same 1252, LZW and UTF-8
                    // sequence.
                    byte[] bitcode = new byte[] { notice.Bytes[5] };
                    BitArray ba = new BitArray(bitcode);
                    notifyResponse.IsCompress = ba[1];

                    if (notifyResponse.IsCompress)
                    {
                        string fromWSA = LZWDecoder.DecodeFromCodes(Encoding.GetEncoding(1252).GetBytes(notice.Data));
                        byte[] bytesToJson = Encoding.GetEncoding(1252).GetBytes(fromWSA);
                        notifyResponse.Data = Encoding.UTF8.GetString(bytesToJson);
                    }

                    // A type 8 notice carries its RequestID inside the data. When present, it is
                    // copied onto the response and marked as the last part, so the native side can
                    // match it to its request.
                    if (notice.Type_Service == 8)
                    {
                        JObject requestID = JObject.Parse(notifyResponse.Data);
                        if (requestID["RequestID"] != null)
                        {
                            string reqID = requestID["RequestID"].ToString();
                            notifyResponse.RequestID = reqID;
                            notifyResponse.IsLast = true;
                        }
                    }


                    SendDataJsonToNative(ClientSession, notifyResponse);
                }
            }
            catch (Exception ex)
            {
                LogError("HandleBlackboxNotice Error {0} for client [{1}]", ex.ToString(), m_strLoginName);
            }
        }

        /// <summary>
        /// Answers server-side device commands given in notice.Data. "Log" and "Information" send
        /// text back to the server, "OpenLogConsole" raises a local event, and any other value is
        /// ignored.
        /// </summary>
        private void HandleDeviceFromWebAdmin(BlackboxNotice notice)
        {
            try
            {
                if (notice.Data == "Log")
                {
                    string Str = "";

                    // The handler attached to _eOnGetLogForWebAdmin fills Str through the ref
                    // parameter, and that text is returned to the server as-is.
                    _eOnGetLogForWebAdmin(ref Str);

                    WebAdminAspenMsg dataReturn = new WebAdminAspenMsg(Str);
                    SendDataToServer(dataReturn);
                }
                else if (notice.Data == "Information")
                {
                    // The eight platform fields are joined with commas, in this fixed order, into
                    // one string.
                    WebAdminAspenMsg dataReturn = new WebAdminAspenMsg(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}"
                                                                                , M_platFormInfo.DeviceName
                                                                                , M_platFormInfo.DeviceType
                                                                                , M_platFormInfo.AppVersion
                                                                                , M_platFormInfo.AppBuildVersion
                                                                                , M_platFormInfo.Connection
                                                                                , M_platFormInfo.OSVersion
                                                                                , M_platFormInfo.Free_Storage
                                                                                , M_platFormInfo.Total_Storage));
                    SendDataToServer(dataReturn);
                }
                else if (notice.Data == "OpenLogConsole")
                {
                    _eOnOpenLogConsole();
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                LogError(string.Format("Error DeviceDataToWebadmin : {0}", ex.ToString()));

            }
        }


        /// <summary>
        /// Builds one NotifyXTicker per ticker packet in the notice and sends each to the native
        /// side. Any exception stops the remaining packets and is logged.
        /// </summary>
        internal void HandleXTickerNotice(XTickerNotice notice)
        {
            try
            {
                foreach (XTickerNotice.TickerPacket tickerPack in notice.getData())
                {
                    XTickerData xTickData = new XTickerData(tickerPack.inum);

                    foreach (XTickerNotice.TickerData tickerData in tickerPack.tickerDataCollection)
                    {
                        xTickData.addNotice(tickerData);
                    }

                    XTickerEventArgs ev = new XTickerEventArgs(xTickData);
                    ev.XTickerID = tickerPack.xtickerID;


                    NotifyXTicker xtickerResp = new NotifyXTicker();
                    xtickerResp.XTickerID = tickerPack.xtickerID;

                    Object value = "";
                    int iVal = 0;

                    // Only int fields and the ticker string field are copied into the reply.
                    // Double fields are written to the console only. When both volume and trade
                    // size arrive, whichever comes later in UpdateFields sets Volume.
                    foreach (XTickerData.XTickerField field in ev.Data.UpdateFields)
                    {
                        if (field is XTickerData.IntTickerField)
                        {
                            iVal = ((XTickerData.IntTickerField)field).IntVal;

                            if (field.FieldID == XTickerData.XTickerFieldID.GTFID_BATE)
                            {
                                // (iVal >> 9) == 1 holds only for values 512 to 1023. For example,
                                // 520 gives "B". For 8, the shift gives 0 and bit 3 is set, so it
                                // gives "S". 1032 shifts to 2, so the "B" test fails and bit 3
                                // gives "S". A value matching neither test leaves TradeSide unset.
                                if ((iVal >> 9) == 1)
                                {
                                    xtickerResp.TradeSide = "B";
                                }
                                else if ((iVal & 8) == 8)
                                {
                                    xtickerResp.TradeSide = "S";
                                }
                            }
                            else if (field.FieldID == XTickerData.XTickerFieldID.GTFID_TRADE)
                            {
                                xtickerResp.Trade = iVal.ToString();
                            }
                            else if (field.FieldID == XTickerData.XTickerFieldID.GTFID_VOLUME || field.FieldID == XTickerData.XTickerFieldID.GTFID_TRADESIZE)
                            {
                                xtickerResp.Volume = iVal.ToString();
                            }
                            else if (field.FieldID == XTickerData.XTickerFieldID.GTFID_PREV)
                            {
                                xtickerResp.Prev = iVal.ToString();
                            }
                            else if (field.FieldID == XTickerData.XTickerFieldID.GTFID_TIME)
                            {
                                xtickerResp.TradeTime = iVal.ToString();
                            }
                            else if (field.FieldID == XTickerData.XTickerFieldID.GTFID_UNITS)
                            {
                                xtickerResp.Units = iVal.ToString();
                            }

                        }
                        else if (field is XTickerData.StringTickerField)
                        {
                            value = ((XTickerData.StringTickerField)field).StringVal.ToString();

                            if (field.FieldID == XTickerData.XTickerFieldID.GTFID_TICKER)
                                xtickerResp.Symbol = value.ToString();//Instrument

                        }
                        else if (field is XTickerData.DoubleTickerField)
                        {
                            value = ((XTickerData.DoubleTickerField)field).DoubleVal.ToString();
                            Console.Write(string.Format("{0} ", value));
                        }

                        else
                        {
                            value = "";
                        }
                    }
                    SendDataJsonToNative(ClientSession, xtickerResp);
                }
            }
            catch (Exception ex)
            {
                LogError("HandleXTickerNotice Error {0} for client [{1}]", ex.ToString(), m_strLoginName);
            }
        }
        #endregion

    }
}
