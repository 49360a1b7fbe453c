using System;
using System.Collections.Generic;

namespace ELNODOR.ChartAdapter.Message
{
    /// <summary>
    /// Commands a BravilioQuoteRequest carries in CmdType. The END_ commands stop snapshot or
    /// watched symbols.
    /// </summary>
    public enum QuoteCmd
    {
        WATCH_SYMBOLS,
        ADD_WATCHING_SYMBOLS,
        END_SNAPSHOT_SYMBOLS,
        END_WATCHING_SYMBOLS
    }

    /// <summary>a request of the client about the quotes of its session: the Fields of Symbols watched (or taken once, IsSnapshot), or no longer</summary>
    public class BravilioQuoteRequest
    {
        public string ClientSessionID { get; set; }
        public QuoteCmd CmdType { get; set; }
        public IList<string> Symbols { get; set; }
        public IList<int> Fields { get; set; }
        public bool IsSnapshot { get; set; }
        public bool IsFlexRealTime { get; set; }
    }
}
