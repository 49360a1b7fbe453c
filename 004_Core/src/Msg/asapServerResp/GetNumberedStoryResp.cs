using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to GetNumberedStoryRqst: the first gives the size of the compressed story (17, 4 bytes);
	/// the next carry the compressed (zlib) story in segments from 17.
	/// </summary>
	internal class GetNumberedStoryResp : BaseServerSynchResp
	{
		private const int DATA_OFFSET = 17;

		internal GetNumberedStoryResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>the first response</summary>
		internal GetNumberedStoryResp (int seqNum, int compressedStorySize) : base (DATA_OFFSET + 4, seqNum)
		{
			Service = ServiceCode.GET_NUMBERED_STORY;
			BytePacker.pack4ByteNum (Bytes, DATA_OFFSET, compressedStorySize);
		}

		/// <summary>a response of story data</summary>
		internal GetNumberedStoryResp (int seqNum, byte [] segment) : base (DATA_OFFSET + segment.Length, seqNum)
		{
			Service = ServiceCode.GET_NUMBERED_STORY;
			Array.Copy (segment, 0, Bytes, DATA_OFFSET, segment.Length);
		}

		internal int CompressedStorySize {
			get { return BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET); }
		}

		internal byte [] CompressedDataSegment {
			get {
				var segment = new byte [Bytes.Length - DATA_OFFSET];
				Array.Copy (Bytes, DATA_OFFSET, segment, 0, segment.Length);
				return segment;
			}
		}
	}
}
