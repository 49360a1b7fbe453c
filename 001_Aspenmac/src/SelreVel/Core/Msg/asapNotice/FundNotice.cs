namespace SelreVel.Core.Msg.asapNotice {
	/// <summary>
	/// Notice indicating that fund objects were updated.
	/// </summary>
	internal class FundNotice : BaseServerNotice {
		internal const int DATA_OFFSET = 17;
		private byte[] cachedBytes;

		internal FundNotice(byte[] msg) 
            : base(msg) {
		}

		/// <summary>
		/// returns the packed binary blob with the notice data. Unpacking is done by utility class.
		/// </summary>
		internal byte[] DataBytes {
			get {
				// Copied on first access from byte 17 to the end of the message, then cached.
				// Later reads return the same array. A message with nothing past byte 16 gives an
				// empty array.
				if (null == cachedBytes) {
					int length = Bytes.Length - DATA_OFFSET;
					cachedBytes = new byte[length];
					for (int i = 0; i < length; i++) {
						cachedBytes[i] = this.Bytes[i + DATA_OFFSET];
					}
				}
				return cachedBytes;
			}
		} // end getDataBytes()

		public override string ToString() {
			return "FundNotice dataLen " + DataBytes.Length + "]";
		}
	} // end FundNotice class
} // end package
