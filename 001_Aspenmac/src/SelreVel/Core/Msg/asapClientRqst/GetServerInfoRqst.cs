/*
 * Fixed 17-byte request with code 3 and a zero QData byte; sendIfNotValidated is overridden to
 * return true.
 */
namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetServerInfoRqst : BaseClientSynchRqst {

		internal GetServerInfoRqst(byte[] msg) : base(msg) { }

		internal GetServerInfoRqst(int mySeqNum) : base(17, (byte)3, (byte)0, mySeqNum) { }

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return ("GetServerInfoRqst [" + base.ToString() + "]");
		}
	}
}
