namespace mellaRex
{
    /// <summary>
    /// The quote settings of the gateway. UseActualShare: contract updates carry volumes in actual shares,
    /// read by the chart client only; otherwise the gateway applies them to its watched instruments too.
    /// </summary>
    public static class AspenQuote
    {
        public static bool UseActualShare = false;
    }
}
