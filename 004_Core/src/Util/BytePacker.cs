using System;
using System.Text;

namespace SelreVel.Core.Util
{
	/// <summary>
	/// Packs and unpacks the numbers and strings of the asap messages.
	/// Numbers are sent in network order (most significant byte first),
	/// strings as single-byte characters ended by a zero byte.
	/// </summary>
	public static class BytePacker
	{
		public static void pack2ByteNum (byte [] msg, int offset, int value)
		{
			msg [offset] = (byte) (value >> 8);
			msg [offset + 1] = (byte) value;
		}

		public static void pack2ByteNum (byte [] msg, int offset, uint value)
		{
			pack2ByteNum (msg, offset, (int) value);
		}

		public static void pack4ByteNum (byte [] msg, int offset, int value)
		{
			msg [offset] = (byte) (value >> 24);
			msg [offset + 1] = (byte) (value >> 16);
			msg [offset + 2] = (byte) (value >> 8);
			msg [offset + 3] = (byte) value;
		}

		public static void pack4ByteNum (byte [] msg, int offset, uint value)
		{
			pack4ByteNum (msg, offset, (int) value);
		}

		public static int unpack2ByteNum (byte [] msg, int offset)
		{
			return (msg [offset] << 8) | msg [offset + 1];
		}

		public static int unpack2ByteSigned (byte [] msg, int offset)
		{
			return (short) unpack2ByteNum (msg, offset);
		}

		public static int unpack4ByteNum (byte [] msg, int offset)
		{
			return (msg [offset] << 24) | (msg [offset + 1] << 16) | (msg [offset + 2] << 8) | msg [offset + 3];
		}

		public static long unpack8ByteNum (byte [] msg, int offset)
		{
			return ((long) unpack4ByteNum (msg, offset) << 32) | (uint) unpack4ByteNum (msg, offset + 4);
		}

		/// <summary>Reads the string that starts at offset and ends at the first zero byte or at the end of msg.</summary>
		public static string unpackString (byte [] msg, int offset)
		{
			if (offset >= msg.Length)
				return String.Empty;
			int end = Array.IndexOf (msg, (byte) 0, offset);
			if (end < 0)
				end = msg.Length;
			return Encoding.Latin1.GetString (msg, offset, end - offset);
		}

		/// <summary>Writes value at offset into a field of maxLen bytes: at most maxLen - 1 characters and a zero byte.</summary>
		public static void writeString (byte [] msg, string value, int offset, int maxLen)
		{
			int len = Math.Min (value.Length, Math.Min (maxLen - 1, msg.Length - offset - 1));
			if (len > 0)
				Encoding.Latin1.GetBytes (value, 0, len, msg, offset);
			msg [offset + Math.Max (len, 0)] = 0;
		}
	}
}
