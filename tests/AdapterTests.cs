using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using AspenServer;
using ELNODOR.ChartAdapter;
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
        private readonly AsapServer server = new AsapServer(ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data")));
        private readonly TcpClient socket = new TcpClient();
        private readonly MsgSplitter splitter = new MsgSplitter(false);

        public AdapterTests()
        {
            server.ReplayIntervalMs = 1;
            server.Start(0);
            socket.Connect("127.0.0.1", server.Port);
        }

        public void Dispose()
        {
            socket.Close();
            server.Stop();
        }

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
            AMChartClient chartClient = AMClientManager.Instance.CreateChartClient(sessionID);
            chartClient.Client.AttachConnection(bytes => socket.GetStream().Write(bytes, 0, bytes.Length), () => socket.Connected);
            var login = new ValidateLongUserRqst("demo", password, null, 0) { Seqnum = 1 };
            socket.GetStream().Write(login.Bytes, 0, login.Bytes.Length);
            var resp = (BaseServerSynchResp)Read();
            if (new ValidateResponse(resp.Bytes).wasSuccessful())
                chartClient.Client.ConnectionValidated(resp.Bytes);
            new Thread(() => { try { while (true) { AspenMsg msg = Read(); chartClient.Client.ReceiveMessage(msg.Bytes, msg.Bytes.Length); } } catch (Exception) { } }) { IsBackground = true }.Start();
            return chartClient;
        }

        [Fact]
        public void AChartClientOfASessionWorksOnTheSessionsConnection()
        {
            AMChartClient chartClient = Session("S1", "demo1234");
            Assert.Same(chartClient, AMClientManager.Instance.GetChartClient("S1"));
            Assert.True(chartClient.WaitForConStateReady());
            Assert.Equal("AspenServer stand-in", chartClient.Client.CoreMain.ConInfo.ConnectedServerInfo.ServerName);
            Assert.NotNull(chartClient.SQLiteMgr);
            AMClientManager.Instance.RemoveChartClient("S1");
            Assert.Null(AMClientManager.Instance.GetChartClient("S1"));
        }
    }
}
