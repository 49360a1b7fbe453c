using System.Collections.Generic;

namespace SelreVel.Core.API.XTicker
{
    /// <summary>Called with the updates of an XTicker.</summary>
    public delegate void XTickerUpdateEventHandler(object sender, XTickerEventArgs e);

    /// <summary>Called with the XTickers the server has predefined.</summary>
    public delegate void PredefXTickerEventHandler(object sender, IList<XTickerFields> predefs);
}
