namespace IIQInvestService
{
    /// <summary>A message of the session's chart client for the client, already JSON.</summary>
    public class AspenChartJsonMessage : BaseAspenMessage
    {
        public string AspenChartMsg;
    }
}
