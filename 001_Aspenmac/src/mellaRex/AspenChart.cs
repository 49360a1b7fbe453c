using System;
using ELNODOR.ChartAdapter;
using IIQInvestService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapServerResp;
using SQLiteEntity;

namespace mellaRex
{
    /// <summary>
    /// The session's chart client (002's AMChartClient) joined to the gateway: made at login, its core's
    /// messages going over the gateway's connection to the Aspen server, the server's messages for it
    /// (answers above the gateway's sequence numbers, notices) handed to it, its messages sent to the client.
    /// </summary>
    public static class AspenChart
    {
        internal static void InitAspenChartInstance(ServerHandler server, ValidateResponse validResp)
        {
            ClientSession session = server.ClientSession;
            AMChartClient chartClient = AMClientManager.Instance.CreateChartClient(session.ClientID);
            session.AspenChartClient = chartClient;
            chartClient.MsgToClient += delegate (object msg)
            {
                if (msg is string)
                    server.SendResponseToClient(new AspenChartJsonMessage() { AspenChartMsg = (string)msg });
                else // as JSON at once: a quote's answer is reused once sent
                    server.SendResponseToClient(new AspenChartJsonMessage() { AspenChartMsg = ConvertAspenObjectToJSON(new AspenChartMessage() { ChartMsg = msg, ClientSessionID = session.ClientID }) });
            };
            chartClient.Client.AttachConnection(
                delegate (byte[] msg) { if (server.ServerSocket != null) server.ServerSocket.SendMessage(msg); },
                delegate () { return server.ServerSocket != null && server.ServerSocket.Connected; });
            chartClient.Client.ConnectionValidated(validResp.Bytes);
        }

        /// <summary>the local bar cache (TSE) of the session: kept in the log folder, its old bars cleared</summary>
        public static void PreProcessLocalDatabase(ClientSession session)
        {
            SQLiteManager.SetApplicationDataPath(Config.LogFolder);
            if (session.AspenChartClient != null)
                session.AspenChartClient.SQLiteMgr.ClearDBIfExceedMaxBars();
        }

        public static void ProcessConnectionDown(ClientSession session)
        {
            if (session != null && session.AspenChartClient != null)
                session.AspenChartClient.Client.ConnectionDown();
        }

        public static void HandleAspenChartMsgWSAndNative(ClientSession session, AspenMsg msg)
        {
            if (session != null && session.AspenChartClient != null)
                session.AspenChartClient.Client.ReceiveMessage(msg.Bytes, msg.Bytes.Length);
        }

        /// <summary>the chart message as JSON, named by its class in MsgName</summary>
        public static string ConvertAspenObjectToJSON(AspenChartMessage msg)
        {
            if (msg.ChartMsg == null)
                return null;
            JObject json = JObject.FromObject(msg.ChartMsg, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            json.AddFirst(new JProperty(JSONTools.MSG_NAME, msg.ChartMsg.GetType().Name));
            if (msg.ClientSessionID != null)
                json["ClientSessionID"] = msg.ClientSessionID;
            return json.ToString(Formatting.None);
        }
    }
}
