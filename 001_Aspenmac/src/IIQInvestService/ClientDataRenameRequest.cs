namespace IIQInvestService
{
    /// <summary>A client data request: rename SourcePath to DestPath in the branch Branch.</summary>
    public class ClientDataRenameRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string SourcePath;
        public string DestPath;
    }
}
