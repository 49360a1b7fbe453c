/*
 * Fixed 17-byte request with code 0 and a zero QData byte, plus the caller's sequence number;
 * sendIfNotValidated returns true.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetServerVersionRqst : BaseClientSynchRqst {
		internal GetServerVersionRqst(byte[] msg) : base(msg) {}

		internal GetServerVersionRqst(int mySeqNum) : base(17, (byte)0, (byte)0, mySeqNum) {}

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return ("GetServerVersionRqst [" + base.ToString() + "]");
		}
	}
}
