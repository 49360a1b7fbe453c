/*
 * Carries the server's time in a fixed 22-byte message: whole minutes since 1900 at 17 and a
 * seconds byte at 21. Time rebuilds the DateTime by adding the seconds to the minute value.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response to GetServerTimeRqst: the server's time, minutes since 1900 and seconds.</summary>
	internal class GetServerTimeResp : BaseServerSynchResp
	{
		private const int MINUTES_OFFSET = 17;
		private const int SECONDS_OFFSET = 21;
		private const int MSG_LEN = 22;

		internal GetServerTimeResp (byte [] msg) : base (msg)
		{
		}

		internal GetServerTimeResp (int seqNum, DateTime time) : base (MSG_LEN, seqNum)
		{
			Service = ServiceCode.GET_SERVER_TIME;
			BytePacker.pack4ByteNum (Bytes, MINUTES_OFFSET, (int) AspenDate.getMinsSince1900 (time));
			// Only whole seconds are stored here, and any milliseconds in the time are not kept.
			Bytes [SECONDS_OFFSET] = (byte) time.Second;
		}

		internal DateTime Time {
			get { return AspenDate.minsSince1900Factory (BytePacker.unpack4ByteNum (Bytes, MINUTES_OFFSET)).AddSeconds (Bytes [SECONDS_OFFSET]); }
		}

		public override string ToString ()
		{
			return "GetServerTimeResp [" + Time + ", " + base.ToString () + "]";
		}
	}
}
