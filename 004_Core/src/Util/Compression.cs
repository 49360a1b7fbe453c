/*
 * Converts whole byte arrays into and out of zlib format with ZLibStream, using fresh streams on
 * each call.
 */
using System.IO;
using System.IO.Compression;

namespace SelreVel.Core.Util
{
	/// <summary>The zlib compression of the data of bar and fixed-format page responses.</summary>
	public class Compression
	{
		public byte [] uncompressedData (byte [] cData)
		{
			using (var input = new ZLibStream (new MemoryStream (cData), CompressionMode.Decompress))
			using (var output = new MemoryStream ()) {
				input.CopyTo (output);
				return output.ToArray ();
			}
		}

		public byte [] compressedData (byte [] data)
		{
			using (var output = new MemoryStream ()) {
				// The zlib stream must be disposed before ToArray, so that its final block and
				// checksum reach the output.
				using (var zlib = new ZLibStream (output, CompressionLevel.Optimal))
					zlib.Write (data, 0, data.Length);
				return output.ToArray ();
			}
		}
	}
}
