/*
 * Breaks one file write into a request naming the path, followed by data requests of at most 20480
 * bytes each, in sending order. factory returns that list. Every data request links back to the
 * path request through InitRqst, and only the final data request is flagged as last.
 */
using System.Collections.Generic;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class ClientDataWriteFileRqst : BaseClientDataRqst {
		private const int PATH_DATA_OFFSET = 19;
		private const int MAX_DATA_LEN = 20480;  // this is the most data we will send in one message

		private ClientDataWriteFileRqst initRqst;

		public static List<ClientDataWriteFileRqst> factory(int branch, string path, byte[] data) {
			List<ClientDataWriteFileRqst> reqs = new List<ClientDataWriteFileRqst> ();
			ClientDataWriteFileRqst req = new ClientDataWriteFileRqst(branch, path);
			ClientDataWriteFileRqst init = req;
			reqs.Add(req);

			int index = 0;

			// Example with 50000 bytes: slices of 20480, 20480 and 9040 bytes, with the third
			// flagged last. Empty data yields only the path request.
			while(index < data.Length) {
				int dataLen = (int)MAX_DATA_LEN;
				bool last = false;
				if (data.Length - index <= (int)MAX_DATA_LEN) {
					dataLen = data.Length - index;
					last = true;
				}
				byte[] segment = new byte[dataLen];
				for (int i = 0; i < dataLen; ++i)
					segment[i] = data[i + index];
				index += dataLen;

				req = new ClientDataWriteFileRqst(branch, segment, last);
				req.initRqst = init;
				reqs.Add(req);
			}
			return reqs;
		}

		private ClientDataWriteFileRqst(int branch, string path)
			: base (branch, (PATH_DATA_OFFSET + path.Length + 1), ClientDataMsgType.WRITE_FILE) {
			BytePacker.writeString(Bytes, path, PATH_DATA_OFFSET, Bytes.Length - PATH_DATA_OFFSET);
			QData = FIRST_REQ_SEQ;
		}

		/// <summary>
		/// Middle slices leave QData as the base constructor set it; only the final slice assigns
		/// LAST_REQ_SEQ, which isFinal tests.
		/// </summary>
		private ClientDataWriteFileRqst(int branch, byte[] data, bool isLast)
			: base (branch, PATH_DATA_OFFSET + data.Length, ClientDataMsgType.WRITE_FILE) {

			for (int i = 0; i < data.Length; ++i)
				Bytes[PATH_DATA_OFFSET +  i] = data[i];
			if (isLast)
				QData = LAST_REQ_SEQ;
		}
		public bool isFinal () {
			return (QData & ClientDataRequest.LAST_REQ_SEQ) == ClientDataRequest.LAST_REQ_SEQ;
		}
		public bool isFirst () {
			return (QData & ClientDataRequest.FIRST_REQ_SEQ) == ClientDataRequest.FIRST_REQ_SEQ;
		}
		/// <summary>
		/// For the path request this is the path length plus one; for a data request it is the
		/// slice length.
		/// </summary>
		public int getDataLen () {
			return Bytes.Length - PATH_DATA_OFFSET;
		}


		/** this is really nasty as a way to return the initial req from every following req! */
		internal ClientDataWriteFileRqst InitRqst {
			get { return initRqst; }
			set { initRqst = value; }
		}

		public string toString() {
			return "ClientDataWriteFileRqst  first " + isFirst() + ", final " + isFinal() + ", dataLen " + getDataLen() + ' ' + base.ToString();
		}
	}
}
