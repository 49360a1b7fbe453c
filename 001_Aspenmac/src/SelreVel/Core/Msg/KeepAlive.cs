/*
 * Keep-alive message, either parsed from received bytes or freshly built.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
	internal class KeepAlive : AspenMsg
	{
		internal KeepAlive (byte[] msg) : base (msg)
		{
		}

		internal KeepAlive () : base (2)
		{
			// getMsgType reads this reserved length value back as the type.
			BytePacker.pack2ByteNum (Bytes, 0, 65534);
		}

		public override string ToString ()
		{
			return "KeepAlive [" + base.ToString () + "]";
		}
	}
}
