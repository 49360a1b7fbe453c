namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to GetNumberedStoryRqst: laid out as GetNewsStoryResp's (the size of the compressed story,
	/// then the story in segments), under their own service.
	/// </summary>
	internal class GetNumberedStoryResp : GetNewsStoryResp
	{
		internal GetNumberedStoryResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>the first response</summary>
		internal GetNumberedStoryResp (int seqNum, int compressedStorySize) : base (seqNum, compressedStorySize)
		{
			Service = ServiceCode.GET_NUMBERED_STORY;
		}

		/// <summary>a response of story data</summary>
		internal GetNumberedStoryResp (int seqNum, byte [] segment) : base (seqNum, segment)
		{
			Service = ServiceCode.GET_NUMBERED_STORY;
		}
	}
}
