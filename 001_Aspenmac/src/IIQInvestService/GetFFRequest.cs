namespace IIQInvestService
{
    /// <summary>The client asks for a fixed-format page: its number, type and search mode (BTSearchType.ScanType).</summary>
    public class GetFFRequest : BaseAspenMessage
    {
        public string RequestID;
        public int Page;
        public int PageType;
        public int BtMode;
    }
}
