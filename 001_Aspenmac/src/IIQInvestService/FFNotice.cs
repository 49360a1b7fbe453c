namespace IIQInvestService
{
    /// <summary>A fixed-format page changed on the server.</summary>
    public class FFNotice : BaseAspenMessage
    {
        public int PageID;
        public string PageType;
    }
}
