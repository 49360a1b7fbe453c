/*
 * Builds one request with code 101 that looks up many instruments at once, either by symbol text
 * or by 4-byte instrument numbers packed from offset 25. Each factory first sizes the message from
 * its input, then sets option bits in byte 5, then packs the list. maxSymbolsReached tells callers
 * when a set of instruments has symbols long enough to reach the size threshold.
 */
using System.Collections.Generic;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class FindMultipleRqst : BaseClientSynchRqst {
		private const byte QDATA_FIND_INUM = 0x04;
		private const byte QDATA_GET_CONTRACT = 0x08;
		private const byte QDATA_FUND_DATA = 0x10;

		private const int IBTMODE_OFFSET = 17;
		private const int IBTMODE_LEN = 4;

		private const int IFDMODE_OFFSET = 21;
		private const int IFDMODE_LEN = 4;

		private const int SYMBOL_INUM_OFFSET = 25;

		private const int THRESHOLD_LEN = 1024;

		/// <summary>
		/// Kept only on the object; it is not written into the message bytes.
		/// </summary>
		private int findID;

		private FindMultipleRqst(int len, int findID) : base(len, (byte)101) {
			this.findID = findID;
		}

		/// <summary>
		/// Under 100 entries the answer is false without summing. Otherwise each symbol costs its
		/// length plus one. For example, 100 nine-character symbols give 25 + 1000 = 1025, which
		/// reaches 1024, while eight-character symbols give 925 and do not.
		/// </summary>
		internal static bool maxSymbolsReached(ICollection<Instrument> instList) {
			if (instList == null || instList.Count < 100)
				return false;

			int msgLen = SYMBOL_INUM_OFFSET;
			foreach (Instrument inst in instList)
				msgLen += (inst.LookupSymbol.Length + 1);
			return msgLen >= THRESHOLD_LEN;
		}

		internal static FindMultipleRqst symbolFactory(int findID, ICollection<string> symbols, bool rtUpdateOriginal, bool rtUpdateFlex, bool getFund) {
			// Uses the same per-symbol cost that packSymbols writes: for AB and XYZ the message is
			// 25 + 3 + 4 = 32 bytes.
			int msgLen = SYMBOL_INUM_OFFSET;
			foreach (string symbol in symbols)
				msgLen += symbol.Length + 1;

			FindMultipleRqst rq = new FindMultipleRqst(msgLen, findID);
			rq.packRqstType(true, rtUpdateOriginal, rtUpdateFlex, getFund);
			rq.packSymbols(symbols);
	
			return rq;
		}


		internal static FindMultipleRqst inumFactory(int findID, ICollection<int> inums, bool rtUpdateOriginal, bool rtUpdateFlex, bool getFund) {
			FindMultipleRqst rq = new FindMultipleRqst(SYMBOL_INUM_OFFSET + (inums.Count * 4), findID);
			rq.packRqstType(false, rtUpdateOriginal, rtUpdateFlex, getFund);
			rq.packInums(inums);

			return rq;
		}

		internal int FindID {
			get { return findID; }
		}

		private void packRqstType(bool find, bool rtUpdateOriginal, bool rtUpdateFlex, bool getFund) {
			if (find)
				Bytes[5] |= QDATA_FIND_INUM;

			// The contract bit is set on every request, while the find bit is set only for symbol
			// lookups.
			Bytes[5] |= QDATA_GET_CONTRACT;

			if (rtUpdateFlex)
				Bytes[5] |= ClientDataRequest.QDATA_GET_FLEX;

			if (rtUpdateOriginal)
				Bytes[5] |= ClientDataRequest.QDATA_GET_ORIGINAL;

			if (getFund) {
				Bytes[5] |= QDATA_FUND_DATA;
				BytePacker.pack4ByteNum(Bytes, IBTMODE_OFFSET, BTSearchType.Equal.SearchVal);
			}
		}

		private void packSymbols(ICollection<string> symbols) {
			int index = SYMBOL_INUM_OFFSET;
			foreach (string symbol in symbols) {
				string sym = symbol;
				if (AspenSymbol.IsQuoted(sym) == false && AspenSymbol.IsMixedCase(sym) == false)
					sym = sym.ToUpper();
				
				BytePacker.writeString(Bytes, sym, index, sym.Length + 1);
				index += sym.Length + 1;
			}
		}

		private void packInums(ICollection<int> inums) {
			int index = SYMBOL_INUM_OFFSET;
			foreach (int inum in inums) {
				BytePacker.pack4ByteNum(Bytes, index, inum);
				index += 4;
			}
		}
	}
}
