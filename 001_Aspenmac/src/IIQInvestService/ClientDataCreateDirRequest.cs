namespace IIQInvestService
{
    /// <summary>A client data (server-side file store) request: CreateDir of Path in the branch Branch.</summary>
    public class ClientDataCreateDirRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Path;
    }
}
