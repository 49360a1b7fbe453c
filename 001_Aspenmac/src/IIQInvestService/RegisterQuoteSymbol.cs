using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>
    /// The client watches the quote fields of its symbols; FieldPositionIDPair holds the field letters
    /// asked for, each followed by the position the client gives it (none: the default fields).
    /// </summary>
    public class RegisterQuoteSymbol : BaseAspenMessage
    {
        public List<string> symbol;
        public string FieldPositionIDPair;
    }
}
