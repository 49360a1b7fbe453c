/*
 * Manages one server connection's client-side state and turns caller requests into server
 * messages. It covers login credentials, TSE options read from login metadata, file-service
 * operations and fixed-format page lookups. Each Process method copies the caller's ID into a
 * server request and sends it with SendDataToServer. Server replies come back through
 * HandleCDResponse or HandleFFResponse; multi-part file data is buffered in requestMap until the
 * final part, then returned as JSON through SendDataJsonToNative. The constructor stores
 * credentials and hooks session logging, Start stops any earlier run, launches the sender thread
 * and authenticates, and Stop waits for that thread before closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Text;
using IMellaRex;
using IIQInvestService;

namespace mellaRex
{
    public partial class ServerHandler
    {
        private System.DateTime _timeOfServer = default(System.DateTime);
        private string _svrName;
        private System.Globalization.CultureInfo _enUS = new CultureInfo("en-US");
        public CClientSocket ServerSocket;
        private ClientSession clientSession;    //instance of client session
        public SelreVel.Core.Util.SeqNumHandler _seqNumHandler = new SelreVel.Core.Util.SeqNumHandler();
        private System.Collections.Generic.Dictionary<string, int> _TableBBMultipleSeqRequest = new System.Collections.Generic.Dictionary<string, int>();
        public event OnConnectionDownEventHandler _eOnConnectionDown;
        public event OnMessageResponse _eOnMessageResp;
        public event OnLog _eOnLog;
        public event OnMessageResponseNative JsonString;
        public event OnIpConnectedServer _eOnIpConnectedServer;
        public event OnSendMailConncetJaccError _eOnSendMailConncetJaccError;
        public event OnSendMailConnectServiceBackendError _eOnSendMailConnectServiceBackendError;
        public event OnSetMailFlagServiceBackend _eOnSetMailFlagServiceBackend;
        public event OnMessageResponseForLogConsole _eOnMessagelog;                   //Add for log console
        public event OnMessageResponseForBlackboxExtraConsole _eOnMessageBlackboxLog; //Add for blackbox extra console
        public event OnGetLogForWebAdmin _eOnGetLogForWebAdmin;
        public event OnOpenLogConsole _eOnOpenLogConsole;       //for multi log console
        public event OnStatusResponseForLogConsole _eOnStatuslog;                     //Add for log console
        public event OnMessageChangeStateisRetry _eOnChangeStateisRetry; //for retry change state pattern
        private SelreVel.Core.Msg.KeepAlive _hb = new SelreVel.Core.Msg.KeepAlive();
        private System.Collections.Generic.Queue<BaseAspenMessage> _qOfAspenMsg = new System.Collections.Generic.Queue<BaseAspenMessage>();
        public static System.DateTime _dtLastSendNotificationSignal;
        private System.Collections.Generic.Dictionary<string, string> _SILMsg = new System.Collections.Generic.Dictionary<string, string>();
        public QuoteNotifyTable _quoteNotifyTable = new QuoteNotifyTable();
        private Thread _tSendMessageToClient;
        /// <summary>
        /// Auto-reset signal for the sender thread; Stop sets it so a thread waiting on it wakes up
        /// and can see that _isSendMessageThreadAlive has been cleared.
        /// </summary>
        private System.Threading.AutoResetEvent _signalSendMsgToClient = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Start sets this to true and Stop clears it to ask the sender thread to finish.
        /// </summary>
        private bool _isSendMessageThreadAlive = false;
        /// <summary>
        /// Stop keeps polling while this is false and only goes on to close the socket once it is
        /// true.
        /// </summary>
        private bool _isSendMessageThreadStop = true;
        public bool _iskickByServer = false ;
        private int _sesId = 1;
        private int _packetWSASent = 0;
        private int _packetWSAReceive = 0;
        private string m_strServerAddress = null;
        private string m_strLoginName = null;
        private string m_strPassword = null;
        private string m_strNewPassword = null;
        private string m_strUserIP = null;
        private PlatformInfo m_platFormInfo = null;
        private Dictionary<string, string> m_loginReqMetaData = null;
        private bool m_enableTSE = false;
        private bool m_TSEDelay = false;
        private string m_TSEPackage = "";
        private Dictionary<string, object> m_clientAppParams = null;
        private UInt32 featureBit;
        private string profile;
        private int serverExchangeInfoRetryCount;
        public string ClientID;
        private const int MAX_INIT_MSG_RETRY_COUNT = 3;
        private int serverInfoRetryCount;
        private int serverTimeRetryCount;
        private int serverHolidaysRetryCount;
        private int serverTimeZoneTextRetryCount;
        public SelreVel.Core.API.ThaiNews.ThaiNewsHandler ThaiNewsHandler;
        public NewsOpenServiceState newsOpenServiceState;
        public int NewsClientID;
        public string DownloadURL;
        public string QueryList;
        public string OpenWebKeyword;
        public bool IsSupportSymbolInHeadline;
        public int BytesReceived;
        public int BytesSent;
        internal UInt32 FeatureBit
        {
            get { return featureBit; }
            set
            {
                featureBit = value;
            }
        }
        internal string Profile
        {
            get { return profile; }
            set
            {
                profile = value;
            }
        }

        internal string M_strLoginName
        {
            get { return m_strLoginName; }
            set
            {
                m_strLoginName = value;
            }
        }

        internal string M_strPassword
        {
            get { return m_strPassword; }
            set
            {
                m_strPassword = value;
            }
        }
        internal string M_strNewPassword
        {
            get { return m_strNewPassword; }
            set
            {
                m_strNewPassword = value;
            }
        }

        internal string M_strServerAddress
        {
            get { return m_strServerAddress; }
            set
            {
                m_strServerAddress = value;
            }
        }
        internal PlatformInfo M_platFormInfo
        {
            get { return m_platFormInfo; }
            set { m_platFormInfo = value; }
        }

        internal ClientSession ClientSession
        {
            get { return clientSession; }
            set
            {
                clientSession = value;
            }
        }

        internal Dictionary<string, string> M_loginReqMetaData
        {
            get
            {
                return m_loginReqMetaData;
            }

            set
            {
                // Assigning the metadata also re-parses the TSE options, so the TSE getters and
                // ClientAppParams reflect the last dictionary assigned.
                m_loginReqMetaData = value;
                // Without an EnableTSE key (or with null metadata) only m_enableTSE is reset to
                // false; TSEDelay, TSEPackage and ClientAppParams keep whatever an earlier
                // assignment left in them.
                if (m_loginReqMetaData != null && m_loginReqMetaData.ContainsKey(CONFIG_ENABLE_TSE))
                {
                    // The value is trimmed and lower-cased, so " TRUE " enables TSE, while any
                    // other text, such as "yes" or "1", disables it.
                    m_enableTSE = m_loginReqMetaData[CONFIG_ENABLE_TSE].Trim().ToLower().Equals("true");
                    m_TSEPackage = "";
                    m_TSEDelay = false;
                    // The parameter dictionary is rebuilt on each parse and always starts with the
                    // EnableTSE flag.
                    m_clientAppParams = new Dictionary<string, object>() { { CONFIG_ENABLE_TSE, m_enableTSE } };

                    if (m_enableTSE)
                    {
                        // A TSEPackage key takes priority: TSEDelay is read only when no package
                        // is given. For example, {EnableTSE:"true", TSEPackage:"\"pro\""} yields
                        // package "PRO" with delay false, even if TSEDelay is also "true".
                        if (m_loginReqMetaData.ContainsKey(CONFIG_TSE_PACKAGE))
                        {
                            m_TSEPackage = m_loginReqMetaData[CONFIG_TSE_PACKAGE].Replace("\"", "").Trim().ToUpper();
                        }
                        else if (m_loginReqMetaData.ContainsKey(CONFIG_TSE_DELAY))
                        {
                            m_TSEDelay = m_loginReqMetaData[CONFIG_TSE_DELAY].Trim().ToLower().Equals("true");
                            if (m_TSEDelay)
                            {
                                // With no package key and a delay of "true", the package name
                                // becomes "DELAY".
                                m_TSEPackage = "DELAY";
                            }
                        }
                        // The delay and package entries are added only when TSE is enabled; when
                        // it is disabled the dictionary holds just EnableTSE=false.
                        m_clientAppParams.Add(CONFIG_TSE_DELAY, m_TSEDelay);
                        m_clientAppParams.Add(CONFIG_TSE_PACKAGE, m_TSEPackage);
                    }
                }
                else
                {
                    m_enableTSE = false;
                }
            }
        }
        internal bool EnableTSE
        {
            get { return m_enableTSE; }
        }
        internal bool TSEDelay
        {
            get { return m_TSEDelay; }
        }
        internal string TSEPackage
        {
            get { return m_TSEPackage; }
        }

        /// <summary>
        /// Stays null until metadata containing the EnableTSE key has been assigned.
        /// </summary>
        internal IDictionary<string, object> ClientAppParams
        {
            get { return m_clientAppParams; }
        }

        /// <summary>
        /// Keys looked up in the login metadata by the M_loginReqMetaData setter and used as the
        /// keys of ClientAppParams.
        /// </summary>
        public const string CONFIG_ENABLE_TSE = "EnableTSE";
        public const string CONFIG_TSE_DELAY = "TSEDelay";
        public const string CONFIG_TSE_PACKAGE = "TSEPackage";

        public void ProcessDownloadFile(ClientDataGetFileRequest downloadFileReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataGetFileRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataGetFileRqst(downloadFileReq.Branch, downloadFileReq.Filename);
            // The caller's ID travels with the request so HandleClientDataResponse can put it back
            // into the FileServiceResponse it returns.
            cd.RequestID = downloadFileReq.ID;

            SendDataToServer(cd);
        }

        public void ProcessUploadFile(ClientDataWriteFileRequest uploadFileReq)
        {
            // The text payload is encoded as UTF-8 before the factory builds the write messages
            // from it.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(uploadFileReq.Data);
            // The factory can yield several write messages for one payload; each gets the same
            // caller ID and is sent in the order the factory produces it.
            foreach (SelreVel.Core.Msg.asapClientRqst.ClientDataWriteFileRqst cd in SelreVel.Core.Msg.asapClientRqst.ClientDataWriteFileRqst.factory(uploadFileReq.Branch, uploadFileReq.Filename, data))
            {
                cd.RequestID = uploadFileReq.ID;

                SendDataToServer(cd);
            }
        }

        public void ProcessCreateDir(ClientDataCreateDirRequest createDirReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataCreateDirRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataCreateDirRqst(createDirReq.Branch, createDirReq.Path);
            cd.RequestID = createDirReq.ID;
            SendDataToServer(cd);
        }

        public void ProcessGetDataDir(ClientDataDirRequest getDataDirReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst(getDataDirReq.Branch, getDataDirReq.Path, getDataDirReq.Recursive);
            cd.RequestID = getDataDirReq.ID;
            SendDataToServer(cd);
        }

        public void ProcessGetFileInfo(ClientDataGetFileInfoRequest getFileInfoReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataGetFileInfoRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataGetFileInfoRqst(getFileInfoReq.Branch, getFileInfoReq.Path);
            cd.RequestID = getFileInfoReq.ID;
            SendDataToServer(cd);

        }

        public void ProcessRenameData(ClientDataRenameRequest getRenameDataReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataRenameRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataRenameRqst(getRenameDataReq.Branch, getRenameDataReq.SourcePath, getRenameDataReq.DestPath);
            cd.RequestID = getRenameDataReq.ID;
            SendDataToServer(cd);
        }

        public void ProcessWildCard(ClientDataDirExRequest getWildCardDataReq)
        {
            // n is the cut point between directory path and file-type pattern. When both '*' and
            // '?' occur, the position of '?' is used because it is checked last.
            int n = 0;
            if (getWildCardDataReq.Path.IndexOf('*') != -1)
            {
                n = getWildCardDataReq.Path.IndexOf('*');
            }
            if (getWildCardDataReq.Path.IndexOf('?') != -1)
            {
                n = getWildCardDataReq.Path.IndexOf('?');
            }
            string path = getWildCardDataReq.Path.Substring(0, n);

            SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst(getWildCardDataReq.Branch, path, getWildCardDataReq.Recursive);
            cd.RequestID = getWildCardDataReq.ID;
            // Setting FileType is what makes HandleClientDataResponse filter and shorten the
            // listing for this request.
            cd.FileType = getWildCardDataReq.Path.Substring(n + 1);
            cd.Path = path;
            SendDataToServer(cd);
        }

        public void ProcessDeleteData(ClientDataDeleteRequest getDeleteDataReq)
        {
            SelreVel.Core.Msg.asapClientRqst.ClientDataDeleteRqst cd = new SelreVel.Core.Msg.asapClientRqst.ClientDataDeleteRqst(getDeleteDataReq.Branch, getDeleteDataReq.Path);
            cd.RequestID = getDeleteDataReq.ID;
            SendDataToServer(cd);
        }
        private Dictionary<SelreVel.Core.Msg.asapClientRqst.QMacrosRqst, SelreVel.Core.BaseCache.BarCacheHandler.QMacroBuilder> qMacroSet = new Dictionary<SelreVel.Core.Msg.asapClientRqst.QMacrosRqst, SelreVel.Core.BaseCache.BarCacheHandler.QMacroBuilder>();

        private Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetBarsRespBatch> getBarsRqsts = new Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetBarsRespBatch>();
        private Dictionary<SelreVel.Core.Msg.asapClientRqst.GetTicksRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetTickRespBatch> getTicksRqsts = new Dictionary<SelreVel.Core.Msg.asapClientRqst.GetTicksRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetTickRespBatch>();
        /// <summary>
        /// Collects the response parts of each client-data request until the final one arrives;
        /// entries are removed on failure or once the data has been joined.
        /// </summary>
        private Dictionary<SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst, List<SelreVel.Core.Msg.asapServerResp.ClientDataResp>> requestMap = new Dictionary<SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst, List<SelreVel.Core.Msg.asapServerResp.ClientDataResp>>();
        
        internal bool HandleCDResponse(SelreVel.Core.Msg.asapServerResp.BaseServerSynchResp resp)
        {
            // The response carries the request it answers, and that request object is the key into
            // requestMap.
            SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst rqst = (SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst)resp.Rqst;
            bool final = ((SelreVel.Core.Msg.asapServerResp.ClientDataResp)resp).isFinal();

            // For synced writes, completion is decided by the request's own final flag rather than
            // the response's.
            if (rqst is SelreVel.Core.Msg.asapClientRqst.ClientDataSyncedWriteRqst)
            {
                final = ((SelreVel.Core.Msg.asapClientRqst.ClientDataSyncedWriteRqst)rqst).isFinal();
            }
            HandleClientDataResponse((SelreVel.Core.Msg.asapServerResp.ClientDataResp)resp);
            // The return value tells the caller whether this request has finished.
            return final;
        }
        SelreVel.IO.ClientDataResponse response;
        private void HandleClientDataResponse(SelreVel.Core.Msg.asapServerResp.ClientDataResp resp)
        {
            FileServiceResponse responseData = null;
            SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst rqst = null;

            try
            {
                rqst = (SelreVel.Core.Msg.asapClientRqst.BaseClientDataRqst)resp.Rqst;

                // A failed part drops any parts already buffered and sends a failure response
                // straight away, so later parts for the same request start a new buffer.
                if (!resp.wasSuccessful())
                {
                    requestMap.Remove(rqst);
                    responseData = new FileServiceResponse(rqst.RequestID, false);
                    SendDataJsonToNative(ClientSession, responseData);
                    return;
                }

                // Only message types that return data are buffered; the list is created on the
                // first part.
                if (rqst.getClientDataMsgType().HasResponseData())
                {
                    if (!requestMap.ContainsKey(rqst))
                    {
                        requestMap.Add(rqst, new List<SelreVel.Core.Msg.asapServerResp.ClientDataResp>());
                    }
                    requestMap[rqst].Add(resp);
                }

                // Non-final parts leave responseData null, so nothing is sent until the last part
                // arrives.
                if (resp.isFinal())
                {
                    byte[] data = null;
                    if (rqst.getClientDataMsgType().HasResponseData())
                    {
                        // Two passes: first the total size is summed, then the bytes are copied in
                        // arrival order. For example, parts of 3 and 5 bytes give an 8-byte array
                        // with the 3-byte part first.
                        int dataSize = 0;
                        foreach (SelreVel.Core.Msg.asapServerResp.ClientDataResp part in requestMap[rqst])
                        {
                            dataSize += part.Data.Length;
                        }
                        data = new byte[dataSize];

                        int i = 0;
                        foreach (SelreVel.Core.Msg.asapServerResp.ClientDataResp part in requestMap[rqst])
                        {
                            byte[] partData = part.Data;
                            for (int j = 0; j < partData.Length; j++)
                            {
                                data[i++] = partData[j];
                            }
                        }
                        requestMap.Remove(rqst);
                    }
                    // File-info types reply with existence, directory flag, modification date
                    // halves and size instead of the joined data.
                    if (rqst.getClientDataMsgType().HasFileInfo())
                    {
                        responseData = new FileServiceResponse(rqst.RequestID, resp.fileExists(), resp.isDirectory(),
                            resp.modDateLow(), resp.modDateHigh(), resp.fileSize());
                    }
                    else
                    {
                        // Types without response data, or with none collected, reply with an empty
                        // string.
                        string tempdata = "";
                        if (data != null)
                        {
                            tempdata = Encoding.UTF8.GetString(data);
                        }

                        responseData = new FileServiceResponse(rqst.RequestID, tempdata);
                    }
                }
            }
            catch (Exception)
            {
                responseData = new FileServiceResponse(rqst.RequestID, false);
            }

            if (responseData != null)
            {
                // FileType is set only for wildcard listings, which are built as
                // ClientDataDirRqst, so the cast matches that request type.
                if(rqst.FileType != null)
                {
                    SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst cdrqst = (SelreVel.Core.Msg.asapClientRqst.ClientDataDirRqst)resp.Rqst;

                    // The listing is NUL-separated; it is rebuilt keeping only entries whose text
                    // contains FileType as a plain substring, not as a pattern.
                    string[] datas = responseData.Data.Split('\0');
                    responseData.Data = "";

                    for (int i = 0; i < datas.Length; i++)
                    {
                        if(datas[i].IndexOf(cdrqst.FileType) != -1)
                        {
                            // Entries containing '/' are reduced to their last segment. A trailing
                            // slash marks a directory, so "a/b/" splits to ["a","b",""] and is
                            // returned as "b/".
                            if (datas[i].IndexOf('/') != -1)
                            {
                                string[] name = datas[i].Split('/');
                                if(name[name.Length - 1] == "")
                                {
                                    responseData.Data += name[name.Length - 2] + "/" + '\0';
                                }
                                else
                                {
                                    responseData.Data += name[name.Length - 1] + '\0';
                                }
                                                             
                            }
                            else
                            {
                                // Entries without '/' lose their first Path.Length characters.
                                // With Path "rep", the entry "report.txt" becomes "ort.txt".
                                int len = cdrqst.Path.Length;
                                responseData.Data += datas[i].Substring(len) + '\0';
                            }
                        }
                    }
                    
                    SendDataJsonToNative(ClientSession, responseData);
                }
                else
                {
                    SendDataJsonToNative(ClientSession, responseData);
                }
             
            }
        }

        public void ProcessGetFixFormatRequest(GetFFRequest ffReq)
        {
            // Page and page type are passed twice to the request constructor, and BtMode is cast
            // to the scan type that the search object expects.
            SelreVel.Core.Msg.asapClientRqst.GetFFRqst cd = new SelreVel.Core.Msg.asapClientRqst.GetFFRqst(ffReq.Page,
                ffReq.PageType, new SelreVel.Core.API.Util.BTSearchType((SelreVel.Core.API.Util.BTSearchType.ScanType)ffReq.BtMode),
                ffReq.Page, ffReq.PageType);

            // The caller's request ID is copied so HandleFFResponse can set it on the reply.
            cd.RequestID = ffReq.RequestID;

            SendDataToServer(cd);

        }

        internal void HandleFFResponse(SelreVel.Core.Msg.asapServerResp.BaseServerSynchResp resp)
        {
            SelreVel.Core.Msg.asapClientRqst.BaseFFRqst rqst = (SelreVel.Core.Msg.asapClientRqst.BaseFFRqst)resp.Rqst;
            // Only GetFFResp responses produce a reply; any other response type is ignored.
            if (resp is SelreVel.Core.Msg.asapServerResp.GetFFResp)
            {
                SelreVel.Core.Msg.asapServerResp.GetFFResp resp2 = resp as SelreVel.Core.Msg.asapServerResp.GetFFResp;
                GetFFResponse response = new GetFFResponse();
                response.RequestID = ((SelreVel.Core.Msg.asapClientRqst.GetFFRqst)rqst).RequestID;
                // On failure the reply carries only the request ID and the service return code.
                if (!resp.wasSuccessful())
                {
                    response.ErrorCode = resp.ServiceRetCode;
                    SendDataJsonToNative(ClientSession, response);
                    return;
                }
                SelreVel.Core.API.FFPage.FFPageHolder ffbuffer = new SelreVel.Core.API.FFPage.FFPageHolder(resp2.Data);
                SelreVel.Core.API.FFPage.FFResponseEventArgs e = new SelreVel.Core.API.FFPage.FFResponseEventArgs(resp2.Page, ffbuffer);
                // The page prefix is built from the GWPad characters with NUL characters skipped.
                string pageno = string.Empty;
                foreach (char ch in ffbuffer.GWPad)
                {
                    if (ch != '\0')
                    {
                        pageno += ch.ToString();
                    }
                }
                if (pageno != string.Empty)
                {
                    int page = ffbuffer.Page;
                    // Page numbers longer than two digits lose their first two digits, and the
                    // rest is parsed as a number. For example, prefix "AB" with page 12345 gives
                    // "AB" + 345 = "AB345", and page 10005 gives "AB5" because the leading zeros
                    // are lost.
                    if (page.ToString().Length > 2)
                    {
                        short num2 = short.Parse(page.ToString().Substring(2, page.ToString().Length - 2));
                        response.PageNo = pageno + num2.ToString();
                    }
                    else
                    {
                        response.PageNo = pageno + ffbuffer.Page.ToString();
                    }
                }
                else
                {
                    // With no prefix, the full page number is used unchanged.
                    response.PageNo = ffbuffer.Page.ToString();
                }
                response.PageCreateTime = ffbuffer.Time;
                // Every type except Non_specify copies the page body into Data; a Non_specify
                // reply has no body.
                switch (CheckFixedFormatPageType(ffbuffer))
                {
                    case FixFormatTypeModel.Non_specify:
                        response.PageType = "Non-Specify";
                        response.PageTypeID = (int)FixFormatTypeModel.Non_specify;
                        break;
                    case FixFormatTypeModel.Text_Page:
                        response.PageTypeID = (int)FixFormatTypeModel.Text_Page;
                        response.PageType = "Text Page";
                        response.Data = new string(ffbuffer.Body);
                        break;
                    case FixFormatTypeModel.Thai_FIxFormat:
                        response.PageTypeID = (int)FixFormatTypeModel.Thai_FIxFormat;
                        response.PageType = "Thai Fixed Format Page";
                        response.Data = new string(ffbuffer.Body);
                        break;
                    case FixFormatTypeModel.Quote_Page:
                        response.PageTypeID = (int)FixFormatTypeModel.Quote_Page;
                        response.PageType = "Quote Page";
                        response.Data = new string(ffbuffer.Body);
                        break;
                    case FixFormatTypeModel.RealTimeQuotePage:
                        response.PageTypeID = (int)FixFormatTypeModel.RealTimeQuotePage;
                        response.PageType = "Real Time Quote Page";
                        response.Data = new string(ffbuffer.Body);
                        break;
                }

                SendDataJsonToNative(ClientSession, response);
            }
        }

        /// <summary>
        /// Classifies a page from its Unicode, wrap, charset, quote-page and real-time flags. The
        /// combinations are checked in order and the first match wins; a null holder or any other
        /// combination gives Non_specify.
        /// </summary>
        private FixFormatTypeModel CheckFixedFormatPageType(SelreVel.Core.API.FFPage.FFPageHolder pageHolder)
        {
            if (pageHolder == null)
            {
                return FixFormatTypeModel.Non_specify;
            }

            // Real-time quote page: Unicode, wrap 8, charset 0, quote page and real-time all set.
            if (pageHolder.BIUnicode && pageHolder.BIWrap == 8 && pageHolder.GWCharSet == 0 && pageHolder.GWQuotePage && pageHolder.GWRTFF == true)
            {
                return FixFormatTypeModel.RealTimeQuotePage;
            }
            // Text page: Unicode, wrap 0, charset 0, quote page set but not real-time.
            if ((pageHolder.BIUnicode && pageHolder.BIWrap == 0) && (pageHolder.GWCharSet == 0 && (pageHolder.GWQuotePage && pageHolder.GWRTFF == false)))
            {
                return FixFormatTypeModel.Text_Page;
            }
            // Quote page: no Unicode, wrap 0, charset 0, and both the quote-page and real-time
            // flags clear.
            if ((pageHolder.BIUnicode == false && pageHolder.BIWrap == 0) && (pageHolder.GWCharSet == 0 && (pageHolder.GWQuotePage == false && pageHolder.GWRTFF == false)))
            {
                return FixFormatTypeModel.Quote_Page;
            }
            // Thai fixed format: Unicode, wrap 16, charset 1, quote page set but not real-time.
            if (pageHolder.BIUnicode && pageHolder.BIWrap == 16 && pageHolder.GWCharSet == 1 && pageHolder.GWQuotePage && pageHolder.GWRTFF == false)
            {
                return FixFormatTypeModel.Thai_FIxFormat;
            }
            return FixFormatTypeModel.Non_specify;
        }

        internal void HandleFFNotice(SelreVel.Core.Msg.asapNotice.BaseServerNotice notice)
        {
        }

        private SelreVel.Core.BaseCache.BarCacheHandler.InstrumentCollection instCollection = new SelreVel.Core.BaseCache.BarCacheHandler.InstrumentCollection();
        private System.Collections.Generic.List<string> _symbolStaleColletion = new System.Collections.Generic.List<string>();
        private SelreVel.Core.BaseCache.BarCacheHandler.QMacroCollection _qMacroCollection = new SelreVel.Core.BaseCache.BarCacheHandler.QMacroCollection();
        private DateTime timecouter = DateTime.Now;
        private int _numberOfSymbolStale = 120; //  number of instrument
        private TimeSpan _timeUntilStopUpdate = new TimeSpan(0, 2, 0); // time untill stop timer       


        internal void HandleObjectNotice(SelreVel.Core.Msg.asapNotice.ObjectNotice notice)
        {
    
        }
        /// <summary>
        /// Midnight of 1970-01-01 parsed with en-US culture, which is the start of Unix time.
        /// </summary>
        private System.DateTime m_baseTime_T = System.DateTime.ParseExact("19700101 00:00:00", "yyyyMMdd HH:mm:ss", new CultureInfo("en-US"));
        private System.Collections.Generic.IDictionary<int, SelreVel.Core.BaseCache.BarCacheHandler.MultiFindBatchElement> multiFindMap = new Dictionary<int, SelreVel.Core.BaseCache.BarCacheHandler.MultiFindBatchElement>();
        private int nextMultiFindID = 1;

        Dictionary<string, TempCounter> _dicOfTempcounter = new Dictionary<string, TempCounter>();
        private string _strLastConnectionStateID = "";
        private Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsNativeRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetBarsRespBatch> _lstgetBarsNativeRqsts = new Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsNativeRqst, SelreVel.Core.BaseCache.BarCacheHandler.GetBarsRespBatch>();
        Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsNativeRqst, SelreVel.Core.Msg.asapServerResp.GetBarsNativeResp> _lstrespBarNatives = new Dictionary<SelreVel.Core.Msg.asapClientRqst.GetBarsNativeRqst, SelreVel.Core.Msg.asapServerResp.GetBarsNativeResp>();

        /* ------------------------------------------------------
       * Method to create instance ServerHandler
           @strServerAddress
           @strLoginName
           @strPassword
           @strNewPassword
       * ---------------------------------------------------- */
        public ServerHandler(ClientSession session, string strServerAddress, string strLoginName, string strPassword, string strNewPassword, string strUSERIP, PlatformInfo platForm, Dictionary<string, string> metaData = null)
        {
            // Values go through the properties, so assigning the metadata below also runs the TSE
            // parsing in the M_loginReqMetaData setter.
            M_strServerAddress = strServerAddress;
            M_strLoginName = strLoginName;
            M_strPassword = strPassword;
            M_strNewPassword = strNewPassword;
            // A missing or blank user IP defaults to the loopback address.
            if (string.IsNullOrWhiteSpace(strUSERIP))
            {
                strUSERIP = "127.0.0.1";
            }
            m_strUserIP = strUSERIP;
            M_platFormInfo = platForm;
            M_loginReqMetaData = metaData;
            // The session must not be null, because its log events are subscribed to right after
            // it is stored.
            this.ClientSession = session;
            this.ClientSession._eLogErrorNative += new ClientSession.OnLogErrorNative(LogError);
            this.ClientSession._eLogInfoNative += new ClientSession.OnLogInfoNative(LogInfo);
            // The chart client manager's starting sequence number is taken from this handler's
            // sequence-number handler.
            ELNODOR.ChartAdapter.AMClientManager.Instance.InitSeqNum = _seqNumHandler.MaxSeqNo;
        }

        /* ------------------------------------------------------
       * Method to Start connection with AP Server
           Prototype function :
               public int Start() 
       * ---------------------------------------------------- */

        public int Start()
        {
            // Stops any earlier sender thread and closes any earlier socket before new ones are
            // started, so two sender threads never run together.
            Stop();

            // The sender thread runs SendAspenMsgToJSB and keeps going until Stop clears
            // _isSendMessageThreadAlive.
            _tSendMessageToClient = new Thread(this.SendAspenMsgToJSB);
            _isSendMessageThreadAlive = true;
            _isSendMessageThreadStop = true;
            _tSendMessageToClient.Start();

            // The result of Authentication is returned as the result of Start.
            return Authentication();
        }

        /* ------------------------------------------------------
       * Method  to  Stop connection with AP Server
           Prototype function :
               public void Stop() 
       * ---------------------------------------------------- */

        public void Stop()
        {
            try
            {
                // The wait only happens if Start has created a sender thread at some point.
                if (_tSendMessageToClient != null)
                {
                    _isSendMessageThreadAlive = false;
                    // The signal wakes the sender thread in case it is blocked waiting for
                    // messages, so it can notice the stop request.
                    _signalSendMsgToClient.Set();
                    // Polls every 100 ms until the thread reports it has stopped; there is no
                    // timeout.
                    while (_isSendMessageThreadStop == false)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception) { }

            // The socket is closed even if stopping the thread threw, because that exception is
            // caught and ignored above.
            CloseSocket();
        }

        /// <summary>
        /// Closes the server socket if there is one and ignores any exception from Close, so Stop
        /// and Start never fail on an already broken socket.
        /// </summary>
        private void CloseSocket()
        {
            try
            {
                if (ServerSocket != null)
                {
                    ServerSocket.Close();
                }
            }
            catch
            {
            }
        }

        int count = 0;
    }
}
