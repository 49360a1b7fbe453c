/*
 * Keeps the chart core's one server connection and runs its work on the core dispatch queue.
 * OpenConnection and QueueReConnect enqueue doReconnect, which picks one of three transports
 * (external gateway, web service or the own TCP socket) and sends the login. Bytes read go through
 * a MsgSplitter and are enqueued, so ProceedAspenMsgDirectly always runs on the core thread; it
 * matches each response to its request by sequence number and hands it to a SendAndWait waiter, to
 * the login steps, to conInfo or to the cache. Until a ValidateResponse succeeds, messages not
 * allowed before login wait in waitingForValidation.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Util;
using SelreVel.Logging;

namespace SelreVel.Core.ServerConnection
{
	/// <summary>
	/// The chart core's connection to the Aspen server: its own TCP socket (or the Aspen web service, or an
	/// external connection through ExtConGateway), the login (ValidateLongUserRqst, then server info,
	/// version and time), the sequence numbers of the requests, keep-alives, and the hand-over of every
	/// response (matched to its request) and notice to the core's CacheMsgHandler on the core thread.
	/// Messages that may not go before the login is validated wait until it is. A request has its sequence
	/// number from the moment it is handed over; the data segments of a file write share their first request's.
	/// </summary>
	internal sealed class MsgSender : IAspenDisposable
	{
		private static readonly ILog log = LogManager.GetLogger (typeof (MsgSender));
		/// <summary>
		/// Used as both the due time and the period of keepAliveTimer, so the first KeepAlive goes
		/// 30 s after connecting, then every 30 s.
		/// </summary>
		private const int KEEP_ALIVE_MS = 30000;

		private readonly CoreMain coreMain;
		private readonly ConnectionInfo conInfo;
		private readonly DQDelegate sendDelegate;
		private readonly DQDelegate proceedDelegate;
		private readonly DQDelegate reconnectDelegate;
		private readonly Queue<AspenMsg> waitingForValidation = new Queue<AspenMsg> ();
		private readonly Dictionary<BaseClientSynchRqst, Waiter> waiters = new Dictionary<BaseClientSynchRqst, Waiter> ();
		private readonly object sendLock = new object ();
		/// <summary>
		/// Starts with the chart core's range, 32768 to 65535; setting ConGateway replaces it.
		/// </summary>
		private SeqNumHandler seqNumHandler = SeqNumHandler.ForChartCore ();
		private ExtConGateway conGateway;
		private AspenWSIO aspenWSIO;
		private TcpClient client;
		private MsgReader reader;
		private Timer keepAliveTimer;
		private string login, password, hostName;
		private int port;
		private bool useAspenWebService;
		private bool forceAttemptPoll;
		/// <summary>
		/// Volatile because sendFailureCallback can clear it on the socket's read-callback thread
		/// while the core thread reads and sets it.
		/// </summary>
		private volatile bool validated;
		private bool isDisposed;

		internal MsgSender (CoreMain coreMain)
		{
			this.coreMain = coreMain;
			conInfo = new ConnectionInfo (coreMain);
			// Built once and reused for every Enqueue; the message travels as the parms object.
			sendDelegate = new DQDelegate (doSendMsg);
			proceedDelegate = new DQDelegate (doProceedMsg);
			reconnectDelegate = new DQDelegate (doReconnect);
		}

		internal ConnectionInfo ConInfo {
			get { return conInfo; }
		}

		/// <summary>the external connection the messages go through instead of the own socket</summary>
		internal ExtConGateway ConGateway {
			get { return conGateway; }
			set {
				conGateway = value;
				// Numbers then run from the gateway's InitSeqNumRqst up to 65535, and any requests
				// outstanding in the old handler are forgotten; setting null keeps the current
				// handler.
				if (value != null)
					seqNumHandler = new SeqNumHandler (value.InitSeqNumRqst, 65536);
			}
		}

		internal bool Connected {
			// The gateway takes precedence over the web-service flag, which takes precedence over
			// the socket, the same order SendMsgToServerDirectlyTCP sends in.
			get {
				if (conGateway != null)
					return conGateway.CheckConStatus ();
				if (useAspenWebService)
					return aspenWSIO != null && aspenWSIO.Connected;
				return client != null && client.Connected;
			}
		}

		internal bool UseAspenWebService {
			get { return useAspenWebService; }
		}

		/// <summary>a web-service session that failed is polled again (reconnecting) rather than given up</summary>
		internal bool ForceAttemptPoll {
			get { return forceAttemptPoll; }
		}

		internal void OpenConnection (string login, string password, string hostName, bool useWebServiceConnection, int port)
		{
			this.login = login;
			this.password = password;
			this.hostName = hostName;
			// A port of 0 or less falls back to 4300.
			this.port = port > 0 ? port : 4300;
			this.useAspenWebService = useWebServiceConnection;
			// Connecting runs on the core queue, so it never overlaps with message handling there.
			coreMain.CoreDQ.Enqueue (reconnectDelegate, this, null);
		}

		internal void QueueReConnect ()
		{
			coreMain.CoreDQ.Enqueue (reconnectDelegate, this, null);
		}

		private void doReconnect (IAspenDisposable sender, object parms)
		{
			// Drops any old socket and timer first; the state goes CLOSED, then OPENING.
			CloseConnection ();
			validated = false;
			conInfo.SetConnectionState (ConnectionInfo.ConState.OPENING);
			if (conGateway != null) {
				// the external connection logs in; ExtValidateCompleted follows
				return;
			}
			if (useAspenWebService) {
				aspenWSIO = new AspenWSIO (this);
				// CloseConnection resets this flag, so it holds only for a live web-service
				// session.
				forceAttemptPoll = true;
				sendValidate ();
				return;
			}
			try {
				client = new TcpClient ();
				// Blocks the core thread until the connect succeeds or throws.
				client.Connect (hostName, port);
				reader = new MsgReader (client.GetStream ());
				reader.acb = new AsyncCallback (onRead);
				// Starts the first read; each onRead starts the next, so only one read is pending
				// at a time.
				reader.ReadStream.BeginRead (reader.ByBuff, 0, MsgReader.MAX_BUFFER_SIZE, reader.acb, reader);
				conInfo.SetConnectionState (ConnectionInfo.ConState.OPEN);
				conInfo.SetConnectionStr ("Connected to " + hostName + ":" + port);
				// The timer fires on a pool thread, but SendMsgToServer only enqueues, so the
				// KeepAlive leaves from the core thread.
				keepAliveTimer = new Timer (delegate { SendMsgToServer (new KeepAlive ()); conInfo.SetKeepAliveSentTime (DateTime.Now); }, null, KEEP_ALIVE_MS, KEEP_ALIVE_MS);
				// Goes out at once only if ValidateLongUserRqst.sendIfNotValidated returns true;
				// otherwise it would wait in waitingForValidation.
				sendValidate ();
			} catch (Exception e) {
				log.Error ("Connect to " + hostName + ":" + port + " failed: " + e.Message);
				// TCP_FAIL is set after sendFailureCallback has set CLOSED, so it is the state
				// that remains.
				sendFailureCallback (e.Message);
				conInfo.SetConnectionState (ConnectionInfo.ConState.TCP_FAIL);
			}
		}

		private void sendValidate ()
		{
			var rqst = new ValidateLongUserRqst (login, password, conInfo.NewPassword, 0);
			SendMsgToServerDirectlyTCP (rqst);
		}

		private void onRead (IAsyncResult ar)
		{
			var r = (MsgReader) ar.AsyncState;
			try {
				int n = r.ReadStream.EndRead (ar);
				// A read of 0 bytes means the server closed the stream; no new read is started.
				if (n <= 0) {
					sendFailureCallback ("Connection closed by the server");
					return;
				}
				// One read may hold part of a message or several; the splitter keeps any
				// incomplete tail for the next read.
				r.msgSplitter.addBytes (r.ByBuff, 0, n);
				AspenMsg msg;
				while ((msg = r.msgSplitter.nextMsg ()) != null)
					EnqueueToProceedAspenMsg (msg);
				r.ReadStream.BeginRead (r.ByBuff, 0, MsgReader.MAX_BUFFER_SIZE, r.acb, r);
			} catch (Exception e) {
				// Errors are not reported after Dispose or from a reader that has been replaced.
				// For example, CloseConnection closes the socket and nulls reader, so the pending
				// read throws without effect.
				if (!isDisposed && reader == r)
					sendFailureCallback ("Read failed: " + e.Message);
			}
		}

		/// <summary>the bytes a web-service response brought; true if they held a message</summary>
		internal bool processWSRead (MsgSplitter split, byte [] data, int offset, int count)
		{
			// The same cutting as onRead; the result tells the web-service caller whether a whole
			// message arrived.
			split.addBytes (data, offset, count);
			bool any = false;
			AspenMsg msg;
			while ((msg = split.nextMsg ()) != null) {
				any = true;
				EnqueueToProceedAspenMsg (msg);
			}
			return any;
		}

		internal void AspenWSMessage (byte [] msgBytes, int byteCount)
		{
			if (aspenWSIO != null)
				aspenWSIO.sendAspenWSMsg (msgBytes, byteCount, hostName);
		}

		internal void sendFailureCallback (string error)
		{
			log.Warn ("Connection failure: " + error);
			// Later sends then queue in waitingForValidation until a new login succeeds. The
			// socket and timer are left to CloseConnection.
			validated = false;
			conInfo.SetConnectionStr (error);
			conInfo.SetConnectionState (ConnectionInfo.ConState.CLOSED);
		}

		internal void CloseConnection ()
		{
			if (keepAliveTimer != null) {
				keepAliveTimer.Dispose ();
				keepAliveTimer = null;
			}
			if (client != null) {
				try {
					// Close errors are ignored; nulling reader makes the old read callback stay
					// silent.
					client.Close ();
				} catch (Exception) {
				}
				client = null;
				reader = null;
			}
			forceAttemptPoll = false;
			validated = false;
			conInfo.SetConnectionState (ConnectionInfo.ConState.CLOSED);
		}

		/// <summary>sends msg from the core thread</summary>
		internal void SendMsgToServer (BaseAspenMsg msg)
		{
			// The number is assigned on the caller's thread before queueing, so SendAndWait can
			// match it. The second giveSeqNum on the core thread keeps it.
			var rqst = msg as BaseClientSynchRqst;
			if (rqst != null)
				giveSeqNum (rqst);
			coreMain.CoreDQ.Enqueue (sendDelegate, this, msg);
		}

		private void giveSeqNum (BaseClientSynchRqst rqst)
		{
			lock (sendLock) {
				// A file-write data segment whose InitRqst is another request takes that request's
				// number and is not registered; its responses are matched to the first request.
				BaseClientSynchRqst init = initRqstOf (rqst);
				if (init != null && init != rqst) {
					rqst.Seqnum = init.Seqnum;
					return;
				}
				// A new number is given only when rqst has none or its number is not registered to
				// it. A repeat call for the same request keeps its number, and a request re-sent
				// after clear() gets a fresh one. Monitor locks are re-entrant, so this works
				// inside SendMsgToServerDirectlyTCP.
				if (rqst.Seqnum == 0 || seqNumHandler.getOutSeqNum (rqst.Seqnum) != rqst)
					seqNumHandler.addNewSeqNum (rqst);
			}
		}

		private static BaseClientSynchRqst initRqstOf (BaseClientSynchRqst rqst)
		{
			if (rqst is ClientDataWriteFileRqst)
				return ((ClientDataWriteFileRqst) rqst).InitRqst;
			if (rqst is ClientDataSyncedWriteRqst)
				return ((ClientDataSyncedWriteRqst) rqst).InitRqst;
			return null;
		}

		private sealed class Waiter
		{
			/// <summary>
			/// Filled on the core thread and read by the waiting thread only as a copy taken under
			/// the waiters lock.
			/// </summary>
			internal readonly List<BaseServerSynchResp> Responses = new List<BaseServerSynchResp> ();
			internal readonly ManualResetEventSlim Done = new ManualResetEventSlim (false);
		}

		/// <summary>
		/// sends rqst and waits (not on the core thread, which hands the responses over) until its last
		/// response came or the timeout passed; the responses that came
		/// </summary>
		internal List<BaseServerSynchResp> SendAndWait (BaseClientSynchRqst rqst, TimeSpan timeout)
		{
			var waiter = new Waiter ();
			// On the core thread it returns an empty list without sending, since that thread is
			// the one that delivers responses.
			if (coreMain.CoreDQ.IsQueueThread)
				return waiter.Responses;
			// Registered before sending, so even an immediate response finds its waiter.
			lock (waiters)
				waiters [rqst] = waiter;
			SendMsgToServer (rqst);
			// Returns at the last response or at the timeout, whichever is first; on timeout the
			// list holds what came so far, possibly nothing.
			waiter.Done.Wait (timeout);
			lock (waiters) {
				// Once removed, later responses to rqst go through the normal handling below.
				waiters.Remove (rqst);
				return new List<BaseServerSynchResp> (waiter.Responses);
			}
		}

		private void doSendMsg (IAspenDisposable sender, object parms)
		{
			SendMsgToServerDirectlyTCP ((AspenMsg) parms);
		}

		/// <summary>sends msg now: a request gets its sequence number; before the login only what may go then</summary>
		internal void SendMsgToServerDirectlyTCP (AspenMsg msg)
		{
			lock (sendLock) {
				// KeepAlive always passes; held messages keep their order and are flushed by
				// validateCompleted.
				if (!validated && !msg.sendIfNotValidated () && !(msg is KeepAlive)) {
					waitingForValidation.Enqueue (msg);
					return;
				}
				var rqst = msg as BaseClientSynchRqst;
				if (rqst != null) {
					giveSeqNum (rqst);
					// Paired with CancelTimer in ProceedAspenMsgDirectly when a response arrives.
					rqst.CheckSetTimer ();
				}
				try {
					// With no gateway, no web service and no socket, nothing is sent.
					if (conGateway != null)
						conGateway.SendMessage (msg.Bytes);
					else if (useAspenWebService)
						AspenWSMessage (msg.Bytes, msg.Bytes.Length);
					else if (client != null)
						client.GetStream ().Write (msg.Bytes, 0, msg.Bytes.Length);
				} catch (Exception e) {
					// The message is not retried; the connection is only marked CLOSED.
					sendFailureCallback ("Send failed: " + e.Message);
				}
			}
		}

		internal void EnqueueToProceedAspenMsg (AspenMsg msg)
		{
			coreMain.CoreDQ.Enqueue (proceedDelegate, this, msg);
		}

		private void doProceedMsg (IAspenDisposable sender, object parms)
		{
			ProceedAspenMsgDirectly ((AspenMsg) parms);
		}

		/// <summary>a message read from the server: the connection's own ones are handled here, the rest go to the cache</summary>
		internal void ProceedAspenMsgDirectly (AspenMsg msg)
		{
			if (msg is KeepAlive) {
				conInfo.SetKeepAliveRcvdTime (DateTime.Now);
				return;
			}
			if (msg is SocketClose) {
				sendFailureCallback ("Connection closed by the server");
				return;
			}
			if (msg is BaseSSL) {
				// SubType 1 counts as opened, any other value as not.
				conInfo.SetSslOpened (((BaseSSL) msg).SubType == 1);
				return;
			}
			var notice = msg as BaseServerNotice;
			if (notice != null) {
				// The closure text becomes the connection status, and the notice still reaches the
				// cache.
				if (notice is ClosureNotice)
					sendFailureCallback (((ClosureNotice) notice).Text);
				coreMain.MyCacheMsgHandler.HandleNotice (notice);
				return;
			}
			var resp = msg as BaseServerSynchResp;
			if (resp == null)
				return;
			// An unknown or already freed number is logged, and the response is dropped.
			BaseClientSynchRqst rqst = seqNumHandler.getOutSeqNum (resp.Seqnum);
			if (rqst == null) {
				log.Warn ("No request for response " + resp);
				return;
			}
			rqst.CancelTimer ();
			resp.Rqst = rqst;
			BaseServerSynchResp typed = ServerSynchRespFactory.create (resp, rqst.Service);
			// The number is freed only at the last response, so every part of a multi-part answer
			// finds its request; after that the number can be reused.
			if (typed.IsLastResponse)
				seqNumHandler.clearSeqNum (resp.Seqnum);
			Waiter waiter = null;
			lock (waiters) {
				// Matched by Seqnum rather than by key, so a response under a shared file-write
				// number reaches the waiter of the first request.
				foreach (KeyValuePair<BaseClientSynchRqst, Waiter> w in waiters)
					if (w.Key.Seqnum == resp.Seqnum)
						waiter = w.Value;
			}
			if (waiter != null) {
				waiter.Responses.Add (typed);
				if (typed.IsLastResponse)
					waiter.Done.Set ();
				return;
			}
			if (typed is ValidateResponse)
				validateCompleted ((ValidateResponse) typed);
			else if (typed is GetServerInfoResp) {
				conInfo.SetConnectedServerInfo (new ServerInfo ((GetServerInfoResp) typed));
				// READY comes only with the server info, after VALIDATED.
				conInfo.SetConnectionState (ConnectionInfo.ConState.READY);
			} else if (typed is GetServerVersionResp)
				conInfo.SetConnectedServerVersion (new ServerVersionInfo ((GetServerVersionResp) typed));
			else if (typed is GetServerTimeResp)
				conInfo.SetServerTime (((GetServerTimeResp) typed).Time);
			else
				coreMain.MyCacheMsgHandler.HandleResponse (typed);
		}

		/// <summary>the external connection logged in: bresp is the bytes of the server's ValidateResponse</summary>
		internal void ExtValidateCompleted (byte [] bresp)
		{
			validateCompleted (new ValidateResponse (bresp));
		}

		private void validateCompleted (ValidateResponse resp)
		{
			// A refused login closes the connection, with the service return code in the status
			// text.
			if (!resp.wasSuccessful ()) {
				conInfo.SetValidatedStr ("Login refused (" + resp.ServiceRetCode + ")");
				CloseConnection ();
				return;
			}
			conInfo.SetFeatureEntitlements (new FeatureEntitlements (resp));
			conInfo.SetValidatedStr ("Validated");
			conInfo.SetConnectionState (ConnectionInfo.ConState.VALIDATED);
			// Set before the follow-up requests so they pass the gate. They go in order: version,
			// time, info, holidays, exchanges, then the held messages.
			validated = true;
			SendMsgToServerDirectlyTCP (new GetServerVersionRqst (0));
			SendMsgToServerDirectlyTCP (new GetServerTimeRqst (0));
			SendMsgToServerDirectlyTCP (new GetServerInfoRqst (0));
			// the holiday lists and the exchanges, read into HolidayCollection and ExchangeCollection (CacheMsgHandler)
			SendMsgToServerDirectlyTCP (new GetHolidaysRqst (0));
			SendMsgToServerDirectlyTCP (new GetExchangeInfoRqst (0));
			// Flushed under sendLock, so no other send can slip in between the held messages.
			lock (sendLock) {
				while (waitingForValidation.Count > 0)
					SendMsgToServerDirectlyTCP (waitingForValidation.Dequeue ());
			}
		}

		internal void clearSeqNumHandler ()
		{
			// Every outstanding request is forgotten and numbering restarts at the first number;
			// responses to the old numbers find no request.
			seqNumHandler.clear ();
		}

		public bool IsDisposed {
			get { return isDisposed; }
		}

		public void Dispose ()
		{
			// Set first, so read errors caused by closing the socket are not reported.
			isDisposed = true;
			CloseConnection ();
			// The web-service IO is disposed only here, not in CloseConnection.
			if (aspenWSIO != null)
				aspenWSIO.Dispose ();
		}
	}
}
