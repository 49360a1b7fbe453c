using System;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>
	/// A request of the client (MsgType ClientSynch). Service tells the server what is asked,
	/// QData qualifies it, Seqnum ties the server's responses to it.
	/// </summary>
	internal class BaseClientSynchRqst : AspenMsg
	{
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

		public override string ToString ()
		{
			var sb = new StringBuilder ("Service: " + Service);
			sb.Append (", QData: 0x" + Convert.ToString (QData, 16));
			sb.Append (", Seqnum: " + Seqnum + ", " + base.ToString ());
			return sb.ToString ();
		}
	}
}
