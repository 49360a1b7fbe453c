using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
    /// <summary>
    /// A message of the socket layer (open, close): length, the SSL type (2-3) and its sub type (4-5).
    /// </summary>
    internal class BaseSSL : AspenMsg
    {
        internal const int SUB_TYPE_OFFSET = 4;

        internal BaseSSL(byte[] msg) : base(msg)
        {
        }

        internal BaseSSL(int len) : base(len)
        {
        }

        internal int SSLType
        {
            get { return BytePacker.unpack2ByteNum(Bytes, MSG_TYPE_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, MSG_TYPE_OFFSET, value); }
        }

        internal int SubType
        {
            get { return BytePacker.unpack2ByteNum(Bytes, SUB_TYPE_OFFSET); }
            set { BytePacker.pack2ByteNum(Bytes, SUB_TYPE_OFFSET, value); }
        }

        internal override bool sendIfNotValidated()
        {
            return true;
        }

        public override String ToString()
        {
            return "SSLType: " + SSLType + ", SubType: " + SubType + ", " + base.ToString();
        }
    }
}
