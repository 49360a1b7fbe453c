using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to FindMultipleRqst, one per symbol (or inum) and kind of answer: the index of the
	/// symbol in the request (17), the kind (19: 1 inum found, 2 contract, 3 fundamental data), the symbol's
	/// own return code (20, 0 = found), its inum (22), then the packed contract or fundamental data (26).
	/// The SignalBit is set while more responses follow.
	/// </summary>
	internal class FindMultipleResp : BaseServerSynchResp
	{
		private const int INDEX_OFFSET = 17;
		private const int TYPE_OFFSET = 19;
		private const int LOCAL_RET_CODE_OFFSET = 20;
		private const int INUM_OFFSET = 22;
		private const int DATA_OFFSET = 26;
		internal const int TYPE_INUM = 1;
		internal const int TYPE_CONTRACT = 2;
		internal const int TYPE_FUND = 3;

		internal FindMultipleResp (byte [] msg) : base (msg)
		{
		}

		internal int Index {
			get { return BytePacker.unpack2ByteNum (Bytes, INDEX_OFFSET); }
		}

		internal int Type {
			get { return Bytes [TYPE_OFFSET]; }
		}

		internal int Inum {
			get { return BytePacker.unpack4ByteNum (Bytes, INUM_OFFSET); }
		}

		internal bool IsLast {
			get { return !SignalBit; }
		}

		/// <summary>true when this symbol was found (the request as a whole may succeed while one symbol fails)</summary>
		internal bool wasLocalSuccessful ()
		{
			return BytePacker.unpack2ByteNum (Bytes, LOCAL_RET_CODE_OFFSET) == 0;
		}

		internal string errorString ()
		{
			return "FindMultiple failed: SystemRetCode " + SystemRetCode + ", ServiceRetCode " + ServiceRetCode + " (" + (RetCodes) ServiceRetCode + ")";
		}

		internal InstrumentData BuildInstrument ()
		{
			return LegacyInstrument.LegacyInstrumentFactory (Bytes, DATA_OFFSET, Bytes.Length - DATA_OFFSET);
		}

		internal byte [] getFundData ()
		{
			var data = new byte [Bytes.Length - DATA_OFFSET];
			System.Array.Copy (Bytes, DATA_OFFSET, data, 0, data.Length);
			return data;
		}
	}
}
