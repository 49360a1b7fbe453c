/*
 * Fixed 17-byte request with code 5 and a zero QData byte; sendIfNotValidated is overridden to
 * return true here.
 */
namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetServerTimeZoneTextRqst : BaseClientSynchRqst {
		internal GetServerTimeZoneTextRqst(byte[] msg) : base(msg) {}

		internal GetServerTimeZoneTextRqst(int mySeqNum) : base(17, (byte)5, (byte)0, mySeqNum) {}

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return ("GetServerTimeZoneTextRqst [" + base.ToString() + "]");
		}
	}
}
