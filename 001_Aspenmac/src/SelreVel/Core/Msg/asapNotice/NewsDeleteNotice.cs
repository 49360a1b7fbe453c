using System;
using System.Text;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	/// <summary>
	/// Notice indicating that News stories were deleted.
	/// They are no longer available.  Drop calls the StoryDirectory
	/// to remove the existing StoryInfos and SourceTopDirectory to drop the
	/// news volume.
	/// </summary>
	internal class NewsDeleteNotice : BaseServerNotice {
		internal NewsDeleteNotice(byte[] msg)
            : base(msg) {
		} 
		
		private int[] deletedHandles;
				
		internal int[] DeletedStoryIDs {
			get {
				if (deletedHandles == null) {
					int storyOffset = 17;
					// QData counts the deleted IDs, so at most 255 can be carried. Each ID is four
					// bytes from byte 17; QData 3 reads bytes 17-28. The result is cached after
					// the first read.
					int numberStories = this.QData;
					this.deletedHandles = new int[numberStories];
					for (int i = 0; i < numberStories; i++) {
						this.deletedHandles[i] = BytePacker.unpack4ByteNum(Bytes, storyOffset);
						storyOffset = storyOffset + 4;
					}
				}
				return deletedHandles;
			}
		}
		
		public override String ToDebugString() {
			StringBuilder sb = new StringBuilder();
			foreach (int i in DeletedStoryIDs) {
				sb.Append(" " + i);
			}
			return base.ToString() + ", DeletedStoryIDs:" + sb;
		}
	} // end NewsDeleteNotice class
} // end package
