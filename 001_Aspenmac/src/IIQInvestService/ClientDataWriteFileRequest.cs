namespace IIQInvestService
{
    /// <summary>A client data request: upload Data (text) as the file Filename of the branch Branch.</summary>
    public class ClientDataWriteFileRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Filename;
        public string Data;
    }
}
