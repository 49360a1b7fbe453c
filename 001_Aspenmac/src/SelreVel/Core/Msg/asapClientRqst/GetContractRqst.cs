/*
 * Asks for one instrument's contract details with code 10, using a fixed 21-byte message: 17
 * leading bytes plus a 4-byte instrument number at offset 17. The two real-time choices are folded
 * into the QData byte, which IsOriginalRT and IsFlexRT test back through the ClientDataRequest
 * masks.
 */
using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetContractRqst : BaseClientSynchRqst {
		internal const int INUM_OFFSET = 17;
		internal const int INUM_LEN = 4;
		internal const int GET_CONTRACT_RQST_LENGTH = 21;

		private int instId;
		public bool IsSendResponseToClient;
		public String requestID;

		internal GetContractRqst(int inum, bool rtUpdateOriginal, bool rtUpdateFlex, int instId, bool isSendResponseToClient, String rqstID) :
			base(GET_CONTRACT_RQST_LENGTH, (byte)10, ((byte)((rtUpdateOriginal ? 1 : 0) | (rtUpdateFlex?2:0))), 0) {
			Inum = inum;
			this.instId = instId;
			IsSendResponseToClient = isSendResponseToClient;
			requestID = rqstID;
		}

		internal int Inum {
			get { return (BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET)); }
			set { BytePacker.pack4ByteNum(Bytes, INUM_OFFSET, (uint)value); }
		}

		internal int InstId {
			get { return instId; }
		}
		internal String RequestID {
			get { return requestID; }
		}
		internal bool IsOriginalRT {
			get {
				if ((QData & ClientDataRequest.QDATA_GET_ORIGINAL) == 0)
					return false;
				return true;
			}
		}
		internal bool IsFlexRT {
			get {
				if ((QData & ClientDataRequest.QDATA_GET_FLEX) == 0)
					return false;
				return true;
			}
		}

		public override string ToString() {
			return ("GetContractRqst Inum:" + Inum + ", OrigRT:" + IsOriginalRT + ", FlexRT:" + IsFlexRT);
		}
	}
}
