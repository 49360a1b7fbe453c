using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>The answer when the client registers symbols: the symbol looked up and the symbols found (ErrorCode not 0: not found).</summary>
    public class GetSymbolResponse : BaseAspenMessage
    {
        public string RequestID;
        public int ErrorCode;
        public string ErrorMessage;
        public string LookupSymbol;
        public List<string> Symbols = new List<string>();
    }
}
