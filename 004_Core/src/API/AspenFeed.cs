using System.Collections.Generic;

namespace SelreVel.Core.API
{
	/// <summary>
	/// A data feed of the server, known by its number (the server info's feed, a news category's feed);
	/// BAD_FEED stands for a number that names no feed.
	/// </summary>
	public sealed class AspenFeed
	{
		public const int MAX_FEED = 255;
		public static readonly AspenFeed BAD_FEED = new AspenFeed (-1);
		private static readonly Dictionary<int, AspenFeed> feeds = new Dictionary<int, AspenFeed> ();

		private readonly int id;

		private AspenFeed (int id)
		{
			this.id = id;
		}

		public int ID {
			get { return id; }
		}

		/// <summary>
		/// Ids 0 to 255 each get one shared instance, created under the lock on the first request,
		/// so == compares feeds. Any other id returns BAD_FEED, which is never stored.
		/// </summary>
		public static AspenFeed getFeed (int id)
		{
			if (id < 0 || id > MAX_FEED)
				return BAD_FEED;
			lock (feeds) {
				AspenFeed feed;
				if (!feeds.TryGetValue (id, out feed)) {
					feed = new AspenFeed (id);
					feeds.Add (id, feed);
				}
				return feed;
			}
		}

		public override string ToString ()
		{
			return this == BAD_FEED ? "BAD_FEED" : "Feed " + id;
		}
	}
}
