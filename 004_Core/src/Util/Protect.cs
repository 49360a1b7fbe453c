using System;
using System.Text;

namespace SelreVel.Core.Util
{
    /// <summary>
    /// Mangles a password before it goes on the wire: each of its (at most 12) characters is mixed with a key
    /// byte and its place; the result is written as hex. The server unmangles it the same way.
    /// </summary>
    internal class Protect
    {
        internal const int PW_LEN = 12;
        private static readonly byte[] KEY = { 0x5A, 0x13, 0xC7, 0x2E, 0x91, 0x6B, 0xF4, 0x08, 0x3D, 0xA6, 0x77, 0xE2 };

        internal string mangle_pw(string password)
        {
            byte[] pw = new byte[PW_LEN];
            byte[] src = Encoding.ASCII.GetBytes(password ?? "");
            Array.Copy(src, pw, Math.Min(src.Length, PW_LEN));
            StringBuilder sb = new StringBuilder(PW_LEN * 2);
            for (int i = 0; i < PW_LEN; i++)
                sb.Append(((byte)(pw[i] ^ KEY[i] ^ (i * 31))).ToString("X2"));
            return sb.ToString();
        }

        internal string unmangle_pw(byte[] mangled)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < PW_LEN && i < mangled.Length; i++)
            {
                byte b = (byte)(mangled[i] ^ KEY[i] ^ (i * 31));
                if (b == 0)
                    break;
                sb.Append((char)b);
            }
            return sb.ToString();
        }
    }

    /// <summary>Hex text to bytes and back.</summary>
    internal static class HexUtils
    {
        internal static byte[] convert(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        internal static string convert(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
