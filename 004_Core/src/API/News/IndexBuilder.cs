using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.News
{
    /// <summary>
    /// Gathers the answers to one news index request: the first gives the number of stories, the next carry
    /// the story ids with their attributes, newest first.
    /// </summary>
    internal class IndexBuilder
    {
        internal class StoryIDWithAttribute
        {
            int storyID;
            int attribute;

            internal StoryIDWithAttribute(int storyID, int attribute)
            {
                this.storyID = storyID;
                this.attribute = attribute;
            }

            internal int StoryID { get { return storyID; } }
            internal int Attribute { get { return attribute; } }
        }

        protected bool firstMsg;
        protected BaseClientSynchRqst rqst;
        protected StoryIDWithAttribute[] storyIDs;
        protected int storyIndex;

        internal IndexBuilder(BaseClientSynchRqst rqst)
        {
            firstMsg = true;
            this.rqst = rqst;
        }

        internal bool RequestMatches(BaseClientSynchRqst newRqst)
        {
            // Reference equality: only the very request object this builder was made with matches.
            return rqst == newRqst;
        }

        bool IsFinished
        {
            // storyIDs stays null until the first answer arrives, so nothing counts as finished
            // before it.
            get { return storyIDs != null && storyIndex == storyIDs.Length; }
        }

        /// <summary>the stories of the index, once all are in</summary>
        internal StoryIDWithAttribute[] StoryIDSet
        {
            get { return IsFinished ? storyIDs : null; }
        }

        /// <returns> true if all of the index is in </returns>
        internal bool AddNextMessage(GetNewsIndexResp resp)
        {
            // The first answer carries only the total count, and its entries are not read. A total
            // of zero finishes the index at once.
            if (firstMsg)
            {
                firstMsg = false;
                storyIDs = new StoryIDWithAttribute[resp.TotalCount];
                return IsFinished;
            }
            // Entries past the total are dropped, so a surplus never overruns the array. A
            // shortfall leaves the index unfinished and StoryIDSet null.
            for (int i = 0; i < resp.EntryCount && storyIndex < storyIDs.Length; i++)
                storyIDs[storyIndex++] = new StoryIDWithAttribute(resp.getStoryID(i), resp.getAttribute(i));
            return IsFinished;
        }
    }
}
