using System;
using System.Collections.Generic;
using SelreVel.Core.API.XTicker;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
    /// <summary>The XTicker request of a handler of the core: its answers go back to the handler.</summary>
    internal partial class GetXTickerRqst
    {
        internal GetXTickerRqst(int xtickerID, int flags, int cTimer, int iTimer, int rTimer, int type, String inlist, XTickerHandler handler)
            : this(xtickerID, flags, cTimer, iTimer, rTimer, type, inlist ?? "", "xticker" + handler.ID)
        {
            Handler = handler;
        }

        internal XTickerHandler Handler { get; private set; }
    }

    /// <summary>Asks the server for the XTickers it has predefined.</summary>
    internal class GetPredefXTicker : BaseClientSynchRqst
    {
        internal const byte GET_PREDEF_XTICKER = 104;

        internal GetPredefXTicker(byte[] msg) : base(msg)
        {
        }

        internal GetPredefXTicker(XTickerHandler handler) : base(HEADER_LEN, GET_PREDEF_XTICKER, 0, 0)
        {
            Handler = handler;
        }

        internal XTickerHandler Handler { get; private set; }
    }
}
