using System.Text;

using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {
	/// <summary>
	/// Response to the get-contract command: a 2-byte auto-update flag at 17, then contract data
	/// from 19 to the message end.
	/// </summary>
	class GetContractResp : BaseServerSynchResp {

		#region constants
		// crucial constants
		const int AUTO_UPDATE_OFFSET = 17;
		const int AUTO_UPDATE_LEN = 2;

		const int CONTRACT_OFFSET = 19;
		#endregion

		#region constructors
		internal GetContractResp (byte[] msg) : base (msg) { }
		#endregion

		#region instance methods
		internal InstrumentData BuildInstrument () {
			return LegacyInstrument.LegacyInstrumentFactory (Bytes, CONTRACT_OFFSET, ContractLen);
		}
		#endregion

		#region properties
		int ContractLen {
			get {
				// Contract data fills the rest of the message; a MsgLen of 119 gives 100 bytes.
				return MsgLen - CONTRACT_OFFSET;
			}
		}

		internal bool IsAutoUpdateSet {
			get {
				// Any non-zero value counts as set.
				return BytePacker.unpack2ByteNum (Bytes, AUTO_UPDATE_OFFSET) != 0;
			}
		}
		#endregion

		#region instance methods
		public override string ToString () {
			var sb = new StringBuilder ("GetContractResp [");
			// Auto-update is shown only for a successful response.
			if (wasSuccessful())
				sb.Append ("autoUpdt: " + IsAutoUpdateSet + ", ");
			sb.Append (base.ToString () + "]");
			return sb.ToString ();
		}
		#endregion

	}

	#region documentation

	/*
	from SelreVel Protocol V3.3
	Response Packet for GET_CONTRACT_CMD
	returns Contract Info

	from SslCommands.h

	#define OK_GET_CONTRACT_RESP	0x01L

	typedef struct tagSendContractResp:public AsapHeader
	{
		int autoUpdate;
		char contractData [1];	// Contract Data
	} RTGetContractResp;

	NOTES-------------------		RTGetContractResp : public AsapHeader

	usCommand		= 'M'			GET_CONTRACT_CMD		return the Contract info

	contractData				Contract Pick of data should be included at the end
								The array 'contractData' not necessarily in terms of
								char. This is being indicated just to show the location
								from where the data should be picked. The actual data
								type and size will vary from request.
	*/
	#endregion
}
