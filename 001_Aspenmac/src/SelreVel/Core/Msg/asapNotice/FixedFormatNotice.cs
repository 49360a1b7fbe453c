namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	/// <summary>
	/// Notice indicating that a page of News has been updated.
	/// There are two pages: 29 and 40, these are keyed by character and by token.
	/// </summary>
	internal class FixedFormatNotice : BaseServerNotice {

		private const int PAGE_OFFSET = 17;
		private const int PAGE_LEN = 2;

		private const int PAGE_TYPE_MASK = 0x01; 

		internal FixedFormatNotice(byte[] msg) : base(msg) {
		}

		internal int Page {
			get {
				return BytePacker.unpack2ByteNum(Bytes, PAGE_OFFSET);
			}
		} // end getPage()

		internal int PageType {
            get
            {
                // Only the lowest bit of the first expansion byte (byte 8) gives the page type;
                // the other bits are ignored.
                return Bytes[EXPANSION_OFFSET] & PAGE_TYPE_MASK;
			}
		} // end getPageType

		/// <summary>
		/// Type 0 prints as 'K' and any other value as 'T'.
		/// </summary>
		private char TypeChar(int type) {
			if (type == 0)
				return 'K';
			else
				return 'T';
		}

		public override string ToString() {
			return "FF Notice page " + Page + ", pageType " + TypeChar(PageType) + " "+ base.ToString();
		}

	} // end FixedFormatNotice class
} // end package
