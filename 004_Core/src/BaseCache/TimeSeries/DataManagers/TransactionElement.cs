namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>The prices a tick (transaction) carries, numbered as the series that take them (TSCDescriptor ids).</summary>
    internal static class TransactionElement
    {
        internal enum EnumType
        {
            OPEN = 1, HIGH = 2, LOW = 3, LAST = 4, VOLUME = 5, BID = 10, ASK = 11
        }
    }
}
