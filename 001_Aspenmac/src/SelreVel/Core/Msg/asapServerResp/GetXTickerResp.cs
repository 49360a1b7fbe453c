using System;

namespace SelreVel.Core.Msg.asapServerResp {
	using BytePacker = SelreVel.Core.Util.BytePacker;

	/// <summary>
	/// Server response to GetXTicker message.
	/// </summary>
	internal class GetXTickerResp : BaseServerSynchResp {

		private const int ID_OFFSET = 17;
		private const int ID_LEN = 2;

		internal GetXTickerResp(byte[] msg) 
            : base(msg) {
		} // end Constructor

		/// <summary>
		/// Builds a 19-byte response: the header plus the 2-byte ticker id at offset 17.
		/// </summary>
		internal GetXTickerResp(int seqNum, int xtickerID) : base(ID_OFFSET + ID_LEN, seqNum) {
			BytePacker.pack2ByteNum(Bytes, ID_OFFSET, xtickerID);
		}
	
		internal Int32 XTickerID {
			get {
                return BytePacker.unpack2ByteNum(Bytes, ID_OFFSET);
			}
		} // end getXTickerID()

	} // end GetXTickerResp
} // end package
