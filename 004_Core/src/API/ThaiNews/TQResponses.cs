/*
 * Decodes the four server message kinds that TQNewsMessageBase.factory chooses by the first byte.
 * Each constructor reads its fields in wire order straight after the type byte, so the sequence of
 * Read calls is the message layout. Moving one call shifts every later field. The fields are
 * readonly and set only in the constructors. A message too short for its fields makes a read run
 * past the array and throw.
 */
using System.Collections.Generic;

namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>The news service opened: the client's ID and the service's settings.</summary>
	public class TQOpenServiceResp : TQNewsMessageBase
	{
		public readonly int ClientID;
		public readonly string DownloadURL;
		public readonly string QueryList;
		public readonly string OpenWebKeyword;
		/// <summary>the adapter's settings, "name&lt;:c:&gt;value" pairs joined by "&lt;:d:&gt;"</summary>
		public readonly string JACCAdapterInfo;

		/// <summary>
		/// The constructors are internal, so outside this assembly these messages come only from
		/// factory.
		/// </summary>
		internal TQOpenServiceResp(byte[] data) : base(data)
		{
			ClientID = ReadInt();
			DownloadURL = ReadString();
			QueryList = ReadString();
			OpenWebKeyword = ReadString();
			JACCAdapterInfo = ReadString();
		}
	}

	/// <summary>The headlines answering a query of a news session.</summary>
	public class TQHeadlineReturn : TQNewsMessageBase
	{
		public readonly int ClientID;
		public readonly int SessionID;
		public readonly int QueryID;
		public readonly int ErrorCode;
		public readonly bool IsAlert;
		public readonly int Flag;
		public readonly List<TQHeadline> Headlines;

		/// <summary>
		/// symbolInHeadline must match what the sender wrote, because it decides whether each
		/// headline has a Symbol string. A wrong value misaligns every field after the first
		/// headline's text.
		/// </summary>
		internal TQHeadlineReturn(byte[] data, bool symbolInHeadline) : base(data)
		{
			ClientID = ReadInt();
			SessionID = ReadInt();
			QueryID = ReadInt();
			ErrorCode = ReadInt();
			IsAlert = ReadBool();
			Flag = ReadInt();
			// The count is a signed int. A count of 0 gives an empty list, and a negative count
			// makes the List constructor throw.
			int count = ReadInt();
			Headlines = new List<TQHeadline>(count);
			for (int i = 0; i < count; i++)
				Headlines.Add(ReadHeadline(symbolInHeadline));
		}
	}

	/// <summary>A headline that the server sends as it comes, for a news session's alert.</summary>
	public class TQHeadlineNotice : TQNewsMessageBase
	{
		public readonly int ClientID;
		public readonly int SessionID;
		public readonly int QueryID;
		public readonly int Flag;
		public readonly TQHeadline Headline;

		internal TQHeadlineNotice(byte[] data, bool symbolInHeadline) : base(data)
		{
			ClientID = ReadInt();
			SessionID = ReadInt();
			QueryID = ReadInt();
			Flag = ReadInt();
			Headline = ReadHeadline(symbolInHeadline);
		}
	}

	/// <summary>A story: its headline, text and their highlights.</summary>
	public class TQStoryResp : TQNewsMessageBase
	{
		public readonly int ClientID;
		public readonly int SessionID;
		public readonly int QueryID;
		public readonly int ErrorCode;
		public readonly int DisplayTime;
		public readonly string Source;
		public readonly string Headline;
		public readonly string Symbol;
		public readonly string Categories;
		public readonly string Keywords;
		public readonly string Story;
		public readonly bool IsUseFixedFont;
		public readonly List<TQHilite> HilitesHeadline;
		public readonly List<TQHilite> HilitesStory;

		/// <summary>
		/// Unlike the headline messages, a story always carries Symbol. Its headline fields are
		/// read inline, not through ReadHeadline, and no news ID comes before DisplayTime.
		/// </summary>
		internal TQStoryResp(byte[] data) : base(data)
		{
			ClientID = ReadInt();
			SessionID = ReadInt();
			QueryID = ReadInt();
			ErrorCode = ReadInt();
			DisplayTime = ReadInt();
			Source = ReadString();
			Headline = ReadString();
			Symbol = ReadString();
			Categories = ReadString();
			Keywords = ReadString();
			Story = ReadString();
			IsUseFixedFont = ReadBool();
			// The order on the wire is fixed: the headline's highlight list comes first and the
			// story's second.
			HilitesHeadline = ReadHilites();
			HilitesStory = ReadHilites();
		}
	}
}
