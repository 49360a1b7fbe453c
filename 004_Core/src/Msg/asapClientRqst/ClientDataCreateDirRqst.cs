namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: CREATE_DIR on the directory of the path.</summary>
	internal class ClientDataCreateDirRqst : BaseClientDataRqst
	{
		internal ClientDataCreateDirRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataCreateDirRqst (int branch, string path) : base (branch, path, ClientDataMsgType.CREATE_DIR)
		{
		}

		public override string ToString ()
		{
			return "ClientDataCreateDirRqst [" + base.ToString () + "]";
		}
	}
}
