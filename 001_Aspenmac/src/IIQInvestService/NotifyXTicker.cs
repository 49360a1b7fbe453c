namespace IIQInvestService
{
    /// <summary>A trade of an XTicker told to the client: the symbol, price, size, time and side (B: at the ask, S: at the bid).</summary>
    public class NotifyXTicker : BaseAspenMessage
    {
        public int XTickerID;
        public string Symbol;
        public string Trade;
        public string Volume;
        public string Prev;
        public string TradeTime;
        public string Units;
        public string TradeSide;
    }
}
