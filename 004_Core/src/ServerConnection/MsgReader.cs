using System;
using System.IO;

namespace SelreVel.Core.ServerConnection
{
	/// <summary>
	/// This class holds the state for network read tasks.  We read until we have
	/// at least the message frame header, then use that to find out how far the message
	/// actually extends.  It will usually be multiple IO operations to get an entire message.
	/// </summary>
	class MsgReader
	{
		/// <summary>
		/// Size of that read buffer, so a single read takes at most this many bytes.
		/// </summary>
		public const int      MAX_BUFFER_SIZE = 40960;
		private  byte []      byBuff;
		private  MsgSplitter  msgSplit;
		private  Stream       readStream;
		internal AsyncCallback asyncCB;

		internal MsgReader (Stream readStream) {
			this.readStream = readStream;
			// One buffer is allocated per reader and returned by ByBuff, so every read on this
			// stream fills the same array.
			byBuff          = new byte [MAX_BUFFER_SIZE];
			msgSplit        = new MsgSplitter (false);
		}

		internal byte [] ByBuff {
			get {
				return byBuff;
			}
		}

		internal Stream ReadStream {
			get {
				return readStream;
			}
		}

		internal MsgSplitter msgSplitter {
			get {
				return msgSplit;
			}
		}

		internal AsyncCallback acb {
			get {
				return asyncCB;
			}
			set {
				asyncCB = value;
			}
		}
	}
}
