/*
 * Frames messages for a polled web-service link and decodes its replies, tracking session and
 * sequence state. Callers hand bytes to sendAspenWSMsg, which only queues a SendParms on a
 * dedicated above-normal-priority DelegateQueue. doSendAspenWSMsg then runs on that queue's thread
 * and builds a WebServiceRqst from the current session and sequence. handleResponse decodes a
 * Base64 reply through WebServiceResponse, adopts any session, checks that the sequence advanced
 * by exactly one, passes any payload to the MsgSender, and may build a continuation request.
 * Failures go through reInit, which resets the counters and, given an error, clears the queue and
 * reports it to the MsgSender.
 */
using System;
using System.Reflection;
using System.Threading;

using SelreVel.Logging;
using SelreVel.Core.API;
using SelreVel.Core.Util;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.ServerConnection
{
	/// <summary>
	/// This class implements the client side of the Aspen Web Service.  The Web Service
	/// protocol involves the client in controlling the network operation, basically
	/// by making some sort of request.  So if we get a GraphicsActionMessage, we
	/// have to execute the Web Service op to send that message.  If we get back a
	/// GraphicsActionMessage response, then we have to send it to our msgSender,
	/// because we don't really know what the message is for.  The Web Service response
	/// will contain a continuation flag.  If this is set, we need to send another
	/// Web Service request for another GAMessage response.
	/// </summary>
	sealed class AspenWSIO : IAspenDisposable
	{
		/// <summary>
		/// Carries one queued send's arguments through the DelegateQueue, whose delegate receives
		/// them as a plain object.
		/// </summary>
		private sealed class SendParms {
			internal byte [] msgBytes;
			internal int byteCount;
			internal string hostName;

			internal SendParms (byte [] msgBytes, int byteCount, string hostName) {
				this.msgBytes = msgBytes;
				this.byteCount = byteCount;
				this.hostName = hostName;
			}
		}

		private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Bit flags in the first byte of each frame; when a response has the disconnect bit set,
		/// the other bits are not read.
		/// </summary>
		private const byte DISCONNECT_MASK = 0x80;
		private const byte ASAP_MASK = 0x01;
		private const byte SESSION_MASK = 0x02;
		private const byte CONTINUATION_MASK = 0x04;
		private object aspenWSClient;
		/// <summary>
		/// Both stay -1 until a response sets them; a negative sessionID is what Connected and
		/// doSendAspenWSMsg treat as not connected.
		/// </summary>
		private int sessionID;
		private int sequenceNumber;
		private DateTime lastSendTime;
		/// <summary>
		/// Set in handleResponse from processWSRead's result; doSendAspenWSMsg uses it to throttle
		/// empty polls.
		/// </summary>
		private bool lastHadResp;
		private MsgSplitter msgSplit;
		private MsgSender myMsgSender;
		private DelegateQueue wsDQ;
		internal AspenWSIO (MsgSender msgSender) {
			// The delegate and queue must exist before reInit runs; reInit(null) sets the starting
			// state without clearing the queue or reporting a failure.
			WSSendDelegate = new DQDelegate (doSendAspenWSMsg);
			wsDQ = new DelegateQueue("AspenWSIO", ThreadPriority.AboveNormal);
			this.myMsgSender = msgSender;
			reInit (null);
	    }

		/// <summary>
		/// A null error means a plain reset; any other value also drops queued sends and notifies
		/// the MsgSender, so a failure both forgets the session and tells the caller.
		/// </summary>
		private void reInit (string error) {
			sessionID          = -1;
			sequenceNumber     = -1;
			// A fresh splitter discards any partial message left from the old session.
			msgSplit           = new MsgSplitter (false);
			lastSendTime       = System.DateTime.Now;
			lastHadResp        = false;
			object dummy = aspenWSClient;

			if (error != null) {
				wsDQ.Clear ();
				myMsgSender.sendFailureCallback (error);
			}
		}

		internal  bool Connected {
			get {
				return sessionID > -1;
			}
		}

		internal void sendAspenWSMsg (byte [] msgBytes, int byteCount, string hostName) {
			SendParms sndParms = new SendParms (msgBytes, byteCount, hostName);

			// Enqueuing keeps callers off the network path and makes sends run one at a time in
			// queue order.
			wsDQ.Enqueue (WSSendDelegate, this, sndParms);
			return;
		}

		private bool checkConnection (string hostName) {
			try {
				object dummy = aspenWSClient;
			} catch (Exception e) {
				log.Error ("Error in sendAspenWSMsg:" + e, e);
				reInit ("Error in sendAspenWSMsg:" + e);
				return false;
			}
			return true;
		}

		private string handleResponse (string response) {
			// The literal failure string is checked before any Base64 decoding is tried.
			if ("WebServiceFailure".Equals (response)) {
				log.Error ("Web Service Failure");
				reInit ("Web Service Failure");
				// Each failure path resets state first, then throws so the caller stops handling
				// this reply.
				throw new Exception ();
			}
			WebServiceResponse wsr       = null;
			try {
				wsr = new WebServiceResponse (response);
			} catch (FormatException fe) {
				log.Error ("format exc response [" + response + "] " + fe, fe);
				reInit ("Error in WebServiceResponse:" + fe);
				throw new Exception ();
			} catch (Exception e) {
				log.Error ("Error in WebServiceResponse:" + e, e);
				reInit ("Error in WebServiceResponse:" + e);
				throw new Exception ();
			}
			if (wsr.DoDisconnect) {
				log.Info (wsr.DisconnectCause);
				reInit ("Remote disconnect " + wsr.DisconnectCause);
				throw new Exception ();
			}
			// Only a frame with the session bit carries a session; otherwise Session stays -1 and
			// the current ID is kept.
			if (wsr.Session > -1) {
				sessionID = wsr.Session;
			}
			// Each reply must carry the next number: with sequenceNumber 6, only 7 is accepted,
			// and from the reset value -1 only 0 is accepted.
			if (sequenceNumber != (wsr.Sequence - 1)) {
				log.Error ("Bad WS sequence number, expected " + (sequenceNumber + 1) + ", got " + wsr.Sequence);
				reInit ("Sequence number mismatch");
				throw new Exception ();
			} else {
				sequenceNumber = wsr.Sequence;
			}
			lastHadResp = false;
			if (wsr.AsapData != null) {
				lastHadResp = myMsgSender.processWSRead (msgSplit, wsr.AsapData, 0, wsr.AsapData.Length);
			}
			string contResponse = null;
			// A continuation request is built only when no queued work is waiting; otherwise null
			// is returned.
			if (wsr.Continuation && wsDQ.Empty) {
				WebServiceRqst rqst = new WebServiceRqst (null, sessionID, sequenceNumber);
				contResponse     = rqst.DataString;
			}
			return contResponse;
		}

		internal void doSendAspenWSMsg (IAspenDisposable sender, object parms) {
			try {
				log.Debug ("WS send message invoked");
				SendParms sp = parms as SendParms;
				byte [] msgBytes    = sp.msgBytes;
				int byteCount       = sp.byteCount;
				string hostName     = sp.hostName;

				// Before a session and sequence exist, an empty poll is dropped unless the
				// MsgSender forces a poll attempt.
				if (sessionID < 0 || sequenceNumber < 0) {
					if ((byteCount == 0) && (!myMsgSender.ForceAttemptPoll)) {
						return;
					}
				}
				// Empty polls are skipped while other sends are queued and, after a reply that
				// carried data, while the last send is under 20 ms old. Example: sent at 100 ms
				// and checked at 110 ms, earlyDT is 90 ms, so the poll is skipped.
				if (byteCount == 0) {
					if (!wsDQ.Empty) {
						return;
					}
					if (lastHadResp) {
						DateTime earlyDT = DateTime.Now.AddMilliseconds (-20);
						if (DateTime.Compare (lastSendTime, earlyDT) > 0) {
							return;
						}
					}
				}
				// Built from the current session and sequence; a null DataString is treated as a
				// failure and resets the connection.
				WebServiceRqst rqst = new WebServiceRqst (msgBytes, sessionID, sequenceNumber);
				if (rqst.DataString == null) {
					reInit ("Error creating sendMessage");
				}
			} catch (Exception e) {
				log.Error (e, e);
				reInit (e.ToString ());
			}
		}

		private sealed class WebServiceResponse {
			private int session;
			private int sequence;
			private bool continuation;
			private byte [] asapData;
			private bool doDisconnect;
			private string disconnectReason;

			public int Session {
				get {
					return session;
				}
			}

			public int Sequence {
				get {
					return sequence;
				}
			}

			public bool Continuation {
				get {
					return continuation;
				}
			}

			public byte [] AsapData {
				get {
					return asapData;
				}
			}

			public bool  DoDisconnect {
				get {
					return doDisconnect;
				}
			}

			public string DisconnectCause {
				get {
					return disconnectReason;
				}
			}

			/// <summary>
			/// Layout after Base64 decoding: a flag byte, an optional 4-byte session, a 4-byte
			/// sequence, and, with the ASAP bit, the rest as payload. Example: flags 0x07 on a
			/// 15-byte frame put the session at index 1, the sequence at 5, and 6 payload bytes
			/// from index 9. With the disconnect bit set, the bytes after the flag are read as a
			/// packed reason string instead.
			/// </summary>
			public WebServiceResponse (string data) {
				byte [] theData     = Convert.FromBase64String (data);
				this.session        = -1;
				this.sequence       = -1;
				doDisconnect        = false;
				byte mask           = theData [0];
				if ((mask & DISCONNECT_MASK) != 0x00) {
					doDisconnect    = true;
					if (theData.Length > 1) {
						disconnectReason = BytePacker.unpackString (theData, 1);
					}
				} else {
					int index = 1;
					if ((mask & CONTINUATION_MASK) != 0x00) {
						continuation = true;
					}
					if ((mask & SESSION_MASK) != 0x00) {
						session = BytePacker.unpack4ByteNum (theData, index);
						index += 4;
					}
					sequence = BytePacker.unpack4ByteNum (theData, index);
					index += 4;
					if ((mask & ASAP_MASK) != 0x00) {
						int ByteCount = theData.Length - index;
						asapData = new byte [ByteCount];
						for (int i = 0; i < ByteCount; ++i) {
							asapData [i] = theData [i + index];
						}
					}
				}
			}

		}

		public sealed class WebServiceRqst {
			private string dataString;

			public string DataString {
				get {
					return dataString;
				}
			}

			public WebServiceRqst (byte [] asapData, int session, int sequence) {
				// Nine bytes cover the flag byte plus the 4-byte session and sequence; the session
				// bit is always set and the session field always written. Example: a 5-byte
				// payload gives a 14-byte frame with flags 0x03.
				int byteCount               = 9;
				if (asapData != null) {
					byteCount              += asapData.Length;
				}
				byte [] bytes               = new byte [byteCount];
				int index                   = 1;
				bytes [0]                  |= SESSION_MASK;
				BytePacker.pack4ByteNum (bytes, index, session);
				index                      += 4;
				BytePacker.pack4ByteNum (bytes, index, sequence);
				index                      += 4;
				if (asapData != null) {
					bytes [0]              |= ASAP_MASK;
					for (int ix = 0; ix < asapData.Length; ++ix) {
						bytes [index + ix]  = asapData [ix];
					}
				}
				dataString                  = Convert.ToBase64String (bytes);
			}
		}
		/// <summary>
		/// Dispose only raises this flag; the queue and the sender are left as they are.
		/// </summary>
		private bool  isDisposed        = false;
		private DQDelegate WSSendDelegate;

		public bool IsDisposed {
			get {
				return isDisposed;
			}
		}

		public void Dispose () {
			isDisposed = true;
		}
	}
}
