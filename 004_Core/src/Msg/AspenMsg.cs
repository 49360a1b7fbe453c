using System;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
    /// <summary>
    /// An asap message: its bytes, with the common header. Every message starts with its length
    /// (two bytes, not counting themselves) and its type (two bytes); the synch messages and notices
    /// carry a command byte at 4 and a qualifier byte (QData) at 5.
    /// </summary>
    public class AspenMsg : BaseAspenMsg
    {
        internal const int LEN_OFFSET = 0;
        internal const int MSG_TYPE_OFFSET = 2;
        internal const int COMMAND_OFFSET = 4;
        internal const int QDATA_HEADER_OFFSET = 5;

        /// <summary>The message types of the header.</summary>
        internal enum Msg
        {
            ClientSynch = 1,
            ServerSynch = 2,
            ServerNotice = 3,
            SSL = 1415,
            KeepAlive = 65534,
            SocketClose = 65535
        }

        /// <summary>The notice types (command byte of a server notice).</summary>
        internal static class Notice
        {
            internal const int CONTRACT_UPDATE_NOTICE = 1;
            internal const int HISTORICAL_UPDATE_NOTICE = 2;
            internal const int SYMBOL_CHANGE_NOTICE = 3;
            internal const int NEWS_NOTICE = 4;
            internal const int NEWS_NOTIFY_NOTICE = 5;
            internal const int NEWS_DELETE_NOTICE = 6;
            internal const int TIME_SET_NOTICE = 7;
            internal const int FIXED_FORMAT_NOTICE = 8;
            internal const int FEATURE_CHANGE_NOTICE = 9;
            internal const int EXCHANGE_NOTICE = 10;
            internal const int ALERT_NOTICE = 11;
            internal const int CLOSURE_NOTICE = 12;
            internal const int OBJECT_NOTICE = 13;
            internal const int DTN_SEGMENT_LIST_NOTICE = 14;
            internal const int DTN_SEGMENT_DEF_NOTICE = 15;
            internal const int DTN_NEWS_KEYLIST_NOTICE = 16;
            internal const int DTN_SEGMENT_CAT_MAP_NOTICE = 17;
            internal const int DTN_PAGE_NOTICE = 18;
            internal const int DTN_RT_PAGE_NOTICE = 19;
            internal const int DTN_SEGMENT_NOTICE = 20;
            internal const int FUND_UPDATE_NOTICE = 21;
            internal const int JACC_PROFILE_NOTICE = 22;
            internal const int FLEX_CONTRACT_NOTICE = 23;
            internal const int FLEX_DOM_NOTICE = 24;
            internal const int THAI_NEWS_NOTICE = 25;
            internal const int BLACK_BOX_NOTICE = 26;
            internal const int XTICKER_NOTICE = 27;
        }

        private byte[] bytes;

        internal AspenMsg(byte[] msg)
        {
            this.bytes = msg;
        }

        /// <summary>A new message of the given length, its length field set.</summary>
        internal AspenMsg(int len)
        {
            this.bytes = new byte[len];
            if (len >= 2)
                BytePacker.pack2ByteNum(bytes, LEN_OFFSET, len - 2);
        }

        internal override byte[] Bytes
        {
            get { return bytes; }
        }

        internal int MsgLen
        {
            get { return bytes.Length; }
        }

        internal virtual int MsgType
        {
            get { return getMsgType(bytes); }
            set { BytePacker.pack2ByteNum(bytes, MSG_TYPE_OFFSET, value); }
        }

        /// <summary>The first flag bit of the notices' expansion area (byte 8).</summary>
        internal bool ExpFlag0
        {
            get { return bytes.Length > 8 && (bytes[8] & 0x01) != 0; }
            set { bytes[8] = (byte)(value ? bytes[8] | 0x01 : bytes[8] & ~0x01); }
        }

        internal virtual String MsgName
        {
            get { return GetType().Name; }
        }

        /// <summary>Whether the message may go out before the session is validated.</summary>
        internal virtual bool sendIfNotValidated()
        {
            return false;
        }

        /// <summary>The message and its bytes in hex, for the logs.</summary>
        public virtual String ToDebugString()
        {
            return ToString() + " [" + BitConverter.ToString(bytes) + "]";
        }

        public override String ToString()
        {
            return "Len: " + bytes.Length + ", Type: " + (bytes.Length >= 4 ? MsgType : 0);
        }
    }
}
