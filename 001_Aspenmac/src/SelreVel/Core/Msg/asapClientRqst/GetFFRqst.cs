/*
 * Requests one page with code 26 in a fixed 23-byte message. The page number, search mode and
 * related page number are 2-byte fields from offset 17. The page types of the page and of the
 * related page are single bits in byte 8. Any type other than FFSnapshot.KEY_PAGE sets its bit,
 * and KEY_PAGE clears it.
 */
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst {
	internal class GetFFRqst : BaseFFRqst {
		private const int PAGE_OFFSET       = 17;
		private const int PAGE_LEN          = 2;

		private const int MODE_OFFSET       = 19;
		private const int MODE_LEN          = 2;
            
		private const int REL_PAGE_OFFSET   = 21;
		private const int REL_PAGE_LEN      = 2;

		private const int PAGE_TYPE_MASK    = 0x01;
		private const int REL_PAGE_TYPE_MASK= 0x02;

		private const int MSG_LEN = 23;

		internal GetFFRqst(int page, int pageType, BTSearchType btMode, int relPage, int relPageType) : 
			base (MSG_LEN, (byte)26)
		{
			Page = page;
			PageType = pageType;
			BTMode = btMode.SearchVal;
			RelPage = relPage;
			RelPageType = relPageType;
		}

		internal int Page {
			get { return BytePacker.unpack2ByteNum(Bytes, PAGE_OFFSET); }
			set { BytePacker.pack2ByteNum(Bytes, PAGE_OFFSET, value); }
		}

		internal int PageType {
			// Returns the raw bit, 0 or 1, rather than an FFSnapshot constant.
			get {
                            return Bytes [8] & PAGE_TYPE_MASK;
			}
			// ~0x01 is the int -2, and the unchecked byte cast gives 0xFE, so the AND clears bit 0
			// and keeps the other bits of byte 8.
			set {
				if (value != FFSnapshot.KEY_PAGE) 
                                    Bytes [8] |= PAGE_TYPE_MASK;
				else
                                    Bytes [8] &= unchecked((byte)(~PAGE_TYPE_MASK));
			}
		}

		internal int BTMode {
			get { return BytePacker.unpack2ByteNum(Bytes, MODE_OFFSET); }
			set { BytePacker.pack2ByteNum(Bytes, MODE_OFFSET, value); }
		}

		internal int RelPage {
			get { return BytePacker.unpack2ByteNum(Bytes, REL_PAGE_OFFSET); }
			set { BytePacker.pack2ByteNum(Bytes, REL_PAGE_OFFSET, value); }
		}

		internal int RelPageType {
			// Maps a clear bit back to KEY_PAGE and a set bit to TITLE_PAGE.
			get {
                            if ((Bytes [8] & REL_PAGE_TYPE_MASK) == 0)
				return FFSnapshot.KEY_PAGE;
                            return FFSnapshot.TITLE_PAGE;
			}
			set {
				if (value != FFSnapshot.KEY_PAGE)
                                    Bytes [8] |= REL_PAGE_TYPE_MASK;
				else
                                    Bytes [8] &= unchecked((byte)(~REL_PAGE_TYPE_MASK));
			}
		}
		/// <summary>
		/// Any type other than KEY_PAGE prints as T.
		/// </summary>
		private char TypeChar(int type) {
			if (type == FFSnapshot.KEY_PAGE) 
				return 'K';
			return 'T';
		}
		public override string ToString() {
			return "GetFFRqst page " + Page + ", pageType " + TypeChar(PageType) 
                        + ", mode " + BTMode + ", relPage " + RelPage + ", relPageType " 
                        + TypeChar(RelPageType) + " " + base.ToString();
		}
	};
}
