using SelreVel.Core.Msg;

namespace SelreVel.Core.ServerConnection
{
	/// <summary>sends the bytes of a message on the external connection</summary>
	public delegate void ExtTCPSenderDelegate (byte [] msg);

	/// <summary>hands bytes read on the external connection on</summary>
	public delegate void ExtTCPReaderDelegate (byte [] msg);

	/// <summary>sends a message on the external connection</summary>
	public delegate void ExtAspenSenderDelegate (AspenMsg aspenMsg);

	/// <summary>hands a message read on the external connection on</summary>
	public delegate void ExtAspenReaderDelegate (AspenMsg aspenMsg);

	/// <summary>true while the external connection is up</summary>
	public delegate bool ExtConStatusDelegate ();
}
