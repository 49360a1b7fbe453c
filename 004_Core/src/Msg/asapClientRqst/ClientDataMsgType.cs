namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>
	/// The client data (server-side file store) operations; each is its own service code.
	/// </summary>
	internal sealed class ClientDataMsgType
	{
		internal static readonly ClientDataMsgType GET_FILE = new ClientDataMsgType (110, true, false);
		internal static readonly ClientDataMsgType WRITE_FILE = new ClientDataMsgType (111, false, false);
		internal static readonly ClientDataMsgType SYNCED_WRITE_FILE = new ClientDataMsgType (112, false, false);
		internal static readonly ClientDataMsgType DIR = new ClientDataMsgType (113, true, false);
		internal static readonly ClientDataMsgType GET_FILE_INFO = new ClientDataMsgType (114, false, true);
		internal static readonly ClientDataMsgType CREATE_DIR = new ClientDataMsgType (115, false, false);
		internal static readonly ClientDataMsgType RENAME = new ClientDataMsgType (116, false, false);
		internal static readonly ClientDataMsgType DELETE = new ClientDataMsgType (117, false, false);

		internal static readonly ClientDataMsgType [] ALL = { GET_FILE, WRITE_FILE, SYNCED_WRITE_FILE, DIR, GET_FILE_INFO, CREATE_DIR, RENAME, DELETE };

		private readonly byte service;
		private readonly bool responseData;
		private readonly bool fileInfo;

		private ClientDataMsgType (byte service, bool responseData, bool fileInfo)
		{
			this.service = service;
			this.responseData = responseData;
			this.fileInfo = fileInfo;
		}

		internal byte Service {
			get { return service; }
		}

		/// <summary>the responses carry data (file contents, a listing) to be joined</summary>
		internal bool HasResponseData ()
		{
			return responseData;
		}

		/// <summary>the final response tells whether the path exists, is a directory, its date and size</summary>
		internal bool HasFileInfo ()
		{
			return fileInfo;
		}

		internal static ClientDataMsgType ofService (int service)
		{
			foreach (ClientDataMsgType type in ALL)
				if (type.service == service)
					return type;
			return null;
		}
	}
}
