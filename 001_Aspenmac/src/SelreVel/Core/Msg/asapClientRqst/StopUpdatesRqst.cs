/*
 * Builds a code-14 request that lists instrument numbers to stop: a 2-byte count at offset 17,
 * then 4-byte values from offset 19. Header bytes 8 and 11 are set to fixed values.
 */
using System;

namespace SelreVel.Core.Msg.asapClientRqst 
{
	/// <summary> Class to process Stop Updates request 
	/// </summary>
	internal class StopUpdatesRqst:BaseClientSynchRqst
	{
		internal const int COUNT_OFFSET = 17;
		internal const int COUNT_LEN = 2;
		
		internal const int INUMS_OFFSET = 19;
		internal const int INUM_LEN = 4;
		
		/// <summary>
		/// For {5, 9} the buffer is 19 + 2×4 = 27 bytes, with 5 in bytes 19 to 22 and 9 in bytes 23
		/// to 26. Count is set first because the Inums getter sizes its array from it.
		/// </summary>
		internal StopUpdatesRqst(int [] inums):base(INUMS_OFFSET + (inums.Length * INUM_LEN), 14)
		{
			Count = inums.Length;
			Inums = inums;
			Bytes[8] = 1;//Hardcoding symbol count
            SelreVel.Core.Util.BytePacker.pack2ByteNum(Bytes, 11, 3);//Hardcoding s_status
		}
		
		internal int Count
		{
			get
			{
				return SelreVel.Core.Util.BytePacker.unpack2ByteNum(this.Bytes, COUNT_OFFSET);
			}
			set
			{
				SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, COUNT_OFFSET, value);
			}
		}
		
		internal int [] Inums
		{
			get
			{
				int inuSize = Count;
				int [] inums = new int[inuSize];
				
				for (int count = 0; count < inuSize; count++)
				{
                    inums[count] = SelreVel.Core.Util.BytePacker.unpack4ByteNum(this.Bytes, INUMS_OFFSET + count * INUM_LEN);
				}
				return inums;
			}
			set
			{
				for (int count = 0; count < value.Length; count++)
				{
                    SelreVel.Core.Util.BytePacker.pack4ByteNum(this.Bytes, INUMS_OFFSET + count * INUM_LEN, value[count]);
				}
			}
		}
		
		override public System.String ToString()
		{
			// Needs at least one inum; with an empty array, Inums[0] throws
			// IndexOutOfRangeException.
			return "StopUpdatesRqst Count: " + Count + " Inum: " + Inums[0];
		}
	}
}
