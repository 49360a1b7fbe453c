using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SelreVel.Core.API.Exchange;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Logging;

namespace SelreVel.Core.ServerConnection
{
    /// <summary>
    /// The core's connection to the Aspen server: opens the socket, logs in (validate, then the server's
    /// information, version, holidays and exchanges), numbers the synchronous requests it sends, reads the
    /// messages that come back and hands them on: responses matched to their requests, notices and responses
    /// to the cache message handler, and to whoever waits for them.
    /// </summary>
    internal class MsgSender : IAspenDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const int DEFAULT_PORT = 7680;

        private readonly CoreMain coreMain;
        private readonly ConnectionInfo conInfo;
        private readonly ConcurrentDictionary<int, BaseClientSynchRqst> outstanding = new ConcurrentDictionary<int, BaseClientSynchRqst>();
        private readonly ConcurrentDictionary<int, BlockingCollection<BaseServerSynchResp>> waiters = new ConcurrentDictionary<int, BlockingCollection<BaseServerSynchResp>>();
        private readonly object sendLock = new object();

        private ExtConGateway conGateway;
        private TcpClient client;
        private Stream stream;
        private MsgReader reader;
        private int nextSeqNum;
        private int loginStepsLeft;
        private volatile bool isDisposed;

        internal MsgSender(CoreMain coreMain)
        {
            this.coreMain = coreMain;
            this.conInfo = new ConnectionInfo(coreMain);
        }

        internal ConnectionInfo ConInfo
        {
            get { return conInfo; }
        }

        /// <summary>A gateway of an external agent that carries the messages instead of the core's socket.</summary>
        internal ExtConGateway ConGateway
        {
            get { return conGateway; }
            set { conGateway = value; }
        }

        internal bool Connected
        {
            get
            {
                if (conGateway != null && conGateway.m_extConStatus != null)
                    return conGateway.CheckConStatus();
                return client != null && client.Connected;
            }
        }

        /// <summary>The web-service connection of other builds; here the messages always go over a socket.</summary>
        internal bool UseAspenWebService
        {
            get { return false; }
        }

        internal bool ForceAttemptPoll
        {
            get { return false; }
        }

        internal int NextSeqNum()
        {
            return Interlocked.Increment(ref nextSeqNum);
        }

        internal void clearSeqNumHandler()
        {
            outstanding.Clear();
        }

        #region connection

        /// <summary>Connects to the server and logs in.</summary>
        internal void OpenConnection(string login, string password, string hostName, bool useWebServiceConnection, int port)
        {
            CloseSocket();
            conInfo.SetConnectionState(ConnectionInfo.ConState.OPENING);
            try
            {
                client = new TcpClient();
                client.NoDelay = true;
                client.Connect(hostName, port > 0 ? port : DEFAULT_PORT);
                stream = client.GetStream();
            }
            catch (Exception e)
            {
                log.Warn("Can't connect to " + hostName + ":" + port + ": " + e.Message);
                conInfo.SetConnectionStr(e.Message);
                conInfo.SetConnectionState(ConnectionInfo.ConState.TCP_FAIL);
                CloseSocket();
                return;
            }
            conInfo.SetConnectionState(ConnectionInfo.ConState.OPEN);
            reader = new MsgReader(stream);
            reader.acb = new AsyncCallback(OnRead);
            BeginRead(reader);

            string newPassword = string.IsNullOrEmpty(conInfo.NewPassword) ? null : conInfo.NewPassword;
            SendMsgToServer(new ValidateLongUserRqst(login, password, newPassword, 0));
        }

        internal void CloseConnection()
        {
            if (Connected)
            {
                try
                {
                    SendMsgToServerDirectlyTCP(new ClientCloseSSL());
                }
                catch (IOException)
                {
                }
            }
            CloseSocket();
            conInfo.SetConnectionState(ConnectionInfo.ConState.CLOSED);
        }

        internal void QueueReConnect()
        {
            coreMain.CoreDQ.Enqueue((sender, parms) =>
                OpenConnection(conInfo.Login, conInfo.Password, conInfo.HostName, false, 0), this, null);
        }

