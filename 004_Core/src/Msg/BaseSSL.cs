using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
	/// <summary>
	/// A message of the SSL session layer: length (0), SSL type (2, 1415 from the client,
	/// 1411 from the server), sub type (4: 1 open, 6 close) and the data of the sub type (6).
	/// </summary>
	internal class BaseSSL : AspenMsg
	{
		internal const int CLIENT_SSL_TYPE = 1415;
		internal const int SERVER_SSL_TYPE = 1411;
		internal const int SUB_TYPE_OFFSET = 4;

		internal BaseSSL (byte [] msg) : base (msg)
		{
		}

		internal BaseSSL (int len) : base (len)
		{
		}

		internal int SSLType {
			get { return BytePacker.unpack2ByteNum (Bytes, SSL_RESERVED_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, SSL_RESERVED_OFFSET, value); }
		}

		internal int SubType {
			get { return BytePacker.unpack2ByteNum (Bytes, SUB_TYPE_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, SUB_TYPE_OFFSET, value); }
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ("BaseSSL [");
			sb.Append ("SSLType: " + SSLType + ", SubType: " + SubType + "]");
			return sb.ToString ();
		}
	}
}
