using System.Text;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// A response of the server (MsgType ServerSynch) to the request of the same Seqnum.
	/// ServiceRetCode 0 is success, else the server's error code. The SignalBit is set on every response
	/// of a request but its last (a blackbox response, its constructor's lastResp, uses it the other way).
	/// </summary>
	internal class BaseServerSynchResp : AspenMsg
	{
		private BaseClientSynchRqst rqst;

		internal BaseServerSynchResp (byte [] msg) : base (msg)
		{
		}

		internal BaseServerSynchResp (int len) : base (len)
		{
			MsgType = (int) Msg.ServerSynch;
		}

		internal BaseServerSynchResp (int len, int seqNum) : this (len)
		{
			Seqnum = seqNum;
		}

		internal BaseServerSynchResp (int len, int seqNum, int lastResp) : this (len, seqNum)
		{
			SignalBit = lastResp != 0;
		}

		/// <summary>the service of the request answered</summary>
		internal int Service {
			get { return Bytes [SERVICE_OFFSET]; }
			set { Bytes [SERVICE_OFFSET] = (byte) value; }
		}

		internal int QData {
			get { return Bytes [QDATA_OFFSET]; }
			set { Bytes [QDATA_OFFSET] = (byte) value; }
		}

		internal int Seqnum {
			get { return BytePacker.unpack2ByteNum (Bytes, SEQNUM_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, SEQNUM_OFFSET, value); }
		}

		internal bool SignalBit {
			get { return (Bytes [FLAGS_OFFSET] & SIGNAL_MASK) != 0; }
			set {
				if (value)
					Bytes [FLAGS_OFFSET] |= SIGNAL_MASK;
				else
					Bytes [FLAGS_OFFSET] &= unchecked ((byte) ~SIGNAL_MASK);
			}
		}

		/// <summary>a failure of the server itself rather than of the service, 0 when none</summary>
		internal int SystemRetCode {
			get { return BytePacker.unpack2ByteNum (Bytes, RESERVED_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, RESERVED_OFFSET, value); }
		}

		/// <summary>the last response to the request: no more follow under its Seqnum</summary>
		internal virtual bool IsLastResponse {
			get { return !SignalBit; }
		}

		internal int ServiceRetCode {
			get { return BytePacker.unpack2ByteNum (Bytes, STATUS_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, STATUS_OFFSET, value); }
		}

		/// <summary>the request that this response answers, set when it is matched by Seqnum</summary>
		internal BaseClientSynchRqst Rqst {
			get { return rqst; }
			set { rqst = value; }
		}

		internal bool wasSuccessful ()
		{
			return SystemRetCode == 0 && ServiceRetCode == 0;
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ("Seqnum: " + Seqnum);
			sb.Append (", Service: " + Service);
			if (!wasSuccessful ())
				sb.Append (", ServiceRetCode: " + ServiceRetCode);
			sb.Append (", " + base.ToString ());
			return sb.ToString ();
		}
	}
}
