/*
 * Wraps one fixed 512-byte market-data record and derives new records from update notices. Every
 * field sits at a fixed offset in a byte array taken from a static pool, and properties read and
 * write those bytes directly, except for a few flag words that init caches in fields. The
 * factories pick a subclass from the type and union-mask fields. Each update method copies the
 * current bytes into a new instance through the factory and changes only that copy, so the
 * instance it is called on keeps its data. Price updates run through last_put_con and
 * do_last_put_con, which feed update_bars and update_ticks; the tick stamp counter and a scratch
 * tick buffer are static and shared by every instance.
 */
namespace SelreVel.Core.BaseCache.Instruments.Legacy
{
	using System;
    using SelreVel.Core.API.BarCaches;
    using SelreVel.Core.API.Instruments;
    using SelreVel.Core.API.TimeServices;
    using SelreVel.Core.API.Util;
    using SelreVel.Core.BaseCache.MktData;
    using SelreVel.Core.Msg.FlexNetNotice;
    using SelreVel.Core.Util;
    using static SelreVel.Core.API.Util.InstEnums;

	/// <summary>
	/// Base for all record kinds and the fallback when no type or union bit matches. It keeps the
	/// record in myRawData and caches the inum, scale, scale factor and xlists words in fields.
	/// Members that belong to the subclass-specific union area return fixed defaults here and drop
	/// writes.
	/// </summary>
	internal class LegacyInstrument : InstrumentData
	{
		/// <summary>
		/// Tested against the type field, not the union mask, and checked before every union bit,
		/// so a record with this type bit becomes LegacyBond whatever its mask holds.
		/// </summary>
		private const int T_BOND = 8;   // bond type
													   // masks for union
		private const int M_FUT = 1;
		/// <summary>
		/// Union-mask bits. The factories test them in the order forex, stock, index, future,
		/// option, spread, so a mask with several bits set resolves to the first match: mask 0x03
		/// (future and stock) yields LegacyStock.
		/// </summary>
		private const int M_STK = 2;
		private const int M_FX = 4;
		private const int M_IX = 8;
		private const int M_OPT = 32;
		private const int M_SPR = 128;

		/// <summary>
		/// Read once by init from the first 4 bytes and returned by ServerInum; it is never written
		/// back.
		/// </summary>
		private int inum;
		/// <summary>
		/// Cached copy of the 2-byte scale word. SetScale and SetBase100 change it and then write
		/// it back to myRawData, so the cache and the raw bytes stay equal.
		/// </summary>
		private int scale_mask;
		/// <summary>
		/// Cached copy of the scale factor word, read by init. This class only reads it, through
		/// the masks further down.
		/// </summary>
		private int scale_factor;
		/// <summary>
		/// Lazily built view of the current-bar bytes. The CBar setter clears it, so the next read
		/// decodes the bytes again.
		/// </summary>
		private BarBuffer cached_CBar;
		/// <summary>
		/// Cached copy of the 2-byte xlists flag word. Setters that call flushXlistsField write it
		/// back to the raw bytes; the others change only this field.
		/// </summary>
		private int xlists;
		/// <summary>
		/// Not part of the raw record, so copying bytes never carries it over. The two Flex update
		/// methods set it on the instance they return.
		/// </summary>
		private bool isFlex;

		/*********************************************/

		private const int MAXPERIODS = 4;
		/// <summary>
		/// These limits are only reported through the Max* properties further down; nothing in this
		/// class indexes with them.
		/// </summary>
		private const int MAX_FORWARDS = 7;
		private const int MAX_SES_HIGH_LOWS = 2;
		private const int MAX_DIV = 1;
		private const int MAX_BID_ASK = 6;
		/// <summary>
		/// 0x7fff is 32767, the largest positive value of a signed 16-bit field.
		/// </summary>
		private const int MAX_BID_ASK_DELTA = (0x7fff);

		/*********************************************/
		private const int MTAB_BLK_SZ = 512;

		// From caslib/mtab.h
	    private const int MTAB_COMMON_SZ  =(235); // minus VWAP
	    /// <summary>
	    /// The union area is 88 bytes. It starts at offset 235, which equals MTAB_COMMON_SZ, so the
	    /// common fields fill exactly 235 bytes.
	    /// </summary>
	    private const int _MTAB_UNION_SZ = (88);

		// From Ap/inc/tick.h
	    private const int TICK_SIZE = (12);
		/// <summary>
		/// 15 ticks of 12 bytes each make a 180-byte tick area; tmpBuf is allocated at the same 180
		/// bytes.
		/// </summary>
		private const int TICKBUFLEN = (15);

		// From caslib/mtab.c
		private const int MTAB_PAD = (9);
		private const int MTAB_LEN = (512);

		/*--------- COMMON FIELD DEFINITIONS ------------*/
		private const int OPN_CLS_SIZE		= 5;

		/*---------- COMMON FIELD OFFSETS ----------------*/
		private const int INUM_OFFSET    =     (0);
		/// <summary>
		/// Each offset is the previous offset plus the previous length, so resizing or inserting a
		/// field shifts every later field. Traced through: symbol 4, type 46, dollars 48, scale 80,
		/// last 93, cbar 165, bate 207, xlists 229, min tick 233.
		/// </summary>
		private const int INUM_LEN    =    (4);

		private const int SYMBOL_OFFSET   =     (INUM_OFFSET + INUM_LEN);
		/// <summary>
		/// The symbol text starts at byte 4. Description is read from the position one byte past
		/// the end of the symbol text.
		/// </summary>
		private const int SYMBOL_LEN     =    (42);

		private const int TYPE_OFFSET    =     (SYMBOL_OFFSET + SYMBOL_LEN);
		private const int TYPE_LEN    =    (2);

		private const int DOLLARS_OFFSET    =     (TYPE_OFFSET + TYPE_LEN);
		private const int DOLLARS_LEN    =    (4);

		private const int VLTY_OFFSET    =     (DOLLARS_OFFSET + DOLLARS_LEN);
		private const int VLTY_LEN    =    (2);

		private const int OPN_CLS_OFFSET    =     (VLTY_OFFSET + VLTY_LEN);
		/// <summary>
		/// Four periods of 5 bytes each make 20 bytes: a 2-byte open time, a 2-byte close time and
		/// a 1-byte zone, as setOpenCloseTime writes them.
		/// </summary>
		private const int OPN_CLS_LEN    =    (OPN_CLS_SIZE * MAXPERIODS);

		private const int UNION_MASK_OFFSET    =     (OPN_CLS_OFFSET + OPN_CLS_LEN);
		/// <summary>
		/// Read by both factories, together with the type field, to choose the subclass.
		/// </summary>
		private const int UNION_MASK_LEN    =    (2);  /* equals short */

		private const int EXCHANGE_OFFSET    =     (UNION_MASK_OFFSET + UNION_MASK_LEN);
		private const int EXCHANGE_LEN    =    (2);

		private const int TRULE_OFFSET    =     (EXCHANGE_OFFSET + EXCHANGE_LEN);
		private const int TRULE_LEN    =    (2);

		private const int SCALE_OFFSET    =     (TRULE_OFFSET + TRULE_LEN);
		/// <summary>
		/// Bit-packed word decoded by SCALE_MASK through YOI_VOL_MASK and cached in scale_mask.
		/// </summary>
		private const int SCALE_LEN    =    (2);

		private const int HOL_ID_OFFSET    =     (SCALE_OFFSET + SCALE_LEN);
		private const int HOL_ID_LEN    =    (1);

		private const int USAGE_OFFSET    =     (HOL_ID_OFFSET + HOL_ID_LEN);
		private const int USAGE_LEN    =    (1);

		/* Flags for usage */
		private const int DOC_MONDAY			= 0;
		/// <summary>
		/// Of these day codes, only DOC_FRIDAY and DOC_WEEK are read, in the up_doc case: a raw day
		/// count whose remainder modulo 7 is 0 to 4 triggers new_day. For example, 45000 % 7 is 4,
		/// so day 45000 starts a new day.
		/// </summary>
		private const int DOC_TUESDAY			= 1;
		private const int DOC_WEDNESDAY			= 2;
		private const int DOC_THURSDAY			= 3;
		private const int DOC_FRIDAY			= 4;
		private const int DOC_SATURDAY			= 5;
		private const int DOC_SUNDAY			= 6;
		private const int DOC_WEEK				= 7;

		private const int CURTYPE_OFFSET		= (USAGE_OFFSET+USAGE_LEN);
		private const int CURTYPE_LEN			= (1);

		private const int TICKSTAMP_OFFSET		= (CURTYPE_OFFSET+CURTYPE_LEN);
		/// <summary>
		/// The tick stamp takes 4 bytes and the cycle counter that follows takes 2. Every price
		/// update writes both.
		/// </summary>
		private const int TICKSTAMP_LEN			= (4);

		private const int CYCLE_OFFSET			= (TICKSTAMP_OFFSET+TICKSTAMP_LEN);
		private const int CYCLE_LEN				= (2);

		private const int UPDOC_OFFSET			= (CYCLE_OFFSET+CYCLE_LEN);
		/// <summary>
		/// A 2-byte day count. UpDOC decodes it with daysSince1900Factory and RawDOC returns it
		/// undecoded.
		/// </summary>
		private const int UPDOC_LEN				= (2);

		private const int LAST_OFFSET			= (UPDOC_OFFSET+UPDOC_LEN);
		private const int LAST_LEN				= (4);

		private const int TRADE_OFFSET			= (LAST_OFFSET+LAST_LEN);
		private const int TRADE_LEN				= (4);

		private const int BID_OFFSET			= (TRADE_OFFSET+TRADE_LEN);
		private const int BID_LEN				= (4);

		private const int ASK_OFFSET			= (BID_OFFSET+BID_LEN);
		private const int ASK_LEN				= (4);

		private const int HIGH_OFFSET			= (ASK_OFFSET+ASK_LEN);
		private const int HIGH_LEN				= (4);

		private const int LOW_OFFSET			= (HIGH_OFFSET+HIGH_LEN);
		private const int LOW_LEN				= (4);

		private const int PREV_OFFSET			= (LOW_OFFSET+LOW_LEN);
		private const int PREV_LEN				= (4);

		private const int NET_OFFSET			= (PREV_OFFSET+PREV_LEN);
		private const int NET_LEN				= (4);

		private const int OPEN_OFFSET			= (NET_OFFSET+NET_LEN);
		private const int OPEN_LEN				= (4);

		private const int LAST_TIME_OFFSET		= (OPEN_OFFSET+OPEN_LEN);
		/// <summary>
		/// A 4-byte minute count, decoded by LastTime and used undecoded by the bar and tick code.
		/// </summary>
		private const int LAST_TIME_LEN			= (4);

		private const int VALUE_OFFSET			= (LAST_TIME_OFFSET+LAST_TIME_LEN);
		private const int VALUE_LEN				= (4);

		private const int HACK_OFFSET			= (LAST_TIME_OFFSET+LAST_TIME_LEN);
		/// <summary>
		/// HACK_OFFSET and VALUE_OFFSET both come to 133, so Value and Adjust read and write the
		/// same 4 bytes.
		/// </summary>
		private const int HACK_LEN				= (4);

		private const int SCALE_FACTOR_OFFSET	= (VALUE_OFFSET+VALUE_LEN);
		private const int SCALE_FACTOR_LEN		= (4);

		private const int VOLUME_OFFSET			= (SCALE_FACTOR_OFFSET+SCALE_FACTOR_LEN);
		private const int VOLUME_LEN			= (4);

		private const int TVOL_OFFSET			= (VOLUME_OFFSET+VOLUME_LEN);
		private const int TVOL_LEN				= (4);

		private const int DNTICK_OFFSET			= (TVOL_OFFSET+TVOL_LEN);
		private const int DNTICK_LEN			= (4);

