/*
 * Carries the inum of a looked-up symbol in four bytes at offset 17, which makes the message 21
 * bytes long.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response to GetSymbolRqst: the inum of the symbol asked.</summary>
	internal class GetSymbolResp : BaseServerSynchResp
	{
		private const int INUM_OFFSET = 17;
		private const int MSG_LEN = 21;

		internal GetSymbolResp (byte [] msg) : base (msg)
		{
		}

		internal GetSymbolResp (int seqNum, int inum) : base (MSG_LEN, seqNum)
		{
			Service = ServiceCode.GET_SYMBOL;
			BytePacker.pack4ByteNum (Bytes, INUM_OFFSET, inum);
		}

		internal int Inum {
			// An unsuccessful response yields -1 instead of whatever the bytes hold.
			get { return wasSuccessful () ? BytePacker.unpack4ByteNum (Bytes, INUM_OFFSET) : -1; }
		}

		public override string ToString ()
		{
			return "GetSymbolResp [Inum: " + Inum + ", " + base.ToString () + "]";
		}
	}
}
