/*
 * Derives a message's total size and type from its leading two-byte length field, where two
 * reserved values mark bare two-byte messages with no type field.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg
{
	public abstract class BaseAspenMsg
	{
		internal const int SSL_RESERVED_OFFSET = 2;
		
		internal static int getMsgLen (byte[] msg, int offset)
		{
			int msgLen = BytePacker.unpack2ByteNum (msg, offset);
			if (msgLen == 65534 || msgLen == 65535) {
				msgLen = 2;
			} else {
				// The length field excludes itself, so a value of 10 gives 12 bytes.
				msgLen += 2;
			}

			return msgLen;
		}

		internal static int getMsgType (byte[] msg)
		{
			if (msg == null) {
				return 65533;
			} else {
				int msgLen = BytePacker.unpack2ByteNum (msg, 0);
				if (msgLen == 65534) {
					return 65534;
				} else if (msgLen == 65535) {
					return 65535;
				} else {
					return BytePacker.unpack2ByteNum (msg, 2);
				}
			}
		}
		
		internal abstract byte[] Bytes { get; }
	}
}
