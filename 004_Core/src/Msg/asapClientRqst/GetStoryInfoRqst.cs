/*
 * Builds a request for the headline information of several stories at once: a 2-byte count at 17,
 * then each id as a 4-byte number. StoryIDs reads the same list back from the bytes.
 */
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Asks for the headline information of stories: their count (17) and ids (19, 4 bytes each).</summary>
	internal class GetStoryInfoRqst : BaseClientSynchRqst
	{
		private const int COUNT_OFFSET = 17;
		private const int IDS_OFFSET = 19;
		private const int ID_LEN = 4;

		private readonly IAspenDisposable handler;

		internal GetStoryInfoRqst (byte [] msg) : base (msg)
		{
		}

		/// <summary>
		/// The size grows with the ids: three ids give 19 + 3*4 = 31 bytes, and an empty array
		/// gives a 19-byte message with count 0.
		/// </summary>
		internal GetStoryInfoRqst (int [] storyIDs, IAspenDisposable handler)
			: base (IDS_OFFSET + storyIDs.Length * ID_LEN, (byte) ServiceCode.GET_STORY_INFO)
		{
			BytePacker.pack2ByteNum (Bytes, COUNT_OFFSET, storyIDs.Length);
			for (int i = 0; i < storyIDs.Length; i++)
				BytePacker.pack4ByteNum (Bytes, IDS_OFFSET + i * ID_LEN, storyIDs [i]);
			this.handler = handler;
		}

		internal int [] StoryIDs {
			get {
				var ids = new int [BytePacker.unpack2ByteNum (Bytes, COUNT_OFFSET)];
				for (int i = 0; i < ids.Length; i++)
					ids [i] = BytePacker.unpack4ByteNum (Bytes, IDS_OFFSET + i * ID_LEN);
				return ids;
			}
		}

		internal IAspenDisposable Handler {
			get { return handler; }
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
