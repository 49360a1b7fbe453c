namespace IIQInvestService
{
    /// <summary>The client sends a blackbox service request: its type of service and its data (JSON), maybe compressed.</summary>
    public class BlackboxRequest : BaseAspenMessage
    {
        public string RequestID;
        public int TypeOfService;
        public string Data;
        public bool IsLast;
        public bool IsCompress;
    }
}
