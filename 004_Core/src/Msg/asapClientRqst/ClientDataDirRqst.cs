using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: the listing of a directory, of its whole tree when recursive.</summary>
	internal class ClientDataDirRqst : BaseClientDataRqst
	{
		private string path;

		internal ClientDataDirRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataDirRqst (int branch, string path, bool recursive) : base (branch, path, ClientDataMsgType.DIR)
		{
			this.path = path;
			if (recursive)
				QData |= ClientDataRequest.QDATA_RECURSIVE;
		}

		/// <summary>the directory listed, as the caller names it</summary>
		internal string Path {
			get { return path ?? BytePacker.unpackString (Bytes, DATA_OFFSET); }
			set { path = value; }
		}

		internal bool Recursive {
			get { return (QData & ClientDataRequest.QDATA_RECURSIVE) != 0; }
		}

		public override string ToString ()
		{
			return "ClientDataDirRqst [" + Path + ", recursive " + Recursive + ", " + base.ToString () + "]";
		}
	}
}
