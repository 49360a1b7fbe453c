namespace IIQInvestService
{
    /// <summary>A client data (server-side file store) request: GetFileInfo of Path in the branch Branch.</summary>
    public class ClientDataGetFileInfoRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Path;
    }
}
