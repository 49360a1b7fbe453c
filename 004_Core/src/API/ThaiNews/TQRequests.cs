namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>Asks for the story of a news ID in the client's news session.</summary>
	public class TQStoryRqst : TQNewsMessageBase
	{
		public TQStoryRqst(int clientID, int sessionID, int queryID, byte[] newsID, bool isAlert, bool symbolInHeadline,
			bool withHeadline, bool withStory, bool withHilites, string expression) : base(TQMessageType.StoryRequest)
		{
			WriteInt(clientID);
			WriteInt(sessionID);
			WriteInt(queryID);
			WriteBytes(newsID);
			WriteBool(isAlert);
			WriteBool(symbolInHeadline);
			WriteBool(withHeadline);
			WriteBool(withStory);
			WriteBool(withHilites);
			WriteString(expression);
		}
	}

	/// <summary>Cancels the queries of a news session (not answered).</summary>
	public class TQQueryCancelRqst : TQNewsMessageBase
	{
		public TQQueryCancelRqst(int clientID, int sessionID) : base(TQMessageType.QueryCancelRequest)
		{
			WriteInt(clientID);
			WriteInt(sessionID);
		}
	}

	/// <summary>Closes the client's news service.</summary>
	public class TQCloseServiceRqst : TQNewsMessageBase
	{
		public TQCloseServiceRqst(int clientID) : base(TQMessageType.CloseServiceRequest)
		{
			WriteInt(clientID);
		}
	}
}
