using System;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
	/// <summary>
	/// An asap message: its bytes and the header that every request, response and notice shares.
	/// <code>
	/// offset len  field
	///  0      2   MsgLen: length of the rest of the message (65534 KeepAlive, 65535 SocketClose)
	///  2      2   MsgType (see Msg)
	///  4      1   Service of a request and its responses, NoticeType of a notice
	///  5      1   QData
	///  6      2   Reserved of a notice, SystemRetCode of a response (0 = the server handled it)
	///  8      1   expansion flags: 0x80 SignalBit, 0x01 ExpFlag0, other bits per message
	///  9      2   Seqnum of a request and its responses; 0 on a notice
	/// 11      2   status of a request, ServiceRetCode of a response (0 = success)
	/// 13      4   ExpansionLong
	/// 17          message data
	/// </code>
	/// </summary>
	public class AspenMsg : BaseAspenMsg
	{
		internal const int MSG_TYPE_OFFSET = 2;
		internal const int SERVICE_OFFSET = 4;
		internal const int QDATA_OFFSET = 5;
		internal const int RESERVED_OFFSET = 6;
		internal const int FLAGS_OFFSET = 8;
		internal const int SEQNUM_OFFSET = 9;
		internal const int STATUS_OFFSET = 11;
		internal const int EXPANSION_LONG_OFFSET = 13;
		internal const int HEADER_LEN = 17;

		internal const byte SIGNAL_MASK = 0x80;
		internal const byte EXP_FLAG0_MASK = 0x01;

		private readonly byte [] bytes;

		internal AspenMsg (byte [] msg)
		{
			bytes = msg;
		}

		internal AspenMsg (int len)
		{
			bytes = new byte [len];
			if (len >= 2)
				BytePacker.pack2ByteNum (bytes, 0, len - 2);
		}

		internal override byte [] Bytes {
			get { return bytes; }
		}

		/// <summary>length of the message without the 2 bytes of the length field</summary>
		internal int MsgLen {
			get { return BytePacker.unpack2ByteNum (bytes, 0); }
		}

		internal int MsgType {
			get { return bytes.Length < 4 ? getMsgType (bytes) : BytePacker.unpack2ByteNum (bytes, MSG_TYPE_OFFSET); }
			set { BytePacker.pack2ByteNum (bytes, MSG_TYPE_OFFSET, value); }
		}

		internal virtual string MsgName {
			get { return GetType ().Name; }
		}

		internal bool ExpFlag0 {
			get { return (bytes [FLAGS_OFFSET] & EXP_FLAG0_MASK) != 0; }
		}

		/// <summary>false: the message waits until the login is validated.</summary>
		internal virtual bool sendIfNotValidated ()
		{
			return false;
		}

		public virtual string ToDebugString ()
		{
			return ToString ();
		}

		public override string ToString ()
		{
			var sb = new StringBuilder (MsgName);
			sb.Append (" len: " + bytes.Length);
			if (bytes.Length >= 4)
				sb.Append (", type: " + MsgType);
			return sb.ToString ();
		}

		/// <summary>
		/// Builds the message that the bytes of one whole message hold: KeepAlive, SocketClose,
		/// an SSL message, a client request, a server response or a server notice.
		/// </summary>
		internal static AspenMsg factory (byte [] msg)
		{
			if (msg.Length < 4 && (msg.Length < 2 || BytePacker.unpack2ByteNum (msg, 0) < 65534))
				throw new MsgException ("Message of " + msg.Length + " bytes has no type");
			int type = getMsgType (msg);
			switch (type) {
			case 65534:
				return new KeepAlive (msg);
			case 65535:
				return new SocketClose (msg);
			case BaseSSL.CLIENT_SSL_TYPE:
			case BaseSSL.SERVER_SSL_TYPE:
				return new BaseSSL (msg);
			case (int) Msg.ClientSynch:
				checkHeader (msg);
				return new asapClientRqst.BaseClientSynchRqst (msg);
			case (int) Msg.ServerSynch:
				checkHeader (msg);
				if (BytePacker.unpack2ByteNum (msg, SEQNUM_OFFSET) == 0)
					return asapNotice.Notice.factory (msg);
				return new asapServerResp.BaseServerSynchResp (msg);
			default:
				throw new MsgException ("Unknown message type " + type + ", length " + msg.Length);
			}
		}

		private static void checkHeader (byte [] msg)
		{
			if (msg.Length < HEADER_LEN)
				throw new MsgException ("Message of " + msg.Length + " bytes is shorter than its header");
		}
	}
}
