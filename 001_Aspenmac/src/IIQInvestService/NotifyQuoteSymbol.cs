using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>
    /// A quote update told to the client: the symbol and its changed fields, each "field id" + "value"
    /// (as QuoteNotifyTable and QueuePack gather them).
    /// </summary>
    public class NotifyQuoteSymbol : BaseAspenMessage
    {
        public string Symbol;
        public List<string> FieldValuePair = new List<string>();
    }
}
