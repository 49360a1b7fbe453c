using System;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	/// <summary>
	/// Notice indicating that the contract of Inum was updated.
	/// </summary>
	internal class ContractUpdateNotice : BaseServerNotice {

		/// <summary>
		/// Layout after the header: Inum at bytes 17-20, checksum at 21-22, and the packed contract
		/// from 23 to the end.
		/// </summary>
		private const int INUM_OFFSET = 17;

		private const int CHECKSUM_OFFSET = 21;
		private const int CHECKSUM_LEN = 2;

		private const int CONTRACT_OFFSET = 23;

		internal ContractUpdateNotice(byte[] msg) : base(msg) {
		}

		/// <summary>
		/// UpdateLen and NumberOfTicks reuse the base Reserved and QData fields; they have no bytes
		/// of their own.
		/// </summary>
		internal int UpdateLen {
			get {
				return this.Reserved;
			}
		}

		internal int NumberOfTicks {
			get {
				return this.QData;
			}
		}

		internal Int32 Inum {
			get {
				return BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET);
			}
		} // end getInum()

		internal Int32 Checksum {
			get {
				return BytePacker.unpack2ByteNum(Bytes, CHECKSUM_OFFSET);
			}
		} // end getChecksum()

		internal Int32 PackedLen {
			get {
				// For example, MsgLen 100 gives 77 packed bytes.
				return (MsgLen - CONTRACT_OFFSET);  //MsgLen = length of msg - NetHeader's 2 bytes. 
			}
		} // end getPackedLen()

		internal byte[] PackedCon {
			get {
				// Each read allocates a new copy, so changing the result never touches Bytes.
				byte[] ba_pkdCon = new byte[PackedLen];
				System.Array.Copy(Bytes, CONTRACT_OFFSET, ba_pkdCon, 0, PackedLen);
				return ba_pkdCon;
			}
		} // end getPackedCon()
		
		public override String ToString() {
			return "ContractUpdateNotice [Inum: 0x" + Convert.ToString(Inum,16) + ", UpdateLen: " + Convert.ToString(UpdateLen) + ", NumberOfTicks: " + Convert.ToString(NumberOfTicks) + ", Checksum: 0x" +
			  Convert.ToString(Checksum,16) + ", PackedLen: " + Convert.ToString(PackedLen) + ", " + base.ToString() + "]";
		}
	} // end ContractUpdateNotice class
} // end package
