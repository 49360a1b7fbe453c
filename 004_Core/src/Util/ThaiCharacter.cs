using System;

namespace SelreVel.ThaiCharacter.Silverlight
{
    /// <summary>
    /// The Thai code page of the server's texts (TIS-620): the string each byte stands for. Bytes below 128 are
    /// ASCII; 0xA1 to 0xFB are the Thai letters, marks and digits (U+0E01 to U+0E5B); the rest stand for nothing.
    /// </summary>
    public static class ThaiCharacter
    {
        public static readonly string[] ThaiCharacterTable = BuildTable();

        private static string[] BuildTable()
        {
            string[] table = new string[256];
            for (int i = 0; i < 256; i++)
            {
                if (i < 128)
                    table[i] = ((char)i).ToString();
                else if (i >= 0xA1 && i <= 0xFB)
                    table[i] = ((char)(0x0E01 + (i - 0xA1))).ToString();
                else
                    table[i] = String.Empty;
            }
            return table;
        }
    }
}
