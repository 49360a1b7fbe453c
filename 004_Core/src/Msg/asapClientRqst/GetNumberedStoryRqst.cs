/*
 * Builds the request for a story either by feed number or by name. Both public constructors call
 * one private constructor, which sizes the message to hold the name and one byte after it. A
 * request by number carries an empty name, and a request by name carries feed number 0.
 */
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Asks for the text of a story by its feed number (17), or by its name (21) when the number is 0.</summary>
	internal class GetNumberedStoryRqst : BaseClientSynchRqst
	{
		private const int FEED_ID_OFFSET = 17;
		private const int NAME_OFFSET = 21;

		private readonly IAspenDisposable handler;

		internal GetNumberedStoryRqst (byte [] msg) : base (msg)
		{
		}

		internal GetNumberedStoryRqst (int feedID, IAspenDisposable handler) : this (feedID, "", handler)
		{
		}

		internal GetNumberedStoryRqst (string storyName, IAspenDisposable handler) : this (0, storyName, handler)
		{
		}

		/// <summary>
		/// The length is 21 + name length + 1. For feedID 7 and an empty name the message is 22
		/// bytes, and its last byte ends the name.
		/// </summary>
		private GetNumberedStoryRqst (int feedID, string storyName, IAspenDisposable handler)
			: base (NAME_OFFSET + storyName.Length + 1, (byte) ServiceCode.GET_NUMBERED_STORY)
		{
			BytePacker.pack4ByteNum (Bytes, FEED_ID_OFFSET, feedID);
			BytePacker.writeString (Bytes, storyName, NAME_OFFSET, storyName.Length + 1);
			this.handler = handler;
		}

		internal int FeedID {
			get { return BytePacker.unpack4ByteNum (Bytes, FEED_ID_OFFSET); }
		}

		internal string StoryName {
			get { return BytePacker.unpackString (Bytes, NAME_OFFSET); }
		}

		internal IAspenDisposable Handler {
			get { return handler; }
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
