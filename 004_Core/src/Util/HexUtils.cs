using System;

namespace SelreVel.Core.Util
{
	/// <summary>Conversion of hexadecimal text to bytes.</summary>
	public static class HexUtils
	{
		/// <summary>the bytes that the pairs of hex digits of hex stand for</summary>
		public static byte [] convert (string hex)
		{
			return Convert.FromHexString (hex);
		}

		/// <summary>like convert, but null when hex is not an even number of hex digits</summary>
		public static byte [] HexToByteArray (string hex)
		{
			try {
				return Convert.FromHexString (hex);
			} catch (FormatException) {
				return null;
			}
		}
	}
}
