using System;
using System.Text;

namespace SelreVel.Core.Util
{
    /// <summary>
    /// Packs numbers and strings into the asap messages and unpacks them: numbers in network order
    /// (most significant byte first), strings as ASCII ended by a zero byte.
    /// </summary>
    public static class BytePacker
    {
        public static int unpack2ByteNum(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        public static int unpack2ByteSigned(byte[] data, int offset)
        {
            return (short)unpack2ByteNum(data, offset);
        }

        public static int unpack4ByteNum(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        public static long unpack8ByteNum(byte[] data, int offset)
        {
            return ((long)(uint)unpack4ByteNum(data, offset) << 32) | (uint)unpack4ByteNum(data, offset + 4);
        }

        public static void pack2ByteNum(byte[] data, int offset, long value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        public static void pack4ByteNum(byte[] data, int offset, long value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        public static void pack8ByteNum(byte[] data, int offset, long value)
        {
            pack4ByteNum(data, offset, value >> 32);
            pack4ByteNum(data, offset + 4, value);
        }

        /// <summary>The string from offset up to its zero byte (or the end of the data).</summary>
        public static string unpackString(byte[] data, int offset)
        {
            if (data == null || offset >= data.Length)
                return String.Empty;
            int end = Array.IndexOf(data, (byte)0, offset);
            if (end < 0)
                end = data.Length;
            return Encoding.ASCII.GetString(data, offset, end - offset);
        }

        /// <summary>Writes the string at offset, in at most maxLen bytes of which the last is its zero byte.</summary>
        public static void writeString(byte[] data, string value, int offset, int maxLen)
        {
            if (value == null)
                value = String.Empty;
            int len = Math.Min(value.Length, Math.Max(0, Math.Min(maxLen, data.Length - offset) - 1));
            Encoding.ASCII.GetBytes(value, 0, len, data, offset);
            if (offset + len < data.Length)
                data[offset + len] = 0;
        }
    }
}
