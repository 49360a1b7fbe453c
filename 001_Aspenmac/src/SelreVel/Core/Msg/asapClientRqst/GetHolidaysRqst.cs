/*
 * Fixed 17-byte request with code 6, a zero QData byte and the caller's sequence number, or
 * wrapped around existing bytes.
 */
using SelreVel.Core.API.TimeServices;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetHolidaysRqst : BaseClientSynchRqst {
		private const int GET_HOLIDAYS_RQST_LEN = 17;

		internal GetHolidaysRqst(byte[] msg) : base(msg) { }

		internal GetHolidaysRqst(int mySeqNum) : base(GET_HOLIDAYS_RQST_LEN, (byte)6, (byte)0, mySeqNum) { }

		public override string ToString() {
			return ("GetHolidaysRqst [" + base.ToString() + "]");
		}
	}
}
