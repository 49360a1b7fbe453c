namespace IIQInvestService
{
    /// <summary>The server's heartbeat passed on to the client.</summary>
    public class KeepAliveResponse : BaseAspenMessage
    {
    }
}
