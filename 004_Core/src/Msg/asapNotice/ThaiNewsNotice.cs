using System;

namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>Notice of the Thai news service sent by the server unasked (a headline as it comes): its TQ message from offset 17.</summary>
	internal class ThaiNewsNotice : BaseServerNotice
	{
		private const int DATA_OFFSET = 17;

		internal ThaiNewsNotice (byte [] msg) : base (msg)
		{
		}

		internal byte [] getNoticeData ()
		{
			byte [] data = new byte [Bytes.Length - DATA_OFFSET];
			Array.Copy (Bytes, DATA_OFFSET, data, 0, data.Length);
			return data;
		}
	}
}
