namespace IIQInvestService
{
    /// <summary>A message of the session's chart client for the client, sent as JSON by AspenChart.ConvertAspenObjectToJSON.</summary>
    public class AspenChartMessage : BaseAspenMessage
    {
        public object ChartMsg;
    }
}