        private void CloseSocket()
        {
            TcpClient old = client;
            client = null;
            stream = null;
            if (old != null)
            {
                try
                {
                    old.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private void BeginRead(MsgReader r)
        {
            try
            {
                r.ReadStream.BeginRead(r.ByBuff, 0, r.ByBuff.Length, r.acb, r);
            }
            catch (Exception e)
            {
                OnConnectionLost(r, e);
            }
        }

        private void OnRead(IAsyncResult ar)
        {
            MsgReader r = (MsgReader)ar.AsyncState;
            int n;
            try
            {
                n = r.ReadStream.EndRead(ar);
            }
            catch (Exception e)
            {
                OnConnectionLost(r, e);
                return;
            }
            if (n <= 0)
            {
                OnConnectionLost(r, null);
                return;
            }
            r.msgSplitter.addBytes(r.ByBuff, 0, n);
            AspenMsg msg;
            while ((msg = r.msgSplitter.nextMsg()) != null)
                EnqueueToProceedAspenMsg(msg);
            BeginRead(r);
        }

        private void OnConnectionLost(MsgReader r, Exception e)
        {
            if (r != reader || isDisposed)
                return;
            if (e != null)
                log.Info("Connection lost: " + e.Message);
            CloseSocket();
            coreMain.CoreDQ.Enqueue((sender, parms) =>
            {
                if (conInfo.ConnectionState != ConnectionInfo.ConState.CLOSED)
                    conInfo.SetConnectionState(ConnectionInfo.ConState.TCP_FAIL);
            }, this, null);
        }

        #endregion

        #region sending

        /// <summary>Sends a message; a synchronous request gets the next sequence number and waits for its responses.</summary>
        internal void SendMsgToServer(BaseAspenMsg msg)
        {
            BaseClientSynchRqst rqst = msg as BaseClientSynchRqst;
            if (rqst != null)
            {
                rqst.SeqNum = NextSeqNum();
                outstanding[rqst.SeqNum] = rqst;
            }
            AspenMsg aspenMsg = msg as AspenMsg;
            if (conGateway != null && conGateway.m_extAspenSender != null && aspenMsg != null)
            {
                conGateway.OnAspenMsgRequest(aspenMsg, true);
                return;
            }
            SendMsgToServerDirectlyTCP(msg);
        }

        /// <summary>Writes the message's bytes to the socket (or the external agent's connection).</summary>
        internal void SendMsgToServerDirectlyTCP(BaseAspenMsg msg)
        {
            byte[] bytes = msg.Bytes;
            if (conGateway != null && conGateway.m_extTCPSender != null)
            {
                conGateway.SendMessage(bytes);
                return;
            }
            Stream s = stream;
            if (s == null)
            {
                log.Warn("Not connected, can't send " + msg);
                return;
            }
            lock (sendLock)
            {
                s.Write(bytes, 0, bytes.Length);
                s.Flush();
            }
        }

        /// <summary>
        /// Sends a synchronous request and waits for its responses (up to the last one, or the timeout);
        /// the responses also go their usual way.
        /// </summary>
        internal List<BaseServerSynchResp> SendAndWait(BaseClientSynchRqst rqst, TimeSpan timeout)
        {
            List<BaseServerSynchResp> resps = new List<BaseServerSynchResp>();
            BlockingCollection<BaseServerSynchResp> queue = new BlockingCollection<BaseServerSynchResp>();
            rqst.SeqNum = NextSeqNum();
            outstanding[rqst.SeqNum] = rqst;
            waiters[rqst.SeqNum] = queue;
            try
            {
                SendMsgToServerDirectlyTCP(rqst);
                DateTime end = DateTime.UtcNow + timeout;
                BaseServerSynchResp resp;
                while (queue.TryTake(out resp, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                {
                    resps.Add(resp);
                    if (IsLast(resp))
                        break;
                }
            }
            finally
            {
                BlockingCollection<BaseServerSynchResp> removed;
                waiters.TryRemove(rqst.SeqNum, out removed);
            }
            return resps;
        }

        #endregion

        #region receiving

        internal void EnqueueToProceedAspenMsg(AspenMsg msg)
        {
            coreMain.CoreDQ.Enqueue((sender, parms) => ProceedAspenMsgDirectly((AspenMsg)parms), this, msg);
        }

        /// <summary>Handles one message from the server.</summary>
        internal void ProceedAspenMsgDirectly(AspenMsg msg)
        {
            if (msg is KeepAlive)
            {
                conInfo.SetKeepAliveRcvdTime(DateTime.Now);
                return;
            }
            if (msg is SocketClose || msg is ServerCloseSSL)
            {
                CloseSocket();
                conInfo.SetConnectionState(ConnectionInfo.ConState.CLOSED);
                return;
            }
            BaseServerSynchResp resp = msg as BaseServerSynchResp;
            if (resp != null)
            {
                HandleResponse(resp);
                return;
            }
            if (msg is BaseServerNotice)
                coreMain.MyCacheMsgHandler.HandleNotice((BaseServerNotice)msg);
        }

        private static bool IsLast(BaseServerSynchResp resp)
        {
            return resp.IsLastResponse;
        }

        private void HandleResponse(BaseServerSynchResp resp)
        {
            BaseClientSynchRqst rqst;
            if (outstanding.TryGetValue(resp.Seqnum, out rqst))
            {
                resp.Rqst = rqst;
                if (IsLast(resp))
                    outstanding.TryRemove(resp.Seqnum, out rqst);
            }
            BlockingCollection<BaseServerSynchResp> waiter;
            if (waiters.TryGetValue(resp.Seqnum, out waiter))
                waiter.Add(resp);

            if (resp is ValidateResponse)
                OnValidated((ValidateResponse)resp);
            else if (resp is GetServerInfoResp)
            {
                conInfo.SetConnectedServerInfo(new ServerInfo((GetServerInfoResp)resp));
                conInfo.SetServerTime(((GetServerInfoResp)resp).Time);
                LoginStepDone();
            }
            else if (resp is GetServerVersionResp)
            {
                conInfo.SetConnectedServerVersion(new ServerVersionInfo((GetServerVersionResp)resp));
                LoginStepDone();
            }
            else if (resp is GetHolidaysResp)
            {
                if (HolidayCollection.Instance.Parse((GetHolidaysResp)resp) == 1 || (((GetHolidaysResp)resp).IsMain && ((GetHolidaysResp)resp).Count == 0))
                {
                    coreMain.GlobalEvents.RaiseEvent(API.GlobalEvent.GlobalEvents.EventVals.HOLIDAY, null);
                    LoginStepDone();
                }
            }
            else if (resp is GetExchangeInfoResp)
            {
                if (ExchangeCollection.Instance.Parse((GetExchangeInfoResp)resp))
                    LoginStepDone();
            }
            coreMain.MyCacheMsgHandler.HandleResponse(resp);
        }

        /// <summary>The validation answered: on success the session's information is asked for, else the connection closes.</summary>
        private void OnValidated(ValidateResponse resp)
        {
            if (!resp.wasSuccessful())
            {
                conInfo.SetValidatedStr("Login refused (" + resp.ServiceRetCode + ")");
                CloseSocket();
                conInfo.SetConnectionState(ConnectionInfo.ConState.CLOSED);
                return;
            }
            conInfo.SetValidatedStr("Validated");
            conInfo.SetConnectionState(ConnectionInfo.ConState.VALIDATED);
            loginStepsLeft = 4;
            SendMsgToServer(new GetServerInfoRqst(0));
            SendMsgToServer(new GetServerVersionRqst(0));
            SendMsgToServer(new GetHolidaysRqst(0));
            SendMsgToServer(new GetExchangeInfoRqst(0));
        }

        private void LoginStepDone()
        {
            if (loginStepsLeft > 0 && --loginStepsLeft == 0)
                conInfo.SetConnectionState(ConnectionInfo.ConState.READY);
        }

        /// <summary>The validation made by an external agent: the response it got.</summary>
        internal void ExtValidateCompleted(byte[] bresp)
        {
            AspenMsg msg = new MsgSplitter(false).Build(bresp);
            if (msg is ValidateResponse)
                OnValidated((ValidateResponse)msg);
        }

        /// <summary>A web-service exchange of other builds: the messages go over the socket here.</summary>
        internal void AspenWSMessage(byte[] msgBytes, int byteCount)
        {
            if (msgBytes != null && byteCount > 0)
            {
                Stream s = stream;
                if (s != null)
                    lock (sendLock)
                        s.Write(msgBytes, 0, byteCount);
            }
        }

        /// <summary>Reads the messages of a web-service answer; true when there was one.</summary>
        internal bool processWSRead(MsgSplitter splitter, byte[] data, int offset, int count)
        {
            splitter.addBytes(data, offset, count);
            bool any = false;
            AspenMsg msg;
            while ((msg = splitter.nextMsg()) != null)
            {
                any = true;
                EnqueueToProceedAspenMsg(msg);
            }
            return any;
        }

        internal void sendFailureCallback(string error)
        {
            log.Warn("Send failed: " + error);
            conInfo.SetConnectionStr(error);
            conInfo.SetConnectionState(ConnectionInfo.ConState.TCP_FAIL);
        }

        #endregion

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            isDisposed = true;
            CloseSocket();
        }
    }
}
