/*
 * Decodes a news story notice. Fixed fields sit at offsets 17 to 38, and a packed area from offset
 * 39 holds the category bytes, then the title, then the keywords, while the deleted story IDs fill
 * the last bytes of the message. Each packed section's offset is derived from the lengths of the
 * sections before it, so Keywords reads Categories and Title first. Those results are cached in
 * fields after the first read.
 */
using System;
using System.Text;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;
	using AspenDate = SelreVel.Core.API.TimeServices.AspenDate;

	/// <summary>
	/// Notice indicating that a News Story has been modified.
	/// Immediately upon receipt the story should be retrieved,
	/// since the SourceTopIndex and the StoryDirectory are updated.
	/// </summary>
	internal class NewsNotice : BaseServerNotice {
		
		private const int HANDLE_OFFSET = 17;	private const int HANDLE_LEN = 4;
		private const int NUMBER_OFFSET = 21;	private const int NUMBER_LEN = 4;
		private const int TIME_OFFSET = 25;		private const int TIME_LEN = 4;
		private const int SIZE_OFFSET = 29;		private const int SIZE_LEN = 2;
		private const int CHAR_SET_OFFSET = 31;	private const int CHAR_SET_LEN = 2;

		private const int CATEGORY_COUNT_OFFSET = 33;	private const int CATEGORY_COUNT_LEN = 2;
		private const int DELETION_COUNT_OFFSET = 35;	private const int DELETION_COUNT_LEN = 2;
		private const int KEYWORD_COUNT_OFFSET  = 37;	private const int KEYWORD_COUNT_LEN = 2;

		private const int PACKED_OFFSET = 39;

		internal NewsNotice(byte[] msg) : base(msg) {
		} // end constructor

		internal Int32 StoryID {
			get {
				return BytePacker.unpack4ByteNum(Bytes, HANDLE_OFFSET);
			}
		}

		internal Int32 FeedID {
			get {
				return BytePacker.unpack4ByteNum(Bytes, NUMBER_OFFSET);
			}
		}

		internal DateTime StoryTime {
			get {
				int val = BytePacker.unpack4ByteNum(Bytes, TIME_OFFSET);
				// A stored value of 0 means no time and maps to DateTime.MinValue instead of being
				// converted as minutes since 1900.
				if (val == 0)
					return DateTime.MinValue;
				else 
					return AspenDate.minsSince1900Factory(val);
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

		private char[] categories = null;
		internal char[] Categories {
			get {
				if (categories == null) {
					int count = BytePacker.unpack2ByteNum(Bytes, CATEGORY_COUNT_OFFSET);
					// One byte per category, each widened to a char in the range 0 to 255.
					categories = new char[count];
					for (int i = 0; i < count; i++)
						categories[i] = (char)(Bytes[PACKED_OFFSET + i] & 0xFF);
				}
				return categories;
			}
		}

		private String title = null;
		internal String Title {
			get {
				if (title == null) {
					int offset = (PACKED_OFFSET + Categories.Length);
					title = BytePacker.unpackString(Bytes, offset);
				}
				return title;
			}
		}

		private String[] keywords;
		internal String[] Keywords {
			get {
				if (keywords == null) {
					int count = BytePacker.unpack2ByteNum(Bytes, KEYWORD_COUNT_OFFSET);
					keywords = new String[count];
					// Each string is taken to fill its length plus one separator byte; with 3
					// categories and the title "Rates", keywords start at 39 + 3 + 5 + 1 = 48.
					int offset = (PACKED_OFFSET + Categories.Length + Title.Length + 1);
					for (int i = 0; i < count; i++) {
						keywords[i] = BytePacker.unpackString(Bytes, offset);
						offset += keywords[i].Length + 1;
					}
				}
				return keywords;
			}
		}
		private int[] deletedHandles;
		internal int[] DeletedStoryIDs {
			get {
                if (deletedHandles == null)
                {
                    int count = BytePacker.unpack2ByteNum(Bytes, DELETION_COUNT_OFFSET);
                    // A zero count returns null without caching anything, so callers such as
                    // ToDebugString must check for null.
                    if (count == 0)
                        return null;
                    deletedHandles = new int[count];
					// The IDs fill the tail of the message: with 100 bytes and 2 IDs, they are
					// read from offsets 92 and 96.
					int offset = Bytes.Length - count*4;
					for (int i = 0; i < count; i++) {
						deletedHandles[i] = BytePacker.unpack4ByteNum(Bytes, offset);
						offset += 4;
					}
				}
				return deletedHandles;
			}
		}
		/// <summary>
		/// Reading Categories and Keywords here decodes the packed area on first use.
		/// </summary>
		public override String ToDebugString() {
			StringBuilder sb = new StringBuilder();
			sb.Append(", Categories:");
			foreach (char c in Categories)
				sb.Append(" " + c);
			sb.Append(", Keywords:");
			foreach (String s in Keywords)
				sb.Append(" " + s);
			if (DeletedStoryIDs != null) {
				sb.Append(", DeleteStoryIDs:");
				foreach (int i in DeletedStoryIDs)
					sb.Append(" " + i);
			}
			return base.ToString() 
				+ ", StoryID: " + StoryID 
				+ ", FeedID: " + FeedID 
				+ ", StoryTime: " + StoryTime.ToString()
				+ ", StorySize: " + StorySize 
				+ ", Title: " + Title 
				+ ", CharSet: " + CharacterSet
				+ sb;
		}

	} // end NewsNotice class
} // end package 
