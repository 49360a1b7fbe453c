using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
    /// <summary>
    /// A client request of the synchronous kind: the server answers it with responses that carry its
    /// sequence number. Header (17 bytes): length, type, command (4), qualifier (5), reserved (6-7),
    /// flags (8), sequence number (9-12), reserved (13-16).
    /// </summary>
    internal class BaseClientSynchRqst : AspenMsg
    {
        internal const int HEADER_LEN = 17;
        internal const int RQST_TYPE_OFFSET = 4;
        internal const int QDATA_OFFSET = 5;
        internal const int FLAGS_OFFSET = 8;
        internal const int SEQ_NUM_OFFSET = 9;

        internal BaseClientSynchRqst(byte[] msg) : base(msg)
        {
        }

        internal BaseClientSynchRqst(int len, byte rqstType) : this(len, rqstType, 0, 0)
        {
        }

        internal BaseClientSynchRqst(int len, byte rqstType, byte qData, int seqNum) : base(Math.Max(len, HEADER_LEN))
        {
            MsgType = (int)Msg.ClientSynch;
            RqstType = rqstType;
            QData = qData;
            SeqNum = seqNum;
        }

        internal int RqstType
        {
            get { return Bytes[RQST_TYPE_OFFSET]; }
            set { Bytes[RQST_TYPE_OFFSET] = (byte)value; }
        }

        internal int QData
        {
            get { return Bytes[QDATA_OFFSET]; }
            set { Bytes[QDATA_OFFSET] = (byte)value; }
        }

        internal int SeqNum
        {
            get { return BytePacker.unpack4ByteNum(Bytes, SEQ_NUM_OFFSET); }
            set { BytePacker.pack4ByteNum(Bytes, SEQ_NUM_OFFSET, value); }
        }

        /// <summary>True when the request may be answered by several responses.</summary>
        internal virtual bool ResponseExpected
        {
            get { return true; }
        }

        public override String ToString()
        {
            return "RqstType: " + RqstType + ", QData: " + QData + ", SeqNum: " + SeqNum + ", " + base.ToString();
        }
    }
}

namespace SelreVel.Core.Msg.asapServerResp
{
    using SelreVel.Core.Msg.asapClientRqst;

    /// <summary>
    /// A response of the server to a synchronous request. Header (17 bytes): length, type, response
    /// type (4), qualifier (5), system return code (6-7), flags (8), sequence number of the request
    /// (9-12), response flags (13-14: first, last, end of search...), service return code (15-16).
    /// </summary>
    internal class BaseServerSynchResp : AspenMsg
    {
        internal const int HEADER_LEN = 17;
        internal const int RESP_TYPE_OFFSET = 4;
        internal const int QDATA_OFFSET = 5;
        internal const int SYSTEM_RET_CODE_OFFSET = 6;
        internal const int FLAGS_OFFSET = 8;
        internal const int SEQ_NUM_OFFSET = 9;
        internal const int RESP_FLAG_OFFSET = 13;
        internal const int SERVICE_RET_CODE_OFFSET = 15;

        private BaseClientSynchRqst rqst;

        internal BaseServerSynchResp(byte[] msg) : base(msg)
        {
        }

        internal BaseServerSynchResp(int len) : base(Math.Max(len, HEADER_LEN))
        {
            MsgType = (int)Msg.ServerSynch;
        }

        internal BaseServerSynchResp(int len, int seqNum) : this(len)
        {
            Seqnum = seqNum;
        }

        /// <summary>A response whose signal bits (byte 8) say whether more responses follow.</summary>
        internal BaseServerSynchResp(int len, int seqNum, int signalBits) : this(len, seqNum)
        {
            Bytes[FLAGS_OFFSET] = (byte)signalBits;
        }

        /// <summary>The request this answers (set when the response is matched to it).</summary>
        internal BaseClientSynchRqst Rqst
        {
            get { return rqst; }
            set { rqst = value; }
        }

        internal int RespType
        {
            get { return Bytes[RESP_TYPE_OFFSET]; }
            set { Bytes[RESP_TYPE_OFFSET] = (byte)value; }
        }

        internal int QData
        {
            get { return Bytes[QDATA_OFFSET]; }
            set { Bytes[QDATA_OFFSET] = (byte)value; }
        }

        internal int Seqnum
        {
            get { return BytePacker.unpack4ByteNum(Bytes, SEQ_NUM_OFFSET); }
            set { BytePacker.pack4ByteNum(Bytes, SEQ_NUM_OFFSET, value); }
        }

        internal int SystemRetCode
        {
            get { return BytePacker.unpack2ByteNum(Bytes, SYSTEM_RET_CODE_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, SYSTEM_RET_CODE_OFFSET, value); }
        }

        internal int ServiceRetCode
        {
            get { return BytePacker.unpack2ByteNum(Bytes, SERVICE_RET_CODE_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, SERVICE_RET_CODE_OFFSET, value); }
        }

        internal int Flag
        {
            get { return BytePacker.unpack2ByteNum(Bytes, RESP_FLAG_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, RESP_FLAG_OFFSET, value); }
        }

