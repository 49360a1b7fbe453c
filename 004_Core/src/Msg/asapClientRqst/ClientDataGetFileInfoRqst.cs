namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: GET_FILE_INFO on the file or directory of the path.</summary>
	internal class ClientDataGetFileInfoRqst : BaseClientDataRqst
	{
		internal ClientDataGetFileInfoRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataGetFileInfoRqst (int branch, string path) : base (branch, path, ClientDataMsgType.GET_FILE_INFO)
		{
		}

		public override string ToString ()
		{
			return "ClientDataGetFileInfoRqst [" + base.ToString () + "]";
		}
	}
}
