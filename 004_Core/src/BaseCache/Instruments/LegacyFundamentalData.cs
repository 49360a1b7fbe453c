using System;
using System.Collections.Generic;
using SelreVel.Core.Util;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// Fundamental data in the server's legacy packing (a GetFund response, a find's fund data, a fund notice):
    /// the instrument number (4 bytes), the symbol, then name and value pairs, each string ending in a zero byte.
    /// </summary>
    public class LegacyFundamentalData : FundamentalData
    {
        private readonly int inum;
        private readonly string symbol;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public LegacyFundamentalData(byte[] data)
        {
            inum = BytePacker.unpack4ByteNum(data, 0);
            int offset = 4;
            symbol = Next(data, ref offset);
            while (offset < data.Length)
            {
                string name = Next(data, ref offset);
                values[name] = Next(data, ref offset);
            }
        }

        private static string Next(byte[] data, ref int offset)
        {
            string value = BytePacker.unpackString(data, offset);
            offset += value.Length + 1;
            return value;
        }

        public override int Inum
        {
            get { return inum; }
        }

        public override string Symbol
        {
            get { return symbol; }
        }

        public override object GetValue(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public override string ToString()
        {
            return "LegacyFundamentalData [" + symbol + ", inum " + inum + ", " + values.Count + " values]";
        }
    }
}
