namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: DELETE on the file or directory of the path.</summary>
	internal class ClientDataDeleteRqst : BaseClientDataRqst
	{
		internal ClientDataDeleteRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataDeleteRqst (int branch, string path) : base (branch, path, ClientDataMsgType.DELETE)
		{
		}

		public override string ToString ()
		{
			return "ClientDataDeleteRqst [" + base.ToString () + "]";
		}
	}
}
