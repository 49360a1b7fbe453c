/*
 * Runs the gateway's whole session path, mellaRex.Program.Run, on a background task against an
 * AsapServer started for each test on a free loopback port, and checks the JSON it writes back.
 * Requests go in through a blocking queue that Run reads as its input, and each line Run writes
 * lands in a second queue. The test reads that second queue by message name and drops every other
 * message on the way. The server data is loaded once and shared by all tests, so expected values
 * can be computed from it. Dispose ends the input, waits for Run to return and then stops the
 * server, in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AspenServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Aspen.Tests
{
    // The gateway's jobs run through Program's path (mellaRex.Program.Run: login, JSON requests in, JSON answers out)
    // against the Aspen server stand-in (stubs/AspenServer) on a free loopback port.
    [Collection("core")]
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// Static, so the data folder is read once for the class. xUnit builds a new instance for
        /// each test, so every test gets its own server and queues over the same data.
        /// </summary>
        private static readonly ServerData data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        private readonly AsapServer server = new AsapServer(data);
        private readonly BlockingCollection<string> requests = new BlockingCollection<string>();
        private readonly BlockingCollection<string> answers = new BlockingCollection<string>();
        /// <summary>
        /// Set by Start, or directly by a test that must see lines written before the login answer.
        /// Dispose waits on it.
        /// </summary>
        private Task<int> run;

        /// <summary>
        /// The input Run reads: ReadLine blocks until a request is queued. Once CompleteAdding was
        /// called and the queue is empty, Take throws InvalidOperationException, which is turned
        /// into null, the reader's end of input.
        /// </summary>
        private class LineReader : TextReader
        {
            private readonly BlockingCollection<string> lines;
            public LineReader(BlockingCollection<string> lines) { this.lines = lines; }
            public override string ReadLine() { try { return lines.Take(); } catch (InvalidOperationException) { return null; } }
        }

        /// <summary>
        /// Only WriteLine(string) puts anything in the queue, so each answer must reach the writer
        /// as one WriteLine call to be seen. Encoding is overridden because TextWriter requires it.
        /// </summary>
        private class LineWriter : TextWriter
        {
            private readonly BlockingCollection<string> lines;
            public LineWriter(BlockingCollection<string> lines) { this.lines = lines; }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void WriteLine(string value) { lines.Add(value); }
        }

        public GatewayTests()
        {
            // Replay interval of 1 ms makes the server's trades come almost at once. Port 0 lets
            // the system choose a free port, read back later through server.Port.
            server.ReplayIntervalMs = 1;
            server.Start(0);
        }

        public void Dispose()
        {
            // Lets ReadLine return null once the queued requests are drained, so Run can end its
            // session and return.
            requests.CompleteAdding();
            if (run != null)
                run.Wait(10000);
            server.Stop();
        }

        private JObject Start(string password = "demo1234")
        {
            // Returns the login's ConnectionResponse; any line written before it, such as the
            // alert notice, is consumed and dropped by Answer.
            run = Task.Run(() => mellaRex.Program.Run("127.0.0.1:" + server.Port, "demo", password, null, new LineReader(requests), new LineWriter(answers)));
            return Answer("ConnectionResponse");
        }

        private JObject Ask(string request, string answer)
        {
            // The request is queued first and then the answers are read until one of the given
            // name arrives; answers of other names in between are lost to later calls.
            requests.Add(request);
            return Answer(answer);
        }

        private JObject Answer(string msgName)
        {
            string line;
            // Each TryTake waits at most 10 s for the next line. A steady flow of other messages
            // keeps the loop going, and only 10 s with no line at all ends it with the
            // TimeoutException below.
            while (answers.TryTake(out line, 10000))
            {
                JObject json = JObject.Parse(line);
                if ((string)json["MsgName"] == msgName)
                    return json;
            }
            throw new TimeoutException("no " + msgName);
        }

        [Fact]
        public void LoginWithItsAlertAndWrongPasswordRefused()
        {
            // Run is started here instead of through Start, because Start's Answer would drop the
            // alert that comes before the login's answer.
            run = Task.Run(() => mellaRex.Program.Run("127.0.0.1:" + server.Port, "demo", "demo1234", null, new LineReader(requests), new LineWriter(answers)));
            // the server's alert notice at login reaches the client, before the login's answer
            Assert.Equal("Markets open at 09:30 New York time", (string)Answer("RedAlertMessage")["Text"]);
            Assert.Equal(0, (int)Answer("ConnectionResponse")["ErrorCode"]);
            var refused = new BlockingCollection<string>();
            // A second session, run synchronously on this thread: the empty StringReader ends its
            // input at once, and the refused login must both return -2 and write the -2 code as
            // its first line.
            Assert.Equal(-2, mellaRex.Program.Run("127.0.0.1:" + server.Port, "demo", "wrong", null, new StringReader(""), new LineWriter(refused)));
            Assert.Contains("\"ErrorCode\":-2", refused.Take());
        }

        [Fact]
        public void PasswordChangedThenLoginElsewhereWithTheNewOne()
        {
            Start();
            Assert.Equal(0, (int)Ask("{\"MsgName\":\"ChangePasswordRequest\",\"LoginName\":\"demo\",\"Password\":\"demo1234\",\"NewPassword\":\"pw2024ok\"}", "ChangePasswordResponse")["ErrorCode"]);
            // Logs in with the new password in a separate session whose input is empty, so it ends
            // right after the login and returns 0.
            Assert.Equal(0, mellaRex.Program.Run("127.0.0.1:" + server.Port, "demo", "pw2024ok", null, new StringReader(""), new LineWriter(new BlockingCollection<string>())));
            // the server's closure notice: the first session is logged out
            Assert.Equal("-1", (string)Answer("LogoutRequest")["LogoutCode"]);
        }

        [Fact]
        public void QuoteFieldsUpdatedByTheServersTrades()
        {
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            JObject update;
            do
                update = Answer("NotifyQuoteSymbol");
            while (!((string)update["FieldValuePair"][0]).StartsWith("005") || !update.ToString().Contains("TRADE"));
            Assert.Equal("IBM", (string)update["Symbol"]);
        }

        [Fact]
        public void QuoteSymbolUnregisteredThenAllCleared()
        {
            // trades every 40 ms: an unregistered symbol's fields are no longer sent, and none after all are cleared
            server.ReplayIntervalMs = 40;
            Start();
            // Sent without Ask: the GetSymbolResponse is left for the trade helper's Answer calls
            // to skip.
            requests.Add("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\",\"MSFT\"]}");
            // Waits for an update of the named symbol that mentions TRADE, skipping updates of the
            // other symbol.
            Func<string, JObject> trade = symbol =>
            {
                JObject update;
                do
                    update = Answer("NotifyQuoteSymbol");
                while ((string)update["Symbol"] != symbol || !update.ToString().Contains("TRADE"));
                return update;
            };
            trade("IBM");
            requests.Add("{\"MsgName\":\"UnRegisterSymbol\",\"Symbol\":[\"IBM\"]}");
            // Neither unregistering nor clearing is answered; the server time request's answer is
            // the point by which the test takes the earlier request as handled.
            Ask("{\"MsgName\":\"GetServerTimeRequest\"}", "GetServerTimeResponse");
            Assert.Equal("MSFT", (string)trade("MSFT")["Symbol"]);
            // Drained for 500 ms and thrown away, so only updates that come after that count in
            // the 1 s window below.
            Answers(500); // the updates already under way
            Assert.DoesNotContain(Answers(1000), a => (string)a["MsgName"] == "NotifyQuoteSymbol" && (string)a["Symbol"] == "IBM");

            requests.Add("{\"MsgName\":\"ClearAllRegisterQuoteSymbol\"}");
            Ask("{\"MsgName\":\"GetServerTimeRequest\"}", "GetServerTimeResponse");
            Answers(500);
            Assert.DoesNotContain(Answers(1000), a => (string)a["MsgName"] == "NotifyQuoteSymbol");
        }

        // the answers that come within the time
        private List<JObject> Answers(int milliseconds)
        {
            // Collects every line that arrives before the deadline. The time left is worked out
            // again on each pass and clamped at 0: with a 500 ms window and a line at 300 ms, the
            // next wait is about 200 ms. A wait of 0 returns at once when the queue is empty.
            var list = new List<JObject>();
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            string line;
            while (answers.TryTake(out line, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
                list.Add(JObject.Parse(line));
            return list;
        }

        [Fact]
        public void QuotesOfTheChartClientWatched()
        {
            // a quote request goes to the session's quote hub: the watched fields come back as the quote manager's answers
            Start();
            // Fields 0 and 5 are watched; the answer keys UpdatedFieldValuePairs by field number
            // as a string, and field 0 carries the symbol.
            requests.Add("{\"MsgName\":\"BravilioQuoteRequest\",\"CmdType\":\"WATCH_SYMBOLS\",\"Symbols\":[\"MSFT\"],\"Fields\":[0,5]}");
            JObject quote = Answer("AspenQuoteDataResponse");
            Assert.Equal("MSFT", (string)quote["Symbol"]);
            Assert.Equal("MSFT", (string)quote["UpdatedFieldValuePairs"]["0"]);
        }

        [Fact]
        public void QuoteSnapshotAnsweredWithItsFieldsOnce()
        {
            // the symbol is found after it was asked: once watched, the snapshot's fields come, and no updates after them
            Start();
            requests.Add("{\"MsgName\":\"BravilioQuoteRequest\",\"CmdType\":\"WATCH_SYMBOLS\",\"Symbols\":[\"IBM\"],\"Fields\":[0,5,6],\"IsSnapshot\":true}");
            Assert.Equal("IBM", (string)Answer("AspenQuoteDataResponse")["UpdatedFieldValuePairs"]["0"]);
            // After the one snapshot answer, a full second must pass with no further quote data
            // answer.
            Assert.DoesNotContain(Answers(1000), a => (string)a["MsgName"] == "AspenQuoteDataResponse");
        }

        [Fact]
        public void QuoteDescriptionAndExchangeOfASymbol()
        {
            Start();
            string register = "{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}";
            Ask(register, "GetSymbolResponse");
            // the exchanges reach the session's core after its login: a symbol's fields answered before them name its exchange's number
            var fields = new HashSet<string>();
            // Up to 10 rounds. Each round clears the set and gathers pair strings from quote
            // updates until one starts with 026. The round ends with the for loop's step, which
            // registers the symbol again, even after the round that found the 025 pair.
            for (int i = 0; i < 10 && !fields.Contains("025NYSE"); i++, requests.Add(register))
                for (fields.Clear(); !fields.Any(f => f.StartsWith("026")); )
                    fields.UnionWith(Answer("NotifyQuoteSymbol")["FieldValuePair"].ToObject<string[]>());
            // The set must hold all three pairs from the same round, one each with the prefixes
            // 023, 025 and 026.
            Assert.Superset(new HashSet<string> { "023International Business Machines", "025NYSE", "026New York Stock Exchange" }, fields);
        }

        [Fact]
        public void QuoteMacroExpandedToItsSymbols()
        {
            Start();
            // The answer keeps the macro as its LookupSymbol and lists the symbols it expanded to.
            JObject macro = Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"TOP@NASDAQ\"]}", "GetSymbolResponse");
            Assert.Equal("TOP@NASDAQ", (string)macro["LookupSymbol"]);
            Assert.Equal(new[] { "MSFT" }, macro["Symbols"].ToObject<string[]>());
        }

        [Fact]
        public void OneFiveAndFifteenMinuteBarsOfTheRequestedCount()
        {
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            // Each entry of TimeSeries is one CSV line: time as yyyy-MM-dd HH:mm:ss, then open,
            // high, low, close, volume and a trailing comma and newline. The RequestID carries the
            // width so each answer can be told apart.
            Func<int, JToken> bars = width => Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"m" + width + "\",\"Symbol\":\"IBM\",\"BarWidth\":" + width + ",\"BarBack\":3,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse")["TimeSeries"];
            // the stand-in's ticks end at 09:59: the bars are the last ones of the trading session before then, the newest last
            Assert.StartsWith("2024-03-06 09:59:00,", (string)bars(1).Last());
            // Substring(11, 5) skips the ten-character date and its space, so an entry with time
            // 09:45:00 gives 09:45.
            Assert.Equal(new[] { "09:45", "09:50", "09:55" }, bars(5).Select(b => ((string)b).Substring(11, 5)));
            Assert.Equal("2024-03-06 15:45:00,180.66,181.61,180.61,181.61,63700,\n", (string)bars(15).Last());
        }

        [Fact]
        public void OneMinuteBarBuiltFromAllTheMinutesTicks()
        {
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            JToken bars = Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"m1\",\"Symbol\":\"IBM\",\"BarWidth\":1,\"BarBack\":1,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse")["TimeSeries"];
            // the four trades of 09:59 in data/ticks.csv: open 181.94, high and close 182.03, low 181.92, 3100 shares
            Assert.Equal("2024-03-06 09:59:00,181.94,182.03,181.92,182.03,3100,\n", (string)bars.Last());
        }

        [Fact]
        public void FiveMinuteBarsFromTicksAnsweredOnce()
        {
            // the day's first 5-minute bars, asked from 09:36: the minute forward of the start is asked once, and no more
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"MSFT\"]}", "GetSymbolResponse");
            string request = "{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"x5m\",\"Symbol\":\"MSFT\",\"BarWidth\":5,\"BarBack\":3,\"RequestTime\":\"2024-03-06T09:36:00\"}";
            // Three bars are asked, but only the two that lie between the session's start and the
            // request time come back.
            Assert.Equal(new[] { "09:30", "09:35" }, Ask(request, "GetBarsResponse")["TimeSeries"].Select(b => ((string)b).Substring(11, 5)));
            // A further GetBarsResponse within a second would mean the request was answered twice.
            Assert.DoesNotContain(Answers(1000), a => (string)a["MsgName"] == "GetBarsResponse");
        }

        [Fact]
        public void FundamentalsAnsweredSoASymbolRegisteredAgainHasItsFundamentalFields()
        {
            Start();
            string register = "{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}";
            Ask(register, "GetSymbolResponse");
            // The first round of updates is drained, so the updates read below belong to the
            // second registration.
            Answers(500);
            // the fields beside the instrument's data (time-and-sales ticks, news) are sent once the symbol has its fundamentals
            requests.Add(register);
            JObject fields;
            do
                fields = Answer("NotifyQuoteSymbol");
            while (!fields["FieldValuePair"].Any(f => ((string)f).StartsWith("089")));
            Assert.Contains("089False", fields["FieldValuePair"].ToObject<string[]>());
        }

        [Fact]
        public void MonthlyQuarterlyAndYearlyBars()
        {
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            // Each bar width is paired with the start day its single bar must carry.
            foreach (var (width, start) in new[] { (1442, "2024-03-01"), (1443, "2024-01-01"), (1444, "2024-01-01") })
            {
                requests.Add("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"b" + width + "\",\"Symbol\":\"IBM\",\"BarWidth\":" + width + ",\"BarBack\":2,\"RequestTime\":\"2024-03-06T16:00:00\"}");
                JObject bars;
                do
                    bars = Answer("GetBarsResponse");
                while ((string)bars["RequestID"] != "b" + width || !bars["TimeSeries"].Any());
                // the stand-in's daily bars are one week of March 2024: one bar of it in each wider width
                Assert.Equal(start + " 00:00:00,182.50,184.76,180.05,181.61,4836000,\n", (string)bars["TimeSeries"].Single());
            }
        }

        [Fact]
        public void TicksAndTimeAndSalesBackFromTheRequestTime()
        {
            Start();
            Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            JObject ticks = Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"t\",\"Symbol\":\"IBM\",\"BarWidth\":0,\"BarBack\":5,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse");
            Assert.Equal(8, ticks["TimeSeries"].Count()); // whole minutes back from the 5th tick: the four trades of 09:58 and of 09:59
            // Index 7 is the last of the eight entries. Tick lines end in time, price and size,
            // without the bar's OHLC columns.
            Assert.EndsWith("09:59:00,182.03,1500", (string)ticks["TimeSeries"][7]);
            JObject sales = Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"s\",\"Symbol\":\"IBM\",\"BarWidth\":0,\"BarBack\":3,\"IsTimeAndSale\":true,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse");
            // Time-and-sales lines add two more columns after size, here T and NONE.
            Assert.Equal("2024-03-06 09:59:00,182.03,1500,T,NONE", (string)sales["TimeSeries"].Last());
        }

        [Fact]
        public void ClientDataFolderWildcardFileInfoRenameAndDelete()
        {
            Start();
            // A fresh directory name for each run, so files from an earlier run cannot change the
            // results.
            string dir = "gw" + Guid.NewGuid().ToString("N");
            Assert.True((bool)Ask("{\"MsgName\":\"ClientDataCreateDirRequest\",\"ID\":\"d\",\"Branch\":1,\"Path\":\"" + dir + "\"}", "FileServiceResponse")["Success"]);
            Ask("{\"MsgName\":\"ClientDataWriteFileRequest\",\"ID\":\"w\",\"Branch\":1,\"Filename\":\"" + dir + "/a.txt\",\"Data\":\"hello\"}", "FileServiceResponse");
            // FileSize 5 is the byte count of hello.
            Assert.Equal(5, (int)Ask("{\"MsgName\":\"ClientDataGetFileInfoRequest\",\"ID\":\"i\",\"Branch\":1,\"Path\":\"" + dir + "/a.txt\"}", "FileServiceResponse")["FileSize"]);
            Ask("{\"MsgName\":\"ClientDataWriteFileRequest\",\"ID\":\"v\",\"Branch\":1,\"Filename\":\"" + dir + "/c.csv\",\"Data\":\"1,2\"}", "FileServiceResponse");
            // The wildcard matches a.txt but not c.csv. Each name in Data ends with a NUL
            // character, so the single match reads a.txt followed by NUL.
            Assert.Equal("a.txt\0", (string)Ask("{\"MsgName\":\"ClientDataDirExRequest\",\"ID\":\"l\",\"Branch\":1,\"Path\":\"" + dir + "/*.txt\"}", "FileServiceResponse")["Data"]);
            Assert.True((bool)Ask("{\"MsgName\":\"ClientDataRenameRequest\",\"ID\":\"r\",\"Branch\":1,\"SourcePath\":\"" + dir + "/a.txt\",\"DestPath\":\"" + dir + "/b.txt\"}", "FileServiceResponse")["Success"]);
            Assert.True((bool)Ask("{\"MsgName\":\"ClientDataDeleteRequest\",\"ID\":\"x\",\"Branch\":1,\"Path\":\"" + dir + "/b.txt\"}", "FileServiceResponse")["Success"]);
            // After the rename and the delete, neither the old name nor the new one is left, and
            // the info request reports FileExists false.
            Assert.False((bool)Ask("{\"MsgName\":\"ClientDataGetFileInfoRequest\",\"ID\":\"j\",\"Branch\":1,\"Path\":\"" + dir + "/b.txt\"}", "FileServiceResponse")["FileExists"]);
        }

        [Fact]
        public void ConnectionDownReportedToTheClient()
        {
            Start();
            server.Stop();
            // Start already consumed the login's ConnectionResponse, so this one is the second,
            // written when the server goes away under a live session.
            Assert.Equal("Connection Down", (string)Answer("ConnectionResponse")["Description"]);
        }

        [Fact]
        public void ServerInfoAndTime()
        {
            Start();
            // the gateway asks the server's information right after the login: its name is there once the answer came
            string name = null;
            // Up to 50 tries, with the loop's step sleeping 20 ms after each one. ServerName reads
            // null until the gateway has the server's answer.
            for (int i = 0; i < 50 && name == null; i++, System.Threading.Thread.Sleep(20))
                name = (string)Ask("{\"MsgName\":\"GetServerInfoRequest\"}", "GetServerInfoResponse")["ServerName"];
            Assert.Equal("AspenServer stand-in", name);
            DateTime time = (DateTime)Ask("{\"MsgName\":\"GetServerTimeRequest\"}", "GetServerTimeResponse")["ServerTime"];
            // The server time must lie within one minute of the current UTC time.
            Assert.True(Math.Abs((time - DateTime.UtcNow).TotalMinutes) < 1);
        }

        [Fact]
        public void QuotesThenDailyAndWeeklyBars()
        {
            Start();
            JObject found = Ask("{\"MsgName\":\"RegisterQuoteSymbol\",\"symbol\":[\"IBM\"]}", "GetSymbolResponse");
            Assert.Equal("IBM", (string)found["LookupSymbol"]);
            // The first quote update after the lookup must carry the 000 pair of the symbol.
            Assert.Contains("000IBM", Answer("NotifyQuoteSymbol")["FieldValuePair"].ToObject<string[]>());

            JObject daily = Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"d\",\"Symbol\":\"IBM\",\"BarWidth\":1440,\"BarBack\":3,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse");
            Assert.Equal(new[] { "2024-03-04 00:00:00,182.50,184.46,182.49,184.28,1580800,\n", "2024-03-05 00:00:00,184.28,184.76,181.44,181.79,1620000,\n",
                "2024-03-06 00:00:00,181.79,182.14,180.05,181.61,1635200,\n" }, daily["TimeSeries"].ToObject<string[]>());
            JObject weekly = Ask("{\"MsgName\":\"GetBarsRequest\",\"RequestID\":\"w\",\"Symbol\":\"IBM\",\"BarWidth\":1441,\"BarBack\":1,\"RequestTime\":\"2024-03-06T16:00:00\"}", "GetBarsResponse");
            // The weekly bar folds the three daily bars above: first open 182.50, highest high
            // 184.76, lowest low 180.05, last close 181.61, volume 1580800 + 1620000 + 1635200 =
            // 4836000.
            Assert.Equal("2024-03-04 00:00:00,182.50,184.76,180.05,181.61,4836000,\n", (string)weekly["TimeSeries"][0]);
        }

        [Fact]
        public void XTickerRegisteredAndUnregistered()
        {
            Start();
            Assert.Equal(0, (int)Ask("{\"MsgName\":\"RegisterXTicker\",\"RequestID\":\"x\",\"XTickerID\":7,\"InstList\":\"IBM\"}", "XTickerResponse")["ErrorCode"]);
            // After the register answer, a notification for the same ticker ID 7 must follow.
            Assert.Equal(7, (int)Answer("NotifyXTicker")["XTickerID"]);
            JObject unregistered;
            requests.Add("{\"MsgName\":\"UnRegisterXTicker\",\"RequestID\":\"u\",\"XTickerID\":7,\"InstList\":\"IBM\"}");
            do
                unregistered = Answer("XTickerResponse");
            while ((string)unregistered["RequestID"] != "u");
            Assert.Equal(0, (int)unregistered["ErrorCode"]);
        }

        [Fact]
        public void NewsStoryRequestedAndNewsSessionClosed()
        {
            Start();
            JObject story = Ask("{\"MsgName\":\"StoryRequest\",\"NewsID\":\"00001389\",\"SessionID\":1,\"SEQ\":2}", "StoryResponse");
            Assert.Equal(0, (int)story["ErrorCode"]);
            Assert.Equal("IBM said on Wednesday it won a multi-year cloud contract.", (string)story["StoryText"]);
            // the session's queries cancelled (not answered): the gateway serves on
            requests.Add("{\"MsgName\":\"CloseNewsSessionRequest\",\"SessionID\":1}");
            // The same story asked again after the close must still be answered, with TurnAround
            // 2.
            Assert.Equal(2, (int)Ask("{\"MsgName\":\"StoryRequest\",\"NewsID\":\"00001389\",\"SessionID\":1,\"SEQ\":2}", "StoryResponse")["TurnAround"]);
        }

        [Fact]
        public void FixedFormatPagesOfEachType()
        {
            Start();
            JObject page = Ask("{\"MsgName\":\"GetFFRequest\",\"RequestID\":\"f\",\"Page\":100}", "GetFFResponse");
            Assert.Equal("100", (string)page["PageNo"]);
            Assert.StartsWith("MARKET OVERVIEW", (string)page["Data"]);
            // the page's type from its flags: quote, text, Thai, real-time quote, and none of these
            Func<int, JObject> ask = number => Ask("{\"MsgName\":\"GetFFRequest\",\"RequestID\":\"f\",\"Page\":" + number + "}", "GetFFResponse");
            Assert.Equal(new[] { "Quote Page", "Text Page", "Thai Fixed Format Page", "Real Time Quote Page", "Non-Specify" },
                new[] { 100, 200, 300, 400, 500 }.Select(number => (string)ask(number)["PageType"]));
            Assert.StartsWith("SET INDEX", (string)ask(300)["Data"]);
        }

        [Fact]
        public void ClientDataWrittenReadAndAnUnknownFileAnsweredWithItsError()
        {
            Start();
            string name = "gw" + Guid.NewGuid().ToString("N") + ".txt";
            Assert.True((bool)Ask("{\"MsgName\":\"ClientDataWriteFileRequest\",\"ID\":\"w\",\"Branch\":1,\"Filename\":\"" + name + "\",\"Data\":\"hello\"}", "FileServiceResponse")["Success"]);
            Assert.Equal("hello", (string)Ask("{\"MsgName\":\"ClientDataGetFileRequest\",\"ID\":\"r\",\"Branch\":1,\"Filename\":\"" + name + "\"}", "FileServiceResponse")["Data"]);
            // An empty Path lists the top folder of branch 1, where the file just written must be
            // named.
            Assert.Contains(name, (string)Ask("{\"MsgName\":\"ClientDataDirRequest\",\"ID\":\"l\",\"Branch\":1,\"Path\":\"\"}", "FileServiceResponse")["Data"]);
            Assert.False((bool)Ask("{\"MsgName\":\"ClientDataGetFileRequest\",\"ID\":\"u\",\"Branch\":1,\"Filename\":\"none.txt\"}", "FileServiceResponse")["Success"]);
        }

        [Fact]
        public void BlackboxQuoteThenLogout()
        {
            Start();
            JObject quote = Ask("{\"MsgName\":\"BlackboxRequest\",\"RequestID\":\"b\",\"TypeOfService\":1,\"Data\":\"IBM\",\"IsLast\":true}", "BlackboxResponse");
            // Data is itself a JSON string, parsed a second time to reach its name field.
            Assert.Equal("International Business Machines", (string)JObject.Parse((string)quote["Data"])["name"]);
            // Logging out is answered with a ConnectionResponse carrying ErrorCode -1.
            Assert.Equal(-1, (int)Ask("{\"MsgName\":\"LogoutRequest\"}", "ConnectionResponse")["ErrorCode"]);
        }

        [Fact]
        public void AChartTableOfASymbolAnsweredWithItsBars()
        {
            // a chart request goes to the session's chart client: its layer's 5-minute bars come back as JSON
            Start();
            JObject update;
            requests.Add("{\"MsgName\":\"ChartTableRequest\",\"ChartID\":\"C1\",\"Symbols\":[\"MSFT\"],\"StudyList\":[{\"StudyID\":\"CANDLE\"}],\"BarWidth\":{\"WidthType\":\"MINUTE\",\"BarWidth\":5},\"BarWindow\":{\"RefBarTime\":\"2024-03-06T16:00:00\",\"BarsBack\":3}}");
            // the symbol's price, its contract's last trade, once its data came
            Assert.Equal(data.Fields(data.FindSymbol("MSFT"))["trade"] / 100.0, (double)Answer("PriceData")["Price"]);
            do
                update = Answer("ChartLayerUpdate");
            while (update["Layer"]["Times"].Count() != 4);
            Assert.Equal(5, (int)update["Layer"]["BarWidth"]["Width"]);
            JToken candle = update["Layer"]["Panels"][0]["StudyGroups"][0]["Studies"][0];
            // The data's minute bars from 15:50 on the requested day, grouped by minute / 5:
            // minutes 50 to 54 form group 10 and minutes 55 to 59 group 11, for example 53 / 5 =
            // 10.
            var bars = data.Bars["MSFT"].Where(b => b.Time >= new DateTime(2024, 3, 6, 15, 50, 0) && b.Time.Date == new DateTime(2024, 3, 6)).GroupBy(b => b.Time.Minute / 5).ToList();
            // The first two values of the candle's first line must be each group's first open, and
            // of its last line each group's last close, all divided by 100.
            Assert.Equal(bars.Select(five => five.First().Open / 100.0), candle["Lines"].First()["Data"].ToObject<double[]>().Take(2));
            Assert.Equal(bars.Select(five => five.Last().Close / 100.0), candle["Lines"].Last()["Data"].ToObject<double[]>().Take(2));
        }

        [Fact]
        public void ADailyChartHasNoSlotOnTheServersHolidays()
        {
            Start();
            requests.Add("{\"MsgName\":\"ChartTableRequest\",\"ChartID\":\"C2\",\"Symbols\":[\"IBM\"],\"StudyList\":[{\"StudyID\":\"CANDLE\"}],\"BarWidth\":{\"WidthType\":\"DAILY\",\"BarWidth\":1},\"BarWindow\":{\"RefBarTime\":\"2024-03-06T16:00:00\",\"BarsBack\":15}}");
            // Times are Unix milliseconds, turned into UTC dates.
            List<DateTime> days = Answer("ChartLayerUpdate")["Layer"]["Times"].Select(t => DateTimeOffset.FromUnixTimeMilliseconds((long)t).UtcDateTime.Date).ToList();
            // the weekdays back from March 6, without 2024-02-19 (Presidents' Day in the data's holidays)
            Assert.Equal(new DateTime(2024, 2, 16), days[2]);
            // Slots 2 and 3 are the Friday and the Tuesday around the holiday Monday, with no slot
            // between them.
            Assert.Equal(new DateTime(2024, 2, 20), days[3]);
        }

        [Fact]
        public void AChartOfAnUnknownSymbolAnsweredWithItsStateAndReason()
        {
            Start();
            requests.Add("{\"MsgName\":\"ChartTableRequest\",\"ChartID\":\"C3\",\"Symbols\":[\"NOPE\"],\"StudyList\":[{\"StudyID\":\"CANDLE\"}],\"BarWidth\":{\"WidthType\":\"DAILY\",\"BarWidth\":1},\"BarWindow\":{\"RefBarTime\":\"2024-03-08T16:00:00\",\"BarsBack\":5}}");
            JObject symbol = Answer("SymbolData");
            Assert.Equal("NOPE", (string)symbol["Symbol"]);
            Assert.Equal((int)SelreVel.Core.API.Instruments.InstState.NOT_FOUND, (int)symbol["State"]);
            // The reason text names the symbol and the code 107 exactly as the server gave them.
            Assert.Equal("Symbol NOPE not found (107)", (string)symbol["ErrorMessage"]);
        }

        private JObject ChartLayer(string studyID, string barWidth, string refBarTime, int widthType)
        {
            // ChartID carries the width type, and the loop below skips layer updates whose
            // BarWidth Type differs, so answers of earlier charts in the same test are passed
            // over.
            requests.Add("{\"MsgName\":\"ChartTableRequest\",\"ChartID\":\"C" + widthType + "\",\"Symbols\":[\"IBM\"],\"StudyList\":[{\"StudyID\":\"" + studyID + "\"}],\"BarWidth\":" + barWidth
                + ",\"BarWindow\":{\"RefBarTime\":\"" + refBarTime + "\",\"BarsBack\":10}}");
            JObject update;
            do
                update = Answer("ChartLayerUpdate");
            while ((int)update["Layer"]["BarWidth"]["Type"] != widthType);
            return update;
        }

        [Fact]
        public void RenkoKagiLineBreakAndTimeAndSalesChartsBuiltFromTheServersTicks()
        {
            // their bars are the server's ticks, asked as ticks: each chart answers with its bars
            Start();
            foreach (var (width, type) in new[] { ("RENKO", 11), ("KAGI", 12), ("LINE_BREAK", 13) })
                Assert.NotEmpty(ChartLayer("CANDLE", "{\"WidthType\":\"" + width + "\",\"BarWidth\":1,\"PFBoxSize\":0.05}", "2024-03-06T16:00:00", type)["Layer"]["Times"]);
            JObject sales = ChartLayer("TIC", "{\"WidthType\":\"TIME_AND_SALES\",\"BarWidth\":0}", "2024-03-06T16:00:00", 0);
            // the time-and-sales chart: the last ten trades
            Assert.Equal(data.Ticks["IBM"].Where(t => t.Bate == 'T').Select(t => t.Price / 100.0).TakeLast(10), sales["Layer"]["Panels"][0]["StudyGroups"][0]["Studies"][0]["Lines"][3]["Data"].ToObject<double[]>());
        }

        [Fact]
        public void AChartOverAWindowWithoutBarsAnsweredWithItsTimes()
        {
            // the server has no bars on 2024-03-07: its empty answer fulfils the request, the window's ten minutes come back
            Start();
            JToken times = ChartLayer("CANDLE", "{\"WidthType\":\"MINUTE\",\"BarWidth\":1}", "2024-03-07T16:00:00", 1)["Layer"]["Times"];
            // The ten one-minute slots run from 15:50 to 15:59 UTC of the requested day, even
            // though the server has no bars for it.
            Assert.Equal(new DateTimeOffset(2024, 3, 7, 15, 50, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), (double)times[0]);
            Assert.Equal(new DateTimeOffset(2024, 3, 7, 15, 59, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), (double)times[9]);
        }
    }
}