		private const int UPTICK_OFFSET			= (DNTICK_OFFSET+DNTICK_LEN);
		private const int UPTICK_LEN			= (4);

		private const int HIGH52_OFFSET			= (UPTICK_OFFSET+UPTICK_LEN);
		private const int HIGH52_LEN			= (4);

		private const int LOW52_OFFSET			= (HIGH52_OFFSET+HIGH52_LEN);
		private const int LOW52_LEN				= (4);

		private const int CBAR_OFFSET			= (LOW52_OFFSET+LOW52_LEN);
		/// <summary>
		/// 24 bytes hold six 4-byte ints, which the CBar setter writes in the order low, open,
		/// high, close, ticks, time.
		/// </summary>
		private const int CBAR_LEN				= (24);

		private const int HOLD_PRICE_OFFSET		= (CBAR_OFFSET+CBAR_LEN);
		private const int HOLD_PRICE_LEN		= (4);

		private const int HOLD_LAST_OFFSET		= (HOLD_PRICE_OFFSET+HOLD_PRICE_LEN);
		private const int HOLD_LAST_LEN			= (4);

		private const int HOLD_TIME_OFFSET		= (HOLD_LAST_OFFSET+HOLD_LAST_LEN);
		private const int HOLD_TIME_LEN			= (4);

		private const int HOLD_SIZE_OFFSET		= (HOLD_TIME_OFFSET+HOLD_TIME_LEN);
		/// <summary>
		/// Size fields are 2 bytes: the low 15 bits hold the count, and a set top bit means the
		/// count is in hundreds (see sizeCheck).
		/// </summary>
		private const int HOLD_SIZE_LEN			= (2);

		private const int HOLD_BATE_OFFSET		= (HOLD_SIZE_OFFSET+HOLD_SIZE_LEN);
		private const int HOLD_BATE_LEN			= (2);

		private const int AVG_DELTA_OFFSET		= (HOLD_BATE_OFFSET+HOLD_BATE_LEN);
		private const int AVG_DELTA_LEN			= (2);

		private const int BATE_OFFSET			= (AVG_DELTA_OFFSET+AVG_DELTA_LEN);
		private const int BATE_LEN				= (2);

		private const int LAST_SIZE_OFFSET		= (BATE_OFFSET+BATE_LEN);
		/// <summary>
		/// The last size is stored packed; LastSize decodes it and LastSizeRaw returns the packed
		/// value that update_ticks copies into each tick.
		/// </summary>
		private const int LAST_SIZE_LEN			= (2);

		private const int TRADE_SIZE_OFFSET		= (LAST_SIZE_OFFSET+LAST_SIZE_LEN);
		private const int TRADE_SIZE_LEN		= (2);

		private const int BID_SIZE_OFFSET		= (TRADE_SIZE_OFFSET+TRADE_SIZE_LEN);
		private const int BID_SIZE_LEN			= (2);

		private const int ASK_SIZE_OFFSET		= (BID_SIZE_OFFSET+BID_SIZE_LEN);
		private const int ASK_SIZE_LEN			= (2);

		private const int TRADE_TOD_OFFSET		= (ASK_SIZE_OFFSET+ASK_SIZE_LEN);
		private const int TRADE_TOD_LEN			= (2);

		private const int BID_TOD_OFFSET		= (TRADE_TOD_OFFSET+TRADE_TOD_LEN);
		private const int BID_TOD_LEN			= (2);

		private const int ASK_TOD_OFFSET		= (BID_TOD_OFFSET+BID_TOD_LEN);
		private const int ASK_TOD_LEN			= (2);

		private const int TICKCNT_OFFSET		= (ASK_TOD_OFFSET+ASK_TOD_LEN);
		/// <summary>
		/// A single byte holding the slot where the next tick goes, from 0 up to TICKBUFLEN.
		/// </summary>
		private const int TICKCNT_LEN			= (1);

		private const int LAST_EXCH_OFFSET		= (TICKCNT_OFFSET+TICKCNT_LEN);
		private const int LAST_EXCH_LEN			= (1);

		private const int TRADE_EXCH_OFFSET		= (LAST_EXCH_OFFSET+LAST_EXCH_LEN);
		private const int TRADE_EXCH_LEN		= (1);

		private const int BID_EXCH_OFFSET		= (TRADE_EXCH_OFFSET+TRADE_EXCH_LEN);
		private const int BID_EXCH_LEN			= (1);

		private const int ASK_EXCH_OFFSET		= (BID_EXCH_OFFSET+BID_EXCH_LEN);
		private const int ASK_EXCH_LEN			= (1);

		private const int CONDITION_OFFSET		= (ASK_EXCH_OFFSET+ASK_EXCH_LEN);
		private const int CONDITION_LEN			= (1);

		private const int XLISTS_OFFSET			= (CONDITION_OFFSET+CONDITION_LEN);
		/// <summary>
		/// The xlists flag word, cached in the xlists field and decoded by XLISTS_MASK through
		/// FEED_RSVD2_MASK.
		/// </summary>
		private const int XLISTS_LEN			= (2);

		private const int TRADE_BATE_OFFSET		= (XLISTS_OFFSET+XLISTS_LEN);
		private const int TRADE_BATE_LEN		= (2);

		private const int MIN_TICK_OFFSET		= (TRADE_BATE_OFFSET+TRADE_BATE_LEN);
		private const int MIN_TICK_LEN			= (2);

		/*-----------------------------------------------*/

		protected const int MTAB_UNION_OFFSET = (MIN_TICK_OFFSET+MIN_TICK_LEN);
		/// <summary>
		/// The union is protected so subclasses can place their own fields in the 88 bytes starting
		/// at 235.
		/// </summary>
		private const int MTAB_UNION_LEN = (_MTAB_UNION_SZ);

		/*-----------------------------------------------------------------*/

		private const int PAD_OFFSET = (MTAB_UNION_OFFSET+MTAB_UNION_LEN);
		/// <summary>
		/// After the 9 pad bytes the tick area starts at 235 + 88 + 9 = 332. 15 ticks of 12 bytes
		/// then end at 332 + 180 = 512, exactly the block size.
		/// </summary>
		private const int PAD_LEN = (MTAB_PAD);

		/*-----------------------------------------------------------------*/

		// tick buffer
		// int - time
		// double - price
		// int - useable volume
		// short - packed bate including exch code

		/*-----------------------------------------------------------------*/

		private const int TICKA_OFFSET = (PAD_OFFSET+PAD_LEN);


		/*-----------------------------------------------------------------*/
		/* mask for extracting adjustment factor from scale field */
		const int SCALE_MASK =		0x001F;
		/// <summary>
		/// Layout of the scale word: bits 0 to 4 hold the scale, bits 8 and 9 hold TSAdjust, and
		/// the other bits are single flags. For example, 0x0245 gives scale 5, the cash-settle bit
		/// set and TSAdjust (0x0200 &gt;&gt; 8) = 2.
		/// </summary>
		const int DELAYED_MASK =	0x0020;
		const int CASH_SETTLE_MASK =0x0040;
		const int USER_EXPIRE_MASK =0x0080;
		const int TSADJUST_SHIFT =	8;
		const int TSADJUST_MASK =	0x0300;
		const int SHIFT_MASK =		0x0400;
		const int BASE100_MASK =	0x0800;
		const int HALF64_MASK =		0x1000;
		const int INFO_FILE_MASK =	0x2000;
		const int YEST_VOL_MASK =	0x4000;
		const int YOI_VOL_MASK =	0x8000;

		/*-----------------------------------------------------------------*/
		/* mask for extracting scale factors from scale factor field */
		const int SCALE_FACTOR_MASK	= 0x0000001F;
		/// <summary>
		/// Layout of the scale factor word: bits 0 to 4 hold the factor, and bits 5 to 11 are
		/// single flags.
		/// </summary>
		const int MULT_DIV_MASK		= 0x00000020;
		const int VOL1_MASK			= 0x00000040;
		const int SPANSWE_MASK		= 0x00000080;
		const int OPT_YEAR_MASK		= 0x00000100;
		const int EQ_MONTH_MASK		= 0x00000200;
		const int FEED_OCA_MASK		= 0x00000400;
		const int STALE_MASK		= 0x00000800;

		/*-----------------------------------------------------------------*/
		/* masks for extracting attribute fields from xlists field */
		const int XLISTS_MASK       = 0x0007;
		/// <summary>
		/// Layout of xlists: bits 0 to 2 hold a small count read by XLists, and each higher bit is
		/// one flag.
		/// </summary>
		const int CHECK_TICS_MASK   = 0x0008;
		const int NEWDAY_MASK       = 0x0010;
		const int ACTIVE_MASK       = 0x0020;
		const int OPT_ULIST_MASK    = 0x0040;
		const int VOL_FLAG_MASK     = 0x0080;
		const int NEWS_ALERT_MASK	= 0x0100;
		const int HIGH52_ALERT_MASK	= 0x0200;
		const int LOW52_ALERT_MASK	= 0x0400;
		const int IN_BASKET_MASK	= 0x0800;
		const int WS_IN_SYNCH_MASK	= 0x1000;
		const int CHK_RAP_MASK		= 0x2000;
		const int FEED_RSVD1_MASK	= 0x4000;
		const int FEED_RSVD2_MASK	= 0x8000;

		/*-----------------------------------------------------------------*/

		const int DAY = 60 * 24;

		/// <summary>
		/// Static, so tick stamps come from one counter shared by every record. It is
		/// pre-incremented, so the first stamp handed out is 1 and each update gets a higher stamp
		/// than any earlier one.
		/// </summary>
		static int curtickstamp = 0;

		/// <summary>
		/// The pool is built with 4 and the block size 512.
		/// </summary>
		private const int MtabSetSize = 4;
		private static ByteArraySet byteArraySet;
		/// <summary>
		/// Static scratch area sized for the whole tick buffer, shared by every instance through
		/// tick_flush.
		/// </summary>
		private static byte[] tmpBuf;
		/// <summary>
		/// Entry n-1 masks the low n hex digits. Entry 7 is -1, all 32 bits, so a count of 8
		/// replaces the whole price in adjustPrice.
		/// </summary>
		private static int[] nybbleMask;

		/// <summary>
		/// The record owned by this instance, taken from the pool. Every non-cached property reads
		/// or writes it in place.
		/// </summary>
		protected byte[] myRawData;

		static LegacyInstrument()
		{
			// Built once per type, before any instance exists, so the pool and scratch buffer are
			// ready for the first factory call.
			nybbleMask = new int[] { 0x0000000F, 0x000000FF, 0x00000FFF, 0x0000FFFF, 0x000FFFFF, 0x00FFFFFF, 0x0FFFFFFF, -1 };
			byteArraySet = new ByteArraySet(MtabSetSize, MTAB_BLK_SZ);
			tmpBuf = new byte[TICKBUFLEN * TICK_SIZE];
		}

