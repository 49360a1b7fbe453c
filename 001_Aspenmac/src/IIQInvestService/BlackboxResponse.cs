namespace IIQInvestService
{
    /// <summary>A blackbox service's answer or notification for the client: its type of service and data (JSON), the last part of the answer or not.</summary>
    public class BlackboxResponse : BaseAspenMessage
    {
        public string RequestID;
        public int TypeOfService;
        public string Data;
        public bool IsLast;
        public bool IsCompress;
    }
}
