using System.Collections.Generic;

namespace mellaRex
{
    /// <summary>
    /// LZW compression of blackbox data: text of single-byte characters (code page 1252) to codes,
    /// each code written as two bytes, high byte first; the table grows to 65536 codes.
    /// </summary>
    public static class LZWEncoder
    {
        public const int MAX_CODES = 65536;

        public static byte[] EncodeToByteList(string text)
        {
            var table = new Dictionary<string, int>();
            for (int i = 0; i < 256; i++)
                table.Add(((char)i).ToString(), i);
            var bytes = new List<byte>();
            string w = "";
            foreach (char c in text)
            {
                string wc = w + c;
                if (table.ContainsKey(wc))
                {
                    w = wc;
                    continue;
                }
                AddCode(bytes, table[w]);
                if (table.Count < MAX_CODES)
                    table.Add(wc, table.Count);
                w = c.ToString();
            }
            if (w.Length > 0)
                AddCode(bytes, table[w]);
            return bytes.ToArray();
        }

        private static void AddCode(List<byte> bytes, int code)
        {
            bytes.Add((byte)(code >> 8));
            bytes.Add((byte)code);
        }
    }
}