		internal static SelreVel.Core.API.Util.ByteArraySet myByteArraySet
		{
			get
			{
				return byteArraySet;
			}
		}
		/// <summary>
		/// Chooses the subclass from the type and union-mask words at offset within msg: the bond
		/// type first, then union bits in a fixed order, and LegacyInstrument itself when nothing
		/// matches. The chosen constructor copies the bytes.
		/// </summary>
		public static LegacyInstrument LegacyInstrumentFactory(byte[] msg, int offset, int length)
		{
			int type = BytePacker.unpack2ByteNum(msg, offset + TYPE_OFFSET);
			int mask = BytePacker.unpack2ByteNum(msg, offset + UNION_MASK_OFFSET);

			if (getIsBond(type))
			{
				return new LegacyBond(msg, offset, length);
			}
			else if (getIsForex(mask))
			{
				return new LegacyForex(msg, offset, length);
			}
			else if (getIsStock(mask))
			{
				return new LegacyStock(msg, offset, length);
			}
			else if (getIsIndex(mask))
			{
				return new LegacyIndex(msg, offset, length);
			}
			else if (getIsFuture(mask))
			{
				return new LegacyFuture(msg, offset, length);
			}
			else if (getIsOption(mask))
			{
				return new LegacyOption(msg, offset, length);
			}
			else if (getIsSpread(mask))
			{
				return new LegacySpread(msg, offset, length);
			}
			else
			{
				return new LegacyInstrument(msg, offset, length);
			}
		}
		/// <summary>
		/// Same choice as LegacyInstrumentFactory, but for a whole record starting at index 0. The
		/// update methods use it to clone the current bytes into a new instance of the same kind.
		/// </summary>
		private static LegacyInstrument LegacyInstrumentUpdateFactory(byte[] newRawData)
		{
			int type = BytePacker.unpack2ByteNum(newRawData, TYPE_OFFSET);
			int mask = BytePacker.unpack2ByteNum(newRawData, UNION_MASK_OFFSET);

			if (getIsBond(type))
			{
				return new LegacyBond(newRawData);
			}
			else if (getIsForex(mask))
			{
				return new LegacyForex(newRawData);
			}
			else if (getIsStock(mask))
			{
				return new LegacyStock(newRawData);
			}
			else if (getIsIndex(mask))
			{
				return new LegacyIndex(newRawData);
			}
			else if (getIsFuture(mask))
			{
				return new LegacyFuture(newRawData);
			}
			else if (getIsOption(mask))
			{
				return new LegacyOption(newRawData);
			}
			else if (getIsSpread(mask))
			{
				return new LegacySpread(newRawData);
			}
			else
			{
				return new LegacyInstrument(newRawData);
			}
		}
		/// <summary>
		/// Copies as many bytes as the pooled array holds, starting at offset; length does not
		/// limit the copy. msg must therefore hold at least offset plus the block size bytes, or
		/// the loop throws.
		/// </summary>
		protected LegacyInstrument(byte[] msg, int offset, int length)
		{
			// copy portion of byte[] msg into the byte array used in this object
			myRawData = myByteArraySet.getByteArray();

			for (int indx = 0; indx < myRawData.Length; indx++)
			{
				myRawData[indx] = msg[indx + offset];
			}
			msg = null;

			// Must run after the copy, because it caches fields from the copied bytes.
			init();
		}
		/// <summary>
		/// CopyTo writes all of newRawData from index 0, so the source must be no longer than the
		/// pooled array. The caller keeps its own array.
		/// </summary>
		protected LegacyInstrument(byte[] newRawData)
		{
			myRawData = myByteArraySet.getByteArray();
			newRawData.CopyTo(myRawData, 0);
			newRawData = null;
			init();
		}
		/// <summary>
		/// Caches the words that the flag and scale properties decode on every read. Later writes
		/// to those words must go through the setters that update both the cache and the raw bytes.
		/// </summary>
		private void init()
		{
			inum = BytePacker.unpack4ByteNum(myRawData, INUM_OFFSET);

			scale_mask = BytePacker.unpack2ByteNum(myRawData, SCALE_OFFSET);
			scale_factor = BytePacker.unpack2ByteNum(myRawData, SCALE_FACTOR_OFFSET);
			xlists = BytePacker.unpack2ByteNum(myRawData, XLISTS_OFFSET);
		}

		/// <summary>
		/// Adds eleven current values, with LastTime as minutes and UpDOC as days, then folds the
		/// high half into the low half. For example, a sum of 0x00012345 gives 0x2345 + 0x0001 =
		/// 0x2346. The result is compared with an MTAB_chksum field.
		/// </summary>
		private ushort AS_chksum(LegacyInstrument inst)
		{
			int value = inst.Open +
			inst.High +
			inst.Low +
			inst.Trade +
			inst.Bid +
			inst.Ask +
			inst.Volume +
			inst.Last +
			(int)AspenDate.getMinsSince1900(inst.LastTime) +
			inst.Prev +
			AspenDate.getDaysSince1900(inst.UpDOC);

			return (ushort)((value & 0xffff) + (value >> 16));
		}
		/// <summary>
		/// Rolls the record into a new day. Prev takes the settle for derivatives that have one,
		/// otherwise the last trade, and most per-day prices, sizes and counters go back to empty.
		/// </summary>
		private void new_day(LegacyInstrument inst)
		{
			int price;
			if (inst is LegacyDerivative && inst.Settle >= -2147483640)
			{
				price = inst.Settle;
			}
			else
			{
				price = inst.Trade;
			}

			// Values below -2147483640 count as missing throughout this class, so Prev is only
			// overwritten with a real price.
			if (price >= -2147483640)
			{
				inst.Prev = price;
			}

			inst.Net = inst.Volume = InstEnums.NoNum;
			inst.Last = inst.Trade = inst.High = inst.Low = inst.Open = InstEnums.NoNum;

			// FX and spread records keep their quotes across a day change; all other kinds lose
			// bid, ask, sizes, exchanges and times.
			if (inst.InstType != InstrumentType.FX &&
				inst.InstType != InstrumentType.SPREAD)
			{
				inst.Ask = inst.Bid = InstEnums.NoNum;
				inst.AskSize = inst.BidSize = 0;
				inst.AskExch = inst.BidExch = (byte)Exch.NONE;
				// DAY is 1440 minutes, one past the last minute of a day, and is written into the
				// time-of-day fields when there is no time.
				inst.AskTOD = inst.BidTOD = DAY;
			}

			inst.UpTick = inst.DnTick = 0;
			inst.TVol = 0;
			inst.TradeExch = (byte)Exch.NONE;
			inst.Tickstamp = ++curtickstamp;
			inst.Cycle++;
			inst.TradeTOD = DAY;
			inst.HoldPrice = InstEnums.NoNum;
			inst.NewDay = true;
			inst.NewsAlert = false;
			inst.ClearBate();
			inst.LastSize = 0;
			inst.LastExch = (byte)Exch.NONE;
			inst.VWAP = inst.Value = InstEnums.NoNum;
			// Volume was set to NoNum above; this later write leaves it at 0.
			inst.Volume = 0;
			if (inst is LegacyDerivative)
			{
				// In this class these setters do nothing, so the values only change for types that
				// store them.
				inst.TotVol = inst.Settle = inst.Open2 = inst.Close2 = inst.Close = InstEnums.NoNum;
				if (inst is LegacyOption)
				{
					inst.UPriceAsk = inst.UPriceBid = InstEnums.NoNum;
				}
			}
		}

