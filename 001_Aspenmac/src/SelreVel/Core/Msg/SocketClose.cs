/*
 * Socket-close message built only from received bytes; it adds nothing beyond its label.
 */
namespace SelreVel.Core.Msg
{
	internal class SocketClose : AspenMsg
	{
		internal SocketClose (byte[] msg) : base (msg)
		{
		}

		public override string ToString ()
		{
			return "SocketClose [" + base.ToString () + "]";
		}
	}
}
