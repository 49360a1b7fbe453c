/*
 * Checks how asap messages are encoded, cut and read back, and how a local AsapServer answers
 * them. MessageTests builds each message with its own class and feeds its bytes to a fresh
 * MsgSplitter. It then asserts the base type the splitter picks and re-parses the bytes with the
 * typed class. AspenServerTests gets its own server and TcpClient for each test through its
 * constructor and Dispose. It sends requests through Send, Read and Answer, which share one seqNum
 * counter and one MsgSplitter. Login has to come before data requests, and it consumes the alert
 * notices that follow a successful login, so later Reads see only answers and updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using AspenServer;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.FlexNetNotice;
using SelreVel.Core.ServerConnection;
using SelreVel.Core.Util;
using Xunit;

namespace Aspen.Tests
{
    // The asap messages written by their classes, cut by the MsgSplitter and read back.
    public class MessageTests
    {
        /// <summary>
        /// Feeds every byte of one message to a new splitter and takes one message out. The
        /// PendingBytes check fails if the length word of the written message claims fewer bytes
        /// than it actually has.
        /// </summary>
        private static AspenMsg ReadBack(AspenMsg written)
        {
            var splitter = new MsgSplitter(false);
            splitter.addBytes(written.Bytes, 0, written.Bytes.Length);
            AspenMsg read = splitter.nextMsg();
            Assert.Equal(0, splitter.PendingBytes);
            return read;
        }

        [Fact]
        public void RequestRoundTrip()
        {
            var start = new DateTime(2024, 3, 4, 9, 30, 0);
            var rqst = new GetBarsRqst(1234, 900, start, start.AddDays(2), 5, 7, "r1") { Seqnum = 42 };

            var read = Assert.IsType<BaseClientSynchRqst>(ReadBack(rqst));
            Assert.Equal(ServiceCode.GET_BARS, read.Service);
            Assert.Equal(42, read.Seqnum);
            var bars = new GetBarsRqst(read.Bytes);
            Assert.Equal(1234, bars.Inum);
            Assert.Equal((uint)GetBarsRqst.MAX_BARS, bars.MaxCount);
            Assert.Equal(5u, bars.BarWidth);
            Assert.Equal(start, bars.StartTime);
            Assert.Equal(start.AddDays(2), bars.EndTime);
        }

        [Fact]
        public void LoginRequestCarriesUserAndMangledPassword()
        {
            var rqst = new ValidateLongUserRqst("trader", "secret", null, 2);
            var read = new ValidateLongUserRqst(ReadBack(rqst).Bytes);
            // The login comes back upper-cased.
            Assert.Equal("TRADER", read.Login);
            // The mangled password sits as 12 bytes at offset 145. The mismatch on the next line,
            // with one letter's case changed, shows that the password is not upper-cased the way
            // the login is.
            Assert.Equal(HexUtils.convert(new Protect().mangle_pw("secret")), read.Bytes.AsSpan(145, 12).ToArray());
            Assert.NotEqual(HexUtils.convert(new Protect().mangle_pw("secreT")), read.Bytes.AsSpan(145, 12).ToArray());
        }

        [Fact]
        public void ResponseRoundTripTakesItsRequestsClass()
        {
            // The factory picks the typed class from the service code, so the code has to be set
            // on the base class before writing.
            var resp = new BlackboxResp("{\"q\":1}", 77, 1, 1);
            ((BaseServerSynchResp)resp).Service = ServiceCode.BLACKBOX;

            var read = Assert.IsType<BaseServerSynchResp>(ReadBack(resp));
            Assert.Equal(77, read.Seqnum);
            Assert.True(read.wasSuccessful());
            var typed = Assert.IsType<BlackboxResp>(ServerSynchRespFactory.create(read, read.Service));
            // On BlackboxResp, Service holds the payload text, not the service code kept in the
            // base class.
            Assert.Equal("{\"q\":1}", typed.Service);
            Assert.True(typed.IsLast);
            Assert.Equal(1, typed.Type_Service);
        }

        [Fact]
        public void FailedResponseKeepsItsReturnCode()
        {
            // Any ServiceRetCode here other than the success value makes wasSuccessful false, and
            // the code survives the round trip unchanged.
            var resp = new ValidateResponse(3, 0, "") { ServiceRetCode = 117 };
            var read = (ValidateResponse)ServerSynchRespFactory.create((BaseServerSynchResp)ReadBack(resp), ServiceCode.VALIDATE);
            Assert.False(read.wasSuccessful());
            Assert.Equal(117, read.ServiceRetCode);
        }

        [Fact]
        public void NoticeRoundTrip()
        {
            string text = "logged in elsewhere";
            // The length is TEXT_OFFSET plus the text plus one terminating byte, which matches the
            // field width passed to writeString.
            var notice = new BaseServerNotice(ClosureNotice.TEXT_OFFSET + text.Length + 1) { NoticeType = Notice.CLOSURE_NOTICE };
            BytePacker.writeString(notice.Bytes, text, ClosureNotice.TEXT_OFFSET, text.Length + 1);
            // Byte 8 is the flag that the read-back ClosureNotice reports as AllowReconnect.
            notice.Bytes[8] = 1;

            var read = Assert.IsType<ClosureNotice>(ReadBack(notice));
            Assert.Equal(text, read.Text);
            Assert.True(read.AllowReconnect);
        }

        [Fact]
        public void FlexContractNoticeSplitsIntoItsContractsUpdates()
        {
            byte[] price = { 11, 1, 0, 0x03, 0xE9, 4, 0x47, 0x4A, 0, 0, 0x01, 0xF4, 7, 0, 0, 0, 0 };      // trade of inum 1001: 4 nybbles 0x474A, volume 500, exchange 7
            byte[] extended = { 4, 7, 0, 0x03, 0xEA, (byte)FlexMTabField.MTabField.MTAB_high, 0, 0, 0x47, 0x4B }; // high of inum 1002
            // Both update bodies are packed back to back after the 17-byte notice header, and
            // getNotices returns them in that order.
            var notice = new BaseServerNotice(17 + price.Length + extended.Length) { NoticeType = Notice.FLEX_CONTRACT_NOTICE };
            price.CopyTo(notice.Bytes, 17);
            extended.CopyTo(notice.Bytes, 17 + price.Length);

            List<FlexSingleContractNotice> updates = Assert.IsType<FlexContractUpdateNotice>(ReadBack(notice)).getNotices();
            var trade = Assert.IsType<FlexPriceNotice>(updates[0]);
            Assert.Equal((1001, FlexSingleContractNotice.NOTICE_TYPE.TRADE, 4, 0x474A, 500, 7), (trade.Inum, trade.getType(), trade.PriceCnt, trade.Price, trade.Volume, trade.Exch));
            var high = (FlexMTabField.High)Assert.IsType<FlexExtendedNotice>(updates[1]).Fields.Single();
            Assert.Equal((1002, 0x474B), (updates[1].Inum, high.Value));
        }

        [Fact]
        public void SslOpenRoundTrip()
        {
            // The ID set in the constructor is recovered only by re-parsing the bytes with
            // ClientOpenSSL, because BaseSSL exposes just the type and subtype.
            var read = Assert.IsType<BaseSSL>(ReadBack(new ClientOpenSSL(0x1234567)));
            Assert.Equal(BaseSSL.CLIENT_SSL_TYPE, read.SSLType);
            Assert.Equal(1, read.SubType);
            Assert.Equal(0x1234567, new ClientOpenSSL(read.Bytes).ID);
        }

        [Fact]
        public void LengthsOf65534And65535AreKeepAliveAndClose()
        {
            var splitter = new MsgSplitter(false);
            // There are two big-endian length words, 0xFFFE = 65534 and 0xFFFF = 65535. Each forms
            // a whole message with no body, so after both the splitter has nothing left and
            // returns null.
            splitter.addBytes(new byte[] { 0xFF, 0xFE, 0xFF, 0xFF }, 0, 4);
            Assert.IsType<KeepAlive>(splitter.nextMsg());
            Assert.IsType<SocketClose>(splitter.nextMsg());
            Assert.Null(splitter.nextMsg());
            // A KeepAlive is nothing but its two-byte length word.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new KeepAlive().Bytes);
        }

        [Fact]
        public void TruncatedMessageWaitsForItsRest()
        {
            byte[] bytes = new GetServerTimeRqst(9).Bytes;
            var splitter = new MsgSplitter(false);
            // Ten bytes are too few for a whole request, so nextMsg returns null and keeps them.
            // Once the rest arrives, the same splitter yields the complete message.
            splitter.addBytes(bytes, 0, 10);
            Assert.Null(splitter.nextMsg());
            splitter.addBytes(bytes, 10, bytes.Length - 10);
            Assert.Equal(ServiceCode.GET_SERVER_TIME, Assert.IsType<BaseClientSynchRqst>(splitter.nextMsg()).Service);
        }

        [Fact]
        public void MessageShorterThanItsHeaderIsRefused()
        {
            var splitter = new MsgSplitter(false);
            // The length word of 4 is shorter than a server-synch header, and the splitter throws
            // instead of waiting for more bytes.
            splitter.addBytes(new byte[] { 0, 4, 0, (byte)Msg.ServerSynch, 0, 0 }, 0, 6);
            Assert.Throws<MsgException>(() => splitter.nextMsg());
        }

        [Fact]
        public void FixFormatPageBodyKeepsItsLettersAbove127()
        {
            // a page as the server packs it: its 80-column rows of one byte a letter from offset 154
            string row = "Caf\u00e9 M\u00fcnchen  \u00a3 120.50".PadRight(80);
            byte[] page = new byte[154 + 80];
            // Latin1 writes each of é, ü and £ as one byte above 127. Body must turn those bytes
            // back into the same characters for the strings to be equal.
            System.Text.Encoding.Latin1.GetBytes(row, 0, 80, page, 154);
            Assert.Equal(row, new string(new SelreVel.Core.API.FFPage.FFPageHolder(page).Body));
        }
    }

    // The core's messages against the Aspen server stand-in (stubs/AspenServer) on a free loopback port.
    public class AspenServerTests : IDisposable
    {
        /// <summary>
        /// The data is loaded once from the data folder beside the test assembly and shared by
        /// every test in the class. Its Alerts, Bars and Ticks are what the asserts compare
        /// against.
        /// </summary>
        private static readonly ServerData data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        private readonly AsapServer server = new AsapServer(data);
        private readonly TcpClient client = new TcpClient();
        private readonly MsgSplitter splitter = new MsgSplitter(false);
        /// <summary>
        /// Send pre-increments this counter, so the first request of a test carries seqnum 2.
        /// </summary>
        private int seqNum = 1;

        public AspenServerTests()
        {
            // The replay interval is cut to 1 ms so that the price and ticker updates the tests
            // wait for in Read come well inside the 5 s timeout.
            server.ReplayIntervalMs = 1;
            // Port 0 lets the system choose a free port, which the server then reports in Port.
            server.Start(0);
            client.Connect("127.0.0.1", server.Port);
        }

        public void Dispose()
        {
            client.Close();
            server.Stop();
        }

        private void Send(BaseClientSynchRqst rqst)
        {
            // The seqnum has to be set before Bytes is written, because Answer matches the reply
            // to this number.
            rqst.Seqnum = ++seqNum;
            client.GetStream().Write(rqst.Bytes, 0, rqst.Bytes.Length);
        }

        private AspenMsg Read()
        {
            // The splitter is a field, so bytes left over from an earlier socket read are cut into
            // messages first, and the socket is read only once nothing whole is buffered.
            var buffer = new byte[4096];
            AspenMsg msg;
            // With this timeout, a socket read that gets no data within 5 s throws rather than
            // blocking the test forever.
            client.ReceiveTimeout = 5000;
            while ((msg = splitter.nextMsg()) == null)
                splitter.addBytes(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
            return msg;
        }

        private T Answer<T>(BaseClientSynchRqst rqst) where T : BaseServerSynchResp
        {
            // The cast throws if the next message is a notice instead of a reply, so any notice
            // still pending has to be read off first.
            var resp = (BaseServerSynchResp)Read();
            Assert.Equal(rqst.Seqnum, resp.Seqnum);
            // The request is attached before create builds the typed reply from this object.
            resp.Rqst = rqst;
            // The typed class is chosen by the service of the request, not by the reply's own
            // fields.
            return (T)ServerSynchRespFactory.create(resp, rqst.Service);
        }

        private ValidateResponse Login(string login, string password, string newPassword = null)
        {
            var rqst = new ValidateLongUserRqst(login, password, newPassword, 0);
            Send(rqst);
            ValidateResponse validated = Answer<ValidateResponse>(rqst);
            if (validated.wasSuccessful())
                Assert.All(data.Alerts, alert => Assert.IsType<AlertNotice>(Read()));
            return validated;
        }

        [Fact]
        public void CoreLogsInThroughItsOwnConnection()
        {
            // The core opens its own connection to the same server port. The client field of the
            // class is not used in this test.
            var core = new SelreVel.Core.API.Main.CoreMain(false);
            core.Init();
            core.InitComplete = true;
            core.OpenConnection("127.0.0.1:" + server.Port, "demo", "demo1234", null, false);
            // SpinUntil polls for up to 5 s until the core reports its connection ready.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => core.ConInfo.Ready, 5000));
            Assert.Equal("AspenServer stand-in", core.ConInfo.ConnectedServerInfo.ServerName);

            core.OpenConnection("127.0.0.1:" + server.Port, "demo", "wrong", null, false);
            // A wrong password makes the core's validation text carry return code 117 rather than
            // throw.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => core.ConInfo.ValidatedStr.Contains("117"), 5000));
            Assert.False(core.ConInfo.Validated);
            core.Dispose();
        }

        [Fact]
        public void PasswordChangeIsKept()
        {
            // Passing a new password changes it on the server, so afterwards only the new one is
            // accepted on this connection.
            Assert.True(Login("trader", "secret", "n3wpass").wasSuccessful());
            Assert.False(Login("trader", "secret").wasSuccessful());
            Assert.True(Login("trader", "n3wpass").wasSuccessful());
        }

        [Fact]
        public void RequestBeforeLoginIsRefused()
        {
            var rqst = new GetHolidaysRqst(0);
            Send(rqst);
            // Without a Login first, even a holiday request is answered with NotAuthorized.
            Assert.Equal((int)RetCodes.NotAuthorized, Answer<BaseServerSynchResp>(rqst).ServiceRetCode);
        }

        [Fact]
        public void BarsAggregatedForWidthAndRange()
        {
            Login("demo", "demo1234");
            var day = new DateTime(2024, 3, 5);
            // This asks for 30-minute bars over one whole day, allowing up to 250. The header
            // reports 13 bars, and a NextStartTime of MinValue means that no further page follows.
            var rqst = new GetBarsRqst(1001, 250, day, day.AddDays(1).AddMinutes(-1), 30, 1, "b");
            Send(rqst);
            GetBarsResp header = Answer<GetBarsResp>(rqst);
            Assert.Equal(13u, header.Count);
            Assert.Equal(DateTime.MinValue, header.NextStartTime);
            // After the header come six replies with one field array each, then a seventh with the
            // times. The asserts use index 0 for open, 1 for close, 2 for high, 3 for low and 5
            // for volume.
            int[][] fields = Enumerable.Range(0, 6).Select(i => Answer<GetBarsResp>(rqst).getDataInt()).ToArray();
            DateTime[] times = Answer<GetBarsResp>(rqst).getTimes(false);

            // This rebuilds bar 1, which starts at 10:00, from the minute bars in [10:00, 10:30).
            // Open is the first minute's open, close the last minute's close, high the maximum,
            // low the minimum and volume the sum.
            List<Bar> minutes = data.Bars["IBM"].Where(b => b.Time >= day.AddHours(10) && b.Time < day.AddHours(10.5)).ToList();
            Assert.Equal(day.AddHours(10), times[1]);
            Assert.Equal(minutes.First().Open, fields[0][1]);
            Assert.Equal(minutes.Last().Close, fields[1][1]);
            Assert.Equal(minutes.Max(b => b.High), fields[2][1]);
            Assert.Equal(minutes.Min(b => b.Low), fields[3][1]);
            Assert.Equal(minutes.Sum(b => b.Volume), fields[5][1]);
        }

        [Fact]
        public void NativeBarsBackFromATime()
        {
            Login("demo", "demo1234");
            var end = new DateTime(2024, 3, 5, 16, 0, 0);
            // This asks for 3 hourly bars ending at 16:00, read backwards, with no start limit.
            var rqst = new GetBarsNativeRqst(1001, 3, end, DateTime.MinValue, 60, 1, "n", 0, "IBM");
            Send(rqst);
            GetBarsNativeResp header = Answer<GetBarsNativeResp>(rqst);
            List<Bar> hours = data.Aggregate("IBM", 60, DateTime.MinValue, end);
            // If the data gives 7 hourly bars up to the end time, indices 4 to 6 are returned.
            // NextTime is then the time of bar 3, where the next page back would begin.
            Assert.Equal((3u, hours[hours.Count - 4].Time), (header.Count, header.NextTime));
            DateTime[] times = Answer<GetBarsNativeResp>(rqst).getTimesNative(false);
            Assert.Equal(hours.Skip(hours.Count - 3).Select(b => b.Time), times);
            // The opens come in ascending time order, so the last one returned matches the newest
            // hourly bar.
            int[] opens = Answer<GetBarsNativeResp>(rqst).TimeSeries.ToArray();
            Assert.Equal(hours[hours.Count - 1].Open, opens[2]);
        }

        [Fact]
        public void DailyBarsPageWhenMoreThanAsked()
        {
            Login("demo", "demo1234");
            // Daily bars (1440 minutes) over a month, capped at 2.
            var rqst = new GetBarsRqst(1002, 2, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), 1440, 1, "d");
            Send(rqst);
            GetBarsResp header = Answer<GetBarsResp>(rqst);
            Assert.Equal(2u, header.Count);
            // More days exist than the two asked for, so NextStartTime names where the next page
            // starts instead of being MinValue.
            Assert.Equal(new DateTime(2024, 3, 6), header.NextStartTime);
        }

        [Fact]
        public void TicksAndTimeAndSales()
        {
            Login("demo", "demo1234");
            var day = new DateTime(2024, 3, 6);
            // One reply follows the header for each selected field, in the order price, volume,
            // time and bate, as read below.
            byte selects = GetTicksRqst.PRICE_SELECT | GetTicksRqst.VOLUME_SELECT | GetTicksRqst.TIME_SELECT | GetTicksRqst.BATE_SELECT;
            // Excluding bids and asks leaves only trades, which is why every bate is TRADE and the
            // count equals the trades with bate 'T'. For example, a trade at 9:41:37 comes back as
            // 9:41:00.
            var rqst = new GetTicksRqst(1001, day.AddHours(9.5), day.AddHours(10), 5000, selects, GetTicksRqst.EXCLUDE_BID | GetTicksRqst.EXCLUDE_ASK, 1, "t");
            Send(rqst);
            GetTicksResp header = Answer<GetTicksResp>(rqst);
            uint count = header.Count;
            Assert.True(header.isFinal);
            int[] prices = Answer<GetTicksResp>(rqst).getPrices(count);
            long[] volumes = Answer<GetTicksResp>(rqst).getVolumes(count);
            DateTime[] times = Answer<GetTicksResp>(rqst).getTimes(count);
            AspenBate[] bates = Answer<GetTicksResp>(rqst).getBates(count);

            List<Tick> trades = data.Ticks["IBM"].Where(t => t.Bate == 'T').ToList();
            Assert.Equal(trades.Count, (int)count);
            Assert.Equal(trades[5].Price, prices[5]);
            Assert.Equal(trades[5].Volume, volumes[5]);
            Assert.Equal(trades[5].Time.AddSeconds(-trades[5].Time.Second), times[5]); // tick times are whole minutes
            Assert.All(bates, b => Assert.Equal(AspenBate.BateCode.TRADE, b.MyBateCode));
        }

        [Fact]
        public void XTickerSendsTheSymbolsFields()
        {
            Login("demo", "demo1234");
            // The symbols go as one comma-separated list. The reply gives the ticker ID, then one
            // XTickerNotice snapshot with a packet for each symbol in list order.
            var rqst = new GetXTickerRqst(0, 0, 0, 0, 0, 0, "IBM,MSFT", "x");
            Send(rqst);
            int id = Answer<GetXTickerResp>(rqst).XTickerID;
            var notice = Assert.IsType<XTickerNotice>(Read());
            List<XTickerNotice.TickerPacket> packets = notice.getData();
            Assert.Equal(new[] { 1001, 1002 }, packets.Select(p => p.inum));
            Assert.All(packets, p => Assert.Equal(id, p.xtickerID));
            // Field ID 1 holds the trade price, which the snapshot takes from the last close in
            // the bar data.
            var trade = (XTickerNotice.IntTickerData)packets[0].tickerDataCollection.First(d => d.fid == 1);
            Assert.Equal(data.Bars["IBM"].Last().Close, trade.intVal);

            // then the prices change: the first trade of the data comes as an update
            Tick first = data.Ticks.Values.SelectMany(t => t).Where(t => t.Bate == 'T').OrderBy(t => t.Time).First();
            // Each update notice carries only the instrument that changed. The first one holds the
            // earliest trade across all symbols of the data.
            XTickerNotice.TickerPacket update = Assert.IsType<XTickerNotice>(Read()).getData().Single();
            Assert.Equal(first.Price, ((XTickerNotice.IntTickerData)update.tickerDataCollection.First(d => d.fid == 1)).intVal);
        }

        [Fact]
        public void InstrumentFieldsBySymbolAndTheirUpdates()
        {
            Login("demo", "demo1234");
            var unknown = new GetSymbolRqst("NOPE", 2, true, "u");
            Send(unknown);
            // A symbol the server does not know is answered with SubscriptionCCy rather than an
            // empty success.
            Assert.Equal((int)RetCodes.SubscriptionCCy, Answer<GetSymbolResp>(unknown).ServiceRetCode);
            // The symbol is sent in lower case and still resolves, to inum 1002.
            var lookup = new GetSymbolRqst("msft", 1, true, "s");
            Send(lookup);
            int inum = Answer<GetSymbolResp>(lookup).Inum;
            Assert.Equal(1002, inum);

            var contract = new GetContractRqst(inum, false, true, 1, true, "c");
            Send(contract);
            SelreVel.Core.BaseCache.Instruments.InstrumentData fields = Answer<GetContractResp>(contract).BuildInstrument();
            // Trade comes from the last bar close and Bid from the last 'B' tick of the same
            // symbol.
            Assert.Equal(("MSFT", data.Bars["MSFT"].Last().Close), (fields.Symbol, fields.Trade));
            Assert.Equal(data.Ticks["MSFT"].Last(t => t.Bate == 'B').Price, fields.Bid);

            Tick first = data.Ticks["MSFT"].Where(t => t.Bate == 'T').OrderBy(t => t.Time).First();
            // After the contract request, this symbol's earliest trade arrives as a single price
            // update.
            var update = (FlexPriceNotice)Assert.IsType<FlexContractUpdateNotice>(Read()).getNotices().Single();
            Assert.Equal((1002, first.Price, first.Volume), (update.Inum, update.Price, (long)update.Volume));
        }

        [Fact]
        public void ClientDataWrittenInSegmentsAndReadBack()
        {
            Login("demo", "demo1234");
            // A unique temporary folder keeps written files out of the data folder. It is deleted
            // with its contents at the end.
            data.ClientDataFolder = Path.Combine(Path.GetTempPath(), "aspen-cd-" + Guid.NewGuid().ToString("N"));
            byte[] content = System.Text.Encoding.UTF8.GetBytes(new string('x', 30000));
            // The factory splits the 30000 bytes into three write requests.
            List<ClientDataWriteFileRqst> writes = ClientDataWriteFileRqst.factory(1, "notes/a.txt", content);
            Assert.Equal(3, writes.Count);
            // Only the first segment goes through Send and so gets a new seqnum. The loop gives
            // that number to every segment, writes the rest raw, and expects one successful reply
            // per segment.
            Send(writes[0]);
            foreach (ClientDataWriteFileRqst w in writes)
            {
                w.Seqnum = writes[0].Seqnum;
                if (w != writes[0])
                    client.GetStream().Write(w.Bytes, 0, w.Bytes.Length);
                Assert.True(Answer<ClientDataResp>(w).wasSuccessful());
            }

            var info = new ClientDataGetFileInfoRqst(1, "notes/a.txt");
            Send(info);
            ClientDataResp fileInfo = Answer<ClientDataResp>(info);
            Assert.True(fileInfo.fileExists() && !fileInfo.isDirectory());
            Assert.Equal(content.Length, fileInfo.fileSize());

            var get = new ClientDataGetFileRqst(1, "notes/a.txt");
            Send(get);
            var read = new List<byte>();
            ClientDataResp part;
            // The file is answered in parts, and each part's Data is appended until a part reports
            // isFinal.
            do
            {
                part = Answer<ClientDataResp>(get);
                read.AddRange(part.Data);
            } while (!part.isFinal());
            Assert.Equal(content, read.ToArray());
            Directory.Delete(data.ClientDataFolder, true);
        }

        [Fact]
        public void FixFormatPageAndTheNextOne()
        {
            Login("demo", "demo1234");
            // A GREATER scan starting from page 100 returns the next existing page, which is 200.
            var rqst = new GetFFRqst(100, FFSnapshot.KEY_PAGE, new BTSearchType(BTSearchType.ScanType.GREATER), 100, FFSnapshot.KEY_PAGE);
            Send(rqst);
            GetFFResp resp = Answer<GetFFResp>(rqst);
            Assert.Equal(200, resp.Page);
            // The first 80-byte row of the body starts at offset 154, as in the layout of
            // FixFormatPageBodyKeepsItsLettersAbove127.
            Assert.StartsWith("FX RATES", System.Text.Encoding.Latin1.GetString(resp.Data, 154, 80));
        }

        [Fact]
        public void NewsHeadlinesAndAStory()
        {
            Login("demo", "demo1234");
            var index = new GetNewsIndexRqst(0, -1, GetNewsIndexRqst.MODE_ALL, null);
            Send(index);
            // The index comes in two replies: first the total count, then the story IDs, newest
            // first.
            Assert.Equal(2, Answer<GetNewsIndexResp>(index).TotalCount);
            GetNewsIndexResp ids = Answer<GetNewsIndexResp>(index);
            Assert.True(ids.IsLast);
            Assert.Equal(new[] { 5002, 5001 }, new[] { ids.getStoryID(0), ids.getStoryID(1) });

            var info = new GetStoryInfoRqst(new[] { 5001 }, null);
            Send(info);
            GetStoryInfoResp headline = Answer<GetStoryInfoResp>(info);
            Assert.Equal("IBM wins cloud contract", headline.Title);
            Assert.Equal(new DateTime(2024, 3, 6, 9, 45, 0), headline.StoryTime);

            var story = new GetNewsStoryRqst(5001, null);
            Send(story);
            // The story also comes in two replies: the compressed size, then the compressed bytes,
            // which must have that length.
            int size = Answer<GetNewsStoryResp>(story).CompressedStorySize;
            byte[] compressed = Answer<GetNewsStoryResp>(story).CompressedDataSegment;
            Assert.Equal(size, compressed.Length);
            Assert.EndsWith("multi-year cloud contract.", System.Text.Encoding.Latin1.GetString(new SelreVel.Core.Util.Compression().uncompressedData(compressed)));

            var watch = new SetNewsWatchRqst(true);
            Send(watch);
            // The watch is acknowledged first, and only then is the headline of story 5001 pushed
            // as a NewsNotice with its one keyword.
            Answer<BaseServerSynchResp>(watch);
            var headlineNotice = Assert.IsType<NewsNotice>(Read());
            Assert.Equal((5001, "IBM wins cloud contract", "IBM"), (headlineNotice.StoryID, headlineNotice.Title, headlineNotice.Keywords.Single()));
        }
    }
}
