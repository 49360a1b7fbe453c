/*
 * Splits one file write into a path request followed by data requests of at most 8192 bytes each,
 * all carrying the caller's write index. factory builds the whole list in sending order. The first
 * entry holds the path and the first-request flag. Each later entry holds the next slice of the
 * data and a counter from 0 upward, and points back to the first entry through InitRqst. Only the
 * final slice gets the last-request flag.
 */
using System.Collections.Generic;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class ClientDataSyncedWriteRqst : BaseClientDataRqst {
		private const int PATH_DATA_OFFSET = 19;
		private const int MAX_DATA_LEN = 8192;  // this is the most data we will send in one message

		/// <summary>
		/// Set only on data requests; the path request's own link stays null.
		/// </summary>
		private ClientDataSyncedWriteRqst initRqst;
		private int writeIndex;

		public static List<ClientDataSyncedWriteRqst> factory(int branch, string path, byte[] data, int index) {
			List<ClientDataSyncedWriteRqst> reqs = new List<ClientDataSyncedWriteRqst>();
			ClientDataSyncedWriteRqst req = new ClientDataSyncedWriteRqst(branch, path, index);
			ClientDataSyncedWriteRqst init = req;
			reqs.Add(req);

			int index2 = 0;
			int counter = 0;

			// Example with 20000 bytes: slices of 8192, 8192 and 3616 bytes get counters 0, 1 and
			// 2, and the third is flagged last because 3616 <= 8192. Exactly 8192 bytes gives one
			// slice that is already last. Empty data leaves the list holding only the path
			// request, and no request carries the last flag.
			while(index2 < data.Length) {
				int dataLen = (int)MAX_DATA_LEN;
				bool last = false;
				if (data.Length - index2 <= (int)MAX_DATA_LEN) {
					dataLen = data.Length - index2;
					last = true;
				}
				byte[] segment = new byte[dataLen];
				for (int i = 0; i < dataLen; ++i)
					segment[i] = data[i + index2];
				index2 += dataLen;

				req = new ClientDataSyncedWriteRqst(branch, segment, last, counter ++, index);
				req.initRqst = init;
				reqs.Add(req);
			}
			return reqs;
		}

		/// <summary>
		/// Sized for the path plus one byte beyond its characters; writeString is bounded by that
		/// remaining space.
		/// </summary>
		private ClientDataSyncedWriteRqst(int branch, string path, int index)
			: base(branch, (PATH_DATA_OFFSET + path.Length + 1), ClientDataMsgType.SYNCED_WRITE_FILE) {
			BytePacker.writeString(Bytes, path, PATH_DATA_OFFSET, Bytes.Length - PATH_DATA_OFFSET);
			QData = (byte)FIRST_REQ_SEQ;
			writeIndex = index;
		}

		private ClientDataSyncedWriteRqst(int branch, byte[] data, bool isLast, int counter, int index)
			: base(branch, PATH_DATA_OFFSET + data.Length, ClientDataMsgType.SYNCED_WRITE_FILE) {

			for (int i = 0; i < data.Length; ++i)
				Bytes[PATH_DATA_OFFSET + i] = data[i];
			if (isLast)
				QData = (byte)LAST_REQ_SEQ;
			ExpansionLong = counter;
			writeIndex = index;
		}
		public bool isFinal () {
			return (QData & ClientDataRequest.LAST_REQ_SEQ) == ClientDataRequest.LAST_REQ_SEQ;

		}
		public bool isFirst () {
			return (QData & ClientDataRequest.FIRST_REQ_SEQ) == ClientDataRequest.FIRST_REQ_SEQ;
		}
		public int getDataLen () {
			return Bytes.Length - PATH_DATA_OFFSET;
		}

		public int getWriteIndex () {
			return writeIndex;
		}

		/** this is really nasty as a way to return the initial req from every following req! */
		internal ClientDataSyncedWriteRqst InitRqst {
			get { return initRqst; }
			set { initRqst = value; }
		}

		public string toString () {
			return "ClientDataSyncedWriteRqst  first " + isFirst() + ", final " + isFinal() + ", dataLen " + getDataLen() + ' ' + base.ToString();
		}
	}
}
