/*
 * Parses one contract update out of its packet. factory reads the type byte and the 24-bit inum,
 * then builds a price notice for the six price types, an extended notice for EXTENDED, or a bare
 * notice for any other byte. The base keeps only inum and type. Subclasses parse the data from
 * DATA_OFFSET and extend BigString, and ToString puts the runtime class name in front of it.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.FlexNetNotice
{
	/// <summary>
	/// One contract's update inside a FlexContractUpdateNotice:
	/// [0] length (the packet is this + 6 bytes long), [1] NOTICE_TYPE, [2..4] inum (24 bits), [5..] data of the type.
	/// </summary>
	internal class FlexSingleContractNotice
	{
		internal enum NOTICE_TYPE
		{
			TRADE = 1,
			BID = 2,
			ASK = 3,
			SETTLE = 4,
			R_BID = 5,
			R_ASK = 6,
			EXTENDED = 7,
		}

		internal const int LEN_OFFSET = 0;
		internal const int TYPE_OFFSET = 1;
		internal const int INUM_OFFSET = 2;
		internal const int DATA_OFFSET = 5;

		private readonly int inum;
		private readonly NOTICE_TYPE type;

		internal FlexSingleContractNotice (int inum, NOTICE_TYPE type)
		{
			this.inum = inum;
			this.type = type;
		}

		internal int Inum {
			get { return inum; }
		}

		internal int getInum ()
		{
			return inum;
		}

		internal NOTICE_TYPE getType ()
		{
			return type;
		}

		internal static FlexSingleContractNotice factory (byte [] msg)
		{
			var type = (NOTICE_TYPE) msg [TYPE_OFFSET];
			// Reads four bytes starting at TYPE_OFFSET (the type byte and the three inum bytes)
			// and keeps the low 24 bits, so inum ranges from 0 to 16777215.
			int inum = BytePacker.unpack4ByteNum (msg, TYPE_OFFSET) & 0xFFFFFF;
			switch (type) {
			case NOTICE_TYPE.TRADE:
			case NOTICE_TYPE.BID:
			case NOTICE_TYPE.ASK:
			case NOTICE_TYPE.SETTLE:
			case NOTICE_TYPE.R_BID:
			case NOTICE_TYPE.R_ASK:
				return new FlexPriceNotice (msg, inum, type);
			case NOTICE_TYPE.EXTENDED:
				return new FlexExtendedNotice (msg, inum, type);
			// An undefined type byte still casts to NOTICE_TYPE, and its data is then left
			// unparsed.
			default:
				return new FlexSingleContractNotice (inum, type);
			}
		}

		internal virtual string BigString ()
		{
			return " Inum: " + inum + ", Type: " + type;
		}

		public override string ToString ()
		{
			return GetType ().Name + BigString ();
		}
	}
}
