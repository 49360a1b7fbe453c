using System;
using System.Collections.Generic;

namespace ELNODOR.QuoteAdapter
{
    /// <summary>the quote fields of a symbol that changed: field ID -> value as text</summary>
    public class AspenQuoteDataResponse : IDisposable
    {
        public string Symbol { get; set; }
        public Dictionary<int, String> UpdatedFieldValuePairs { get; set; }

        /// <summary>
        /// Only the field dictionary is dropped. Symbol keeps its value.
        /// </summary>
        public void Dispose()
        {
            UpdatedFieldValuePairs = null;
        }
    }

    /// <summary>the state of a watched symbol (MsgType QUOTE) or ranking (RANKING, with the symbols it sorted)</summary>
    public class AspenSymbolResponse
    {
        public string MsgType { get; set; }
        public string Symbol { get; set; }
        public string State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Set only for a RANKING that was sorted. Otherwise it stays null.
        /// </summary>
        public List<string> QMacroSymbolList { get; set; }
    }
}
