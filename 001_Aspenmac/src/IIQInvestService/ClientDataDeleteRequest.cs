namespace IIQInvestService
{
    /// <summary>A client data (server-side file store) request: Delete of Path in the branch Branch.</summary>
    public class ClientDataDeleteRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Path;
    }
}
