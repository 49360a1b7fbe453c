namespace mellaRex
{
    /// <summary>The kinds of fixed-format page, as told by the page's flags (ServerHandler.CheckFixedFormatPageType).</summary>
    public enum FixFormatTypeModel
    {
        Non_specify = 0,
        Text_Page = 1,
        Thai_FIxFormat = 2,
        Quote_Page = 3,
        RealTimeQuotePage = 4
    }
}
