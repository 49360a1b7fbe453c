namespace IIQInvestService
{
    /// <summary>A client data request: list the files matching Path, a folder with a wildcard (* or ?) name.</summary>
    public class ClientDataDirExRequest : BaseAspenMessage
    {
        public string ID;
        public int Branch;
        public string Path;
        public bool Recursive;
    }
}
