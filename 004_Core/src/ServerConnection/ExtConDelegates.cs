using SelreVel.Core.Msg;

namespace SelreVel.Core.ServerConnection
{
    /// <summary>Sends the bytes of a message over a connection of an external agent.</summary>
    public delegate void ExtTCPSenderDelegate(byte[] msg);

    /// <summary>Hands bytes read by the core to an external agent.</summary>
    public delegate void ExtTCPReaderDelegate(byte[] msg);

    /// <summary>Sends a message through an external agent.</summary>
    public delegate void ExtAspenSenderDelegate(AspenMsg msg);

    /// <summary>Hands a message read by the core to an external agent.</summary>
    public delegate void ExtAspenReaderDelegate(AspenMsg msg);

    /// <summary>Asks an external agent whether its connection is up.</summary>
    public delegate bool ExtConStatusDelegate();
}
