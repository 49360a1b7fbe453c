/*
 * Fixed 17-byte request with code 4 and a zero QData byte; sendIfNotValidated is overridden to
 * return true.
 */
namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetServerTimeRqst : BaseClientSynchRqst {

		internal GetServerTimeRqst(byte[] msg) : base(msg) { }

		internal GetServerTimeRqst(int mySeqNum) : base(17, (byte)4, (byte)0, mySeqNum) { }

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return ("GetServerTimeRqst [" + base.ToString() + "]");
		}
	}
}