        /// <summary>The low bit of the signal bits (byte 8).</summary>
        internal bool SignalBit
        {
            get { return (Bytes[FLAGS_OFFSET] & 0x01) != 0; }
            set { Bytes[FLAGS_OFFSET] = (byte)(value ? Bytes[FLAGS_OFFSET] | 0x01 : Bytes[FLAGS_OFFSET] & ~0x01); }
        }

        /// <summary>True when neither the system nor the service returned an error.</summary>
        internal bool wasSuccessful()
        {
            return SystemRetCode == 0 && ServiceRetCode == 0;
        }

        internal bool IsLastResponse
        {
            get { return (Flag & mellaRex.DefaultConfig.FLAG_LAST_RESPONSE) != 0; }
        }

        internal override bool sendIfNotValidated()
        {
            return true;
        }

        public override String ToString()
        {
            return "RespType: " + RespType + ", SeqNum: " + Seqnum + ", Flag: " + Flag + ", Sys: " + SystemRetCode
                + ", Svc: " + ServiceRetCode + ", " + base.ToString();
        }
    }
}

namespace SelreVel.Core.Msg.asapClientRqst
{
    /// <summary>The qualifier bits of the client-data and contract requests.</summary>
    internal static class ClientDataRequest
    {
        internal const int FIRST_REQ_SEQ = 0x01;
        internal const int LAST_REQ_SEQ = 0x02;
        internal const byte QDATA_GET_ORIGINAL = 0x04;
        internal const byte QDATA_GET_FLEX = 0x08;
    }

    /// <summary>What a client-data request does with the file on the server.</summary>
    internal enum ClientDataMsgType
    {
        READ_FILE = 1, WRITE_FILE = 2, SYNCED_WRITE_FILE = 3, DELETE_FILE = 4, LIST_DIR = 5, FILE_INFO = 6,
        RENAME = 7, CREATE_DIR = 8
    }

    /// <summary>
    /// A request on the client's files kept by the server: the branch (folder) in 17-18, the operation in the
    /// command byte, the segment's place (first, last) in QData and its counter in the expansion long (13-16).
    /// </summary>
    internal class BaseClientDataRqst : BaseClientSynchRqst
    {
        internal const int FIRST_REQ_SEQ = ClientDataRequest.FIRST_REQ_SEQ;
        internal const int LAST_REQ_SEQ = ClientDataRequest.LAST_REQ_SEQ;
        internal const int BRANCH_OFFSET = 17;
        internal const int EXPANSION_LONG_OFFSET = 13;
        internal const byte CLIENT_DATA_RQST = 40;

        internal BaseClientDataRqst(byte[] msg) : base(msg)
        {
        }

        internal BaseClientDataRqst(int branch, int len, ClientDataMsgType type) : base(Math.Max(len, BRANCH_OFFSET + 2), CLIENT_DATA_RQST, 0, 0)
        {
            Bytes[FLAGS_OFFSET] = (byte)type;
            Branch = branch;
        }

        internal ClientDataMsgType DataMsgType
        {
            get { return (ClientDataMsgType)Bytes[FLAGS_OFFSET]; }
        }

        internal int Branch
        {
            get { return BytePacker.unpack2ByteNum(Bytes, BRANCH_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, BRANCH_OFFSET, value); }
        }

        internal int ExpansionLong
        {
            get { return BytePacker.unpack4ByteNum(Bytes, EXPANSION_LONG_OFFSET); }
            set { BytePacker.pack4ByteNum(Bytes, EXPANSION_LONG_OFFSET, value); }
        }
    }

    /// <summary>
    /// A client-data request on a path (read, information, delete, list, create folder, rename): the path after the
    /// branch (19-), and for a rename the new path after it.
    /// </summary>
    internal class ClientDataPathRqst : BaseClientDataRqst
    {
        internal const int PATH_DATA_OFFSET = 19;

        internal ClientDataPathRqst(byte[] msg) : base(msg)
        {
        }

        internal ClientDataPathRqst(int branch, ClientDataMsgType type, string path, string newPath)
            : base(branch, PATH_DATA_OFFSET + path.Length + 1 + (newPath == null ? 0 : newPath.Length + 1), type)
        {
            QData = FIRST_REQ_SEQ | LAST_REQ_SEQ;
            BytePacker.writeString(Bytes, path, PATH_DATA_OFFSET, path.Length + 1);
            if (newPath != null)
                BytePacker.writeString(Bytes, newPath, PATH_DATA_OFFSET + path.Length + 1, newPath.Length + 1);
        }

        internal string Path
        {
            get { return BytePacker.unpackString(Bytes, PATH_DATA_OFFSET); }
        }

        internal string NewPath
        {
            get
            {
                int offset = PATH_DATA_OFFSET + Path.Length + 1;
                return offset < Bytes.Length ? BytePacker.unpackString(Bytes, offset) : null;
            }
        }
    }

    /// <summary>A request for a fix-format page: its flags (page types) in byte 8.</summary>
    internal class BaseFFRqst : BaseClientSynchRqst
    {
        internal BaseFFRqst(byte[] msg) : base(msg)
        {
        }

        internal BaseFFRqst(int len, byte rqstType) : base(len, rqstType, 0, 0)
        {
        }
    }
}
