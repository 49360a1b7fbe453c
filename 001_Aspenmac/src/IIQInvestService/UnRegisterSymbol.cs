using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>The client stops watching the fields in FieldPositionIDPair (none: all) of its symbols.</summary>
    public class UnRegisterSymbol : BaseAspenMessage
    {
        public List<string> Symbol;
        public string FieldPositionIDPair;
    }
}
