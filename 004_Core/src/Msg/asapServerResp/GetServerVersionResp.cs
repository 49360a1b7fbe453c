/*
 * Reads and builds the server's version reply: fixed fields after the 17-byte base part, with the
 * build id string placed last so that its length sets the message size. A received message is
 * wrapped as it stands and read through the getters. A built one gets its service code and build
 * id in the constructor, and its numeric fields are filled afterwards through the setters.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response to GetServerVersionRqst: the build and release of the server.</summary>
	internal class GetServerVersionResp : BaseServerSynchResp
	{
		private const int BUILD_NUMBER_OFFSET = 17;
		private const int MTAB_VERSION_OFFSET = 19;
		private const int PLATFORM_OFFSET = 21;
		private const int VERSION_OFFSET = 22;
		private const int MAINT_REVISION_OFFSET = 24;
		private const int RELEASE_TYPE_OFFSET = 25;
		private const int RELEASE_CYCLE_OFFSET = 26;
		private const int BUILD_ID_OFFSET = 28;

		internal GetServerVersionResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>
		/// The size asked of the base is the build id's offset, plus its characters, plus one zero
		/// byte; for example "abc" gives 28 + 3 + 1 = 32 bytes.
		/// </summary>
		internal GetServerVersionResp (int seqNum, string buildID) : base (BUILD_ID_OFFSET + buildID.Length + 1, seqNum)
		{
			Service = ServiceCode.GET_SERVER_VERSION;
			BytePacker.writeString (Bytes, buildID, BUILD_ID_OFFSET, buildID.Length + 1);
		}

		internal int BuildNumber {
			get { return BytePacker.unpack2ByteNum (Bytes, BUILD_NUMBER_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, BUILD_NUMBER_OFFSET, value); }
		}

		internal string BuildID {
			get { return BytePacker.unpackString (Bytes, BUILD_ID_OFFSET); }
		}

		internal int MtabVersion {
			get { return BytePacker.unpack2ByteNum (Bytes, MTAB_VERSION_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, MTAB_VERSION_OFFSET, value); }
		}

		/// <summary>
		/// Platform and MaintRevision are single bytes read as a char, so their setters keep only
		/// the low byte of the char.
		/// </summary>
		internal char Platform {
			get { return (char) Bytes [PLATFORM_OFFSET]; }
			set { Bytes [PLATFORM_OFFSET] = (byte) value; }
		}

		internal int Version {
			get { return BytePacker.unpack2ByteNum (Bytes, VERSION_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, VERSION_OFFSET, value); }
		}

		internal char MaintRevision {
			get { return (char) Bytes [MAINT_REVISION_OFFSET]; }
			set { Bytes [MAINT_REVISION_OFFSET] = (byte) value; }
		}

		internal int ReleaseType {
			get { return Bytes [RELEASE_TYPE_OFFSET]; }
			set { Bytes [RELEASE_TYPE_OFFSET] = (byte) value; }
		}

		internal int ReleaseCycle {
			get { return BytePacker.unpack2ByteNum (Bytes, RELEASE_CYCLE_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, RELEASE_CYCLE_OFFSET, value); }
		}

		public override string ToString ()
		{
			// Shows Version and MaintRevision joined by a dot; for example 12 and 'b' give "12.b".
			return "GetServerVersionResp [" + Version + "." + MaintRevision + " build " + BuildID + "/" + BuildNumber + ", " + base.ToString () + "]";
		}
	}
}
