using System;
using System.Collections.Generic;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice.XTickerNotice
{
    /// <summary>One field of one instrument in an XTicker notice: its field id and its value.</summary>
    internal abstract class TickerData
    {
        internal int fid;

        protected TickerData(int fid)
        {
            this.fid = fid;
        }
    }

    internal class IntTickerData : TickerData
    {
        internal int intVal;

        internal IntTickerData(int fid, int intVal) : base(fid)
        {
            this.intVal = intVal;
        }
    }

    internal class DoubleTickerData : TickerData
    {
        internal double doubleVal;

        internal DoubleTickerData(int fid, double doubleVal) : base(fid)
        {
            this.doubleVal = doubleVal;
        }
    }

    internal class StringTickerData : TickerData
    {
        internal string stringVal;

        internal StringTickerData(int fid, string stringVal) : base(fid)
        {
            this.stringVal = stringVal;
        }
    }

    /// <summary>The fields of one instrument of one XTicker in a notice.</summary>
    internal class TickerPacket
    {
        internal int xtickerID;
        internal int inum;
        internal List<TickerData> tickerDataCollection = new List<TickerData>();
    }

    /// <summary>
    /// The updates of XTickers: after the notice header, packets of the XTicker id (2 bytes), the instrument
    /// number (4) and the field count (1), each field its id (1), its kind (1: int, 2: double, 3: text) and value
    /// (4 bytes, 8 bytes, or a length byte and the text).
    /// </summary>
    internal class XTickerNotice : BaseServerNotice
    {
        internal const int DATA_OFFSET = 17;
        internal const byte INT_FIELD = 1, DOUBLE_FIELD = 2, STRING_FIELD = 3;

        internal XTickerNotice(byte[] msg) : base(msg)
        {
        }

        /// <summary>A notice of the packets (what the server writes).</summary>
        internal XTickerNotice(IList<TickerPacket> packets) : base(Length(packets))
        {
            NoticeType = Notice.XTICKER_NOTICE;
            int offset = DATA_OFFSET;
            foreach (TickerPacket p in packets)
            {
                BytePacker.pack2ByteNum(Bytes, offset, p.xtickerID);
                BytePacker.pack4ByteNum(Bytes, offset + 2, p.inum);
                Bytes[offset + 6] = (byte)p.tickerDataCollection.Count;
                offset += 7;
                foreach (TickerData td in p.tickerDataCollection)
                {
                    Bytes[offset++] = (byte)td.fid;
                    if (td is IntTickerData)
                    {
                        Bytes[offset++] = INT_FIELD;
                        BytePacker.pack4ByteNum(Bytes, offset, ((IntTickerData)td).intVal);
                        offset += 4;
                    }
                    else if (td is DoubleTickerData)
                    {
                        Bytes[offset++] = DOUBLE_FIELD;
                        BytePacker.pack8ByteNum(Bytes, offset, BitConverter.DoubleToInt64Bits(((DoubleTickerData)td).doubleVal));
                        offset += 8;
                    }
                    else
                    {
                        byte[] text = Encoding.ASCII.GetBytes(((StringTickerData)td).stringVal ?? "");
                        Bytes[offset++] = STRING_FIELD;
                        Bytes[offset++] = (byte)text.Length;
                        Array.Copy(text, 0, Bytes, offset, text.Length);
                        offset += text.Length;
                    }
                }
            }
        }

        private static int Length(IList<TickerPacket> packets)
        {
            int len = DATA_OFFSET;
            foreach (TickerPacket p in packets)
            {
                len += 7;
                foreach (TickerData td in p.tickerDataCollection)
                    len += 2 + (td is IntTickerData ? 4 : td is DoubleTickerData ? 8 : 1 + Encoding.ASCII.GetByteCount(((StringTickerData)td).stringVal ?? ""));
            }
            return len;
        }

        internal List<TickerPacket> getData()
        {
            List<TickerPacket> packets = new List<TickerPacket>();
            int offset = DATA_OFFSET;
            while (offset + 7 <= Bytes.Length)
            {
                TickerPacket p = new TickerPacket();
                p.xtickerID = BytePacker.unpack2ByteNum(Bytes, offset);
                p.inum = BytePacker.unpack4ByteNum(Bytes, offset + 2);
                int count = Bytes[offset + 6];
                offset += 7;
                for (int i = 0; i < count && offset + 2 <= Bytes.Length; i++)
                {
                    int fid = Bytes[offset++];
                    byte kind = Bytes[offset++];
                    if (kind == INT_FIELD)
                    {
                        p.tickerDataCollection.Add(new IntTickerData(fid, BytePacker.unpack4ByteNum(Bytes, offset)));
                        offset += 4;
                    }
                    else if (kind == DOUBLE_FIELD)
                    {
                        p.tickerDataCollection.Add(new DoubleTickerData(fid, BitConverter.Int64BitsToDouble(BytePacker.unpack8ByteNum(Bytes, offset))));
                        offset += 8;
                    }
                    else
                    {
                        int len = Bytes[offset++];
                        p.tickerDataCollection.Add(new StringTickerData(fid, Encoding.ASCII.GetString(Bytes, offset, len)));
                        offset += len;
                    }
                }
                packets.Add(p);
            }
            return packets;
        }
    }
}
