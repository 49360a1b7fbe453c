// Stand-in for the Aspen data server: the loopback listener and one session per client, reading the
// client's asap requests with SelreVel.Core's MsgSplitter and message classes and answering each from
// ServerData in the layout the message classes define.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using SelreVel.Core.API.ThaiNews;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.ServerConnection;
using SelreVel.Core.Util;

namespace AspenServer
{
    public sealed class AsapServer
    {
        private readonly ServerData data;
        private readonly Dictionary<string, byte[]> changedPasswords = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;
        private volatile bool running;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<string, Session> logins = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);

        /// <summary>the pause between two ticks replayed to the XTickers of a session</summary>
        public int ReplayIntervalMs = 1000;

        public AsapServer(ServerData data)
        {
            this.data = data;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        internal ServerData Data
        {
            get { return data; }
        }

        /// <summary>listens on 127.0.0.1:port (0: a free port, see Port)</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            running = true;
            var accept = new Thread(AcceptLoop) { IsBackground = true, Name = "AspenServer accept" };
            accept.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            // the server going down: its sessions' connections close with it
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                lock (clients)
                    clients.Add(client);
                var session = new Session(this, client);
                new Thread(session.Run) { IsBackground = true, Name = "AspenServer session" }.Start();
            }
        }

        /// <summary>the mangled password an account logs in with: the changed one if any, else the data file's</summary>
        internal byte[] MangledPassword(Account account)
        {
            lock (changedPasswords)
            {
                byte[] changed;
                if (changedPasswords.TryGetValue(account.Login, out changed))
                    return changed;
            }
            return HexUtils.convert(new Protect().mangle_pw(account.Password));
        }

        /// <summary>the session now logged in with the account: the one before it, if still on, is closed (logged in elsewhere)</summary>
        internal void LoggedIn(Account account, Session session)
        {
            Session before;
            lock (logins)
            {
                logins.TryGetValue(account.Login, out before);
                logins[account.Login] = session;
            }
            if (before != null && before != session)
                before.Close("Logged in elsewhere");
        }

        internal void ChangePassword(Account account, byte[] mangled)
        {
            lock (changedPasswords)
            {
                changedPasswords[account.Login] = mangled;
            }
        }
    }

    internal sealed class Session
    {
        // ValidateLongUserRqst's layout: the mangled password and the new one, 12 bytes each
        private const int PASSWORD_OFFSET = 145;
        private const int NEW_PASSWORD_OFFSET = 157;
        private const int PASSWORD_LEN = Protect.PASSWORD_LEN;
        // GetXTickerRqst's layout: XTicker id, flags, symbol list
        private const int XTICKER_ID_OFFSET = 17;
        private const int XTICKER_FLAGS_OFFSET = 19;
        private const int XTICKER_INLIST_OFFSET = 41;
        // XTickerFields.xtickerFlags: the fields asked for (none: all), and the deletion of the XTicker
        private const int GT_TRADE = 1 << 1, GT_BIDASK = 1 << 2, GT_PREV = 1 << 3, GT_VOLUME = 1 << 5, GT_SYMBOL = 1 << 6,
            GT_TRADETIME = 1 << 7, GT_UNITS = 1 << 12, GT_OPEN = 1 << 13, XTICKER_DELETE_FLAG = 1 << 14;
        // ClientDataResp's layout: type info, modification date (low, high), size; or the data length and data
        private const int CD_TYPE_INFO_OFFSET = 17;
        private const int CD_LEN_OFFSET = 17;
        private const int CD_MOD_DATE_LOW_OFFSET = 18;
        private const int CD_MOD_DATE_HIGH_OFFSET = 22;
        private const int CD_FILE_SIZE_OFFSET = 26;
        private const int CD_INFO_LEN = 30;
        private const int CD_DATA_OFFSET = 19;
        private const int CD_MAX_DATA = 8192;
        // GetFFRqst's and GetFFResp's layout: page, search mode, page type bit in the flags byte; a page (FFPageHolder's layout):
        // page number (2), time (6), wrap flags (10), gateway flags (14), tag count (24), tags (26), body of 80-column rows (154)
        private const int FF_PAGE_OFFSET = 17;
        private const int FF_MODE_OFFSET = 19;
        private const int FF_COMPRESSED_SIZE_OFFSET = 19;
        private const int FF_DATA_OFFSET = 21;
        private const int FF_PAGE_TYPE_MASK = 0x01;
        private const int PAGE_NUMBER_OFFSET = 2;
        private const int PAGE_TIME_OFFSET = 6;
        private const int PAGE_WRAP_OFFSET = 10;
        private const int PAGE_RTFFCSET_OFFSET = 14;
        private const int PAGE_BODY_OFFSET = 154;
        private const int PAGE_COLUMNS = 80;
        // GetExchangeInfoResp's layout: the main response (count, name and description block sizes), then one per exchange:
        // index, exchange number, holiday id, filter, type, 4 open/close/duration sets, name and description
        private const int EX_COUNT_OFFSET = 17;
        private const int EX_NAME_BLOCK_OFFSET = 19;
        private const int EX_DESCRIPTION_BLOCK_OFFSET = 21;
        private const int EX_MAIN_LEN = 23;
        private const int EX_INDEX_OFFSET = 17;
        private const int EX_EXCHANGE_OFFSET = 19;
        private const int EX_HOLIDAY_ID_OFFSET = 21;
        private const int EX_TYPE_OFFSET = 23;
        private const int EX_OCA_OFFSET = 25;
        private const int EX_NAME_OFFSET = 49;
        // GetContractResp's layout: auto update (17), the contract (19) in the server's 512-byte master-table layout
        // (LegacyInstrument): inum, symbol (its description after its zero byte), type, union mask, exchange, scale, holiday id, last, trade,
        // bid, ask, high, low, prev, open, last time, volume
        private const int CONTRACT_AUTO_UPDATE_OFFSET = 17;
        private const int CONTRACT_OFFSET = 19;
        private const int MTAB_LEN = 512;
        private const int MTAB_SYMBOL_LEN = 42;
        private const int MTAB_SYMBOL = 4, MTAB_TYPE = 46, MTAB_UNION_MASK = 74, MTAB_EXCHANGE = 76, MTAB_SCALE = 80, MTAB_HOL_ID = 82, MTAB_LAST = 93,
            MTAB_TRADE = 97, MTAB_BID = 101, MTAB_ASK = 105, MTAB_HIGH = 109, MTAB_LOW = 113, MTAB_PREV = 117, MTAB_OPEN = 125,
            MTAB_LAST_TIME = 129, MTAB_VOLUME = 141;
        // the trading sessions (open, close: minutes since midnight, 2 bytes each; time zone 1 byte), at most four
        private const int MTAB_OPN_CLS = 54, MTAB_OPN_CLS_SIZE = 5, MTAB_MAX_PERIODS = 4;
        // the sessions' time zone: Aspen's zone 11 (GMT, no summer time), the clock of the data file's times
        private const int TZ_GMT = 11;
        private const int TYPE_STOCK = 1, MASK_STOCK = 2;
        // GetFund's layout: the instrument number (25); GetFundResp's: the packed fundamentals (17)
        private const int FUND_INUM_OFFSET = 25;
        private const int FUND_DATA_OFFSET = 17;
        // NewsNotice's layout: story id, feed number, time, size, category/deletion/keyword counts, then categories, headline, keywords
        private const int NEWS_HANDLE_OFFSET = 17;
        private const int NEWS_NUMBER_OFFSET = 21;
        private const int NEWS_TIME_OFFSET = 25;
        private const int NEWS_SIZE_OFFSET = 29;
        private const int NEWS_CATEGORY_COUNT_OFFSET = 33;
        private const int NEWS_KEYWORD_COUNT_OFFSET = 37;
        private const int NEWS_PACKED_OFFSET = 39;

        private readonly AsapServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();
        private readonly Dictionary<int, string[]> xtickers = new Dictionary<int, string[]>();
        private readonly Dictionary<int, MemoryStream> writes = new Dictionary<int, MemoryStream>();
        private readonly Dictionary<int, string> writePaths = new Dictionary<int, string>();
        private Account account;
        private int nextXTickerID = 1;
        private Thread replay;
        private readonly HashSet<int> watched = new HashSet<int>();

        internal Session(AsapServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            this.stream = client.GetStream();
        }

        internal void Run()
        {
            var splitter = new MsgSplitter(false);
            var buffer = new byte[MsgReader.MAX_BUFFER_SIZE];
            try
            {
                while (true)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        break;
                    splitter.addBytes(buffer, 0, n);
                    AspenMsg msg;
                    while ((msg = splitter.nextMsg()) != null)
                    {
                        if (!HandleOrFail(msg))
                        {
                            client.Close();
                            return;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (MsgException e)
            {
                Console.Error.WriteLine("AspenServer: " + e.Message);
            }
            client.Close();
        }

        /// <summary>a ClosureNotice with its text, then the connection closed</summary>
        internal void Close(string text)
        {
            var notice = new BaseServerNotice(ClosureNotice.TEXT_OFFSET + text.Length + 1) { NoticeType = Notice.CLOSURE_NOTICE };
            BytePacker.writeString(notice.Bytes, text, ClosureNotice.TEXT_OFFSET, text.Length + 1);
            try
            {
                Send(notice);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            client.Close();
        }

        private void Send(AspenMsg msg)
        {
            lock (sendLock)
            {
                stream.Write(msg.Bytes, 0, msg.Bytes.Length);
            }
        }

        private static BaseServerSynchResp Answer(BaseClientSynchRqst rqst, BaseServerSynchResp resp)
        {
            resp.Service = rqst.Service;
            resp.Seqnum = rqst.Seqnum;
            return resp;
        }

        /// <summary>marks a response that more responses to its request follow (the SignalBit)</summary>
        private static BaseServerSynchResp More(BaseServerSynchResp resp, bool more)
        {
            resp.SignalBit = more;
            return resp;
        }

        private static BaseServerSynchResp Failure(BaseClientSynchRqst rqst, RetCodes code)
        {
            var resp = Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN));
            resp.ServiceRetCode = (int)code;
            return resp;
        }

        /// <summary>a request that cannot be served is answered with a failure, as a service that the server lacks: the session and the server go on</summary>
        private bool HandleOrFail(AspenMsg msg)
        {
            try
            {
                return Handle(msg);
            }
            catch (Exception e) when (msg is BaseClientSynchRqst && !(e is IOException || e is ObjectDisposedException))
            {
                Console.Error.WriteLine("AspenServer: can't serve " + msg + ": " + e.Message);
                Send(Failure((BaseClientSynchRqst)msg, RetCodes.ServerUnavailable));
                return true;
            }
        }

        /// <returns>false when the session ends</returns>
        private bool Handle(AspenMsg msg)
        {
            if (msg is KeepAlive)
            {
                Send(new KeepAlive());
                return true;
            }
            if (msg is SocketClose)
                return false;
            if (msg is BaseSSL)
            {
                if (((BaseSSL)msg).SubType == 6)
                {
                    Send(new ServerCloseSSL());
                    return false;
                }
                return true;
            }
            var rqst = msg as BaseClientSynchRqst;
            if (rqst == null)
                return true;
            if (account == null && !MayAskBeforeLogin(rqst.Service))
            {
                Send(Failure(rqst, RetCodes.NotAuthorized));
                return true;
            }
            switch (rqst.Service)
            {
                case ServiceCode.VALIDATE:
                    Validate(new ValidateLongUserRqst(rqst.Bytes));
                    break;
                case ServiceCode.GET_SERVER_INFO:
                    ServerInfo(rqst);
                    break;
                case ServiceCode.GET_SERVER_TIME:
                    Send(Answer(rqst, new GetServerTimeResp(rqst.Seqnum, DateTime.Now)));
                    break;
                case ServiceCode.GET_SERVER_VERSION:
                    ServerVersion(rqst);
                    break;
                case ServiceCode.GET_SERVER_TIME_ZONE_TEXT:
                    string[] lines = server.Data.Server.GetProperty("timeZoneText").EnumerateArray().Select(e => e.GetString()).ToArray();
                    for (int i = 0; i < lines.Length; i++)
                        Send(Answer(rqst, new GetServerTimeZoneTextResp(rqst.Seqnum, lines[i], i == lines.Length - 1)));
                    break;
                case ServiceCode.GET_HOLIDAYS:
                    Send(More(Answer(rqst, new GetHolidaysResp(rqst.Seqnum, server.Data.Holidays.Count, server.Data.Holidays.Count == 1 ? 1 : 0)), server.Data.Holidays.Count > 0));
                    for (int i = 0; i < server.Data.Holidays.Count; i++)
                    {
                        HolidayList h = server.Data.Holidays[i];
                        Send(More(Answer(rqst, new GetHolidaysResp(rqst.Seqnum, i, h.Id, h.Dates, h.Name)), i < server.Data.Holidays.Count - 1));
                    }
                    break;
                case ServiceCode.GET_EXCHANGE_INFO:
                    ExchangeInfo(rqst);
                    break;
                case ServiceCode.GET_CONTRACT:
                    Contract(rqst);
                    break;
                case ServiceCode.GET_SYMBOL:
                    SymbolInfo found = server.Data.FindSymbol(new GetSymbolRqst(rqst.Bytes).Symbol);
                    Send(found == null ? Failure(rqst, RetCodes.SubscriptionCCy) : Answer(rqst, new GetSymbolResp(rqst.Seqnum, found.Inum)));
                    break;
                case ServiceCode.GET_FUND:
                    Fund(rqst);
                    break;
                case ServiceCode.GET_NEWS_INDEX:
                    NewsIndex(new GetNewsIndexRqst(rqst.Bytes));
                    break;
                case ServiceCode.GET_STORY_INFO:
                    int[] ids = new GetStoryInfoRqst(rqst.Bytes).StoryIDs;
                    for (int i = 0; i < ids.Length; i++)
                    {
                        NewsStory story = server.Data.News.FirstOrDefault(n => n.Id == ids[i]);
                        Send(More(story == null ? Failure(rqst, RetCodes.SubscriptionCCy) : Answer(rqst, new GetStoryInfoResp(rqst.Seqnum, story.Id, story.Feed, story.Time, 0, story.Title)), i < ids.Length - 1));
                    }
                    break;
                case ServiceCode.GET_NEWS_STORY:
                    int storyID = new GetNewsStoryRqst(rqst.Bytes).StoryID;
                    Story(rqst, server.Data.News.FirstOrDefault(n => n.Id == storyID), (seq, size) => new GetNewsStoryResp(seq, size), (seq, segment) => new GetNewsStoryResp(seq, segment));
                    break;
                case ServiceCode.GET_NUMBERED_STORY:
                    var numbered = new GetNumberedStoryRqst(rqst.Bytes);
                    NewsStory byNumber = server.Data.News.FirstOrDefault(n => numbered.FeedID != 0 ? n.Feed == numbered.FeedID : n.Title == numbered.StoryName);
                    Story(rqst, byNumber, (seq, size) => new GetNumberedStoryResp(seq, size), (seq, segment) => new GetNumberedStoryResp(seq, segment));
                    break;
                case ServiceCode.THAI_NEWS:
                    ThaiNews(rqst);
                    break;
                case ServiceCode.GET_FF:
                    FixFormatPage(rqst);
                    break;
                case ServiceCode.GET_BARS:
                    Bars(new GetBarsRqst(rqst.Bytes));
                    break;
                case ServiceCode.GET_BARS_NATIVE:
                    NativeBars(new GetBarsNativeRqst(rqst.Bytes));
                    break;
                case ServiceCode.GET_TICKS:
                    Ticks(new GetTicksRqst(rqst.Bytes));
                    break;
                case ServiceCode.QMACROS:
                    QMacro(new QMacrosRqst(rqst.Bytes));
                    break;
                case ServiceCode.GET_XTICKER:
                    XTicker(rqst);
                    break;
                case ServiceCode.BLACKBOX:
                    Blackbox(new BlackboxRqst(rqst.Bytes));
                    break;
                case ServiceCode.SERIAL_KEEP_ALIVE:
                    var ack = Answer(rqst, new BaseServerSynchResp(rqst.Bytes.Length));
                    Array.Copy(rqst.Bytes, AspenMsg.HEADER_LEN, ack.Bytes, AspenMsg.HEADER_LEN, rqst.Bytes.Length - AspenMsg.HEADER_LEN);
                    Send(ack);
                    break;
                case ServiceCode.STOP_UPDATES:
                    Send(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)));
                    break;
                case ServiceCode.SET_NEWS_WATCH:
                    Send(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)));
                    if (new SetNewsWatchRqst(rqst.Bytes).Enabled)
                        foreach (NewsStory story in server.Data.News.OrderBy(n => n.Time))
                            Send(Headline(story));
                    break;
                case ServiceCode.INVALIDATE:
                    Send(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)));
                    account = null;
                    return false;
                default:
                    ClientDataMsgType cdType = ClientDataMsgType.ofService(rqst.Service);
                    if (cdType != null)
                        ClientData(rqst, cdType);
                    else
                        Send(Failure(rqst, RetCodes.ServerUnavailable));
                    break;
            }
            return true;
        }

        private static bool MayAskBeforeLogin(int service)
        {
            return service == ServiceCode.VALIDATE || service == ServiceCode.GET_SERVER_INFO || service == ServiceCode.GET_SERVER_TIME
                || service == ServiceCode.GET_SERVER_VERSION || service == ServiceCode.GET_SERVER_TIME_ZONE_TEXT;
        }

        private void Validate(ValidateLongUserRqst rqst)
        {
            Account a = server.Data.FindAccount(rqst.Login);
            byte[] given = rqst.Bytes.AsSpan(PASSWORD_OFFSET, PASSWORD_LEN).ToArray();
            if (a == null || !given.SequenceEqual(server.MangledPassword(a)))
            {
                Send(Failure(rqst, RetCodes.BadLogin));
                return;
            }
            byte[] newPassword = rqst.Bytes.AsSpan(NEW_PASSWORD_OFFSET, PASSWORD_LEN).ToArray();
            if (newPassword.Any(b => b != 0))
                server.ChangePassword(a, newPassword);
            account = a;
            Send(Answer(rqst, new ValidateResponse(rqst.Seqnum, a.Features, a.Profile)));
            server.LoggedIn(a, this);
            for (int i = 0; i < server.Data.Alerts.Count; i++)
                Send(Alert(i + 1, server.Data.Alerts[i]));
        }

        // AlertNotice's layout: handle (17), then the timeout (21), then the text ending in a zero byte; QData 1 shows it (0 erases)
        private const int ALERT_HANDLE_OFFSET = 17;
        private const int ALERT_TIMEOUT_OFFSET = 21;

        private static BaseServerNotice Alert(int handle, string text)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(text);
            var notice = new BaseServerNotice(ALERT_TIMEOUT_OFFSET + 1 + bytes.Length + 1) { NoticeType = Notice.ALERT_NOTICE, QData = 1 };
            BytePacker.pack4ByteNum(notice.Bytes, ALERT_HANDLE_OFFSET, handle);
            notice.Bytes[ALERT_TIMEOUT_OFFSET] = 3; // the long timeout
            Array.Copy(bytes, 0, notice.Bytes, ALERT_TIMEOUT_OFFSET + 1, bytes.Length);
            return notice;
        }

        private void ServerInfo(BaseClientSynchRqst rqst)
        {
            JsonElement s = server.Data.Server;
            var resp = new GetServerInfoResp(rqst.Seqnum, s.GetProperty("name").GetString());
            resp.Feed = s.GetProperty("feed").GetInt32();
            resp.IDayBarWidth = s.GetProperty("intradayBarWidth").GetInt32();
            resp.TZ = s.GetProperty("timeZoneMinutes").GetInt32();
            resp.TZTextSize = s.GetProperty("timeZoneText").EnumerateArray().Sum(e => e.GetString().Length + 1);
            resp.ServiceMap = s.GetProperty("serviceMap").GetInt32();
            resp.Time = DateTime.Now;
            resp.MaxUserConnections = 1;
            resp.WatchListLimit = s.GetProperty("watchListLimit").GetInt32();
            Send(Answer(rqst, resp));
        }

        private void ServerVersion(BaseClientSynchRqst rqst)
        {
            JsonElement s = server.Data.Server;
            var resp = new GetServerVersionResp(rqst.Seqnum, s.GetProperty("buildId").GetString());
            resp.BuildNumber = s.GetProperty("buildNumber").GetInt32();
            resp.MtabVersion = s.GetProperty("mtabVersion").GetInt32();
            resp.Platform = s.GetProperty("platform").GetString()[0];
            resp.Version = s.GetProperty("version").GetInt32();
            resp.MaintRevision = s.GetProperty("maintRevision").GetString()[0];
            Send(Answer(rqst, resp));
        }

        /// <summary>a header, then open, close, high, low, open interest, volume and times, each compressed</summary>
        private void Bars(GetBarsRqst rqst)
        {
            SymbolInfo symbol = server.Data.FindInum(rqst.Inum);
            if (symbol == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            List<Bar> bars = server.Data.Aggregate(symbol.Symbol, (int)rqst.BarWidth, rqst.StartTime, rqst.EndTime);
            DateTime next = DateTime.MinValue;
            if (rqst.MaxCount > 0 && bars.Count > rqst.MaxCount)   // no count asked: all bars of the range
            {
                next = bars[(int)rqst.MaxCount].Time;
                bars = bars.GetRange(0, (int)rqst.MaxCount);
            }
            Send(More(Answer(rqst, new GetBarsResp(rqst.Seqnum, next, (uint)bars.Count)), bars.Count > 0));
            if (bars.Count == 0)
                return;
            SendBarField(rqst, bars.Select(b => b.Open), true);
            SendBarField(rqst, bars.Select(b => b.Close), true);
            SendBarField(rqst, bars.Select(b => b.High), true);
            SendBarField(rqst, bars.Select(b => b.Low), true);
            SendBarField(rqst, bars.Select(b => 0), true);
            SendBarField(rqst, bars.Select(b => (int)b.Volume), true);
            SendBarField(rqst, bars.Select(b => (int)AspenDate.getMinsSince1900(b.Time)), false);
        }

        private void SendBarField(GetBarsRqst rqst, IEnumerable<int> values, bool more)
        {
            int[] v = values.ToArray();
            var raw = new byte[v.Length * 4];
            for (int i = 0; i < v.Length; i++)
                BytePacker.pack4ByteNum(raw, i * 4, v[i]);
            Send(More(Answer(rqst, new GetBarsResp(rqst.Seqnum, new Compression().compressedData(raw))), more));
        }

        /// <summary>
        /// BarBack bars of the symbol up to StartTime, oldest first: a header (count, the time to ask back from
        /// next, or none), then times, opens, highs, lows, closes, volumes and open interests, uncompressed
        /// </summary>
        private void NativeBars(GetBarsNativeRqst rqst)
        {
            SymbolInfo symbol = server.Data.FindSymbol(rqst.Symbol);
            if (symbol == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            List<Bar> bars = server.Data.Aggregate(symbol.Symbol, (int)rqst.BarWidth, DateTime.MinValue, rqst.StartTime);
            int skip = Math.Max(0, bars.Count - rqst.BarBack);
            DateTime next = skip > 0 ? bars[skip - 1].Time : DateTime.MinValue;
            bars = bars.GetRange(skip, bars.Count - skip);
            Send(More(Answer(rqst, new GetBarsNativeResp(0, 0, rqst.RequestID_Native, next, symbol.Symbol, (uint)bars.Count, rqst.Seqnum)), bars.Count > 0));
            if (bars.Count == 0)
                return;
            var fields = new List<Func<Bar, int>> { b => (int)AspenDate.getMinsSince1900(b.Time), b => b.Open, b => b.High, b => b.Low, b => b.Close, b => (int)b.Volume, b => 0 };
            for (int i = 0; i < fields.Count; i++)
                Send(More(Answer(rqst, new GetBarsNativeResp(bars.Select(fields[i]).ToList(), rqst.Seqnum)), i < fields.Count - 1));
        }

        /// <summary>
        /// a quote macro "NAME@EXCHANGE" is the exchange's symbols: the length of the list, then the list
        /// (symbols between commas, ending in a zero byte) compressed in one segment; any other macro is not found
        /// </summary>
        private void QMacro(QMacrosRqst rqst)
        {
            string name = rqst.MacroSymbol.ToUpperInvariant();
            string exchange = name.IndexOf('@') > 0 ? name.Substring(name.LastIndexOf('@') + 1) : null;
            List<string> symbols = server.Data.Symbols.Where(x => x.Exchange == exchange).Select(x => x.Symbol).ToList();
            if (symbols.Count == 0)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            byte[] list = Encoding.ASCII.GetBytes(string.Join(",", symbols) + "\0");
            Send(More(Answer(rqst, new QMacroResp(rqst.Seqnum, list.Length)), true));
            Send(Answer(rqst, new QMacroResp(rqst.Seqnum, new Compression().compressedData(list), true, true)));
        }

        /// <summary>a header, then one response for each selected item in the order of the select bits</summary>
        private void Ticks(GetTicksRqst rqst)
        {
            SymbolInfo symbol = server.Data.FindInum(rqst.Inum);
            if (symbol == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            List<Tick> all;
            server.Data.Ticks.TryGetValue(symbol.Symbol, out all);
            uint exclude = rqst.ExcludeMask;
            // an end before the start asks backwards from the start: the newest tick first
            bool reverse = rqst.EndTime < rqst.StartTime;
            List<Tick> ticks = (all ?? new List<Tick>()).Where(t => (reverse ? t.Time <= rqst.StartTime && t.Time >= rqst.EndTime : t.Time >= rqst.StartTime && t.Time < rqst.EndTime)
                && !(t.Bate == 'T' && (exclude & GetTicksRqst.EXCLUDE_TRADE) != 0)
                && !(t.Bate == 'B' && (exclude & GetTicksRqst.EXCLUDE_BID) != 0)
                && !(t.Bate == 'A' && (exclude & GetTicksRqst.EXCLUDE_ASK) != 0)
                // the instrument's trade rule: only its trades make bars
                && !(t.Bate != 'T' && (exclude & GetTicksRqst.USE_TRULE) != 0)).ToList();
            if (reverse)
                ticks.Reverse();
            DateTime next = DateTime.MinValue;
            if (ticks.Count > rqst.MaxCount)
            {
                next = ticks[(int)rqst.MaxCount].Time;
                ticks = ticks.GetRange(0, (int)rqst.MaxCount);
            }
            // an empty last answer is its header alone (and the item of bit 32 when selected), as the client reads it (GetTickRespBatch.Add)
            int first = ticks.Count == 0 && next == DateTime.MinValue ? 32 : 1;
            Send(More(Answer(rqst, GetTicksResp.header(rqst.Seqnum, next, (uint)ticks.Count, 0, next == DateTime.MinValue)), (rqst.Selects & ~(first - 1)) != 0));
            for (int bit = first; bit <= 32; bit <<= 1)
            {
                if ((rqst.Selects & bit) == 0)
                    continue;
                GetTicksResp resp;
                if (bit == GetTicksRqst.PRICE_SELECT)
                    resp = GetTicksResp.values(rqst.Seqnum, ticks.Select(t => (long)t.Price).ToArray());
                else if (bit == GetTicksRqst.VOLUME_SELECT)
                    resp = GetTicksResp.values(rqst.Seqnum, ticks.Select(t => t.Volume).ToArray());
                else if (bit == GetTicksRqst.TIME_SELECT)
                    resp = GetTicksResp.times(rqst.Seqnum, ticks.Select(t => t.Time).ToArray());
                else if (bit == GetTicksRqst.BATE_SELECT)
                    resp = GetTicksResp.values(rqst.Seqnum, ticks.Select(t => (long)new AspenBate(BateCode(t.Bate), AspenBate.BateExtension.NONE).PackedBate).ToArray());
                else
                    resp = GetTicksResp.values(rqst.Seqnum, new long[0]);
                Send(More(Answer(rqst, resp), (rqst.Selects & ~((bit << 1) - 1)) != 0));
            }
        }

        /// <summary>the instrument's contract with its latest fields; the updates asked for (QData) follow its trades</summary>
        private void Contract(BaseClientSynchRqst rqst)
        {
            SymbolInfo symbol = server.Data.FindInum(BytePacker.unpack4ByteNum(rqst.Bytes, AspenMsg.HEADER_LEN));
            if (symbol == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            bool updates = (rqst.QData & (ClientDataRequest.QDATA_GET_ORIGINAL | ClientDataRequest.QDATA_GET_FLEX)) != 0;
            var resp = Answer(rqst, new BaseServerSynchResp(CONTRACT_OFFSET + MTAB_LEN));
            byte[] b = resp.Bytes;
            BytePacker.pack2ByteNum(b, CONTRACT_AUTO_UPDATE_OFFSET, updates ? 1 : 0);
            BytePacker.pack4ByteNum(b, CONTRACT_OFFSET, symbol.Inum);
            BytePacker.writeString(b, symbol.Symbol, CONTRACT_OFFSET + MTAB_SYMBOL, MTAB_SYMBOL_LEN);
            BytePacker.writeString(b, symbol.Name, CONTRACT_OFFSET + MTAB_SYMBOL + symbol.Symbol.Length + 1, MTAB_SYMBOL_LEN - symbol.Symbol.Length - 1);
            BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_TYPE, TYPE_STOCK);
            BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_UNION_MASK, MASK_STOCK);
            BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_SCALE, symbol.Units);
            b[CONTRACT_OFFSET + MTAB_HOL_ID] = (byte)symbol.HolidayId;
            Exchange exchange = server.Data.Exchanges.FirstOrDefault(e => e.Name == symbol.Exchange);
            BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_EXCHANGE, ExchangeNumber(exchange));
            for (int k = 0; exchange != null && k < exchange.Sessions.Length && k < MTAB_MAX_PERIODS; k++)
            {
                BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_OPN_CLS + k * MTAB_OPN_CLS_SIZE, exchange.Sessions[k][0]);
                BytePacker.pack2ByteNum(b, CONTRACT_OFFSET + MTAB_OPN_CLS + k * MTAB_OPN_CLS_SIZE + 2, exchange.Sessions[k][1]);
                b[CONTRACT_OFFSET + MTAB_OPN_CLS + k * MTAB_OPN_CLS_SIZE + 4] = TZ_GMT;
            }
            Dictionary<string, long> f = server.Data.Fields(symbol);
            foreach (KeyValuePair<string, int> field in new Dictionary<string, int> { { "trade", MTAB_LAST }, { "bid", MTAB_BID }, { "ask", MTAB_ASK }, { "high", MTAB_HIGH },
                { "low", MTAB_LOW }, { "prev", MTAB_PREV }, { "open", MTAB_OPEN }, { "volume", MTAB_VOLUME } })
            {
                long value;
                if (f.TryGetValue(field.Key, out value))
                    BytePacker.pack4ByteNum(b, CONTRACT_OFFSET + field.Value, (int)value);
            }
            BytePacker.pack4ByteNum(b, CONTRACT_OFFSET + MTAB_TRADE, (int)f["trade"]);
            BytePacker.pack4ByteNum(b, CONTRACT_OFFSET + MTAB_LAST_TIME, (int)AspenDate.getMinsSince1900(server.Data.Bars[symbol.Symbol].Last().Time));
            Send(resp);
            if (updates)
            {
                lock (xtickers)
                    watched.Add(symbol.Inum);
                StartReplay();
            }
        }

        /// <summary>the instrument's fundamentals in LegacyFundamentalData's packing: inum, symbol, then name and value pairs, each string ending in a zero byte</summary>
        private void Fund(BaseClientSynchRqst rqst)
        {
            SymbolInfo symbol = server.Data.FindInum(BytePacker.unpack4ByteNum(rqst.Bytes, FUND_INUM_OFFSET));
            if (symbol == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            byte[] strings = Encoding.Latin1.GetBytes(string.Concat(new[] { symbol.Symbol }.Concat(symbol.Fundamentals.SelectMany(f => new[] { f.Key, f.Value })).Select(t => t + "\0")));
            var resp = Answer(rqst, new BaseServerSynchResp(FUND_DATA_OFFSET + 4 + strings.Length));
            BytePacker.pack4ByteNum(resp.Bytes, FUND_DATA_OFFSET, symbol.Inum);
            strings.CopyTo(resp.Bytes, FUND_DATA_OFFSET + 4);
            Send(resp);
        }

        /// <summary>an exchange's number: its place in the data file's list from 1 (0, an in-house exchange, for none)</summary>
        private int ExchangeNumber(Exchange exchange)
        {
            return server.Data.Exchanges.IndexOf(exchange) + 1;
        }

        /// <summary>the main response, then each exchange with its trading sessions (minutes of the day)</summary>
        private void ExchangeInfo(BaseClientSynchRqst rqst)
        {
            List<Exchange> exchanges = server.Data.Exchanges;
            var main = Answer(rqst, new BaseServerSynchResp(EX_MAIN_LEN));
            BytePacker.pack2ByteNum(main.Bytes, EX_COUNT_OFFSET, exchanges.Count);
            BytePacker.pack2ByteNum(main.Bytes, EX_NAME_BLOCK_OFFSET, exchanges.Sum(e => e.Name.Length + 1));
            BytePacker.pack2ByteNum(main.Bytes, EX_DESCRIPTION_BLOCK_OFFSET, exchanges.Sum(e => e.Description.Length + 1));
            Send(More(main, exchanges.Count > 0));
            for (int i = 0; i < exchanges.Count; i++)
            {
                Exchange e = exchanges[i];
                var resp = Answer(rqst, new BaseServerSynchResp(EX_NAME_OFFSET + e.Name.Length + 1 + e.Description.Length + 1));
                BytePacker.pack2ByteNum(resp.Bytes, EX_INDEX_OFFSET, i);
                BytePacker.pack2ByteNum(resp.Bytes, EX_EXCHANGE_OFFSET, ExchangeNumber(e));
                resp.Bytes[EX_HOLIDAY_ID_OFFSET] = (byte)e.HolidayId;
                BytePacker.pack2ByteNum(resp.Bytes, EX_TYPE_OFFSET, e.Type);
                for (int k = 0; k < 4; k++)
                {
                    int[] session = k < e.Sessions.Length ? e.Sessions[k] : new[] { -1, -1 };
                    BytePacker.pack2ByteNum(resp.Bytes, EX_OCA_OFFSET + k * 6, session[0]);
                    BytePacker.pack2ByteNum(resp.Bytes, EX_OCA_OFFSET + k * 6 + 2, session[1]);
                    BytePacker.pack2ByteNum(resp.Bytes, EX_OCA_OFFSET + k * 6 + 4, session[0] < 0 ? 0 : session[1] - session[0]);
                }
                BytePacker.writeString(resp.Bytes, e.Name, EX_NAME_OFFSET, e.Name.Length + 1);
                BytePacker.writeString(resp.Bytes, e.Description, EX_NAME_OFFSET + e.Name.Length + 1, e.Description.Length + 1);
                Send(More(resp, i < exchanges.Count - 1));
            }
        }

        /// <summary>the stories matching the filter (mode 2, keyword query: one of its words is a keyword of the story, or it is in the headline), newest first, 50 to a response</summary>
        private void NewsIndex(GetNewsIndexRqst rqst)
        {
            string[] words = rqst.Filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            List<NewsStory> stories = server.Data.News
                .Where(n => rqst.Mode != GetNewsIndexRqst.MODE_FILTERED || n.Keywords.Intersect(words, StringComparer.OrdinalIgnoreCase).Any()
                    || n.Title.IndexOf(rqst.Filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(n => rqst.StartID < 0 || n.Id <= rqst.StartID)
                .OrderByDescending(n => n.Time).ToList();
            Send(More(Answer(rqst, new GetNewsIndexResp(rqst.Seqnum, stories.Count)), stories.Count > 0));
            for (int i = 0; i < stories.Count; i += 50)
            {
                List<NewsStory> part = stories.Skip(i).Take(50).ToList();
                Send(Answer(rqst, new GetNewsIndexResp(rqst.Seqnum, part.Select(n => n.Id).ToArray(), new byte[part.Count], i + 50 >= stories.Count)));
            }
        }

        /// <summary>a news notice of a story: its id, feed number, time, size, categories, headline and keywords</summary>
        private static BaseServerNotice Headline(NewsStory story)
        {
            int len = NEWS_PACKED_OFFSET + story.Categories.Length + story.Title.Length + 1 + story.Keywords.Sum(k => k.Length + 1);
            var notice = new BaseServerNotice(len) { NoticeType = Notice.NEWS_NOTICE };
            BytePacker.pack4ByteNum(notice.Bytes, NEWS_HANDLE_OFFSET, story.Id);
            BytePacker.pack4ByteNum(notice.Bytes, NEWS_NUMBER_OFFSET, story.Feed);
            BytePacker.pack4ByteNum(notice.Bytes, NEWS_TIME_OFFSET, (int)AspenDate.getMinsSince1900(story.Time));
            BytePacker.pack2ByteNum(notice.Bytes, NEWS_SIZE_OFFSET, story.Story.Length);
            BytePacker.pack2ByteNum(notice.Bytes, NEWS_CATEGORY_COUNT_OFFSET, story.Categories.Length);
            BytePacker.pack2ByteNum(notice.Bytes, NEWS_KEYWORD_COUNT_OFFSET, story.Keywords.Length);
            Encoding.Latin1.GetBytes(story.Categories, 0, story.Categories.Length, notice.Bytes, NEWS_PACKED_OFFSET);
            int offset = NEWS_PACKED_OFFSET + story.Categories.Length;
            foreach (string text in new[] { story.Title }.Concat(story.Keywords))
            {
                BytePacker.writeString(notice.Bytes, text, offset, text.Length + 1);
                offset += text.Length + 1;
            }
            return notice;
        }

        /// <summary>the size of the compressed story, then the compressed story in segments</summary>
        private void Story(BaseClientSynchRqst rqst, NewsStory story, Func<int, int, BaseServerSynchResp> first, Func<int, byte[], BaseServerSynchResp> segment)
        {
            if (story == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            byte[] compressed = new Compression().compressedData(Encoding.Latin1.GetBytes(story.Title + "\n\n" + story.Story));
            Send(More(Answer(rqst, first(rqst.Seqnum, compressed.Length)), true));
            for (int offset = 0; offset < compressed.Length; offset += CD_MAX_DATA)
                Send(More(Answer(rqst, segment(rqst.Seqnum, compressed.Skip(offset).Take(CD_MAX_DATA).ToArray())), offset + CD_MAX_DATA < compressed.Length));
        }

        /// <summary>a Thai news request (a TQ message after the header): a story request answered with the story of its
        /// news ID (the story's id, 4 bytes big-endian; an unknown one: the story answer with TQ_NEWS_NOT_FOUND), a
        /// close-service request acknowledged with its client ID; a query cancel is not answered</summary>
        private void ThaiNews(BaseClientSynchRqst rqst)
        {
            var asked = new TQMessage(rqst.Bytes.Skip(AspenMsg.HEADER_LEN).ToArray());
            TQMessage answer;
            if (asked.getMessageType() == TQMessageType.StoryRequest)
                answer = TQMessage.Story(asked, server.Data.News.FirstOrDefault(n => asked.NewsID.Length == 4 && n.Id == BytePacker.unpack4ByteNum(asked.NewsID, 0)));
            else if (asked.getMessageType() == TQMessageType.CloseServiceRequest)
                answer = TQMessage.Closed(asked);
            else
                return;
            var resp = Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN + answer.Data.Length));
            Array.Copy(answer.Data, 0, resp.Bytes, AspenMsg.HEADER_LEN, answer.Data.Length);
            Send(resp);
        }

        /// <summary>a Thai news message in the core's TQ byte format: the fields of a request read, an answer written</summary>
        private sealed class TQMessage : TQNewsMessageBase
        {
            private const int TQ_NEWS_NOT_FOUND = 1;
            public readonly int ClientID, SessionID, QueryID;
            public readonly byte[] NewsID;

            /// <summary>a request: its client ID (the first field of each), and a story request's session, query and news ID</summary>
            public TQMessage(byte[] data) : base(data)
            {
                ClientID = ReadInt();
                if (data[0] != TQMessageType.StoryRequest)
                    return;
                SessionID = ReadInt();
                QueryID = ReadInt();
                NewsID = ReadBytes();
            }

            private TQMessage(int type, int clientID) : base(type)
            {
                WriteInt(clientID);
            }

            /// <summary>the story answer (TQStoryResp's fields), no highlights; story null: the error, no story</summary>
            public static TQMessage Story(TQMessage asked, NewsStory story)
            {
                var answer = new TQMessage(TQMessageType.Story, asked.ClientID);
                answer.WriteInt(asked.SessionID);
                answer.WriteInt(asked.QueryID);
                answer.WriteInt(story == null ? TQ_NEWS_NOT_FOUND : 0);
                answer.WriteInt(story == null ? 0 : (int)(story.Time - DateTime.UnixEpoch).TotalSeconds);
                answer.WriteString(story == null ? "" : story.Feed.ToString());
                answer.WriteString(story == null ? "" : story.Title);
                answer.WriteString("");
                answer.WriteString(story == null ? "" : story.Categories);
                answer.WriteString(story == null ? "" : string.Join(" ", story.Keywords));
                answer.WriteString(story == null ? "" : story.Story);
                answer.WriteBool(false);
                answer.WriteInt(0);
                answer.WriteInt(0);
                return answer;
            }

            /// <summary>the close-service request acknowledged</summary>
            public static TQMessage Closed(TQMessage asked)
            {
                return new TQMessage(TQMessageType.CloseServiceRequest, asked.ClientID);
            }
        }

        /// <summary>the page asked (or the one after or before it, by the search mode), compressed</summary>
        private void FixFormatPage(BaseClientSynchRqst rqst)
        {
            int asked = BytePacker.unpack2ByteNum(rqst.Bytes, FF_PAGE_OFFSET);
            var scan = (BTSearchType.ScanType)BytePacker.unpack2ByteNum(rqst.Bytes, FF_MODE_OFFSET);
            List<FFPage> pages = server.Data.Pages;
            FFPage page;
            switch (scan)
            {
                case BTSearchType.ScanType.GREATER_EQUAL: page = pages.FirstOrDefault(p => p.Page >= asked); break;
                case BTSearchType.ScanType.GREATER: page = pages.FirstOrDefault(p => p.Page > asked); break;
                case BTSearchType.ScanType.LESS_EQUAL: page = pages.LastOrDefault(p => p.Page <= asked); break;
                case BTSearchType.ScanType.LESS: page = pages.LastOrDefault(p => p.Page < asked); break;
                case BTSearchType.ScanType.FIRST: page = pages.FirstOrDefault(); break;
                case BTSearchType.ScanType.LAST: page = pages.LastOrDefault(); break;
                default: page = pages.FirstOrDefault(p => p.Page == asked); break;
            }
            if (page == null)
            {
                Send(Failure(rqst, RetCodes.SubscriptionCCy));
                return;
            }
            var raw = new byte[PAGE_BODY_OFFSET + page.Rows.Length * PAGE_COLUMNS];
            BytePacker.pack2ByteNum(raw, PAGE_NUMBER_OFFSET, page.Page);
            BytePacker.pack4ByteNum(raw, PAGE_TIME_OFFSET, (int)AspenDate.getMinsSince1900(page.Time));
            BytePacker.pack2ByteNum(raw, PAGE_WRAP_OFFSET, page.Wrap);
            BytePacker.pack2ByteNum(raw, PAGE_RTFFCSET_OFFSET, page.RtffCSet);
            for (int r = 0; r < page.Rows.Length; r++)
                Encoding.Latin1.GetBytes(page.Rows[r].PadRight(PAGE_COLUMNS).Substring(0, PAGE_COLUMNS), 0, PAGE_COLUMNS, raw, PAGE_BODY_OFFSET + r * PAGE_COLUMNS);
            byte[] compressed = new Compression().compressedData(raw);
            var resp = Answer(rqst, new BaseServerSynchResp(FF_DATA_OFFSET + compressed.Length));
            BytePacker.pack2ByteNum(resp.Bytes, FF_PAGE_OFFSET, page.Page);
            BytePacker.pack2ByteNum(resp.Bytes, FF_COMPRESSED_SIZE_OFFSET, compressed.Length);
            resp.Bytes[AspenMsg.FLAGS_OFFSET] = (byte)(rqst.Bytes[AspenMsg.FLAGS_OFFSET] & FF_PAGE_TYPE_MASK);
            Array.Copy(compressed, 0, resp.Bytes, FF_DATA_OFFSET, compressed.Length);
            Send(resp);
        }

        private static AspenBate.BateCode BateCode(char bate)
        {
            return bate == 'B' ? AspenBate.BateCode.BID : bate == 'A' ? AspenBate.BateCode.ASK : AspenBate.BateCode.TRADE;
        }

        /// <summary>sets up (or deletes) an XTicker on the listed symbols and sends their fields at once</summary>
        private void XTicker(BaseClientSynchRqst rqst)
        {
            int id = BytePacker.unpack2ByteNum(rqst.Bytes, XTICKER_ID_OFFSET);
            int flags = BytePacker.unpack4ByteNum(rqst.Bytes, XTICKER_FLAGS_OFFSET);
            if ((flags & XTICKER_DELETE_FLAG) != 0)
            {
                lock (xtickers)
                    xtickers.Remove(id);
                Send(Answer(rqst, new GetXTickerResp(rqst.Seqnum, id)));
                return;
            }
            if (id == 0)
                id = nextXTickerID++;
            string[] symbols = BytePacker.unpackString(rqst.Bytes, XTICKER_INLIST_OFFSET).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lock (xtickers)
                xtickers[id] = symbols;
            Send(Answer(rqst, new GetXTickerResp(rqst.Seqnum, id)));

            var packets = new List<XTickerNotice.TickerPacket>();
            foreach (string s in symbols)
            {
                SymbolInfo symbol = server.Data.FindSymbol(s);
                if (symbol == null)
                    continue;
                var packet = new XTickerNotice.TickerPacket(id, symbol.Inum);
                Dictionary<string, long> f = server.Data.Fields(symbol);
                Func<int, bool> asked = bit => (flags & ~XTICKER_DELETE_FLAG & ~1) == 0 || (flags & bit) != 0;
                if (asked(GT_SYMBOL))
                    packet.tickerDataCollection.Add(new XTickerNotice.StringTickerData(XTickerFieldID.GTFID_SYMBOL, symbol.Symbol));
                if (asked(GT_TRADE))
                {
                    AddInt(packet, XTickerFieldID.GTFID_TRADE, f, "trade");
                    AddInt(packet, XTickerFieldID.GTFID_HIGH, f, "high");
                    AddInt(packet, XTickerFieldID.GTFID_LOW, f, "low");
                }
                if (asked(GT_PREV))
                    AddInt(packet, XTickerFieldID.GTFID_PREV, f, "prev");
                if (asked(GT_UNITS))
                    packet.tickerDataCollection.Add(new XTickerNotice.IntTickerData(XTickerFieldID.GTFID_UNITS, symbol.Units));
                if (asked(GT_OPEN))
                    AddInt(packet, XTickerFieldID.GTFID_OPEN, f, "open");
                if (asked(GT_VOLUME))
                    AddInt(packet, XTickerFieldID.GTFID_VOLUME, f, "volume");
                if (asked(GT_TRADETIME))
                    AddInt(packet, XTickerFieldID.GTFID_TIME, f, "time");
                if (asked(GT_BIDASK))
                {
                    AddInt(packet, XTickerFieldID.GTFID_BID, f, "bid");
                    AddInt(packet, XTickerFieldID.GTFID_ASK, f, "ask");
                }
                packets.Add(packet);
            }
            if (packets.Count > 0)
                Send(new XTickerNotice(packets));
            StartReplay();
        }

        private void StartReplay()
        {
            if (replay == null)
            {
                replay = new Thread(ReplayTrades) { IsBackground = true, Name = "AspenServer replay" };
                replay.Start();
            }
        }

        /// <summary>
        /// The prices change: the trades of ticks.csv, in time order, one every ReplayIntervalMs, each sent to
        /// the XTickers listing its symbol as its new trade price, size and time, and to the watchers of its
        /// contract as a flex trade update (all 8 nybbles of the price, the size, the time).
        /// </summary>
        private void ReplayTrades()
        {
            var trades = server.Data.Ticks.SelectMany(kv => kv.Value.Where(t => t.Bate == 'T').Select(t => new KeyValuePair<string, Tick>(kv.Key, t)))
                .OrderBy(kv => kv.Value.Time).ToList();
            try
            {
                foreach (KeyValuePair<string, Tick> trade in trades)
                {
                    Thread.Sleep(server.ReplayIntervalMs);
                    SymbolInfo symbol = server.Data.FindSymbol(trade.Key);
                    var packets = new List<XTickerNotice.TickerPacket>();
                    lock (xtickers)
                    {
                        foreach (KeyValuePair<int, string[]> x in xtickers)
                        {
                            if (!x.Value.Contains(symbol.Symbol, StringComparer.OrdinalIgnoreCase))
                                continue;
                            var packet = new XTickerNotice.TickerPacket(x.Key, symbol.Inum);
                            packet.tickerDataCollection.Add(new XTickerNotice.IntTickerData(XTickerFieldID.GTFID_TRADE, trade.Value.Price));
                            packet.tickerDataCollection.Add(new XTickerNotice.IntTickerData(XTickerFieldID.GTFID_TRADESIZE, (int)trade.Value.Volume));
                            packet.tickerDataCollection.Add(new XTickerNotice.IntTickerData(XTickerFieldID.GTFID_TIME, (int)trade.Value.Time.TimeOfDay.TotalMinutes));
                            packets.Add(packet);
                        }
                    }
                    if (packets.Count > 0)
                        Send(new XTickerNotice(packets));
                    bool isWatched;
                    lock (xtickers)
                        isWatched = watched.Contains(symbol.Inum);
                    if (isWatched)
                        Send(FlexTrade(symbol.Inum, trade.Value));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        private static BaseServerNotice FlexTrade(int inum, Tick trade)
        {
            // FlexSingleContractNotice: length (packet - 6), type, 24-bit inum; FlexPriceNotice: nybble count, price, volume, exchange, time
            var packet = new byte[5 + 1 + 4 + 4 + 1 + 4];
            packet[0] = (byte)(packet.Length - 6);
            BytePacker.pack4ByteNum(packet, 1, (1 << 24) | (inum & 0xFFFFFF));
            packet[5] = 8;
            BytePacker.pack4ByteNum(packet, 6, trade.Price);
            BytePacker.pack4ByteNum(packet, 10, (int)trade.Volume);
            BytePacker.pack4ByteNum(packet, 15, (int)AspenDate.getMinsSince1900(trade.Time));
            var notice = new BaseServerNotice(AspenMsg.HEADER_LEN + packet.Length) { NoticeType = Notice.FLEX_CONTRACT_NOTICE };
            packet.CopyTo(notice.Bytes, AspenMsg.HEADER_LEN);
            return notice;
        }

        private static void AddInt(XTickerNotice.TickerPacket packet, int fid, Dictionary<string, long> fields, string name)
        {
            long value;
            if (fields.TryGetValue(name, out value))
                packet.tickerDataCollection.Add(new XTickerNotice.IntTickerData(fid, (int)value));
        }

        /// <summary>type 1 (extended quote): the JSON of the named symbol's fields</summary>
        private void Blackbox(BlackboxRqst rqst)
        {
            string query = rqst.Service.Trim();
            SymbolInfo symbol = server.Data.FindSymbol(query);
            if (rqst.Type_Service != 1 || symbol == null)
            {
                Send(Failure(rqst, symbol == null ? RetCodes.SubscriptionCCy : RetCodes.ServerUnavailable));
                return;
            }
            var quote = new Dictionary<string, object> { { "symbol", symbol.Symbol }, { "name", symbol.Name }, { "exchange", symbol.Exchange }, { "units", symbol.Units } };
            foreach (KeyValuePair<string, long> f in server.Data.Fields(symbol))
                quote[f.Key] = f.Value;
            Send(Answer(rqst, new BlackboxResp(JsonSerializer.Serialize(quote), rqst.Seqnum, 1, rqst.Type_Service)));
        }

        /// <summary>the users' files under clientdata/branch/, written in segments, read back in segments</summary>
        private void ClientData(BaseClientSynchRqst rqst, ClientDataMsgType type)
        {
            int branch = BytePacker.unpack2ByteNum(rqst.Bytes, BaseClientDataRqst.BRANCH_OFFSET);
            string root = Path.GetFullPath(Path.Combine(server.Data.ClientDataFolder, branch.ToString()));
            Func<string, string> pathOf = p =>
            {
                string full = Path.GetFullPath(Path.Combine(root, p.TrimStart('/', '\\')));
                if (!full.StartsWith(root, StringComparison.Ordinal))
                    throw new UnauthorizedAccessException(p);
                return full;
            };
            try
            {
                if (type == ClientDataMsgType.WRITE_FILE || type == ClientDataMsgType.SYNCED_WRITE_FILE)
                {
                    WriteSegment(rqst, pathOf);
                    return;
                }
                string path = pathOf(BytePacker.unpackString(rqst.Bytes, BaseClientDataRqst.DATA_OFFSET));
                if (type == ClientDataMsgType.GET_FILE)
                    SendData(rqst, File.ReadAllBytes(path));
                else if (type == ClientDataMsgType.DIR)
                {
                    bool recursive = (rqst.QData & ClientDataRequest.QDATA_RECURSIVE) != 0;
                    // the entries' paths from the branch's root, each ending in a zero byte (the gateway splits the listing so)
                    IEnumerable<string> names = Directory.EnumerateFileSystemEntries(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                        .Select(e => Path.GetRelativePath(root, e).Replace('\\', '/') + (Directory.Exists(e) ? "/" : "") + "\0");
                    SendData(rqst, Encoding.UTF8.GetBytes(string.Concat(names)));
                }
                else if (type == ClientDataMsgType.GET_FILE_INFO)
                {
                    var resp = Answer(rqst, new BaseServerSynchResp(CD_INFO_LEN));
                    bool isDir = Directory.Exists(path);
                    if (isDir || File.Exists(path))
                    {
                        DateTime modified = isDir ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
                        long seconds = (long)(modified - DateTime.UnixEpoch).TotalSeconds;
                        resp.Bytes[CD_TYPE_INFO_OFFSET] = (byte)(0x01 | (isDir ? 0x02 : 0));
                        BytePacker.pack4ByteNum(resp.Bytes, CD_MOD_DATE_LOW_OFFSET, (int)((seconds % 86400) * 1000 / 256));
                        BytePacker.pack4ByteNum(resp.Bytes, CD_MOD_DATE_HIGH_OFFSET, (int)(seconds / 86400));
                        BytePacker.pack4ByteNum(resp.Bytes, CD_FILE_SIZE_OFFSET, isDir ? 0 : (int)new FileInfo(path).Length);
                    }
                    Send(resp);
                }
                else
                {
                    if (type == ClientDataMsgType.CREATE_DIR)
                        Directory.CreateDirectory(path);
                    else if (type == ClientDataMsgType.DELETE)
                    {
                        if (Directory.Exists(path))
                            Directory.Delete(path, true);
                        else
                            File.Delete(path);
                    }
                    else if (type == ClientDataMsgType.RENAME)
                    {
                        var rename = new ClientDataRenameRqst(rqst.Bytes);
                        string dest = pathOf(rename.DestPath);
                        if (Directory.Exists(path))
                            Directory.Move(path, dest);
                        else
                            File.Move(path, dest);
                    }
                    Send(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Send(Failure(rqst, RetCodes.NotAuthorized));
            }
        }

        /// <summary>the first request of a write names the file, the next carry its data, the last (QData) ends it</summary>
        private void WriteSegment(BaseClientSynchRqst rqst, Func<string, string> pathOf)
        {
            int seq = rqst.Seqnum;
            if ((rqst.QData & ClientDataRequest.FIRST_REQ_SEQ) != 0)
            {
                writePaths[seq] = pathOf(BytePacker.unpackString(rqst.Bytes, BaseClientDataRqst.DATA_OFFSET));
                writes[seq] = new MemoryStream();
                Send(More(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)), true));
                return;
            }
            MemoryStream file;
            if (!writes.TryGetValue(seq, out file))
            {
                Send(Failure(rqst, RetCodes.NotAuthorized));
                return;
            }
            file.Write(rqst.Bytes, BaseClientDataRqst.DATA_OFFSET, rqst.Bytes.Length - BaseClientDataRqst.DATA_OFFSET);
            if ((rqst.QData & ClientDataRequest.LAST_REQ_SEQ) != 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(writePaths[seq]));
                File.WriteAllBytes(writePaths[seq], file.ToArray());
                writes.Remove(seq);
                writePaths.Remove(seq);
            }
            // the answer of the last segment is the final one
            Send(More(Answer(rqst, new BaseServerSynchResp(AspenMsg.HEADER_LEN)), (rqst.QData & ClientDataRequest.LAST_REQ_SEQ) == 0));
        }

        /// <summary>data in segments; the SignalBit says "not final" on all but the last</summary>
        private void SendData(BaseClientSynchRqst rqst, byte[] bytes)
        {
            int offset = 0;
            do
            {
                int len = Math.Min(CD_MAX_DATA, bytes.Length - offset);
                var resp = Answer(rqst, new BaseServerSynchResp(CD_DATA_OFFSET + len));
                BytePacker.pack2ByteNum(resp.Bytes, CD_LEN_OFFSET, len);
                Array.Copy(bytes, offset, resp.Bytes, CD_DATA_OFFSET, len);
                offset += len;
                resp.SignalBit = offset < bytes.Length;
                Send(resp);
            } while (offset < bytes.Length);
        }
    }

    /// <summary>the XTicker field ids (XTickerData.XTickerFieldID of SelreVel.Core)</summary>
    internal static class XTickerFieldID
    {
        internal const int GTFID_SYMBOL = 0, GTFID_TRADE = 1, GTFID_PREV = 2, GTFID_UNITS = 3, GTFID_BID = 5, GTFID_ASK = 6,
            GTFID_HIGH = 7, GTFID_LOW = 8, GTFID_OPEN = 9, GTFID_TRADESIZE = 10, GTFID_VOLUME = 13, GTFID_TIME = 14;
    }
}
