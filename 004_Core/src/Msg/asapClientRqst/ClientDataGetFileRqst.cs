namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: GET_FILE on the file of the path.</summary>
	internal class ClientDataGetFileRqst : BaseClientDataRqst
	{
		internal ClientDataGetFileRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataGetFileRqst (int branch, string path) : base (branch, path, ClientDataMsgType.GET_FILE)
		{
		}

		public override string ToString ()
		{
			return "ClientDataGetFileRqst [" + base.ToString () + "]";
		}
	}
}
