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

namespace SelreVel.Core.Msg.asapServerResp
{
    /// <summary>
    /// The XTickers the server has predefined: their count (17-18), then each its id (2 bytes), flags (4),
    /// timers (2, 4, 2), type (2) and instrument list (a zero-ended text).
    /// </summary>
    internal class GetPredefXTickerResp : BaseServerSynchResp
    {
        private const int COUNT_OFFSET = 17;
        private const int DATA_OFFSET = 19;

        internal GetPredefXTickerResp(byte[] msg) : base(msg)
        {
        }

        internal List<XTickerFields> getPredefinedSet()
        {
            List<XTickerFields> set = new List<XTickerFields>();
            int count = BytePacker.unpack2ByteNum(Bytes, COUNT_OFFSET);
            int offset = DATA_OFFSET;
            for (int i = 0; i < count && offset + 16 <= Bytes.Length; i++)
            {
                int id = BytePacker.unpack2ByteNum(Bytes, offset);
                XTickerFields.xtickerFlags flags = (XTickerFields.xtickerFlags)BytePacker.unpack4ByteNum(Bytes, offset + 2);
                int cTimer = BytePacker.unpack2ByteNum(Bytes, offset + 6);
                int iTimer = BytePacker.unpack4ByteNum(Bytes, offset + 8);
                int rTimer = BytePacker.unpack2ByteNum(Bytes, offset + 12);
                int type = BytePacker.unpack2ByteNum(Bytes, offset + 14);
                string inlist = BytePacker.unpackString(Bytes, offset + 16);
                set.Add(new XTickerFields(id, flags, cTimer, iTimer, rTimer, type, inlist));
                offset += 16 + inlist.Length + 1;
            }
            return set;
        }
    }
}
