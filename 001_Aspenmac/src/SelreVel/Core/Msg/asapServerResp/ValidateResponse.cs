namespace SelreVel.Core.Msg.asapServerResp {
	using BytePacker = SelreVel.Core.Util.BytePacker;

	/// <summary>
	/// Server response after a Client validate message.
	/// Returns feature access bits and profile label.
	/// </summary>
	internal class ValidateResponse : BaseServerSynchResp {
        const int PROFILE_LABEL_SIZE = 16;
        const int FEATURE_OFFSET = 17;
        const int LABEL_OFFSET = 21;
        /// <summary>
        /// Feature bits take bytes 17-20 and the 16-byte label takes 21-36, giving 37 bytes.
        /// </summary>
        const int VALIDATE_RESPONSE_LEN = 37;

		internal ValidateResponse(byte[] msg)
            : base(msg) 
        {
		}

		/// <summary>
		/// used by DomainServer to format and Send a serverValidateResponse
		/// </summary>
		/// <param name="seqNum">seqNum of ValidateClient Message being responded to</param>
		internal ValidateResponse(int seqNum, int features, string label): base(VALIDATE_RESPONSE_LEN) {
            // The cast keeps the bit pattern, so a negative features value sets the top bit.
            BytePacker.pack4ByteNum(Bytes, FEATURE_OFFSET, (uint)features);
            BytePacker.writeString(Bytes, label, LABEL_OFFSET, PROFILE_LABEL_SIZE);
            // The sequence number is set after the body, because the base constructor used here
            // takes only the length.
            Seqnum = seqNum;     	
		}

		internal uint FeatureBits {
			get {
				return (uint)BytePacker.unpack4ByteNum(Bytes, FEATURE_OFFSET);
			}
		}

		internal string ProfileLabel {
			get {
				return BytePacker.unpackString(Bytes, LABEL_OFFSET); 
			}
		}

		public override string ToString() {
			return "ValidateResp:[" + base.ToString() + "]";
		}

	} // end ValidateResponse class
} // end namespace
