/*
 * Asks for fund data with code 84 for one instrument in a fixed 29-byte message: a 4-byte search
 * mode at 17, a 4-byte watch flag at 21 and a 4-byte instrument number at 25.
 */
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetFund : BaseClientSynchRqst {
		private const int BTMODE_OFFSET = 17;
		private const int BTMODE_LEN	= 4;

		private const int FDMODE_OFFSET = 21;
		private const int FDMODE_LEN	= 4;

		private const int INUM_OFFSET	= 25;
		private const int INUM_LEN	= 4;
        
		private const int MSG_LEN = 29;

		internal GetFund(int inum, BTSearchType btMode, bool startWatching) : base( MSG_LEN, (byte)84)
		{
			Inum = inum;
			BTMode = btMode.SearchVal;
			StartWatching = startWatching;
		}

		/// <summary>
		/// Holds BTSearchType.SearchVal in 4 bytes, as the constructor writes it.
		/// </summary>
		internal int BTMode {
			get { return BytePacker.unpack4ByteNum(Bytes, BTMODE_OFFSET); }
			set { BytePacker.pack4ByteNum(Bytes, BTMODE_OFFSET, value); }
		}

		internal int Inum {
			get { return BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET); }
			set { BytePacker.pack4ByteNum(Bytes, INUM_OFFSET, value); }
		}

		/// <summary>
		/// Written as 1 or 0; on read, any nonzero value counts as true.
		/// </summary>
		internal bool StartWatching {
			get {
				if (BytePacker.unpack4ByteNum(Bytes, FDMODE_OFFSET) != 0)
					return true;
				return false;
			}
			set {
				BytePacker.pack4ByteNum(Bytes, FDMODE_OFFSET, (value != false ? 1 : 0));
			}
		}

		public override string ToString() {
			return "GetFund inum " + Inum + ", mode " + BTMode + ", startWatching " + StartWatching + " " + base.ToString();
		}
	};
}
