using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Client data request: renames the source path to the destination path (both written, one after the other).</summary>
	internal class ClientDataRenameRqst : BaseClientDataRqst
	{
		internal ClientDataRenameRqst (byte [] msg) : base (msg)
		{
		}

		internal ClientDataRenameRqst (int branch, string sourcePath, string destPath)
			: base (branch, DATA_OFFSET + sourcePath.Length + 1 + destPath.Length + 1, ClientDataMsgType.RENAME)
		{
			BytePacker.writeString (Bytes, sourcePath, DATA_OFFSET, sourcePath.Length + 1);
			BytePacker.writeString (Bytes, destPath, DATA_OFFSET + sourcePath.Length + 1, destPath.Length + 1);
		}

		internal string SourcePath {
			get { return BytePacker.unpackString (Bytes, DATA_OFFSET); }
		}

		internal string DestPath {
			get { return BytePacker.unpackString (Bytes, DATA_OFFSET + SourcePath.Length + 1); }
		}
	}
}
