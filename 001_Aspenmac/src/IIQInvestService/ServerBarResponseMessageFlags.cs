namespace IIQInvestService
{
    /// <summary>The bits of GetBarsResponse.Flag: the last batch of an answer, and an answer cut at the request limits.</summary>
    public static class ServerBarResponseMessageFlags
    {
        public const int LastMessage = 4;
        public const int AboveMaxSymbolsMessage = 8;
    }
}
