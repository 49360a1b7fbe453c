/*
 * Builds and reads the fixed 21-byte request for one news story, whose server id is a 4-byte
 * number at offset 17. The handler passed in is kept with the request so that the server's answers
 * can be routed back to it.
 */
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Asks for the text of the story of a server id (17).</summary>
	internal class GetNewsStoryRqst : BaseClientSynchRqst
	{
		private const int STORY_ID_OFFSET = 17;
		private const int MSG_LEN = 21;

		private readonly IAspenDisposable handler;

		/// <summary>
		/// Wraps bytes that were already received, so Handler stays null on this path.
		/// </summary>
		internal GetNewsStoryRqst (byte [] msg) : base (msg)
		{
		}

		internal GetNewsStoryRqst (int storyID, IAspenDisposable handler) : base (MSG_LEN, (byte) ServiceCode.GET_NEWS_STORY)
		{
			BytePacker.pack4ByteNum (Bytes, STORY_ID_OFFSET, storyID);
			this.handler = handler;
		}

		internal int StoryID {
			get { return BytePacker.unpack4ByteNum (Bytes, STORY_ID_OFFSET); }
		}

		internal IAspenDisposable Handler {
			get { return handler; }
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
