using System;

using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {
	class CreateContractResp : BaseServerSynchResp {

		#region constants
		// crucial constants
		internal const int INUM_OFFSET = 17;
		#endregion

		#region constructors
		internal CreateContractResp (byte [] msg) : base (msg) { }
		#endregion

		#region properties
		internal int Inum {
			get {
				// A failed response returns -1 without reading the payload.
				if (!wasSuccessful()) {
					return -1;
				}

				// Per the notes below, the Inum is in the lower 24 bits and flags are in the upper
				// 8. The full 32-bit value is returned.
				return BytePacker.unpack4ByteNum (Bytes, INUM_OFFSET);
			}
		}
		#endregion

		#region instance methods
		public override string ToString () {
			return base.ToString () + " CreateContractResp: Inum: 0x" + Convert.ToString (Inum, 16);
		}
		#endregion
	}

	#region documentation
	/*
	from SslCommands.h

	typedef struct tagCreateContractResp : public AsapHeader
	{
		long				inum;			// Inum in the lower 24 bits. The upper 8 bits are flags
	} RTCreateContractResp;

	NOTES-------------------		RTCreateContractopResp : public AsapHeader

	usCommand		= 'O'			SSL_CREATE_CONTRACT_CMD
	usCommand		= 'T'			Search Command
	usQual			= 'O'
	*/
	#endregion

}
