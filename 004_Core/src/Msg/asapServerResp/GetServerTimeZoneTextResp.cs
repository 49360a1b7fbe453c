using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server response to GetServerTimeZoneTextRqst: one piece of the time-zone text; the SignalBit is set on all but the last.
	/// </summary>
	internal class GetServerTimeZoneTextResp : BaseServerSynchResp
	{
		private const int TEXT_OFFSET = 17;

		internal GetServerTimeZoneTextResp (byte [] msg) : base (msg)
		{
		}

		internal GetServerTimeZoneTextResp (int seqNum, string text, bool isLast) : base (TEXT_OFFSET + text.Length + 1, seqNum, isLast ? 0 : 1)
		{
			Service = ServiceCode.GET_SERVER_TIME_ZONE_TEXT;
			BytePacker.writeString (Bytes, text, TEXT_OFFSET, text.Length + 1);
		}

		internal string Text {
			get { return BytePacker.unpackString (Bytes, TEXT_OFFSET); }
		}

		internal bool IsLast {
			get { return !SignalBit; }
		}
	}
}
