namespace IIQInvestService
{
    /// <summary>The answer to the client's RegisterXTicker or UnRegisterXTicker (ErrorCode 0: done).</summary>
    public class XTickerResponse : BaseAspenMessage
    {
        public string RequestID;
        public int XTickerID;
        public int Flags;
        public int ErrorCode;
    }
}
