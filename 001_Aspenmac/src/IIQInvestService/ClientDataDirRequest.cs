namespace IIQInvestService
{
    /// <summary>A client data request: list the folder Path of the branch Branch (with its subfolders if Recursive).</summary>
    public class ClientDataDirRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Path;
        public bool Recursive;
    }
}
