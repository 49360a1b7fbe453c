/*
 * Builds a code-103 request whose constructor packs an ID, flags, three timer values and a type
 * into fixed offsets 17 to 32, then writes the inlist string at offset 41. Only Flags is read back
 * from the buffer. The request ID is held in a field.
 */
using System;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary> Class to process GetXTicker requests on the client side. </summary>
	internal partial class GetXTickerRqst:BaseClientSynchRqst
	{
		private const int ID_OFFSET = 17;
		private const int ID_LEN = 2;
		
		private const int FLAGS_OFFSET = 19;
		private const int FLAGS_LEN = 4;
		
		private const int CTIMER_OFFSET = 23;
		private const int CTIMER_LEN = 2;
		
		private const int ITIMER_OFFSET = 25;
		private const int ITIMER_LEN = 4;
		
		private const int RTIMER_OFFSET = 29;
		private const int RTIMER_LEN = 2;
		
		private const int TYPE_OFFSET = 31;
		private const int TYPE_LEN = 2;
		
		private const int EXP_OFFSET = 33;
		private const int EXP_LEN = 8;
		
		private const int INLIST_OFFSET = 41;
		/// <summary>
		/// Held only in this field; the constructor does not pack it into Bytes.
		/// </summary>
		private String requestID;

	    /// <summary>
	    /// Buffer length is 41 plus the inlist length plus one, so "AB" gives 44 bytes. writeString
	    /// is given inlist.Length + 1 so that the string and one extra byte fill the buffer to its
	    /// end. Offsets 33 to 40 are not written here.
	    /// </summary>
	    internal GetXTickerRqst(int xtickerID, int flags, int cTimer, int iTimer, int rTimer, int type, String inlist, string RequestID):base(INLIST_OFFSET + inlist.Length + 1, 103, 0, 1)
		{
            SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, ID_OFFSET, xtickerID);
            SelreVel.Core.Util.BytePacker.pack4ByteNum(this.Bytes, FLAGS_OFFSET, flags);
            SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, CTIMER_OFFSET, cTimer);
            SelreVel.Core.Util.BytePacker.pack4ByteNum(this.Bytes, ITIMER_OFFSET, iTimer);
            SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, RTIMER_OFFSET, rTimer);
            SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, TYPE_OFFSET, type);
            SelreVel.Core.Util.BytePacker.writeString(this.Bytes, inlist, INLIST_OFFSET, inlist.Length + 1);
            this.requestID = RequestID;
		}

		internal int Flags
		{
			get
			{
				return SelreVel.Core.Util.BytePacker.unpack4ByteNum(this.Bytes, FLAGS_OFFSET);
			}
			
		}

		internal String RequestID
		{
			get
			{
				return this.requestID;
			}
			
		}
	}
}
