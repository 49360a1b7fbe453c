/*
 * Turns LZW codes back into text, growing its table in step with LZWEncoder so both give each
 * string the same code; a code beyond the next free one returns null.
 */
using System.Collections.Generic;
using System.Text;

namespace mellaRex
{
    /// <summary>The inverse of LZWEncoder: two-byte codes (high byte first) back to the text.</summary>
    public static class LZWDecoder
    {
        public static string DecodeFromCodes(byte[] bytes)
        {
            var table = new List<string>();
            for (int i = 0; i < 256; i++)
                table.Add(((char)i).ToString());
            var text = new StringBuilder();
            string w = null;
            for (int i = 0; i + 1 < bytes.Length; i += 2)
            {
                int code = (bytes[i] << 8) | bytes[i + 1];
                string entry;
                // A code equal to the next free index is the entry not yet added: the previous
                // entry plus its own first character.
                if (code < table.Count)
                    entry = table[code];
                else if (code == table.Count && w != null)
                    entry = w + w[0];
                else
                    return null;
                text.Append(entry);
                if (w != null && table.Count < LZWEncoder.MAX_CODES)
                    table.Add(w + entry[0]);
                w = entry;
            }
            return text.ToString();
        }
    }
}
