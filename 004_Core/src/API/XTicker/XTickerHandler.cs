using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using static SelreVel.Core.Msg.asapNotice.XTickerNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace SelreVel.Core.API.XTicker {

    /// <summary>
    /// This class is used for acquiring quote data without explicitly setting quote 
    /// requirements on symbols. <see cref="XTickerFields"/>
    /// </summary>
    public class XTickerHandler : IAspenDisposable {

		/// <summary>
		/// The standard event handler for quote events.  The sender will be an instance of XTickerHandler.
		/// </summary>
		public delegate void XTickerUpdateEventHandler(object sender, XTickerEventArgs e);

		/// <seealso cref="XTickerUpdateEventHandler"/>
		private XTickerUpdateEventHandler xtickerUpdateEventHandler;


		/// <summary>
		/// The standard event handler for predefined XTicker responses.  The sender will be an instance of XTickerHandler.
		/// </summary>
		public delegate void PredefXTickerEventHandler(object sender, ICollection<string> result);


		/// <seealso cref="PredefXTickerEventHandler"/>
		private PredefXTickerEventHandler predefXTickerHandler;

		/// <summary>
		/// Contains an instance of the logger.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// A counter to assign the handlerId.
		/// </summary>
		private static int NextXTickerId = 1;

		/// <summary>
		/// The sent to the <see cref="CoreMain.CoreDQ"/> when a RequestFields is called.
		/// </summary>
		/// <seealso cref="RequestFields"/>
		private DQDelegate RequestFieldsDelegate;

		/// <summary>
		/// The <see cref="DQDelegate"/> sent to the <see cref="CoreMain.CoreDQ"/> when a call to <see cref="RequestPredefs"/>
		/// is made.
		/// </summary>
		private DQDelegate RequestPredefsDelegate;

		/// <summary>
		/// The <see cref="DQDelegate"/> sent to the <see cref="CoreMain.CoreDQ"/> when an update is received.
		/// </summary>
		private DQDelegate OnXTickerNoticeDelegate;

		/// <summary>
		/// The <see cref="DQDelegate"/> sent to the <see cref="CoreMain.CoreDQ"/> when a response is received.
		/// </summary>
		private DQDelegate OnXTickerResponseDelegate;

		/// <summary>
		/// The <see cref="DQDelegate"/> sent to the <see cref="CoreMain.CoreDQ"/> when a response to a 
		/// <see cref="RequestPredefs"/> is received.
		/// </summary>
		private DQDelegate OnPredefXTickerResponseDelegate;

		private int handlerID = 0;

		/// <summary>
		/// This is the id assigned by the server.
		/// </summary>
		private int xtickerID = 0;

		/// <summary>
		/// Contains an instance of the <see cref="CoreMain"/> used for communication
		/// </summary>
		private CoreMain coreMain;

		/// <summary>
		/// Used for notfication purpose.
		/// </summary>
		private Dispatcher objectToNotify;

		/// <summary>
		/// A flag that is set to true when the control has been disposed.
		/// </summary>
		private bool isDisposed;

		/// <summary>
		/// Creates an XTicker object. This object is used to listen for update notifications for a common
		/// set of fields without explicitly registering for those symbols.
		/// </summary>
		/// <param name="xtickerUpdateEventHandler">
		/// This is a callback that will be invoked in response to update events.
		/// </param>
		public XTickerHandler(XTickerUpdateEventHandler xtickerUpdateEventHandler, PredefXTickerEventHandler predefXTickerHandler, Dispatcher objectToNotify) : this(UberMgr.Instance.CoreMain, xtickerUpdateEventHandler, predefXTickerHandler, objectToNotify) {
		}

		/// <summary>
		/// This is public constructor that allows clients to create an xticker object. This class assumes there
		/// is an instance of a <see cref="UberMgr"/> already initialized.
		/// 
		/// call to RequestXTicker. It is recommended that clients call <see cref="XTickerFields"/> because it provides a
		/// convenient way to set desired values.
		/// </summary>
		/// <param name="xtickerUpdateEventHandler">
		/// The method to be invoked from the object to be notified when this dispatcher receives request for updates from the server.
		/// </param>
		/// <param name="objectToNotify">
		/// The dispatcher to be used for notification</param>
		public XTickerHandler(CoreMain coreMain, XTickerUpdateEventHandler xtickerUpdateEventHandler, PredefXTickerEventHandler predefXTickerHandler, Dispatcher objectToNotify) {
			this.coreMain = coreMain;
			this.objectToNotify = objectToNotify;
			this.xtickerUpdateEventHandler = xtickerUpdateEventHandler;
			this.predefXTickerHandler = predefXTickerHandler;
			DoInitialize(this, null);
		}

		private void DoInitialize(object sender, object parms) {
			try {
				// The static counter starts at 1 and is incremented before use, so the first
				// handler gets ID 2. Interlocked keeps IDs unique when handlers are built on
				// several threads.
				this.handlerID = Interlocked.Increment(ref NextXTickerId);

				// The delegates exposed by the internal properties are built before the handler
				// registers itself, so none is null once it is reachable through that
				// registration.
				RequestFieldsDelegate = new DQDelegate(DoRequestFields);
				RequestPredefsDelegate = new DQDelegate(DoRequestPredefs);
				OnXTickerNoticeDelegate = new DQDelegate(OnXTickerNotice);
				OnXTickerResponseDelegate = new DQDelegate(OnXTickerResponse);
				OnPredefXTickerResponseDelegate = new DQDelegate(OnPredefXTickerResponse);
				coreMain.MyCacheMsgHandler.RegisterXTickerHandler(this);

			}
			catch (Exception ex) {
				// A failure is only logged: the constructor still returns, possibly with null
				// delegates and without being registered.
				log.Error(ex, ex);
			}
		}

		/// <summary>
		/// Request that the server start sending data. This method will not return any results
		/// synchronously, but the <see cref="XTickerUpdateEventHandler"/> object passed in the
		/// constructor will be invoked as results are made available. That method will be invoked on
		/// the thread that owns the dispatcher passed into the constructor
		/// </summary>
		/// <param name="fields">
		/// This is a description of the request to make. Use the 
		/// <see cref="XTickerFields"/> class if you don't want to deal with 
		/// making your own parameter choices and fill in the values of this class.
		/// </param>
		public void RequestFields(XTickerFields fields) {
			if (log.IsDebugEnabled) {
				
				log.Debug("RequestFields called with fields " + (fields == null ? (string) null : fields.ToString()));
			}
			// Only queues the work; DoRequestFields runs later on the CoreDQ thread. A null fields
			// argument reaches it there and fails inside its try block, so it is only logged.
			coreMain.CoreDQ.Enqueue(RequestFieldsDelegate, this, fields);
		}


		private void DoRequestFields(IAspenDisposable sender, object parms) {
			try {
				// Dispose may run between Enqueue and this call, so a disposed handler sends
				// nothing.
				if (isDisposed) {
					return;
				}

				XTickerFields fields = (XTickerFields) parms;

				// Flags travels as an int. OnXTickerResponse later tests that same int for
				// GT_DELETE on the echoed request.
				GetXTickerRqst rqst = new GetXTickerRqst(fields.XTickerID, (int) fields.Flags, fields.CTimer, fields.ITimer, fields.RTimer, fields.Type, fields.Inlist, this);
				coreMain.CMSendMsgToServer(rqst);
			}
			catch (Exception ex) {
				log.Error(ex, ex);
			}
		}

		/// <summary>
		/// Once the server response to the predefined X-Ticker list has arrived,
		/// this method will be called with a collection of predefined X-Ticker strings as a parameter.  It is recommended 
		/// that the application cache this list so that it can be reused.
		/// </summary>
		public void RequestPredefs() {
			if (log.IsDebugEnabled) {
				log.Debug("RequestPredefs called");
			}
			coreMain.CoreDQ.Enqueue(RequestPredefsDelegate, this, null);
		}

		private void DoRequestPredefs(IAspenDisposable sender, object parms) {
			try {
				if (isDisposed) {
					return;
				}
				
				GetPredefXTicker getPredefs = new GetPredefXTicker(this);
				coreMain.CMSendMsgToServer(getPredefs);
			}
			catch (Exception ex) {
				log.Error(ex, ex);
			}
		}

		private void InvokeControlDelegate(Delegate theDelegate, object[] parms) {
			// BeginInvoke is asynchronous: callbacks run on the dispatcher's thread after this
			// method has returned, in the order they were posted.
			objectToNotify.BeginInvoke(theDelegate, parms);
		}

		private void OnXTickerNotice(IAspenDisposable sender, object parms) {
			if (isDisposed) {
				return;
			}

			XTickerNotice notice = (XTickerNotice) parms;
			foreach (TickerPacket tpObj in notice.getData()) {
				// One notice can carry packets for several XTickers; only packets with the server
				// id this handler holds are passed on. Until a successful response, that id is 0.
				if (tpObj.xtickerID == xtickerID) {
					// Each matching packet becomes its own XTickerData and its own event, so one
					// notice can raise several events.
					XTickerData data = new XTickerData(tpObj.inum);
					// Send the event
					foreach (TickerData td in tpObj.tickerDataCollection) {
						data.addNotice(td);
					}
					XTickerEventArgs xtea = new XTickerEventArgs(data);
					InvokeControlDelegate(xtickerUpdateEventHandler, new Object[] { this, xtea });
				}
			}
		}

		private void OnXTickerResponse(IAspenDisposable sender, object parms) {
			if (isDisposed) {
				return;
			}
			
			GetXTickerResp response = (GetXTickerResp) parms;
			// A rejected response leaves the current id unchanged, and no event is raised.
			if (!response.wasSuccessful()) {
				return;
			}

			// A successful delete answer clears the id, so packets for the old id stop matching
			// and Dispose sends no second delete.
			if ((((GetXTickerRqst) response.Rqst).Flags & (int) XTickerFields.xtickerFlags.GT_DELETE) != 0) {
				xtickerID = 0;
				return;
			}

			// The id from the latest successful response replaces any earlier one.
			xtickerID = response.XTickerID;
		}

		private void OnPredefXTickerResponse(IAspenDisposable sender, object parms) {
			if (isDisposed) {
				return;
			}
			
			GetPredefXTickerResp response = (GetPredefXTickerResp) parms;
			if (!response.wasSuccessful()) {
				return;
			}

			InvokeControlDelegate(predefXTickerHandler, new Object[] {this, response.getPredefinedSet()});
		}

		internal DQDelegate XTickerNoticeDelegate {
			get {
				return OnXTickerNoticeDelegate;
			}
		}

		internal DQDelegate XTickerResponseDelegate {
			get {
				return OnXTickerResponseDelegate;
			}
		}

		internal DQDelegate PredefXTickerResponseDelegate {
			get {
				return OnPredefXTickerResponseDelegate;
			}
		}

		internal int ID {
			get {
				return handlerID;
			}
		}

		/// <summary>
		/// Causes the object to release all resources used by this object.  After this method is called,
		/// both the caller and the handler will have no reference to this object, so it can be collected
		/// by the garbage collector.  It is the responsibility of the application to call Dispose() when
		/// it is done, because it cannot be notified by the system when it no longer has a reference to this
		/// object.
		/// </summary>
		public void Dispose() {
			if (isDisposed) {
				return;
			}

			// Set first, so queued Do* and On* calls that run after this return early.
			isDisposed = true;
			// A delete is sent only when the server has assigned an id. It goes out on the
			// caller's thread, not through CoreDQ.
			if (xtickerID > 0) {
				GetXTickerRqst rqst = new GetXTickerRqst(xtickerID, (int) XTickerFields.xtickerFlags.GT_DELETE, 0, 0, 0, 0, null, this);
				coreMain.CMSendMsgToServer(rqst);
			}
			// Deregistration happens whether or not a delete was sent. A second Dispose returns
			// above and does neither again.
			coreMain.MyCacheMsgHandler.DeregisterXTickerHandler(this);
		}

		/// <summary>
		/// Flag indicating whether Dispose() has been called.  This flag will be true once the caller has
		/// relinquished all its references to this object, but it may still exist for some short time until
		/// the garbage collector collects it.
		/// </summary>
		public bool IsDisposed {
			get {
				return isDisposed;
			}
		}
	}
}
