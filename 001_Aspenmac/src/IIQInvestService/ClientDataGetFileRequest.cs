namespace IIQInvestService
{
    /// <summary>A client data (server-side file store) request: GetFile of Filename in the branch Branch.</summary>
    public class ClientDataGetFileRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Filename;
    }
}
