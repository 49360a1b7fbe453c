using System;
using SelreVel.Core.Msg;
using SelreVel.Logging;

namespace SelreVel.Core.ServerConnection
{
	/// <summary>
	/// Gathers the bytes read from the connection and cuts them into whole messages:
	/// the length field (offset 0) tells where each message ends; a message that has
	/// not fully arrived waits for the next bytes.
	/// </summary>
	class MsgSplitter
	{
		private static readonly ILog log = LogManager.GetLogger (typeof (MsgSplitter));
		private readonly bool logMsgs;
		private byte [] buffer = new byte [MsgReader.MAX_BUFFER_SIZE];
		private int count;

		/// <param name="logMsgs">true: every message cut is written to the debug log</param>
		internal MsgSplitter (bool logMsgs)
		{
			this.logMsgs = logMsgs;
		}

		/// <summary>the number of bytes received that do not make a whole message yet</summary>
		internal int PendingBytes {
			get { return count; }
		}

		/// <summary>
		/// When the data overflows, the buffer doubles, or grows to exactly what is needed if that
		/// is more. Example: a capacity of 8 with 6 held and 5 more arriving grows to 16.
		/// </summary>
		internal void addBytes (byte [] bytes, int offset, int len)
		{
			if (count + len > buffer.Length)
				Array.Resize (ref buffer, Math.Max (buffer.Length * 2, count + len));
			Array.Copy (bytes, offset, buffer, count, len);
			count += len;
		}

		/// <summary>the next whole message received, null while its bytes are still missing</summary>
		internal AspenMsg nextMsg ()
		{
			// At least the two bytes the length field needs must be present.
			if (count < 2)
				return null;
			int len = BaseAspenMsg.getMsgLen (buffer, 0);
			if (count < len)
				return null;
			var msg = new byte [len];
			Array.Copy (buffer, 0, msg, 0, len);
			// The rest moves to the front. Example: with 10 bytes held and a 6-byte message, 4
			// bytes stay, now at offset 0.
			count -= len;
			Array.Copy (buffer, len, buffer, 0, count);
			AspenMsg aspenMsg = AspenMsg.factory (msg);
			if (logMsgs)
				log.Debug ("read " + aspenMsg);
			return aspenMsg;
		}
	}
}
