using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.News
{
    /// <summary>A new headline that passes the handler's category and filter.</summary>
    public delegate void NewsInformationEventHandler(object sender, NewsInformationEventArgs args);
    /// <summary>A batch of the headlines already on the server (the answer to the handler's index request).</summary>
    public delegate void NewsBatchEventHandler(object sender, NewsBatchArgs args);
    /// <summary>The text of a story asked for, or the failure to get it.</summary>
    public delegate void NewsStoryEventHandler(object sender, NewsStoryEventArgs args);
    /// <summary>Stories the server deleted.</summary>
    public delegate void NewsDeletionEventHandler(object sender, NewsDeletionEventArgs args);

    /// <summary>
    /// Carries one new headline to a NewsInformationEventHandler.
    /// </summary>
    public class NewsInformationEventArgs
    {
        StoryInformation storyInfo;

        internal NewsInformationEventArgs(StoryInformation storyInfo)
        {
            this.storyInfo = storyInfo;
        }

        public StoryInformation StoryInfo { get { return storyInfo; } }
    }

    /// <summary>
    /// An empty Stories list means the index request failed. The list passed in is kept as it is,
    /// so later changes to it show through Stories.
    /// </summary>
    public class NewsBatchArgs
    {
        List<StoryInformation> stories;

        /// <summary>no headlines: the index request failed</summary>
        internal NewsBatchArgs() : this(new List<StoryInformation>())
        {
        }

        internal NewsBatchArgs(List<StoryInformation> stories)
        {
            this.stories = stories;
        }

        public List<StoryInformation> Stories { get { return stories; } }
    }

    public class NewsDeletionEventArgs
    {
        int[] storyIDs;

        /// <summary>
        /// The array is kept as passed, so later changes by the caller show through StoryIDs.
        /// </summary>
        internal NewsDeletionEventArgs(int[] storyIDs)
        {
            this.storyIDs = storyIDs;
        }

        public int[] StoryIDs { get { return storyIDs; } }
    }
}
