using System.Text;

using SelreVel.Core.Util;

namespace SelreVel.Core.Msg {

	class ClientOpenSSL : BaseSSL {
		#region constants
		internal static int ID_OFFSET = 6;
		/// <summary>
		/// Static fields initialize in textual order. ID_OFFSET is already 6 here and ID_LEN is a
		/// const, so this is 10. Moving ID_OFFSET below this line would make it 4.
		/// </summary>
		internal static int SSL_OPEN_MSG_LEN = ID_OFFSET + ID_LEN;
		internal const int ID_LEN = 4;
		#endregion

		#region data members
		/// <summary>
		/// Reads and writes bytes 6 to 9 of Bytes. The value is stored through a uint cast, so a
		/// negative ID keeps its bit pattern.
		/// </summary>
		internal virtual int ID {
			set {
				BytePacker.pack4ByteNum (Bytes, ID_OFFSET, (uint) value);
			}
			get {
				return BytePacker.unpack4ByteNum (Bytes, ID_OFFSET);
			}
		}
		#endregion

		#region constructors
		/// <summary>
		/// Wraps a received buffer; reading ID needs at least 10 bytes in it.
		/// </summary>
		internal ClientOpenSSL (byte[] msg) : base (msg) { }

		/// <summary>
		/// base() allocates the 10-byte buffer first, and the ID setter then writes into it.
		/// </summary>
		internal ClientOpenSSL (int ID) : base (SSL_OPEN_MSG_LEN) {
			SSLType = 1415;
			SubType = 1;
			this.ID = ID;
		}
		#endregion

		#region instance functions
		public override string ToString () {
			var sb = new StringBuilder ("ClientOpenSSL [");
			sb.Append ("ID: " + ID + ", ");
			sb.Append (base.ToString () + "]");
			return sb.ToString ();
		}
		#endregion

	}

	#region documentation

	/*
	from SslApi.h

	struct tagSendSslClientOpenRequest : public AsapHeader
	{
		long		id;
	};

	#define SSL_CLIENT_OPEN_LEN	sizeof (SendSslClientOpenRequest)

	//NOTES-------------------		struct tagSendSslClientOpenRequest : public AsapHeader

		usSimpleType  = 1415
		usSubType  	  =  1
		ltxn          // Unique Id assigned by the socket client
		
	//----------------------

	*/

	#endregion

}
