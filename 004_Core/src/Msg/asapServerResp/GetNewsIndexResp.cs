using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to GetNewsIndexRqst: the first gives the number of stories (17, 4 bytes); the next
	/// carry the stories, newest first, 5 bytes each from 17: the story id and its attribute byte.
	/// The SignalBit is set while more responses follow.
	/// </summary>
	internal class GetNewsIndexResp : BaseServerSynchResp
	{
		private const int DATA_OFFSET = 17;
		private const int ENTRY_LEN = 5;

		internal GetNewsIndexResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>the first response</summary>
		internal GetNewsIndexResp (int seqNum, int count) : base (DATA_OFFSET + 4, seqNum, 1)
		{
			Service = ServiceCode.GET_NEWS_INDEX;
			BytePacker.pack4ByteNum (Bytes, DATA_OFFSET, count);
		}

		/// <summary>a response of stories</summary>
		internal GetNewsIndexResp (int seqNum, int [] storyIDs, byte [] attributes, bool isLast)
			: base (DATA_OFFSET + storyIDs.Length * ENTRY_LEN, seqNum, isLast ? 0 : 1)
		{
			Service = ServiceCode.GET_NEWS_INDEX;
			for (int i = 0; i < storyIDs.Length; i++) {
				BytePacker.pack4ByteNum (Bytes, DATA_OFFSET + i * ENTRY_LEN, storyIDs [i]);
				Bytes [DATA_OFFSET + i * ENTRY_LEN + 4] = attributes [i];
			}
		}

		internal int TotalCount {
			get { return BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET); }
		}

		internal bool IsLast {
			get { return !SignalBit; }
		}

		internal int EntryCount {
			get { return (Bytes.Length - DATA_OFFSET) / ENTRY_LEN; }
		}

		internal int getStoryID (int index)
		{
			return BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET + index * ENTRY_LEN);
		}

		internal int getAttribute (int index)
		{
			return Bytes [DATA_OFFSET + index * ENTRY_LEN + 4];
		}
	}
}