		/// <summary>
		/// Clones the record, marks the clone as flex, and applies the notice fields in order. If a
		/// checksum field does not match, it returns the clone's array to the pool and returns
		/// null; the current instance is never changed. Because fields apply in order, a checksum
		/// is compared against the values already applied, including any new_day reset.
		/// </summary>
		public LegacyInstrument UpdateFromFlexExtendedNotice(FlexExtendedNotice notice)
		{
			LegacyInstrument newInstrument = LegacyInstrumentUpdateFactory(myRawData);

			newInstrument.isFlex = true;

			foreach (FlexMTabField field in notice.Fields)
			{
				if (!updateMtabField(newInstrument, field))
				{
					myByteArraySet.recycleByteArray(newInstrument.LegacyContractRawBytes);
					return null;
				}
			}

			return newInstrument;
		}
		/// <summary>
		/// Each case casts with as, so the field object must be the subclass that matches its Field
		/// code, or the property read throws NullReferenceException. Codes with no case are ignored
		/// and count as success.
		/// </summary>
		private bool updateMtabField(LegacyInstrument inst, FlexMTabField field)
		{
			switch (field.Field)
			{
				case FlexMTabField.MTabField.MTAB_high:
					inst.High = (field as FlexMTabField.High).Value;
					break;
				case FlexMTabField.MTabField.MTAB_low:
					inst.Low = (field as FlexMTabField.Low).Value;
					break;
				case FlexMTabField.MTabField.MTAB_prev:
					inst.Prev = (field as FlexMTabField.Prev).Value;
					break;
				case FlexMTabField.MTabField.MTAB_open:
					inst.Open = (field as FlexMTabField.Open).Value;
					break;
				case FlexMTabField.MTabField.MTAB_volume:
					inst.Volume = (field as FlexMTabField.Vol).Value;
					break;
				case FlexMTabField.MTabField.MTAB_tvol:
					inst.TVol = (field as FlexMTabField.TVol).Value;
					break;
				case FlexMTabField.MTabField.MTAB_high52:
					inst.High52 = (field as FlexMTabField.High52).Value;
					break;
				case FlexMTabField.MTabField.MTAB_low52:
					inst.Low52 = (field as FlexMTabField.Low52).Value;
					break;
				case FlexMTabField.MTabField.MTAB_condition:
					inst.Condition = (field as FlexMTabField.Condition).Value;
					break;
				case FlexMTabField.MTabField.MTAB_high52_alert:
					inst.packHigh52Alert((field as FlexMTabField.High52Alert).Value);
					break;
				case FlexMTabField.MTabField.MTAB_low52_alert:
					inst.packLow52Alert((field as FlexMTabField.Low52Alert).Value);
					break;
				case FlexMTabField.MTabField.MTAB_eps:
					inst.EPS = (field as FlexMTabField.EPS).Value;
					break;
				case FlexMTabField.MTabField.MTAB_yield:
					inst.Yield = (field as FlexMTabField.Yield).Value;
					break;
				case FlexMTabField.MTabField.MTAB_byield:
					inst.BYield = (field as FlexMTabField.BYield).Value;
					break;
				case FlexMTabField.MTabField.MTAB_ayield:
					inst.AYield = (field as FlexMTabField.AYield).Value;
					break;
				case FlexMTabField.MTabField.MTAB_yield_hst:
					inst.YieldHst = (field as FlexMTabField.YieldHist).Value;
					break;
				case FlexMTabField.MTabField.MTAB_yield_chg:
					inst.YieldChg = (field as FlexMTabField.YieldChg).Value;
					break;
				case FlexMTabField.MTabField.MTAB_settle:
					inst.Settle = (field as FlexMTabField.Settle).Value;
					break;
				case FlexMTabField.MTabField.MTAB_oi:
					inst.OI = (field as FlexMTabField.OI).Value;
					break;
				case FlexMTabField.MTabField.MTAB_open2:
					inst.Open2 = (field as FlexMTabField.Open2).Value;
					break;
				case FlexMTabField.MTabField.MTAB_close:
					inst.Close = (field as FlexMTabField.Close).Value;
					break;
				case FlexMTabField.MTabField.MTAB_close2:
					inst.Close2 = (field as FlexMTabField.Close2).Value;
					break;
				case FlexMTabField.MTabField.MTAB_tot_oi:
					inst.TotOI = (field as FlexMTabField.TotOI).Value;
					break;
				case FlexMTabField.MTabField.MTAB_tot_vol:
					inst.TotVol = (field as FlexMTabField.TotVol).Value;
					break;
				case FlexMTabField.MTabField.MTAB_up_doc:
					inst.packUpDOC((field as FlexMTabField.UpDoc).Value);
					// The cycle goes up here and again inside new_day, so a weekday record gains 2
					// cycles and 2 tick stamps from this one field.
					inst.Cycle++;
					if (inst.RawDOC % DOC_WEEK <= DOC_FRIDAY)
					{
						new_day(inst);
					}
					inst.Tickstamp = ++curtickstamp;
					break;
				// This is the only case that reports failure. It makes the caller drop the whole
				// clone.
				case FlexMTabField.MTabField.MTAB_chksum:
					if (AS_chksum(inst) != (field as FlexMTabField.ChkSum).Value)
					{
						return false;
					}
					break;
				case FlexMTabField.MTabField.MTAB_bid:
					inst.Bid = (field as FlexMTabField.Bid).Value;
					break;
				case FlexMTabField.MTabField.MTAB_ask:
					inst.Ask = (field as FlexMTabField.Ask).Value;
					break;
				case FlexMTabField.MTabField.MTAB_trade:
					inst.Trade = (field as FlexMTabField.Trade).Value;
					break;
				case FlexMTabField.MTabField.MTAB_last:
					inst.Last = (field as FlexMTabField.Last).Value;
					break;
				case FlexMTabField.MTabField.MTAB_last_time:
					inst.packLastTime((field as FlexMTabField.LastTime).Value);
					break;
				case FlexMTabField.MTabField.MTAB_vwap:
					inst.VWAP = (field as FlexMTabField.VWAP).Value;
					break;
				case FlexMTabField.MTabField.MTAB_bid_sz:
					inst.BidSize = (field as FlexMTabField.BidSize).Value;
					break;
				case FlexMTabField.MTabField.MTAB_ask_sz:
					inst.AskSize = (field as FlexMTabField.AskSize).Value;
					break;
				// The depth setters called by this case and those below do nothing in this class.
				case FlexMTabField.MTabField.MTAB_bid_ask_base:
					inst.setStockBidAskBase((field as FlexMTabField.BidAskBase).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_1:
					inst.setStockBidDelta(0, (field as FlexMTabField.BidDelta1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_1:
					inst.setStockAskDelta(0, (field as FlexMTabField.AskDelta1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_sz_1:
					inst.setStockBidSize(0, (field as FlexMTabField.BidSize1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_sz_1:
					inst.setStockAskSize(0, (field as FlexMTabField.AskSize1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_tb_1:
					inst.setStockBidTB(0, (field as FlexMTabField.BidTB1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_tb_1:
					inst.setStockAskTB(0, (field as FlexMTabField.AskTB1).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_2:
					inst.setStockBidDelta(1, (field as FlexMTabField.BidDelta2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_2:
					inst.setStockAskDelta(1, (field as FlexMTabField.AskDelta2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_sz_2:
					inst.setStockBidSize(1, (field as FlexMTabField.BidSize2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_sz_2:
					inst.setStockAskSize(1, (field as FlexMTabField.AskSize2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_tb_2:
					inst.setStockBidTB(1, (field as FlexMTabField.BidTB2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_tb_2:
					inst.setStockAskTB(1, (field as FlexMTabField.AskTB2).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_3:
					inst.setStockBidDelta(2, (field as FlexMTabField.BidDelta3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_3:
					inst.setStockAskDelta(2, (field as FlexMTabField.AskDelta3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_sz_3:
					inst.setStockBidSize(2, (field as FlexMTabField.BidSize3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_sz_3:
					inst.setStockAskSize(2, (field as FlexMTabField.AskSize3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_tb_3:
					inst.setStockBidTB(2, (field as FlexMTabField.BidTB3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_tb_3:
					inst.setStockAskTB(2, (field as FlexMTabField.AskTB3).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_4:
					inst.setStockBidDelta(3, (field as FlexMTabField.BidDelta4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_4:
					inst.setStockAskDelta(3, (field as FlexMTabField.AskDelta4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_sz_4:
					inst.setStockBidSize(3, (field as FlexMTabField.BidSize4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_sz_4:
					inst.setStockAskSize(3, (field as FlexMTabField.AskSize4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_bid_tb_4:
					inst.setStockBidTB(3, (field as FlexMTabField.BidTB4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_ask_tb_4:
					inst.setStockAskTB(3, (field as FlexMTabField.AskTB4).Value);
					break;
				case FlexMTabField.MTabField.MTAB_value:
					inst.Value = (field as FlexMTabField.Value).Value;
					break;
				case FlexMTabField.MTabField.MTAB_expire:
					inst.pack_Expire((field as FlexMTabField.Expire).Value);
					break;
				case FlexMTabField.MTabField.MTAB_tradeside:
					inst.TradeSide = (field as FlexMTabField.TradeSide).Value;
					break;
				case FlexMTabField.MTabField.MTAB_all_field_request:
					break;
			}
			return true;
		}
		/// <summary>
		/// Replaces the low nybbleCount hex digits of price with those of newPartPrice. For
		/// example, price 0x00012345, part 0x9A and count 2 give 0x00012300 | 0x9A = 0x0001239A.
		/// The count must be 1 to 8, or the mask lookup goes out of range; callers only pass
		/// positive counts.
		/// </summary>
		private static int adjustPrice(int price, int newPartPrice, int nybbleCount)
		{
			price &= ~nybbleMask[nybbleCount - 1];
			price |= newPartPrice & nybbleMask[nybbleCount - 1];
			return price;
		}
		/// <summary>
		/// Replaces the bid without recording a tick. Only notice parts that are greater than zero
		/// are applied, the price is patched by nybbles, and the size is repacked. The time of day
		/// is the hour and minute of the decoded time, with no zone conversion. Unlike
		/// do_last_put_con, it changes neither the tick stamp nor the cycle.
		/// </summary>
		private static void rbid(LegacyInstrument newInst,
		FlexPriceNotice notice)
		{
			int priceCopy = newInst.Bid;
			int volumeCopy = newInst.BidSize;
			int exchCopy = newInst.BidExch;
			int timeCopy = newInst.BidTOD;
			if (notice.PriceCnt > 0)
			{
				priceCopy = adjustPrice(priceCopy, notice.Price, notice.PriceCnt);
			}
			if (notice.Volume > 0)
			{
				// The setter stores the packed form, so the size is packed before it is stored;
				// for example, 500 becomes 0x8005.
				volumeCopy = reverseSizeCheck(notice.Volume);
			}
			if (notice.Exch > 0)
			{
				exchCopy = notice.Exch;
			}
			if (notice.Time > 0)
			{
				DateTime time = AspenDate.minsSince1900Factory(notice.Time);
				timeCopy = time.Hour * 60 + time.Minute;
			}
			newInst.Bid = priceCopy;
			newInst.BidSize = volumeCopy;
			newInst.BidExch = exchCopy;
			newInst.BidTOD = timeCopy;
		}
		/// <summary>
		/// Mirror of rbid for the ask fields, with the same rules.
		/// </summary>
		private static void rask(LegacyInstrument newInst,
		FlexPriceNotice notice)
		{
			int priceCopy = newInst.Ask;
			int volumeCopy = newInst.AskSize;
			int exchCopy = newInst.AskExch;
			int timeCopy = newInst.AskTOD;
			if (notice.PriceCnt > 0)
			{
				priceCopy = adjustPrice(priceCopy, notice.Price, notice.PriceCnt);
			}
			if (notice.Volume > 0)
			{
				volumeCopy = reverseSizeCheck(notice.Volume);
			}
			if (notice.Exch > 0)
			{
				exchCopy = notice.Exch;
			}
			if (notice.Time > 0)
			{
				DateTime time = AspenDate.minsSince1900Factory(notice.Time);
				timeCopy = time.Hour * 60 + time.Minute;
			}
			newInst.Ask = priceCopy;
			newInst.AskSize = volumeCopy;
			newInst.AskExch = exchCopy;
			newInst.AskTOD = timeCopy;
		}

		/// <summary>
		/// R_BID and R_ASK only replace the quote. Every other notice type goes through
		/// last_put_con, which changes nothing but isFlex for types other than ASK, BID, SETTLE and
		/// TRADE.
		/// </summary>
		public LegacyInstrument UpdateFromFlexPriceNotice(FlexPriceNotice notice)
			
		{
			LegacyInstrument newInst = LegacyInstrumentUpdateFactory(myRawData);
			newInst.isFlex = true;
			if (notice.getType() == FlexSingleContractNotice.NOTICE_TYPE.R_BID)
			{
				rbid(newInst, notice);
			}
			else if (notice.getType() == FlexSingleContractNotice.NOTICE_TYPE.R_ASK)
			{
				rask(newInst, notice);
			}
			else
			{
				last_put_con(newInst, notice);
			}
			return newInst;
		}
		private static bool filter_previous_settle(LegacyInstrument inst)
		{
            if (inst.Bate.MyBateCode != AspenBate.BateCode.SETTLE)
            {
                return false;
            }

			// Must look through ticks to find previous settle.
			for (int i = 1; i <= TICKBUFLEN; i++)
			{
				int cnt;
				if ((cnt = inst.TickCnt - i) < 0)
				{
					cnt += TICKBUFLEN;
				}
				AspenBate bate = inst.getTickBate(cnt);
				if (bate.MyBateCode == AspenBate.BateCode.SETTLE)
				{
					// mark it to duplicate
					inst.setTickBate(cnt, bate.PackedBate | (0x1000 >> 2));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns a price notice into the arguments for do_last_put_con. The time and exchange
		/// default to the record's current values when the notice omits them, the price is the
		/// current field patched by nybbles, and the bate code is 1 for trade, 2 for bid, 3 for ask
		/// and 4 for settle.
		/// </summary>
		private void last_put_con(LegacyInstrument inst,
		FlexPriceNotice notice)
		{
			int price;
			int bate;
			int newTime;
			if (notice.Time > 0)
			{
				newTime = notice.Time;
			}
			else
			{
				newTime = (int)AspenDate.getMinsSince1900(inst.LastTime);
			}
			int tickSize;
			int exch;
			if (notice.Exch > 0)
			{
				exch = notice.Exch;
			}
			else
			{
				exch = inst.LastExch;
			}
			// The size is the notice volume when it is positive, otherwise the current size. When
			// the current size is NoNum, the notice volume is used anyway, which here is zero or
			// less. Settle always uses zero when the notice gives no volume.
			switch (notice.getType())
			{
				case FlexSingleContractNotice.NOTICE_TYPE.ASK:
				{
					price = inst.Ask;
					if (notice.PriceCnt > 0)
					{
						price = adjustPrice((int) inst.Ask, notice.Price, notice.PriceCnt);
					}
					bate = 3;

					if (notice.Volume > 0)
					{
						tickSize = notice.Volume;
					}
					else if (inst.AskSize == NoNum)
					{
						tickSize = notice.Volume;
					}
					else
					{
						tickSize = inst.AskSize;
					}
				}
					break;
				case FlexSingleContractNotice.NOTICE_TYPE.BID:
				{
					price = inst.Bid;
					if (notice.PriceCnt > 0)
					{
						price = adjustPrice((int) inst.Bid, notice.Price, notice.PriceCnt);
					}
					bate = 2;

					if (notice.Volume > 0)
					{
						tickSize = notice.Volume;
					}
					else if (inst.BidSize == NoNum)
					{
						tickSize = notice.Volume;
					}
					else
					{
						tickSize = inst.BidSize;
					}
				}
					break;
				case FlexSingleContractNotice.NOTICE_TYPE.SETTLE:
				{
					price = inst.Settle;
					if (notice.PriceCnt > 0)
					{
						price = adjustPrice((int) inst.Settle, notice.Price, notice.PriceCnt);
					}
					bate = 4;

					if (notice.Volume > 0)
					{
						tickSize = notice.Volume;
					}
					else
					{
						tickSize = 0;
					}
				}
					break;
				case FlexSingleContractNotice.NOTICE_TYPE.TRADE:
				{
					price = inst.Trade;
					if (notice.PriceCnt > 0)
					{
						price = adjustPrice((int) inst.Trade, notice.Price, notice.PriceCnt);
					}
					bate = 1;

					if (notice.Volume > 0)
					{
						tickSize = notice.Volume;
					}
					else if (inst.TradeSize == NoNum)
					{
						tickSize = notice.Volume;
					}
					else
					{
						tickSize = inst.TradeSize;
					}
				}
					break;
				default:
					return;
			}
			// Prices below Instrument.MinNum are dropped, with no change to the record.
			if (price < Instrument.MinNum)
			{
				return;
			}
			// The packed size goes into newTickSize, which is stored in the size fields; the plain
			// count goes into newTickVolume, which drives the counters.
			int tickVolume = reverseSizeCheck(tickSize);
			do_last_put_con(inst, price, bate, newTime, tickVolume, tickSize, exch);
		}

		/// <summary>
		/// Applies one bid, ask, trade or settle tick: it sets the last fields, decides which
		/// quotes the price clears, extends high and low when the trade rules allow, updates the
		/// trade, direction and net fields, the current bar and the tick buffer, and finally bumps
		/// the tick stamp and cycle.
		/// </summary>
		private void do_last_put_con(LegacyInstrument inst, int newPrice, int newBate, int newTime, int newTickSize, int newTickVolume, int newExch)
		{
			// Consolidates all bate codes into one generic update.
			bool recalcHiLo = true;

			int oldTrade = inst.Trade;

			TradeRules tradeRules = inst.TradeRules;

			inst.Last = newPrice;

			// 0x02F8 keeps bits 3 to 7 and bit 9 of the previous bate and takes the low three bits
			// from the new code. For example, a previous bate of 0x0251 with new code 2 gives
			// 0x0250 | 2 = 0x0252.
			newBate |= inst.Bate.PackedBate & 0x02F8;
			
			inst.packLastTime(newTime);
			DateTime time = AspenDate.minsSince1900Factory(newTime);
			// The time of day is taken in UTC using the zone of the first open/close period, so a
			// record needs at least one period.
			DateTime gmt = AspenTimeZoneInfo.ConvertToUTC(inst.OpenCloseTimes[0].TZInfo, time);
			int tod = gmt.Hour * 60 + gmt.Minute;
			inst.LastSize = newTickSize;
			inst.LastExch = (byte)newExch;

			bool hitBid;
			bool hitAsk;
			// PRCXBA clears a quote that the price reaches, while HLXBA clears only a quote the
			// price passes. With a bid of 100 and a price of 100, PRCXBA clears the bid and HLXBA
			// does not.
			if ((tradeRules & TradeRules.PRCXBA) != 0)
			{
				hitBid = (newPrice <= inst.Bid);
				hitAsk = (newPrice >= inst.Ask);
			}
			else if ((tradeRules & TradeRules.HLXBA) != 0)
			{
				hitBid = (newPrice < inst.Bid);
				hitAsk = (newPrice > inst.Ask);
			}
			else
			{
				hitBid = hitAsk = false;
			}

	        // packedBate starts from the merged bate. The high, low, direction and exchange bits
	        // below are set on it before it is stored.
	        int packedBate = newBate;

			if ((tradeRules & TradeRules.PRCOHL) != 0)
			{
				inst.Low = inst.High = inst.Open = newPrice;
			}

			 bool newLow = false;
	         bool newHigh  = false;
	         bool tickPerMtab = false;
	         // big: 0 means only the bate is stored; 1 means a full trade update; 2 means
	         // direction, net, open and bar updates without touching the trade fields. tickPerMtab
	         // marks ticks that feed the current bar.
	         int big = 0;

			// The low three bits hold the bate code set by last_put_con.
			switch (packedBate & 0x0007)
			{
				case 1: // trade
					newHigh = newLow = tickPerMtab = true;
					big = 1;
					if ((tradeRules & TradeRules.TRDXBA) != 0)
					{
						hitBid = hitAsk = true;
					}
					break;
				case 2: // bid
					hitBid = false;
					inst.BidSize = newTickSize;
					inst.Bid = (int)(newPrice);
					inst.BidTOD = tod;
					inst.BidExch = (byte)newExch;
					if ((tradeRules & TradeRules.MIDTRD) != 0)
					{
						int ask = inst.Ask;
						if (ask != InstEnums.NoNum)
						{
							// The midpoint uses an arithmetic shift: bid 101 and ask 104 give 205
							// >> 1 = 102. If the opposite side is missing, nothing is flagged, so
							// big stays 0 and only the bate is stored.
							newPrice = (newPrice + ask) >> 1;
							newHigh = newLow = tickPerMtab = true;
							big = 1;
						}
					}
					else
					{
						newLow = (tradeRules & TradeRules.BIDLO) != 0;
						newHigh = (tradeRules & TradeRules.BIDHI) != 0;
						if ((tradeRules & TradeRules.BIDTRD) != 0)
						{
							tickPerMtab = true;
							big = 1;
							// A price outside the current range on a side that may not move gives
							// big = 2, so the trade fields keep their values. HLRANGE also keeps
							// such a tick out of the tick buffer.
							if ((!newLow && newPrice < inst.Low) || (!newHigh && newPrice > inst.High))
							{
								big = 2;
								if ((tradeRules & TradeRules.HLRANGE) != 0)
								{
									recalcHiLo = false;
								}
							}
						}
						else if (inst.ChkRap)
						{
							recalcHiLo = false;
						}
					}
					break;
				case 3: // ask
					hitAsk = false;
					inst.AskSize = newTickSize;
					inst.Ask = (int)(newPrice);
					inst.AskTOD = tod;
					inst.AskExch = (byte)newExch;
					if ((tradeRules & TradeRules.MIDTRD) != 0)
					{
						int bid = inst.Bid;
						if (bid != InstEnums.NoNum)
						{
							newPrice = (newPrice + bid) >> 1;
							newHigh = newLow = tickPerMtab = true;
							big = 1;
						}
					}
					else
					{
						newLow = (tradeRules & TradeRules.ASKLO) != 0;
						newHigh = (tradeRules & TradeRules.ASKHI) != 0;
						if ((tradeRules & TradeRules.ASKTRD) != 0)
						{
							tickPerMtab = true;
							big = 1;
							if ((!newLow && newPrice < inst.Low) || (!newHigh && newPrice > inst.High))
							{
								big = 2;
								if ((tradeRules & TradeRules.HLRANGE) != 0)
								{
									recalcHiLo = false;
								}
							}
						}
						else if (inst.ChkRap)
						{
							recalcHiLo = false;
						}
					}
					break;
				case 4: // settle
					big = 1;
					// A settle clears both quotes and may extend both the high and the low.
					hitBid = newHigh = newLow = hitAsk = true;
					if (inst is LegacyDerivative)
					{
						inst.Settle = newPrice;
					}
					break;
			}

			if (hitBid)
			{
				inst.Bid = InstEnums.NoNum;
				inst.BidSize = 0;
				inst.BidTOD = DAY;
				inst.BidExch = (byte)Exch.NONE;
			}
			if (hitAsk)
			{
				inst.Ask = InstEnums.NoNum;
				inst.AskSize = 0;
				inst.AskTOD = DAY;
				inst.AskExch = (byte)Exch.NONE;
			}
			// A missing high is stored as a very low sentinel, so the first real price always
			// passes >= and becomes the high.
			if (newHigh)
			{
				packedBate &= ~0x0040;
				if (newPrice >= inst.High)
				{
					packedBate |= 0x0040;
					inst.High = newPrice;
					big = 1;
				}
			}
			if (newLow)
			{
				packedBate &= ~0x0080;
				// The low needs the explicit missing check, because a missing low is lower than
				// any real price and <= alone would never replace it.
				if (newPrice <= inst.Low || inst.Low < -2147483640)
				{
					packedBate |= 0x0080;
					inst.Low = newPrice;
					big = 1;
				}
			}

			if (big > 0)
			{
				if (big == 1)
				{
					// With no previous trade, the direction is measured against Prev.
					if (oldTrade == InstEnums.NoNum)
					{
						oldTrade = inst.Prev;
					}
					inst.Trade = newPrice;
					inst.TradeTOD = tod;
					inst.TradeExch = (byte)newExch;
					inst.TradeSize = newTickSize;
				}
				// When the tick size is above 1 and the type code is not 1, Volume is copied from
				// TVol.
				if (newTickVolume > 1 && inst.InstType.Type != 1)
				{
					inst.Volume = inst.TVol;
				}
				// An uptick needs a real previous trade. A missing previous trade is so low that
				// it never produces a downtick either, and with an equal price both direction bits
				// are cleared.
				if (newPrice > oldTrade && oldTrade >= -2147483640)
				{
					packedBate &= (~0x0020);
					packedBate |= 0x0010;
				}
				else if (newPrice < oldTrade)
				{
					packedBate &= (~0x0010);
					packedBate |= 0x0020;
				}
				else if (newPrice == oldTrade)
				{
					packedBate &= (~0x0010);
					packedBate &= (~0x0020);
				}
				// Bits 0x0200 and 0x0008 mark the two named exchanges. Any other exchange clears
				// both bits.
				if (newExch == (char)Exch.BLOOMBERGPE)
				{
					packedBate |= 0x0200;
					packedBate &= ~0x0008;
				}
				else if (newExch == (char)Exch.SUNGARD)
				{
					packedBate &= ~0x0200;
					packedBate |= 0x0008;
				}
				else
				{
					packedBate &= ~0x0200;
					packedBate &= ~0x0008;
				}
				// Only ticks that reach this branch update TradeBate. When big is 0, only Bate
				// changes.
				inst.Bate = inst.TradeBate = new AspenBate(packedBate);
				if ((packedBate & 0x0010) != 0)
				{
					inst.UpTick += newTickVolume;
				}
				else if ((packedBate & 0x0020) != 0)
				{
					inst.DnTick += newTickVolume;
				}
				if (inst.Prev >= -2147483640)
				{
					inst.Net = newPrice - inst.Prev;
				}
				if (inst.Open < -2147483640)
				{
					inst.Open = newPrice;
				}
				if (tickPerMtab)
				{
					// Only ticks flagged as trade-like extend or start the current bar.
					update_bars(inst, newPrice, newTime, newTickVolume);
				}
			}
			else
			{
				inst.Bate = new AspenBate(packedBate);
			}

			if (recalcHiLo)
			{
				update_ticks(inst);
			}
			// Every tick, including ones that change only the bate, gets a new stamp and cycle.
			inst.Tickstamp = ++curtickstamp;
			inst.Cycle++;
		}
		/// <summary>
		/// Extends the current bar while LastTimeRaw falls inside [Time, Time + interval);
		/// otherwise it starts a new bar whose time is rounded down to the interval. For example,
		/// with an interval of 5 and a last time of 1003, the new bar time is 1000. It edits the
		/// cached bar object and writes it back through the setter, which drops the cache.
		/// </summary>
		private static void update_bars(LegacyInstrument inst, int newPrice, int newTime, int newTickVolume)
		{
			int interval = mellaRex.DefaultConfig.ServerIntradayBarWidth;

			BarBuffer cbar;
			cbar = inst.CBar;
			// If the bar starts after the last time, its time is reset to 0, so the range test
			// below fails and a new bar begins.
			if (cbar.Time > inst.LastTimeRaw)
			{
				cbar.Time = 0;
			}

			if (inst.LastTimeRaw < cbar.Time + interval)
			{
				cbar.Close = newPrice;
				if (newPrice > cbar.High)
				{
					cbar.High = newPrice;
				}
				if (newPrice < cbar.Low)
				{
					cbar.Low = newPrice;
				}
				// Ticks only accumulate from positive volumes; a new bar starts at 0 when the
				// volume is not positive.
				if (newTickVolume > 0)
				{
					cbar.Ticks += newTickVolume;
				}
			}
			else
			{
				if (newTickVolume > 0)
				{
					cbar.Ticks = newTickVolume;
				}
				else
				{
					cbar.Ticks = 0;
				}
				cbar.Close = cbar.Open = cbar.High = cbar.Low = newPrice;
				cbar.Time = inst.LastTimeRaw / interval * interval;
			}

			inst.CBar = cbar;
		}
		/// <summary>
		/// Appends the last price to the tick buffer, with its minute time, packed size, and bate
		/// combined with the shifted exchange code. Ticks with no price or a zero time are skipped.
		/// </summary>
		private static void update_ticks(LegacyInstrument inst)
		{
			// Only call this code if Price != NODATA
			int value = inst.Last;
			if (value < -2147483640)
			{
				return;
			}

			int date = inst.LastTimeRaw;
			if (date == 0)
			{
				return;
			}
			// A full buffer is flushed first. That sets TickCnt to 0, so the new tick overwrites
			// slot 0.
			if (inst.TickCnt >= TICKBUFLEN)
			{
				tick_flush(inst);
			}

			// Post-increment returns the slot to write and advances the count in one step.
			int index = inst.TickCnt++;

			inst.setFullTick(index, date, value, inst.LastSizeRaw, inst.Bate.PackedBate |
					AspenBate.shiftCharExchange((char)inst.LastExch));
		}
		/// <summary>
		/// With a full buffer, as update_ticks calls it, the copy branch is skipped and only the
		/// count is reset. The finally block resets TickCnt to 0 even if a copy throws, and the
		/// catch discards the exception.
		/// </summary>
		private static void tick_flush(LegacyInstrument inst)
		{
			try
			{
				if (inst.TickCnt < TICKBUFLEN)
				{
					int count = TICKBUFLEN - inst.TickCnt;
					inst.copyTicksTo(inst.TickCnt, tmpBuf, count);
					for (int i = 0; i < inst.TickCnt; i++)
					{
						inst.copyTick(count + i, i);
					}
					inst.copyTicksFrom(tmpBuf, inst.TickCnt, count);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				inst.TickCnt = 0;
			}
		}

        /// <summary>
        /// Builds the next record from a notice: a 512-byte message replaces the whole record.
        /// Otherwise the message is a run of (skip, length, bytes) groups applied over a copy of
        /// the current bytes. The factory copies the result into the new instance's own pool array,
        /// so the work array goes back to the pool at once.
        /// </summary>
        public LegacyInstrument UpdateFromNotice(byte[] msg, int msgLen, int checkSum)
		{
			byte[] newData = myByteArraySet.getByteArray();

			if (msgLen == 512)
			{
				msg.CopyTo(newData, 0);
			}
			else
			{
				myRawData.CopyTo(newData, 0);

				int oldPos = 0;
				int newPos = 0;
				int msgEnd = Math.Min(msgLen, msg.Length);

				do
				{
					if (newPos >= msgEnd)
					{
						break;
					}
					// Each group adds one skip byte (0 to 255) to the write position, then copies
					// length bytes. For example, [10, 3, a, b, c, 5, 2, d, e] writes a, b, c at 10
					// to 12 and d, e at 18 and 19, leaving the position at 20.
					oldPos += msg[newPos++];
					if (oldPos >= 512 || newPos >= msgEnd)
					{
						break;
					}
					int newLen = msg[newPos++];
					if (newLen > 0)
					{
						// A group that would run past the message or the record ends the patch;
						// the groups before it stay applied.
						if (newPos + newLen > msgEnd || oldPos + newLen > newData.Length)
						{
							break;
						}
						Array.Copy(msg, newPos, newData, oldPos, newLen);
						oldPos += newLen;
						newPos += newLen;
					}
				} while (oldPos < 512);
			}
			LegacyInstrument newInstrument = LegacyInstrumentUpdateFactory(newData);
			myByteArraySet.recycleByteArray(newData);

			return newInstrument;
		}

		internal override byte[] LegacyContractRawBytes
		{
			get
			{
				return myRawData;
			}
		}

		/// <summary>
		/// Decodes a packed 2-byte size: 0x0123 gives 291, and 0x8005 gives 5 * 100 = 500.
		/// </summary>
		internal static int sizeCheck(int origSize)
		{
			int value = origSize & 0x7FFF;

			// If the last (15th) bit is set, it is rounded lot.
			if ((origSize & 0x8000) != 0)
			{
				value *= 100;
			}

			return value;
		}

		/// <summary>
		/// Packs whole hundreds into the rounded form: 500 becomes 0x8005 and 250 stays 250. Zero
		/// is a multiple of 100, so it becomes 0x8000, which decodes back to 0 but is no longer a
		/// raw 0.
		/// </summary>
		private static int reverseSizeCheck(int size)
		{
			if (size % 100 == 0)
			{
				size /= 100;
				size |= 0x8000;
			}
			return size;
		}
		private static bool getIsBond(int type)
		{
			return (type & T_BOND) != 0;
		}
		private static bool getIsStock(int mask)
		{
			return (mask & M_STK) != 0;
		}
		private static bool getIsForex(int mask)
		{
			return (mask & M_FX) != 0;
		}
		private static bool getIsIndex(int mask)
		{
			return (mask & M_IX) != 0;
		}
		private static bool getIsFuture(int mask)
		{
			return (mask & M_FUT) != 0;
		}
		private static bool getIsOption(int mask)
		{
			return (mask & M_OPT) != 0;
		}
		private static bool getIsSpread(int mask)
		{
			return (mask & M_SPR) != 0;
		}

		public override int ServerInum
		{
			get
			{
				return inum;
			}
		}
		/// <summary>
		/// The record size is the same 512 used by the pool, UpdateFromNotice and the tick layout.
		/// </summary>
		internal override int LegacyInstrumentSize
		{
			get
			{
				return MTAB_BLK_SZ;
			}
		}
		public override int MaxPeriods
		{
			get
			{
				return MAXPERIODS;
			}
		}
		public override int MaxBidAsk
		{
			get
			{
				return MAX_BID_ASK;
			}
		}
		public override int MaxBidAskDelta
		{
			get
			{
				return MAX_BID_ASK_DELTA;
			}
		}
		public override int MaxDivs
		{
			get
			{
				return MAX_DIV;
			}
		}
		public override int MaxForwards
		{
			get
			{
				return MAX_FORWARDS;
			}
		}
		public override int MaxSesHighLows
		{
			get
			{
				return MAX_SES_HIGH_LOWS;
			}
		}
		public override int TickBufLen
		{
			get
			{
				return TICKBUFLEN;
			}
		}
		/// <summary>
		/// Decoded once and kept in mySymbol, so later changes to the symbol bytes are not seen.
		/// </summary>
		internal override string Symbol
		{
			get
			{
				if (mySymbol == null)
				{
					mySymbol = BytePacker.unpackString(myRawData, SYMBOL_OFFSET);
				}

				return mySymbol;
			}
		}
		internal override string Description
		{
			get
			{
				if (myDescription == null)
				{
					// The description starts one byte past the end of the symbol text, so it
					// depends on Symbol being read first.
					myDescription = BytePacker.unpackString(myRawData, SYMBOL_OFFSET + Symbol.Length + 1);
				}
 
				return myDescription;
			}
			set
			{
				// Writes at the same computed offset with room for value.Length + 1 bytes; the
				// cached myDescription is not changed here.
				BytePacker.writeString(myRawData, value, SYMBOL_OFFSET + Symbol.Length + 1,
					value.Length + 1);
			}
		}
		public override bool IsFlex
		{
			get
			{
				return isFlex;
			}
			set
			{
				isFlex = value;
			}
		}
		public override int ExchNum
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, EXCHANGE_OFFSET);
			}
		}
		internal override void SetExchNum(int value)
		{
			BytePacker.pack2ByteNum(myRawData, EXCHANGE_OFFSET, value);
		}
		public override InstrumentType InstType
		{
			get
			{
				return InstrumentType.getInstrument(BytePacker.unpack2ByteNum(myRawData, TYPE_OFFSET));
			}
		}
		/// <summary>
		/// The float is read with BitConverter, which uses the machine's byte order, unlike the
		/// integer fields handled by BytePacker.
		/// </summary>
		public override float Dollars
		{
			get
			{
				return BitConverter.ToSingle(myRawData, DOLLARS_OFFSET);
			}
		}
		public override void SetDollars(float value)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, myRawData, DOLLARS_OFFSET, 4);
		}
		public override int Volatility
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, VLTY_OFFSET);
			}
		}
		internal override void SetVolatility(int value)
		{
			BytePacker.pack2ByteNum(myRawData, VLTY_OFFSET, value);
		}
		/// <summary>
		/// The 2-byte rule word is cast to flags that do_last_put_con tests bit by bit.
		/// </summary>
		public override TradeRules TradeRules
		{
			get
			{
				return (TradeRules)BytePacker.unpack2ByteNum(myRawData, TRULE_OFFSET);
			}
		}
		public override ScaleFactors Scale
		{
			get
			{
				// For example, a scale_mask of 0x0245 gives scale 5.
				return (ScaleFactors)(scale_mask & SCALE_MASK);
			}
		}
		internal override void SetScale(ScaleFactors value)
		{
			// Clears only the five scale bits, so the flag bits of the word survive. The word is
			// then written to both the cache and the raw bytes.
			scale_mask &= ~SCALE_MASK;
			scale_mask |= (int)value & SCALE_MASK;
			BytePacker.pack2ByteNum(myRawData, SCALE_OFFSET, scale_mask);
		}
		public override bool Delayed
		{
			get
			{
				return (scale_mask & DELAYED_MASK) != 0;
			}
		}
		public override bool CashSettlement
		{
			get
			{
				return (scale_mask & CASH_SETTLE_MASK) != 0;
			}
		}
		public override bool UserExpire
		{
			get
			{
				return (scale_mask & USER_EXPIRE_MASK) != 0;
			}
		}
		public override int TSAdjust
		{
			get
			{
				// For example, 0x0245 & 0x0300 = 0x0200, and shifting right by 8 gives 2.
				return (scale_mask & TSADJUST_MASK) >> TSADJUST_SHIFT;
			}
		}
		public override bool Shift
		{
			get
			{
				return (scale_mask & SHIFT_MASK) != 0;
			}
		}
		public override bool Base100
		{
			get
			{
				return (scale_mask & BASE100_MASK) != 0;
			}
		}
		internal override void SetBase100(bool value)
		{
			scale_mask &= ~BASE100_MASK;
			if (value)
			{
				scale_mask |= BASE100_MASK;
			}
			BytePacker.pack2ByteNum(myRawData, SCALE_OFFSET, scale_mask);
		}
		public override bool Half64ths
		{
			get
			{
				return (scale_mask & HALF64_MASK) != 0;
			}
		}
		public override bool InInfoFile
		{
			get
			{
				return (scale_mask & INFO_FILE_MASK) != 0;
			}
		}
		public override bool YesterdaysVol
		{
			get
			{
				return (scale_mask & YEST_VOL_MASK) != 0;
			}
		}
		public override bool YesterdaysOI
		{
			get
			{
				return (scale_mask & YOI_VOL_MASK) != 0;
			}
		}
		public override int HolidayID
		{
			get
			{
				return myRawData[HOL_ID_OFFSET];
			}
		}
		public override int Usage
		{
			get
			{
				return myRawData[USAGE_OFFSET];
			}
		}
		public override int CurrencyType
		{
			get
			{
				return myRawData[CURTYPE_OFFSET];
			}
		}
		internal override void SetCurrencyType(int value)
		{
			myRawData[CURTYPE_OFFSET] = (byte)value;
		}
		public override int Tickstamp
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, TICKSTAMP_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, TICKSTAMP_OFFSET, value);
			}
		}
		public override int Cycle
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, CYCLE_OFFSET);
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, CYCLE_OFFSET, value);
			}
		}
		public override DateTime UpDOC
		{
			get
			{
				return AspenDate.daysSince1900Factory(BytePacker.unpack2ByteNum(myRawData, UPDOC_OFFSET));
			}
		}
		/// <summary>
		/// The undecoded day count, used for the modulo 7 test in the up_doc case.
		/// </summary>
		private int RawDOC
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, UPDOC_OFFSET);
			}
		}
		private void packUpDOC(int value)
		{
			BytePacker.pack2ByteNum(myRawData, UPDOC_OFFSET, value);
		}
		public override int Last
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, LAST_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, LAST_OFFSET, value);
			}
		}
		public override int Trade
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, TRADE_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, TRADE_OFFSET, value);
			}
		}
		public override int Bid
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, BID_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, BID_OFFSET, value);
			}
		}
		public override int Ask
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, ASK_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, ASK_OFFSET, value);
			}
		}
		public override int High
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HIGH_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, HIGH_OFFSET, value);
			}
		}
		public override int Low
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, LOW_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, LOW_OFFSET, value);
			}
		}
		public override int Prev
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, PREV_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, PREV_OFFSET, value);
			}
		}
		public override int Net
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, NET_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, NET_OFFSET, value);
			}
		}
		public override int Open
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, OPEN_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, OPEN_OFFSET, value);
			}
		}
		/// <summary>
		/// Always 0 in this class, and writes are dropped, so the VWAP reset in new_day has no
		/// effect here.
		/// </summary>
		public override int VWAP
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override DateTime LastTime
		{
			get
			{
				return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(myRawData, LAST_TIME_OFFSET));
			}
		}
		/// <summary>
		/// Shares its 4 bytes with Adjust through HACK_OFFSET.
		/// </summary>
		public override int Value
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HACK_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, HACK_OFFSET, value);
			}
		}
		/// <summary>
		/// The undecoded minute count, used as the tick time and for bar bucketing.
		/// </summary>
		private int LastTimeRaw
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, LAST_TIME_OFFSET);
			}
		}
		private void packLastTime(int value)
		{
			BytePacker.pack4ByteNum(myRawData, LAST_TIME_OFFSET, value);
		}

		public override int ScaleFactor
		{
			get
			{
				// Low five bits of the cached scale factor word; the flag properties below test
				// single bits of the same word.
				return scale_factor & SCALE_FACTOR_MASK;
			}
		}
		public override bool MultDiv
		{
			get
			{
				return (scale_factor & MULT_DIV_MASK) != 0;
			}
		}
		public override bool Volume1
		{
			get
			{
				return (scale_factor & VOL1_MASK) != 0;
			}
		}
		public override bool SpansWE
		{
			get
			{
				return (scale_factor & SPANSWE_MASK) != 0;
			}
		}
		public override bool OptHasYearCode
		{
			get
			{
				return (scale_factor & OPT_YEAR_MASK) != 0;
			}
		}
		public override bool EquityMonthCodes
		{
			get
			{
				return (scale_factor & EQ_MONTH_MASK) != 0;
			}
		}
		public override bool FeedSetOCA
		{
			get
			{
				return (scale_factor & FEED_OCA_MASK) != 0;
			}
		}
		public override bool Stale
		{
			get
			{
				return (scale_factor & STALE_MASK) != 0;
			}
		}
		public override int Volume
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, VOLUME_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, VOLUME_OFFSET, value);
			}
		}
		public override int TVol
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, TVOL_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, TVOL_OFFSET, value);
			}
		}
		public override int DnTick
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, DNTICK_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, DNTICK_OFFSET, value);
			}
		}
		public override int UpTick
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, UPTICK_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, UPTICK_OFFSET, value);
			}
		}
		public override int High52
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HIGH52_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, HIGH52_OFFSET, value);
			}
		}
		public override int Low52
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, LOW52_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, LOW52_OFFSET, value);
			}
		}
		/// <summary>
		/// Returns the same 4 bytes that High52 reads.
		/// </summary>
		public override int MidPrice
		{
			get
			{
				return High52;
			}
		}

		public override int Adjust
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HACK_OFFSET);
			}
		}
		/// <summary>
		/// Built on first read from the six stored ints and reused until the setter runs.
		/// </summary>
		public override BarBuffer CBar
		{
			get
			{
				if (cached_CBar == null)
				{
					cached_CBar = new BarBuffer(BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET),
						BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET + 1 * 4),
						BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET + 2 * 4),
						BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET + 3 * 4),
						BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET + 4 * 4),
						BytePacker.unpack4ByteNum(myRawData, CBAR_OFFSET + 5 * 4));
				}
				return cached_CBar;
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 0 * 4, value.Low);
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 1 * 4, value.Open);
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 2 * 4, value.High);
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 3 * 4, value.Close);
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 4 * 4, value.Ticks);
				BytePacker.pack4ByteNum(myRawData, CBAR_OFFSET + 5 * 4, value.Time);
				// Dropping the cache makes the next read decode the bytes just written.
				cached_CBar = null;
			}
		}
		public override int HoldPrice
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HOLD_PRICE_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, HOLD_PRICE_OFFSET, value);
			}
		}
		public override int HoldLast
		{
			get
			{
				return BytePacker.unpack4ByteNum(myRawData, HOLD_LAST_OFFSET);
			}
			set
			{
				BytePacker.pack4ByteNum(myRawData, HOLD_LAST_OFFSET, value);
			}
		}
		public override DateTime HoldTime
		{
			get
			{
				return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(myRawData, HOLD_TIME_OFFSET));
			}
		}
		public void pack_HoldTime(int holdtime)
		{
			BytePacker.pack4ByteNum(myRawData, HOLD_TIME_OFFSET, holdtime);
		}
		/// <summary>
		/// The getter decodes the packed size, but the setter stores the value as given, so callers
		/// pass the packed form.
		/// </summary>
		public override int HoldSize
		{
			get
			{
				return sizeCheck(BytePacker.unpack2ByteNum(myRawData, HOLD_SIZE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, HOLD_SIZE_OFFSET, value);
			}
		}
		public override AspenBate HoldBate
		{
			get
			{
				return new AspenBate(BytePacker.unpack2ByteNum(myRawData, HOLD_BATE_OFFSET));
			}
		}
		public void pack_HoldBate(int holdbate)
		{
			BytePacker.pack2ByteNum(myRawData, HOLD_BATE_OFFSET, holdbate);
		}
		public override int AvgDelta
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, AVG_DELTA_OFFSET);
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, AVG_DELTA_OFFSET, value);
			}
		}
		private void ClearBate()
		{
			BytePacker.pack2ByteNum(myRawData, BATE_OFFSET, 0);
		}
		public override AspenBate Bate
		{
			get
			{
				return new AspenBate(BytePacker.unpack2ByteNum(myRawData, BATE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, BATE_OFFSET, value.PackedBate);
			}
		}

		public override int LastSize
		{
			get
			{
				return sizeCheck(BytePacker.unpack2ByteNum(myRawData, LAST_SIZE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, LAST_SIZE_OFFSET, value);
			}
		}

		private int LastSizeRaw
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, LAST_SIZE_OFFSET);
			}
		}

		/// <summary>
		/// A raw 0 reads as NoNum, meaning no size. A packed 0x8000 is non-zero and reads as 0.
		/// </summary>
		public override int TradeSize
		{
			get
			{
				if (BytePacker.unpack2ByteNum(myRawData, TRADE_SIZE_OFFSET) == 0)
				{
					return NoNum;
				}
				return sizeCheck(BytePacker.unpack2ByteNum(myRawData, TRADE_SIZE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, TRADE_SIZE_OFFSET, value);
			}
		}
		public override int BidSize
		{
			get
			{
				if (BytePacker.unpack2ByteNum(myRawData, BID_SIZE_OFFSET) == 0)
				{
					return NoNum;
				}
				return sizeCheck(BytePacker.unpack2ByteNum(myRawData, BID_SIZE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, BID_SIZE_OFFSET, value);
			}
		}
		public override int AskSize
		{
			get
			{
				if (BytePacker.unpack2ByteNum(myRawData, ASK_SIZE_OFFSET) == 0)
				{
					return NoNum;
				}
				return sizeCheck(BytePacker.unpack2ByteNum(myRawData, ASK_SIZE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, ASK_SIZE_OFFSET, value);
			}
		}
		public override int TradeTOD
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, TRADE_TOD_OFFSET);
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, TRADE_TOD_OFFSET, value);
			}
		}
		public override int BidTOD
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, BID_TOD_OFFSET);
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, BID_TOD_OFFSET, value);
			}
		}
		public override int AskTOD
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, ASK_TOD_OFFSET);
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, ASK_TOD_OFFSET, value);
			}
		}
		/// <summary>
		/// One byte; values above 255 would be cut by the byte cast.
		/// </summary>
		public override int TickCnt
		{
			// i.e. where the next tick will be written.
			get
			{
				return myRawData[TICKCNT_OFFSET];
			}
			set
			{
				myRawData[TICKCNT_OFFSET] = (byte)value;
			}
		}
		public override int LastExch
		{
			get
			{
				return myRawData[LAST_EXCH_OFFSET];
			}
			set
			{
				myRawData[LAST_EXCH_OFFSET] = (byte)value;
			}
		}
		public override int TradeExch
		{
			get
			{
				return myRawData[TRADE_EXCH_OFFSET];
			}
			set
			{
				myRawData[TRADE_EXCH_OFFSET] = (byte)value;
			}
		}
		public override int BidExch
		{
			get
			{
				return myRawData[BID_EXCH_OFFSET];
			}
			set
			{
				myRawData[BID_EXCH_OFFSET] = (byte)value;
			}
		}
		public override int AskExch
		{
			get
			{
				return myRawData[ASK_EXCH_OFFSET];
			}
			set
			{
				myRawData[ASK_EXCH_OFFSET] = (byte)value;
			}
		}
		public override int Condition
		{
			get
			{
				return myRawData[CONDITION_OFFSET];
			}
			set
			{
				myRawData[CONDITION_OFFSET] = (byte)value;
			}
		}
		/// <summary>
		/// Copies the cached xlists word into the raw bytes; without this call, flag changes live
		/// only in the field.
		/// </summary>
		private void flushXlistsField()
		{
			BytePacker.pack2ByteNum(myRawData, XLISTS_OFFSET, xlists);
		}
		public override int XLists
		{
			get
			{
				return xlists & XLISTS_MASK;
			}
		}
		public override bool CheckTics
		{
			get
			{
				return (xlists & CHECK_TICS_MASK) != 0;
			}
		}
		/// <summary>
		/// The setter clears or sets the one bit and writes the word back at once.
		/// </summary>
		public override bool NewDay
		{
			get
			{
				return (xlists & NEWDAY_MASK) != 0;
			}
			set
			{
				xlists &= ~NEWDAY_MASK;
				if (value)
				{
					xlists |= NEWDAY_MASK;
				}
				flushXlistsField();
			}
		}
		public override bool Active
		{
			get
			{
				return (xlists & ACTIVE_MASK) != 0;
			}
		}
		public override bool OptUList
		{
			get
			{
				return (xlists & OPT_ULIST_MASK) != 0;
			}
		}
		public override bool VolFlag
		{
			get
			{
				return (xlists & VOL_FLAG_MASK) != 0;
			}
		}

		public override bool NewsAlert
		{
			get
			{
				return (xlists & NEWS_ALERT_MASK) != 0;
			}
			set
			{
				xlists &= ~NEWS_ALERT_MASK;
				if (value)
				{
					xlists |= NEWS_ALERT_MASK;
				}
				flushXlistsField();
			}
		}
		/// <summary>
		/// The setter changes only the cached word; the raw bytes follow the next time
		/// flushXlistsField runs.
		/// </summary>
		public override bool High52Alert
		{
			get
			{
				return (xlists & HIGH52_ALERT_MASK) != 0;
			}
			set
			{
				if (value)
				{
					xlists |= HIGH52_ALERT_MASK;
				}
				else
				{
					xlists &= ~HIGH52_ALERT_MASK;
				}
			}
		}
		/// <summary>
		/// Any non-zero value sets the flag, and the word is written back at once.
		/// </summary>
		private void packHigh52Alert(int value)
		{
			if (value != 0)
			{
				xlists |= HIGH52_ALERT_MASK;
			}
			else
			{
				xlists &= ~HIGH52_ALERT_MASK;
			}
			flushXlistsField();
		}

		public override bool Low52Alert
		{
			get
			{
				return (xlists & LOW52_ALERT_MASK) != 0;
			}
			set
			{
				if (value)
				{
					xlists |= LOW52_ALERT_MASK;
				}
				else
				{
					xlists &= ~LOW52_ALERT_MASK;
				}
			}
		}
		/// <summary>
		/// Same as packHigh52Alert, for the low flag bit.
		/// </summary>
		private void packLow52Alert(int value)
		{
			if (value != 0)
			{
				xlists |= LOW52_ALERT_MASK;
			}
			else
			{
				xlists &= ~LOW52_ALERT_MASK;
			}
			flushXlistsField();
		}
		public override bool InBasket
		{
			get
			{
				return (xlists & IN_BASKET_MASK) != 0;
			}
		}
		public override bool WSInSync
		{
			get
			{
				return (xlists & WS_IN_SYNCH_MASK) != 0;
			}
		}
		public override bool ChkRap
		{
			get
			{
				return (xlists & CHK_RAP_MASK) != 0;
			}
		}
		public override bool FeedRsvd1
		{
			get
			{
				return (xlists & FEED_RSVD1_MASK) != 0;
			}
		}
		public override bool FeedRsvd2
		{
			get
			{
				return (xlists & FEED_RSVD2_MASK) != 0;
			}
		}
		public override AspenBate TradeBate
		{
			get
			{
				return new AspenBate(BytePacker.unpack2ByteNum(myRawData, TRADE_BATE_OFFSET));
			}
			set
			{
				BytePacker.pack2ByteNum(myRawData, TRADE_BATE_OFFSET, value.PackedBate);
			}
		}
		public override int MinTick
		{
			get
			{
				return BytePacker.unpack2ByteNum(myRawData, MIN_TICK_OFFSET);
			}
		}
		internal override void SetMinTick(int value)
		{
			BytePacker.pack2ByteNum(myRawData, MIN_TICK_OFFSET, value);
		}
		/// <summary>
		/// Each 12-byte tick holds a 4-byte price at +0, a 4-byte minute time at +4, a 2-byte
		/// packed size at +8 and a 2-byte bate at +10.
		/// </summary>
		protected override TimeAndSalesTick getTick(int indx)
		{
			int baseIndx = TICKA_OFFSET + (indx * TICK_SIZE);
			return new TimeAndSalesTick(AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(myRawData, baseIndx + 4)),
				BytePacker.unpack4ByteNum(myRawData, baseIndx), sizeCheck(BytePacker.unpack2ByteNum(myRawData, baseIndx + 8)),
				new AspenBate(BytePacker.unpack2ByteNum(myRawData, baseIndx + 10)));
		}
		/// <summary>
		/// Copies one 12-byte tick inside the record; the source and destination are slot indexes.
		/// </summary>
		private void copyTick(int sourceIndx, int destIndx)
		{
			int fromIndx = TICKA_OFFSET + (sourceIndx * TICK_SIZE);
			int toIndx = TICKA_OFFSET + (destIndx * TICK_SIZE);
			Array.Copy(myRawData, fromIndx, myRawData, toIndx, TICK_SIZE);
		}
		/// <summary>
		/// Copies count whole ticks from slot sourceIndx into the start of destArray, which must
		/// hold count * 12 bytes.
		/// </summary>
		private void copyTicksTo(int sourceIndx, byte[] destArray, int count)
		{
			int fromIndx = TICKA_OFFSET + (sourceIndx * TICK_SIZE);
			Array.Copy(myRawData, fromIndx, destArray, 0, (count * TICK_SIZE));
		}
		private void copyTicksFrom(byte[] sourceArray, int destIndx, int count)
		{
			int toIndx = TICKA_OFFSET + (destIndx * TICK_SIZE);
			Array.Copy(sourceArray, 0, myRawData, toIndx, (count * TICK_SIZE));
		}
		private AspenBate getTickBate(int indx)
		{
			int baseIndx = TICKA_OFFSET + (indx * TICK_SIZE);
			return new AspenBate(BytePacker.unpack2ByteNum(myRawData, baseIndx + 10));
		}
		private void setTickBate(int indx, int bate)
		{
			int baseIndx = TICKA_OFFSET + (indx * TICK_SIZE);
			BytePacker.pack2ByteNum(myRawData, bate, baseIndx + 10);
		}
		/// <summary>
		/// Writes the same layout that getTick reads; checkedSize must already be in packed form.
		/// </summary>
		private void setFullTick(int indx, int date, int price, int checkedSize, int bate)
		{
			int baseIndx = TICKA_OFFSET + (indx * TICK_SIZE);
			BytePacker.pack4ByteNum(myRawData, baseIndx, price);
			BytePacker.pack4ByteNum(myRawData, baseIndx + 4, date);
			BytePacker.pack2ByteNum(myRawData, baseIndx + 8, checkedSize);
			BytePacker.pack2ByteNum(myRawData, baseIndx + 10, bate);
		}
		
		internal override void setOpenCloseTime(int indx, int openTime, int closeTime, int tZ)
		{
			// The cached times are cleared first, so the next read decodes the bytes written here.
			ClearCachedOpenCloseTimes();
			int offset = OPN_CLS_OFFSET + (indx * OPN_CLS_SIZE);
			BytePacker.pack2ByteNum(myRawData, offset, openTime);
			BytePacker.pack2ByteNum(myRawData, offset + 2, closeTime);
			myRawData[offset + 4] = (byte)tZ;
		}
		protected override OpenCloseTime getOpenCloseTime(int indx)
		{
			int offset = OPN_CLS_OFFSET + (indx * OPN_CLS_SIZE);
			// Both times are signed. Equal open and close times, such as two zeros in an unused
			// period, read as OpenCloseTime.Empty.
			int openTime = BytePacker.unpack2ByteSigned(myRawData, offset);
			int closeTime = BytePacker.unpack2ByteSigned(myRawData, offset + 2);
			if (openTime == closeTime)
			{
				return OpenCloseTime.Empty;
			}
			int tZ = myRawData[offset + 4];
			return new OpenCloseTime(openTime, closeTime, tZ);
		}

		/// <summary>
		/// From here down, fields of the subclass-specific union area return zeros, empty strings
		/// or empty objects in this class, and writes to them are dropped.
		/// </summary>
		public override int BidAskBase
		{
			get
			{
				return 0;
			}
		}
		
		public override int EPS
		{
			get
			{
				return 0;
			}
			set
			{
			} 
		}
		public override int DivType
		{
			get
			{
				return 0;
			}
		}
		public override int MarketCenter
		{
			get
			{
				return 0;
			}
		}
		public override int BidTickInd
		{
			get
			{
				return 0;
			}
		}
		public override int TradeSide
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		/// <summary>
		/// Depth quotes are empty here: the price is NoNum and the other values are zero.
		/// </summary>
		protected override BidAsk getStockBid(int indx)
		{
			return new BidAsk(NoNum, 0, 0, false);
		}
		protected override BidAsk getStockAsk(int indx)
		{
			return new BidAsk(NoNum, 0, 0, false);
		}
		protected override Dividend getDividend(int indx)
		{
			return new Dividend(0, 0, 0);
		}

		/// <summary>
		/// The yield values read 0 and ignore writes, so the yield cases in updateMtabField leave
		/// this record unchanged.
		/// </summary>
		public override float Yield
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override float BYield
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override float AYield
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override float YieldHst
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override float YieldChg
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int Coupon
		{
			get
			{
				return 0;
			}
		}
		public override string Issuer
		{
			get
			{
				return "";
			}
		}
		public override int Rating
		{
			get
			{
				return 0;
			}
		}
		public override int Payments
		{
			get
			{
				return 0;
			}
		}
		public override int Mature
		{
			get
			{
				return 0;
			}
		}
		public override int CallDate
		{
			get
			{
				return 0;
			}
		}
		public override string Bank
		{
			get
			{
				return "";
			}
		}
		public override int FxDOC
		{
			get
			{
				return 0;
			}
		}
		public override int FxMod
		{
			get
			{
				return 0;
			}
		}
		public override int FxPre
		{
			get
			{
				return 0;
			}
		}
		public override int FxPost
		{
			get
			{
				return 0;
			}
		}
		public override int TS1Low
		{
			get
			{
				return 0;
			}
		}
		public override int FwdTerm
		{
			get
			{
				return 0;
			}
		}
		public override string ContribID
		{
			get
			{
				return "";
			}
		}

		protected override int getForward(int indx)
		{
			return 0;
		}
		/// <summary>
		/// Settle reads 0 in this class, so last_put_con patches the nybbles of 0 for a SETTLE
		/// notice on such a record.
		/// </summary>
		public override int Settle
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int OI
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int Open2
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int Close
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int Close2
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int TotOI
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int TotVol
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		/// <summary>
		/// The expiry reads DateTime.MinValue, and both expiry setters do nothing.
		/// </summary>
		public override DateTime Expire
		{
			get
			{
				return DateTime.MinValue;
			}
		}
		internal override void SetExpire(DateTime value)
		{
		}
		internal override void pack_Expire(int value)
		{
		}
		public override int Ask5Price
		{
			get
			{
				return 0;
			}
		}
		public override int Ask5Size
		{
			get
			{
				return 0;
			}
		}
		public override int Bid5Price
		{
			get
			{
				return 0;
			}
		}
		public override int Bid5Size
		{
			get
			{
				return 0;
			}
		}
		public override int SesLast
		{
			get
			{
				return 0;
			}
		}
		public override int SesOpen
		{
			get
			{
				return 0;
			}
		}
		public override int SesPrev
		{
			get
			{
				return 0;
			}
		}
		public override int SesTVol
		{
			get
			{
				return 0;
			}
		}
		public override int SesUpTick
		{
			get
			{
				return 0;
			}
		}
		public override int SesDnTick
		{
			get
			{
				return 0;
			}
		}
		protected override int getSesHigh(int indx)
		{
			return 0;
		}
		protected override int getSesLow(int indx)
		{
			return 0;
		}
		/// <summary>
		/// The strike and other option fields read 0 or false and ignore writes.
		/// </summary>
		public override int Strike
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		internal override void SetStrike(int value)
		{
		}
		public override float OrgStrike
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int UScale
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int TimeFrame
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int StrikeScale
		{
			get
			{
				return 0;
			}
		}
		internal override void SetStrikeScale(ScaleFactors value)
		{
		}
		public override bool European
		{
			get
			{
				return false;
			}
		}
		internal override void SetEuropean(bool value)
		{
		}
		public override bool UserStrike
		{
			get
			{
				return false;
			}
		}
		public override bool TrackingUPrice
		{
			get
			{
				return false;
			}
		}

		public override int UPriceRecent
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int UPriceBid
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override int UPriceAsk
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public override string USymb
		{
			get
			{
				return "";
			}
		}
		internal override void SetUSymb(string value)
		{
		}
		/// <summary>
		/// Option quotes and spread legs are rebuilt as zero-filled objects on each read.
		/// </summary>
		public override OBidAsk OBid
		{
			get
			{
				return new OBidAsk(0, 0, 0);
			}
		}
		public override OBidAsk OAsk
		{
			get
			{
				return new OBidAsk(0, 0, 0);
			}
		}
		public override SpreadLeg SpreadLeg1
		{
			get
			{
				return new SpreadLeg(0, 0, 0, 0, 0);
			}
		}
		public override SpreadLeg SpreadLeg2
		{
			get
			{
				return new SpreadLeg(0, 0, 0, 0, 0);
			}
		}


		
		/// <summary>
		/// These depth setters, called from updateMtabField, do nothing in this class.
		/// </summary>
		protected override void setStockBidAskBase(int value)
		{
		}
		
		protected override void setStockBidDelta(int indx, int value)
		{
		}

		protected override void setStockAskDelta(int indx, int value)
		{
		}

		protected override void setStockBidSize(int indx, int value)
		{
		}
		
		protected override void setStockAskSize(int indx, int value)
		{
		}
		
		protected override void setStockBidTB(int indx, int value)
		{
		}
		
		protected override void setStockAskTB(int indx, int value)
		{
		}
	}
}
