/*
 * Fixed 17-byte request with code 57, a zero QData byte and the caller's sequence number;
 * sendIfNotValidated is overridden to return true.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetDTNNewsCategoriesRqst : BaseClientSynchRqst {
		internal GetDTNNewsCategoriesRqst(byte[] msg) : base(msg) { }

		internal GetDTNNewsCategoriesRqst(int mySeqNum) : base(17, (byte)57, (byte)0, mySeqNum) { }

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return ("GetDTNNewsCategoriesRqst [" + base.ToString() + "]");
		}
	}
}
