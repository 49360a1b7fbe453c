namespace IIQInvestService
{
    /// <summary>
    /// The client opens an XTicker: the server streams the trades of the instruments in InstList
    /// (its flags, type and timers as the asap GetXTicker request carries them).
    /// </summary>
    public class RegisterXTicker : BaseAspenMessage
    {
        public string RequestID;
        public int XTickerID;
        public int Flags;
        public int CoalesceTimer;
        public int InstConflactionTimer;
        public int RefreshTimer;
        public int Type;
        public string InstList;
    }
}
