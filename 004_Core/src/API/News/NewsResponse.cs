/*
 * Holds the results of news story requests. NewsStoryEventArgs reports one story's text or a
 * failure, and StoryInformation holds a story's header fields. StoryBuilder reassembles one
 * compressed story from a sequence of server responses. The first response only supplies the total
 * compressed size, and each later one appends a data segment to a fixed buffer. Once the byte
 * count equals that size, UncompressedStory decompresses the buffer once, turns zero bytes into
 * spaces and caches the text.
 */
namespace SelreVel.Core.API.News
{
    using SelreVel.Core.API.Util;
    using SelreVel.Core.Util;
    using SelreVel.Core.Msg.asapClientRqst;
    using SelreVel.Core.Msg.asapServerResp;
    using System;

    #region NewsStoryEventArgs  << Delegates >>
    /// <summary>
    /// The constructor that takes a body marks success. The ID-only one marks failure and leaves
    /// Body null.
    /// </summary>
    public class NewsStoryEventArgs
    {
        bool success = false;
        int storyID = 0;
        string body;

        internal NewsStoryEventArgs(int storyID, string body)
        {
            this.storyID = storyID;
            this.body = body;
            success = true;
        }

        internal NewsStoryEventArgs(int storyID)
        {
            this.storyID = storyID;
            success = false; 
        }

        public int StoryID  { get { return storyID; } }
        public string Body { get { return body; } }
        public bool Success { get { return success; } }

        public override string ToString()
        {
            if (Success)
            {
                return "NewsStoryEventArgs StoryID: " + StoryID + ", Body: [" + Body + "]";
            }
            else
            {
                return "NewsStoryEventArgs FAILED StoryID: " + StoryID;
            }
        }
    }
    #endregion

    internal class StoryBuilder
    {
        /// <summary>
        /// Buffer capacity. AddBytes rejects any segment that would make the index reach this
        /// value, so at most 15999 bytes can be stored.
        /// </summary>
        readonly int MAX_STORY_SIZE = 16000;
        /// <summary>
        /// True until the first response arrives. That response is read only for its size; none of
        /// its data segment is stored.
        /// </summary>
        protected  bool firstMsg;
        protected BaseClientSynchRqst rqst;
        protected byte[] compressedStoryBytes;
        protected int compressedStoryIndex;
        protected int compressedLength;
        protected string cachedStory = null;

        internal StoryBuilder(BaseClientSynchRqst rqst)
        {
            firstMsg = true;
            this.rqst = rqst;
            compressedStoryBytes = new byte[MAX_STORY_SIZE];
        }

        /// <summary>
        /// Compares request objects by reference, so only the very request this builder was made
        /// for matches.
        /// </summary>
        internal bool RequestMatches(BaseClientSynchRqst newRqst)
        {
            return rqst == newRqst;
        }


        /// <summary>
        /// Finished only when a nonzero size is known and the stored bytes equal it exactly. A size
        /// of 0, or data that overshoots the size, never counts as finished.
        /// </summary>
        bool IsFinished
        { 
            get { return ( compressedLength > 0 && compressedStoryIndex == compressedLength); }
        }

        /// <summary>
        /// Returns "" until finished. The whole 16000-byte buffer array is handed to
        /// uncompressedData, not just the first compressedLength bytes. Each output byte becomes
        /// the char with the same code, for example 0x41 becomes 'A', and 0 becomes a space.
        /// </summary>
        internal string UncompressedStory
        {
            get 
            {
                if (IsFinished)
                {
                    if (cachedStory == null)
                    {
                        Compression agc = new Compression();

                        char[] uncompressedChars;
                        byte[] uncompressedBytes = agc.uncompressedData(compressedStoryBytes);

                        // Turn NULL bytes into spaces
                        uncompressedChars = new char[uncompressedBytes.Length];

                        for (int i = 0; i < uncompressedBytes.Length; i++)
                        {
                            if (uncompressedBytes[i] == 0)
                            {
                                uncompressedChars[i] = ' ';
                            }
                            else
                            {
                                uncompressedChars[i] = (char)uncompressedBytes[i];
                            }
                        }
                      
                        cachedStory = new string(uncompressedChars);
                    }
                    return cachedStory;
                }
                else
                {
                    return "";
                }
            }
        }



        /// <returns> true if all of the story is in </returns>
        internal bool AddNextMessage(GetNewsStoryResp resp)
        {
            // Example: if the header gives size 5000, data segments of 2000, 2000 and 1000 bytes
            // return false, false, then true.
            if (firstMsg)
            {
                firstMsg = false;
                compressedLength = resp.CompressedStorySize;
                return false;
            }
            else
            {
                AddBytes(resp.CompressedDataSegment);
                return IsFinished;
            }
        }

        /// <summary>
        /// Follows the same header-then-data sequence for numbered story responses, using the same
        /// fields.
        /// </summary>
        internal bool AddNextMessage(GetNumberedStoryResp resp)
        {
            if (firstMsg)
            {
                firstMsg = false;
                compressedLength = resp.CompressedStorySize;
                return false;
            }
            else
            {
                AddBytes(resp.CompressedDataSegment);
                return IsFinished;
            }
        }
        /// <summary>
        /// The size check runs before the copy, so on overflow nothing is copied and the index is
        /// unchanged. Example: at index 15000, a 1000-byte segment reaches 16000 and throws.
        /// </summary>
        void AddBytes(byte[] partialStory)
        {
            if (compressedStoryIndex + partialStory.Length >= MAX_STORY_SIZE)
            {
                throw new ArgException("GetNewsStoryResp response data overflow");
            }

            Array.Copy(partialStory, 0, compressedStoryBytes, compressedStoryIndex, partialStory.Length);
            compressedStoryIndex += partialStory.Length;
        }

    }

    #region NewsStory Delegates
    /// <summary>
    /// StoryID returns the server handle and FeedID returns the feed story number.
    /// </summary>
    public class StoryInformation
    {
        int serverHandle;
        int feedStoryNumber;
        DateTime storyTimeUTC;
        string headline;
        int characterSet;

        #region properties
        public int StoryID { get { return serverHandle; } }
        public int FeedID { get { return feedStoryNumber; } }
        public DateTime StoryTimeUTC { get { return storyTimeUTC; } }
        public string Headline { get { return headline; } }
        public int CharacterSet { get { return characterSet; } }
        #endregion

        public StoryInformation(
            int serverHandle,
            int feedStoryNumber,
            DateTime storyTimeUTC,
            string headline,
            int characterSet
        )
        {
            this.serverHandle = serverHandle;                                                           
            this.feedStoryNumber = feedStoryNumber;
            this.storyTimeUTC = storyTimeUTC;
            this.headline = headline;
            this.characterSet = characterSet;
        }

        public override string ToString()
        {
            return
                "StoryInformation StoryID: " + StoryID + ", FeedID: " + FeedID + ", CharSet: " + CharacterSet +
                ", Headline: " + Headline + ", StoryTimeUTC: " + StoryTimeUTC;
        }
    }
    #endregion
}
