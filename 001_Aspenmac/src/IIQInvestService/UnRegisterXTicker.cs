/*
 * Plain data decoded from a client's JSON line; Serve in ProgramGateway hands it to the
 * ServerHandler's UnRegisterXTicker.
 */
namespace IIQInvestService
{
    /// <summary>The client closes its XTicker XTickerID.</summary>
    public class UnRegisterXTicker : BaseAspenMessage
    {
        public string RequestID;
        public int XTickerID;
        public int CoalesceTimer;
        public int InstConflactionTimer;
        public int RefreshTimer;
        public int Type;
        public string InstList;
    }
}
