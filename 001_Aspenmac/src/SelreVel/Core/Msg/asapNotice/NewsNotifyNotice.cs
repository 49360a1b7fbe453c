namespace SelreVel.Core.Msg.asapNotice {
	using System;
	
	using BytePacker = SelreVel.Core.Util.BytePacker;

	/// <summary>
	/// Notice indicating that a News Story has been modified.
	/// Immediately upon receipt the story should be retrieved,
	/// since the SourceTopIndex and the StoryDirectory are updated.
	/// </summary>
	internal class NewsNotifyNotice : BaseServerNotice {
		private const int HANDLE_OFFSET = 17;		private const int HANDLE_LEN = 4;
		private const int SIZE_OFFSET = 21;			private const int SIZE_LEN = 2;
		private const int CHAR_SET_OFFSET = 23;		private const int CHAR_SET_LEN = 2;
		/// <summary>
		/// The story text runs StorySize bytes from byte 25.
		/// </summary>
		private const int STORY_OFFSET = 25;
		
		internal NewsNotifyNotice(byte[] msg) : base(msg) {
		} 

		internal Int32 StoryID {
			get {
				return BytePacker.unpack4ByteNum(Bytes, HANDLE_OFFSET);
			}
		}

		internal Int32 StorySize {
			get {
				return BytePacker.unpack2ByteNum(Bytes, SIZE_OFFSET);
			}
		}

		internal Int32 CharacterSet {		
			get {
				return BytePacker.unpack2ByteNum(Bytes, CHAR_SET_OFFSET);
			}
		}

		private char[] story = null;
		internal char[] Story {
			get {
				if (story == null) {
					// StorySize counts bytes, and each byte becomes one char whatever CharacterSet
					// says. StorySize 12 reads bytes 25-36. The result is cached after the first
					// read.
					int length = StorySize;
					story = new char[length];
					for (int i = 0; i < length; i++)
						story[i] = (char)(Bytes[STORY_OFFSET + i] & 0xFF);
				}
				return story;
			}
		}
		public override String ToDebugString() {
			return base.ToString() 
				+ ", StoryID: " + StoryID 
				+ ", StorySize: " + StorySize 
				+ ", CharacterSet: " + CharacterSet
				+ ", Story: " + new String(Story);
		}
	} // end NewsNotifyNotice class
} // end package 
