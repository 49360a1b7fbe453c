namespace IIQInvestService
{
    /// <summary>The client closes its news session SessionID.</summary>
    public class CloseNewsSessionRequest : BaseAspenMessage
    {
        public int SessionID;
    }
}
