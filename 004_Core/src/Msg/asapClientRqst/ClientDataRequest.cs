namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>QData bits of the client data and contract requests.</summary>
	internal static class ClientDataRequest
	{
		/// <summary>first request of a series (a file write: the one naming the file)</summary>
		internal const int FIRST_REQ_SEQ = 0x01;
		/// <summary>last request of a series (a file write: the last data segment)</summary>
		internal const int LAST_REQ_SEQ = 0x02;
		/// <summary>a directory listing of the whole tree below the path</summary>
		internal const int QDATA_RECURSIVE = 0x04;

		/// <summary>a contract request asks for the original real-time updates</summary>
		internal const int QDATA_GET_ORIGINAL = 0x01;
		/// <summary>a contract request asks for the flex real-time updates</summary>
		internal const int QDATA_GET_FLEX = 0x02;
	}
}
