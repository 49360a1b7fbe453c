namespace SelreVel.Core.Msg
{
	/// <summary>The message types of the asap header's MsgType field (offset 2).</summary>
	internal enum Msg
	{
		/// <summary>a request of the client; the server answers with ServerSynch messages of the same Seqnum</summary>
		ClientSynch = 0x43,
		/// <summary>a message of the server: a response (Seqnum of its request) or a notice (Seqnum 0)</summary>
		ServerSynch = 0x53,
	}
}
