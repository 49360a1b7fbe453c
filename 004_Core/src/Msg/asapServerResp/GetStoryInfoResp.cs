/*
 * Carries one story's identifiers, time, character set and headline in fixed big-endian fields.
 * The headline comes last, so its length sets the message size. The building constructor writes
 * every field, and the getters decode them back from the bytes.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server response to GetStoryInfoRqst, one per story: story id (17), feed id (21), time (25, minutes
	/// since 1900), character set (29), headline (31).
	/// </summary>
	internal class GetStoryInfoResp : BaseServerSynchResp
	{
		private const int STORY_ID_OFFSET = 17;
		private const int FEED_ID_OFFSET = 21;
		private const int TIME_OFFSET = 25;
		private const int CHAR_SET_OFFSET = 29;
		private const int TITLE_OFFSET = 31;

		internal GetStoryInfoResp (byte [] msg) : base (msg)
		{
		}

		internal GetStoryInfoResp (int seqNum, int storyID, int feedID, DateTime storyTime, int characterSet, string title)
			: base (TITLE_OFFSET + title.Length + 1, seqNum)
		{
			Service = ServiceCode.GET_STORY_INFO;
			BytePacker.pack4ByteNum (Bytes, STORY_ID_OFFSET, storyID);
			BytePacker.pack4ByteNum (Bytes, FEED_ID_OFFSET, feedID);
			// The time is sent as AspenDate's minute count cast to four bytes, and StoryTime turns
			// the same count back into a DateTime through AspenDate.
			BytePacker.pack4ByteNum (Bytes, TIME_OFFSET, (int) AspenDate.getMinsSince1900 (storyTime));
			BytePacker.pack2ByteNum (Bytes, CHAR_SET_OFFSET, characterSet);
			BytePacker.writeString (Bytes, title, TITLE_OFFSET, title.Length + 1);
		}

		internal int StoryID {
			get { return BytePacker.unpack4ByteNum (Bytes, STORY_ID_OFFSET); }
		}

		internal int FeedID {
			get { return BytePacker.unpack4ByteNum (Bytes, FEED_ID_OFFSET); }
		}

		internal DateTime StoryTime {
			get { return AspenDate.minsSince1900Factory (BytePacker.unpack4ByteNum (Bytes, TIME_OFFSET)); }
		}

		internal int CharacterSet {
			get { return BytePacker.unpack2ByteNum (Bytes, CHAR_SET_OFFSET); }
		}

		/// <summary>
		/// Reads up to the first zero byte, or up to the end of the message.
		/// </summary>
		internal string Title {
			get { return BytePacker.unpackString (Bytes, TITLE_OFFSET); }
		}
	}
}
