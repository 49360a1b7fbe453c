namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>The message types of the Thai news service (the first byte of a TQ message).</summary>
	public static class TQMessageType
	{
		public const int OpenServiceRequest = 1;
		public const int OpenServiceResponse = 2;
		public const int OpenServiceNotice = 3;
		public const int StoryRequest = 4;
		/// <summary>the one request that the server does not answer (ThaiNewsRqst.ResponseExpected)</summary>
		public const int QueryCancelRequest = 5;
		public const int CloseServiceRequest = 6;
		public const int HeadlineResponse = 7;
		public const int HeadlineNotice = 8;
		public const int Story = 9;
	}
}
