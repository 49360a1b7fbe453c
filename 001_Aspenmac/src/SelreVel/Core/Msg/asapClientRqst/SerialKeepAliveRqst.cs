namespace SelreVel.Core.Msg.asapClientRqst {
	/// <summary>  Class to process Serial Keep Alive requests on the client side. </summary>
	internal class SerialKeepAliveRqst:BaseClientSynchRqst {
		private const int DATA_OFFSET = 17;
		private const int MSG_LEN = 21;

		internal SerialKeepAliveRqst(byte[] msg):base(msg) {
		}

        /// <summary>
        /// 21 bytes: the 17-byte header plus the 4-byte serial number at 17.
        /// </summary>
        internal SerialKeepAliveRqst(int serialNo) : base(MSG_LEN, (byte) 100) {
            SelreVel.Core.Util.BytePacker.pack4ByteNum(Bytes, DATA_OFFSET, serialNo);
        }
	}
}
