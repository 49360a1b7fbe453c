/*
 * Builds a fixed 8-byte close message tagged type 1411, subtype 6.
 */
namespace SelreVel.Core.Msg {

	class ServerCloseSSL : BaseSSL {

		internal ServerCloseSSL () : base (8) {
			SSLType = 1411;
			SubType = 6;
		}

		public override string ToString() {
			return "ServerCloseSSL [" + base.ToString() + "]";
		}
	}
}
