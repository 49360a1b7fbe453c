/*
 * Builds a fixed 8-byte close message tagged type 1415, subtype 6.
 */
namespace SelreVel.Core.Msg {

	class ClientCloseSSL : BaseSSL {

		internal ClientCloseSSL () : base (8) {
			SSLType = 1415;
			SubType = 6;
		}

		public override string ToString() {
			return "ClientCloseSSL [" + base.ToString() + "]";
		}
	}
}
