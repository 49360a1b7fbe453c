/*
 * Tests the chart adapter's AMChartClient end to end against a local AsapServer. Each test gets a
 * fresh server on its own port and one TCP socket, and logs a session in through Session. It then
 * drives quotes, charts, studies or a matrix and collects every message the client sends out in a
 * concurrent queue. Answers arrive on a background reader thread, so assertions poll with
 * SpinWait.SpinUntil for up to five seconds. Each test that creates a chart client removes it from
 * the AMClientManager singleton at the end, so later tests do not find it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AspenServer;
using ELNODOR.ChartAdapter;
using ELNODOR.ChartAdapter.Message;
using ELNODOR.MatrixAdapter;
using SelreVel.Charts.DataModels;
using SelreVel.Core.API.TSC;
using ELNODOR.QuoteAdapter;
using SQLiteEntity;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.ServerConnection;
using Xunit;

namespace Aspen.Tests
{
    // The chart adapter's chart client on the session's connection to the Aspen server stand-in, as the gateway joins them.
    [Collection("core")]
    public class AdapterTests : IDisposable
    {
        /// <summary>
        /// The market data is loaded once for the class and shared by every test instance;
        /// DailyCloses and the volume check read the same data the server answers from.
        /// </summary>
        private static readonly ServerData data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own server and socket, and
        /// Dispose stops both.
        /// </summary>
        private readonly AsapServer server = new AsapServer(data);
        private readonly TcpClient socket = new TcpClient();
        /// <summary>
        /// Keeps the bytes of a partly received message between calls to Read, so only one reader
        /// may use it at a time: Session reads the login answer itself before it hands the socket
        /// to the reader thread.
        /// </summary>
        private readonly MsgSplitter splitter = new MsgSplitter(false);

        public AdapterTests()
        {
            server.ReplayIntervalMs = 1;
            // Port 0 lets the server take a free port, which Connect then reads from server.Port.
            server.Start(0);
            socket.Connect("127.0.0.1", server.Port);
        }

        public void Dispose()
        {
            socket.Close();
            server.Stop();
        }

        /// <summary>
        /// Blocks until the splitter holds one whole message, feeding it up to 4096 bytes per
        /// socket read; a message split over several reads is joined, and bytes past one message
        /// stay in the splitter for the next call.
        /// </summary>
        private AspenMsg Read()
        {
            var buffer = new byte[4096];
            AspenMsg msg;
            while ((msg = splitter.nextMsg()) == null)
                splitter.addBytes(buffer, 0, socket.GetStream().Read(buffer, 0, buffer.Length));
            return msg;
        }

        // The session logs in on its socket; the chart client's core then talks over the same socket.
        private AMChartClient Session(string sessionID, string password)
        {
            // The client is registered in AMClientManager under the session ID, which the first
            // test looks up again.
            AMChartClient chartClient = AMClientManager.Instance.CreateChartClient(sessionID);
            // The core writes its requests straight to the test's socket and takes the socket's
            // Connected state as its own; it opens no connection itself.
            chartClient.Client.AttachConnection(bytes => socket.GetStream().Write(bytes, 0, bytes.Length), () => socket.Connected);
            // The login goes out on the raw socket before the reader thread exists, so the next
            // Read is sure to get its answer and not race the thread for it.
            var login = new ValidateLongUserRqst("demo", password, null, 0) { Seqnum = 1 };
            socket.GetStream().Write(login.Bytes, 0, login.Bytes.Length);
            var resp = (BaseServerSynchResp)Read();
            // Only a successful validation is passed on to the core; after a failed login
            // ConnectionValidated is not called.
            if (new ValidateResponse(resp.Bytes).wasSuccessful())
                chartClient.Client.ConnectionValidated(resp.Bytes);
            // Every later message goes to the client's core from this background thread. Any
            // exception, such as a failing read once Dispose closes the socket, ends the loop
            // quietly, and IsBackground keeps the thread from holding the test process open.
            new Thread(() => { try { while (true) { AspenMsg msg = Read(); chartClient.Client.ReceiveMessage(msg.Bytes, msg.Bytes.Length); } } catch (Exception) { } }) { IsBackground = true }.Start();
            return chartClient;
        }

        [Fact]
        public void AChartClientOfASessionWorksOnTheSessionsConnection()
        {
            AMChartClient chartClient = Session("S1", "demo1234");
            // The manager hands back the same instance by session ID, and after RemoveChartClient
            // no instance at all.
            Assert.Same(chartClient, AMClientManager.Instance.GetChartClient("S1"));
            Assert.True(chartClient.WaitForConStateReady());
            Assert.Equal("AspenServer stand-in", chartClient.Client.CoreMain.ConInfo.ConnectedServerInfo.ServerName);
            Assert.NotNull(chartClient.SQLiteMgr);
            AMClientManager.Instance.RemoveChartClient("S1");
            Assert.Null(AMClientManager.Instance.GetChartClient("S1"));
        }

        [Fact]
        public void QuotesAreWatchedSnapshotAndEnded()
        {
            AMChartClient chartClient = Session("S2", "demo1234");
            var answers = new ConcurrentQueue<object>();
            // the quote manager reuses a quote's answer once sent: the client takes its values at once
            chartClient.MsgToClient += m => answers.Enqueue(m is AspenQuoteDataResponse q ? new AspenQuoteDataResponse { Symbol = q.Symbol, UpdatedFieldValuePairs = new Dictionary<int, string>(q.UpdatedFieldValuePairs) } : m);
            Assert.True(chartClient.WaitForConStateReady());
            // The hub sends its requests through the session's core and its answers through
            // chartClient, whose MsgToClient handler fills answers.
            var hub = new AMQuoteHub("S2", chartClient.Client, chartClient);

            // field 250 is an extension field: the quote manager filters it out before watching
            hub.WatchSymbols(new List<string> { "MSFT", "NOPE" }, new List<int> { 0, 5, 250 }, false, false);
            // The true argument makes IBM the snapshot that EndSnapshotSymbols ends further down.
            hub.AddWatchingSymbols(new List<string> { "IBM" }, new List<int> { 0, 5 }, true, false);
            // Returns the first copied quote answer for the symbol, or null while none has
            // arrived.
            Func<string, AspenQuoteDataResponse> quote = symbol => answers.OfType<AspenQuoteDataResponse>().FirstOrDefault(a => a.Symbol == symbol);
            Assert.True(SpinWait.SpinUntil(() => quote("MSFT") != null, 5000));
            // Only fields 0 and 5 come back, which shows field 250 was dropped; field 0 holds the
            // symbol itself.
            Assert.Equal(new[] { 0, 5 }, quote("MSFT").UpdatedFieldValuePairs.Keys.OrderBy(k => k));
            Assert.Equal("MSFT", quote("MSFT").UpdatedFieldValuePairs[0]);
            // An unknown symbol gets no quote but an AspenSymbolResponse whose ErrorMessage is not
            // empty.
            Assert.True(SpinWait.SpinUntil(() => answers.OfType<AspenSymbolResponse>().Any(a => a.Symbol == "NOPE" && a.ErrorMessage != ""), 5000));

            // a snapshot's values come once it is watched, and again when it ends
            Assert.True(SpinWait.SpinUntil(() => quote("IBM") != null, 5000));
            hub.EndSnapshotSymbols(new List<string> { "IBM" }, null);
            // The count is taken at once, without polling, so the test expects EndSnapshotSymbols
            // to have delivered IBM's second answer before it returns.
            Assert.Equal(2, answers.OfType<AspenQuoteDataResponse>().Count(a => a.Symbol == "IBM"));
            hub.EndWatchingSymbols();
            AMClientManager.Instance.RemoveChartClient("S2");
        }

        [Fact]
        public void TheApplicationDataPathIsWhereTheCacheIsKept()
        {
            // A fresh folder under the temp path, named with a GUID, so the check cannot pass on a
            // folder left by an earlier run.
            string appData = Path.Combine(Path.GetTempPath(), "aspen-adapter-" + Guid.NewGuid().ToString("N"));
            // The path must be set before the SQLiteManager is constructed, since the manager
            // builds its cache folder under it.
            AGConfigUtil.SetTSSApplicationDataPath(appData);
            using (new SQLiteManager())
                Assert.True(Directory.Exists(Path.Combine(appData, "AspenDBSQLitePCL")));
        }

        // the daily closes of the stand-in's one-minute bars
        private static List<double> DailyCloses(string symbol)
        {
            // Prices are kept in hundredths, so a close of 41525 gives 415.25. A day's close is
            // its last one-minute bar, which relies on the bars being in time order within each
            // date.
            return data.Bars[symbol].GroupBy(b => b.Time.Date).Select(day => day.Last().Close / 100.0).ToList();
        }

        private static ChartTableRequest Table(string chartID, params string[] symbols)
        {
            // Each request built here asks for a CANDLE study with a Close quote field on daily
            // bars, three bars back from March 6, 2024 and none forward; tests drop or change what
            // they don't need.
            return new ChartTableRequest
            {
                ChartID = chartID, Symbols = symbols.ToList(),
                StudyList = new List<AddStudyRequest> { new AddStudyRequest { StudyID = "CANDLE" } },
                Template = new List<FieldTemplate> { new FieldTemplate { FieldName = "Close", FieldType = FieldType.FIELD_QUOTE } },
                BarWidth = BarWidthVal.DailyBarWidth, BarWindow = new BarWindowState(new DateTime(2024, 3, 6), 3, 0)
            };
        }

        [Fact]
        public void AChartOfASymbolGetsItsBars()
        {
            AMChartClient chartClient = Session("S3", "demo1234");
            var answers = new ConcurrentQueue<object>();
            chartClient.MsgToClient += answers.Enqueue;
            Assert.True(chartClient.WaitForConStateReady());

            ChartTableRequest rqst = Table("C1", "MSFT");
            // Only the bars and the candle study are checked here, so the Close field template is
            // dropped.
            rqst.Template = null;
            chartClient.ProcessBravilioChartRequest(rqst);
            // The first layer update that carries all three daily bars shows the bars have
            // arrived.
            Assert.True(SpinWait.SpinUntil(() => answers.OfType<ChartLayerUpdate>().Any(u => u.Layer.Times.Count == 3), 5000));

            // PushData sends the whole chart as one ChartData, and Single then requires it to be
            // the only one in the queue.
            chartClient.GetChart("C1").PushData();
            ChartData chart = answers.OfType<ChartData>().Single();
            Assert.Equal("C1", chart.ID);
            Assert.Equal(3, chart.Layers[0].Times.Count);
            StudyData candle = chart.Layers[0].Panels[0].StudyGroups[0].Studies.Single();
            // The candle study's last line carries the closes, compared with the daily closes
            // worked out from the same data.
            Assert.Equal(DailyCloses("MSFT"), candle.Lines.Last().Data);
            AMClientManager.Instance.RemoveChartClient("S3");
        }

        [Fact]
        public void AStudyAddedToAChartIsComputedOnItsBars()
        {
            AMChartClient chartClient = Session("S5", "demo1234");
            var answers = new ConcurrentQueue<object>();
            chartClient.MsgToClient += answers.Enqueue;
            Assert.True(chartClient.WaitForConStateReady());

            // all the data: the TSE engine computes the studies on the local cache's bars (none here) and the live ones
            ChartTableRequest rqst = Table("C2", "IBM");
            rqst.Template = null;
            rqst.AllData = true;
            chartClient.ProcessBravilioChartRequest(rqst);
            Assert.True(SpinWait.SpinUntil(() => answers.OfType<ChartLayerUpdate>().Any(u => u.Layer.Times.Count == 3), 5000));

            // Adding VOLUME makes the client push a ChartData on its own, so the test waits for
            // one instead of calling PushData.
            chartClient.ProcessBravilioChartRequest(new AddStudyRequest { ChartID = "C2", StudyID = "VOLUME" });
            Assert.True(SpinWait.SpinUntil(() => answers.OfType<ChartData>().Any(), 5000));
            // The new study is the last in the first study group of the first panel, after CANDLE.
            StudyFullUpdate volume = (StudyFullUpdate)answers.OfType<ChartData>().Single().Layers[0].Panels[0].StudyGroups[0].Studies.Last();
            Assert.Equal("VOLUME", volume.ID);
            // Each daily value is the sum of that day's one-minute volumes, as a double.
            Assert.Equal(data.Bars["IBM"].GroupBy(b => b.Time.Date).Select(day => (double)day.Sum(b => b.Volume)), volume.Lines[0].Data);
            AMClientManager.Instance.RemoveChartClient("S5");
        }

        [Fact]
        public void AMatrixRequestIsAnswered()
        {
            AMChartClient chartClient = Session("S4", "demo1234");
            var answers = new ConcurrentQueue<object>();
            chartClient.MsgToClient += answers.Enqueue;
            Assert.True(chartClient.WaitForConStateReady());
            AMMatrixHub hub = chartClient.CreateMatrixHub(null);

            // Table(null) is never sent: it only lends its width, window, study list and template
            // to the matrix's study group.
            ChartTableRequest table = Table(null);
            hub.ProcessBravilioMatrixRequest(new BravilioMatrixGhostRequest
            {
                MatrixID = "M1", CmdType = MatrixCmd.INIT_SYMBOL_REQUEST,
                Symbols = new List<SymbolItem> { new SymbolItem { Symbol = "MSFT", Exchange = 1 }, new SymbolItem { Symbol = "IBM", Exchange = 1 } },
                StudyGroups = new List<MatrixStudyGroup> { new MatrixStudyGroup { BarWidth = table.BarWidth, BarWindow = table.BarWindow, StudyList = table.StudyList, Template = table.Template } }
            });
            // Gives the last Close that matrix M1 sent for the symbol, or null until one arrives;
            // a later response replaces an earlier one.
            Func<string, object> close = symbol => answers.OfType<BravilioMatrixDataResponse>().Where(r => r.MatrixID == "M1" && r.MatrixData.ContainsKey(symbol))
                .Select(r => r.MatrixData[symbol]["Close"]).LastOrDefault();
            Assert.True(SpinWait.SpinUntil(() => close("MSFT") != null && close("IBM") != null, 5000));
            // Each matrix cell holds the latest daily close, in the same units as DailyCloses.
            Assert.Equal(DailyCloses("MSFT").Last(), close("MSFT"));
            Assert.Equal(DailyCloses("IBM").Last(), close("IBM"));

            // Clears the matrix's symbols before the client is removed.
            hub.ProcessBravilioMatrixRequest(new BravilioMatrixGhostRequest { MatrixID = "M1", CmdType = MatrixCmd.CLEAR_ALL_SYMBOL });
            AMClientManager.Instance.RemoveChartClient("S4");
        }
    }
}
