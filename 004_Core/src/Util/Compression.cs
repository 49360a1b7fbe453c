using System;
using System.IO;
using System.IO.Compression;

namespace SelreVel.Core.Util
{
    /// <summary>
    /// The zlib compression of the data segments of some asap responses (bars, fix-format pages, macros).
    /// </summary>
    public class Compression
    {
        public byte[] uncompressedData(byte[] data)
        {
            if (data == null || data.Length == 0)
                return new byte[0];
            using (MemoryStream input = new MemoryStream(data))
            using (ZLibStream zlib = new ZLibStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zlib.CopyTo(output);
                return output.ToArray();
            }
        }

        public byte[] compressedData(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    zlib.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
