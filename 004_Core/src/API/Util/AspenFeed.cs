using System;

namespace SelreVel.Core.API.Util
{
    /// <summary>The data feed a server serves, by the number the server gives it.</summary>
    public sealed class AspenFeed
    {
        public static readonly AspenFeed BAD_FEED = new AspenFeed(0, "Bad feed");
        public static readonly AspenFeed BAD = BAD_FEED;
        public static readonly AspenFeed REAL_TIME = new AspenFeed(1, "Real time");
        public static readonly AspenFeed DELAYED = new AspenFeed(2, "Delayed");
        public static readonly AspenFeed END_OF_DAY = new AspenFeed(3, "End of day");

        private static readonly AspenFeed[] feeds = { BAD_FEED, REAL_TIME, DELAYED, END_OF_DAY };

        private readonly int feed;
        private readonly string name;

        private AspenFeed(int feed, string name)
        {
            this.feed = feed;
            this.name = name;
        }

        public int Feed
        {
            get { return feed; }
        }

        public static AspenFeed getFeed(int feed)
        {
            return (feed >= 0 && feed < feeds.Length) ? feeds[feed] : BAD_FEED;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
