namespace IIQInvestService
{
    /// <summary>The state of the gateway's connection to the Aspen server told to the client: 0 connected, -1 down, -2 session timed out.</summary>
    public class ConnectionResponse : BaseAspenMessage
    {
        public int ErrorCode;
        public string Description;
    }
}
