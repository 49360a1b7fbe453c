/*
 * Decodes one fixed 32-byte option-list record from a byte array: a 4-byte Inum, a 4-byte strike,
 * a 2-byte expiration, a 2-byte type code mapped through InstrumentType.getInstrument, and a
 * packed string starting at byte 12. The constructor reads all fields at once, and
 * QMacroBuilder.GetOptList creates one per record until it meets an Inum of 0.
 */
using System;
using SelreVel.Core.Util;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{

	internal class QMacroOptList
	{
		private const int OPTLIST_INUM_OFFSET = 0;

		private const int STRIKE_OFFSET = 4;
		private const int STRIKE_LEN = 4;

		private const int EXPIRATION_OFFSET = 8;
		private const int EXPIRATION_LEN = 2;

		private const int TYPE_OFFSET = 10;
		private const int TYPE_LEN = 2;

		private const int SYMBOL_OFFSET = 12;

		private const int OPT_LIST_LEN = 32;

		private int inum;
		private int strike;
		private int expire;
		private InstrumentType type;
		private string symbol;

		/// <summary>
		/// recordOffset is a record index, not a byte offset: index 2 starts at byte 64, so strike
		/// is read at 68, expiration at 72, type at 74 and symbol at 76.
		/// </summary>
		internal QMacroOptList(byte[] bytes, int recordOffset)
		{
			this.inum = getOptListInum(bytes, recordOffset);
			this.strike = getOptListStrike(bytes, recordOffset);
			this.expire = getOptListExpire(bytes, recordOffset);
			this.type = getOptListType(bytes, recordOffset);
			this.symbol = getOptListSymbol(bytes, recordOffset);
		}

		internal int Inum
		{
			get { return inum; }
		}

		internal int Strike
		{
			get { return strike; } 
		}

		internal int Expire
		{
			get { return expire; }
		}

		internal InstrumentType Type
		{
			get { return type; }
		}

		internal string Symbol
		{
			get { return symbol; }
		}

		public override String ToString()
		{
			// Starts with the default object text, the type name, before the field values.
			return base.ToString() + " " + Inum + " " + Strike + " " + Expire + " " + Type + " " + Symbol;
		}

		private static int getOptListInum(byte[] bytes, int recordOffset)
		{
			return BytePacker.unpack4ByteNum(bytes, recordOffset * OPT_LIST_LEN + OPTLIST_INUM_OFFSET);
		}

		private static int getOptListStrike(byte[] bytes, int recordOffset)
		{
			return BytePacker.unpack4ByteNum(bytes, recordOffset * OPT_LIST_LEN + STRIKE_OFFSET);
		}

		private static int getOptListExpire(byte[] bytes, int recordOffset)
		{
			return BytePacker.unpack2ByteNum(bytes, recordOffset * OPT_LIST_LEN + EXPIRATION_OFFSET);
		}

		private static InstrumentType getOptListType(byte[] bytes, int recordOffset)
		{
			return InstrumentType.getInstrument(BytePacker.unpack2ByteNum(bytes, recordOffset * OPT_LIST_LEN + TYPE_OFFSET));
		}

		private static string getOptListSymbol(byte[] bytes, int recordOffset)
		{
			return BytePacker.unpackString(bytes, recordOffset * OPT_LIST_LEN + SYMBOL_OFFSET);
		}
	}
}
