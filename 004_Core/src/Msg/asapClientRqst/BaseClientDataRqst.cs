using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>
	/// A request on the client data kept by the server: the branch (root) at 17, the path or data at 19.
	/// </summary>
	internal class BaseClientDataRqst : BaseClientSynchRqst
	{
		internal const int FIRST_REQ_SEQ = ClientDataRequest.FIRST_REQ_SEQ;
		internal const int LAST_REQ_SEQ = ClientDataRequest.LAST_REQ_SEQ;
		internal const int BRANCH_OFFSET = 17;
		internal const int DATA_OFFSET = 19;

		private string requestID;
		private string fileType;

		internal BaseClientDataRqst (byte [] msg) : base (msg)
		{
		}

		internal BaseClientDataRqst (int branch, int len, ClientDataMsgType type) : base (len, type.Service)
		{
			BytePacker.pack2ByteNum (Bytes, BRANCH_OFFSET, branch);
		}

		/// <summary>a request naming a path: the path written after the branch</summary>
		internal BaseClientDataRqst (int branch, string path, ClientDataMsgType type) : this (branch, DATA_OFFSET + path.Length + 1, type)
		{
			BytePacker.writeString (Bytes, path, DATA_OFFSET, path.Length + 1);
		}

		internal int Branch {
			get { return BytePacker.unpack2ByteNum (Bytes, BRANCH_OFFSET); }
		}

		internal string RequestID {
			get { return requestID; }
			set { requestID = value; }
		}

		/// <summary>the file name pattern a listing is filtered by, null for all</summary>
		internal string FileType {
			get { return fileType; }
			set { fileType = value; }
		}

		internal ClientDataMsgType getClientDataMsgType ()
		{
			return ClientDataMsgType.ofService (Service);
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
