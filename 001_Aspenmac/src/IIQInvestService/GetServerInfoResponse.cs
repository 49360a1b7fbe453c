namespace IIQInvestService
{
    /// <summary>The answer to the client's GetServerInfoRequest: the server's name and what the client can do with it.</summary>
    public class GetServerInfoResponse : BaseAspenMessage
    {
        public string ServerName;
        public double MtabVersion;
        public bool IsDeviceOptimized;
    }
}
