/*
 * Fixed 17-byte request with code 7, a zero QData byte and the caller's sequence number; it keeps
 * the base sendIfNotValidated.
 */
namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetExchangeInfoRqst : BaseClientSynchRqst {
		private const int GET_EXCHANGE_INFO_RQST_LEN = 17;

		internal GetExchangeInfoRqst(byte[] msg) : base(msg) { }

		internal GetExchangeInfoRqst(int mySeqNum) : base(GET_EXCHANGE_INFO_RQST_LEN, (byte)7, (byte)0, mySeqNum) {}

		public override string ToString() {
			return ("GetExchangeInfoRqst [" + base.ToString() + "]");
		}
	}
}
