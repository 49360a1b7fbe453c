using System;
using System.Text;
using System.Threading;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>
	/// A request of the client (MsgType ClientSynch). Service tells the server what is asked,
	/// QData qualifies it, Seqnum ties the server's responses to it.
	/// </summary>
	internal class BaseClientSynchRqst : AspenMsg
	{
		/// <summary>how long a request that expects a response waits for it</summary>
		internal static int ResponseTimeoutMs = 120000;

		private Timer timer;
		private volatile bool timedOut;

		internal BaseClientSynchRqst (byte [] msg) : base (msg)
		{
		}

		internal BaseClientSynchRqst (int len, byte service) : this (len, service, 0, 0)
		{
		}

		internal BaseClientSynchRqst (int len, byte service, byte qData, int seqNum) : base (len)
		{
			MsgType = (int) Msg.ClientSynch;
			Bytes [SERVICE_OFFSET] = service;
			QData = qData;
			Seqnum = seqNum;
		}

		/// <summary>the service code of the request</summary>
		internal int Service {
			get { return Bytes [SERVICE_OFFSET]; }
		}

		internal int QData {
			get { return Bytes [QDATA_OFFSET]; }
			set { Bytes [QDATA_OFFSET] = (byte) value; }
		}

		internal int Seqnum {
			get { return BytePacker.unpack2ByteNum (Bytes, SEQNUM_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, SEQNUM_OFFSET, value); }
		}

		protected internal int ExpansionLong {
			get { return BytePacker.unpack4ByteNum (Bytes, EXPANSION_LONG_OFFSET); }
			set { BytePacker.pack4ByteNum (Bytes, EXPANSION_LONG_OFFSET, value); }
		}

		/// <summary>true: the server answers this request with one or more responses</summary>
		internal virtual bool ResponseExpected {
			get { return false; }
		}

		/// <summary>starts the wait for the response of a request that expects one</summary>
		internal void CheckSetTimer ()
		{
			if (!ResponseExpected)
				return;
			CancelTimer ();
			timedOut = false;
			timer = new Timer (delegate { timedOut = true; }, null, ResponseTimeoutMs, Timeout.Infinite);
		}

		internal void CancelTimer ()
		{
			Timer t = timer;
			timer = null;
			if (t != null)
				t.Dispose ();
		}

		/// <summary>true when the response came later than ResponseTimeoutMs after CheckSetTimer</summary>
		internal bool IsTimedOut {
			get { return timedOut; }
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ("Service: " + Service);
			sb.Append (", QData: 0x" + Convert.ToString (QData, 16));
			sb.Append (", Seqnum: " + Seqnum + ", " + base.ToString ());
			return sb.ToString ();
		}
	}
}
