using System;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response to a ThaiNewsRqst: the Thai news service's message (a TQ message) from offset 17.</summary>
	internal class ThaiNewsResp : BaseServerSynchResp
	{
		private const int DATA_OFFSET = 17;

		internal ThaiNewsResp (byte [] msg) : base (msg)
		{
		}

		internal byte [] getResponseData ()
		{
			byte [] data = new byte [Bytes.Length - DATA_OFFSET];
			Array.Copy (Bytes, DATA_OFFSET, data, 0, data.Length);
			return data;
		}
	}
}
