/*
 * Requests up to 32000 ticks for one instrument in a fixed 33-byte message with code 18. The
 * select bits go in as the QData byte and come back through Selects, while the exclude flags fill
 * a 2-byte mask at offset 31. The instrument number, count and both minute-count times sit at
 * offsets 17, 21, 23 and 27. instID and requestID live only on the object. ResponseExpected always
 * reports true.
 */
using System;
using System.Text;

using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetTicksRqst : BaseClientSynchRqst {
        private const int INUM_OFFSET = 17;
        private const int INUM_LEN = 4;

        private const int MAX_COUNT_OFFSET = 21;
        private const int MAX_COUNT_LEN = 2;

        private const int START_TIME_OFFSET = 23;
        private const int TIME_LEN = 4;
        private const int END_TIME_OFFSET    = 27;

        private const int EXCLUDE_MASK_OFFSET    = 31;
        private const int EXCLUDE_MASK_LEN = 2;

		/// <summary>
		/// 17 + 4 + 2 + 4 + 4 + 2 = 33.
		/// </summary>
		internal const int GET_TICK_RQST_LENGTH = 33;

        internal const int MAX_TICKS = 32000;
        internal const int MIN_TICKS = 2048;

		// querying for preview via a getTicks request
	internal const byte PREVIEW_SELECT    = 0x01;
	/// <summary>
	/// Each select is its own bit, so PRICE_SELECT | VOLUME_SELECT is 0x06; ToString names every
	/// bit that is set.
	/// </summary>
	internal const byte PRICE_SELECT    = 0x02;
	internal const byte VOLUME_SELECT    = 0x04;
	internal const byte TIME_SELECT    = 0x08;
	internal const byte BATE_SELECT    = 0x10;
	internal const byte BARRIER_SELECT    = 0x20;

        /// <summary>
        /// Exclude flags combine the same way; the mask is only 2 bytes, so USE_TRULE at 0x8000 is
        /// its top bit.
        /// </summary>
        internal const int EXCLUDE_TRADE = 1;
        internal const int EXCLUDE_BID   = 2;
        internal const int EXCLUDE_ASK   = 4;
        internal const int EXCLUDE_SETTLE   = 8;

		internal const int LME_HACK   = 16;
        internal const int USE_TRULE     = 0x8000;

		private int instID;
		private string requestID;

		// I N I T I A L I Z A T I O N   B L O C K
		internal GetTicksRqst(byte[] msg) : base(msg) {}

		internal GetTicksRqst(int inum, DateTime startTime, DateTime endTime, uint maxCount, byte selects, uint excludeMask, int instID, string requestID)
			: base(GET_TICK_RQST_LENGTH, (byte)18, (byte)selects, 1) {

			Inum = inum;
			// Counts are clamped to the range 2048 to 32000: 100 becomes 2048, 50000 becomes
			// 32000, and 5000 is sent as given.
			if (maxCount > MAX_TICKS)
				MaxCount = MAX_TICKS;
			else if (maxCount < MIN_TICKS)
				MaxCount = MIN_TICKS;
			else
				MaxCount = maxCount;
			StartTime = startTime;
			EndTime = endTime;
			InstID = instID;
			ExcludeMask = excludeMask;
			this.requestID = requestID;
		}
		internal string RequestID {
			get { return requestID; }
			set { requestID = value; }
		}
		internal int InstID {
			get { return instID; }
			set { instID = value; }
		}
		internal byte Selects {
			// QData is the byte the constructor received as selects.
			get { return ((byte)QData); }
		}
		internal int Inum {
			get { return (BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET)); }
			set { BytePacker.pack4ByteNum(Bytes, INUM_OFFSET, (uint)value); }
		}

		internal uint MaxCount {
			get { return ((uint)BytePacker.unpack2ByteNum(Bytes, MAX_COUNT_OFFSET)); }
			set {BytePacker.pack2ByteNum(Bytes, MAX_COUNT_OFFSET, (uint)value);}
		}

		/// <summary>
		/// Packed as a 4-byte minute count from AspenDate.getMinsSince1900; reading returns the
		/// DateTime that minsSince1900Factory rebuilds from that count.
		/// </summary>
		internal DateTime StartTime {
			get { return (AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(Bytes, START_TIME_OFFSET))); }
			set {
				uint minsFrom1900 = (uint)AspenDate.getMinsSince1900(value);
				BytePacker.pack4ByteNum(Bytes, START_TIME_OFFSET, minsFrom1900);
			}
		}

		internal DateTime EndTime {
			get {return (AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(Bytes, END_TIME_OFFSET))); }
			set {
				uint minsFrom1900 = (uint)AspenDate.getMinsSince1900(value);
				BytePacker.pack4ByteNum(Bytes, END_TIME_OFFSET, minsFrom1900);
			}
		}

		internal uint ExcludeMask {
			get { return ((uint)BytePacker.unpack2ByteNum(Bytes, EXCLUDE_MASK_OFFSET)); }
			set { BytePacker.pack2ByteNum(Bytes, EXCLUDE_MASK_OFFSET, (uint)value); }
		}

		internal override bool ResponseExpected {
			get {
				return (true);
			}
		}

		public override string ToString() {
			StringBuilder msg = new StringBuilder();
			msg.Append(this.GetType().FullName);
			msg.Append(" instID : " + InstID);
			msg.Append(", requestID : " + RequestID + " ");

			msg.Append("[ Inum: " + Inum);
			msg.Append(", MaxCount: " + MaxCount);
			// Shows the raw minute count next to the rebuilt DateTime.
			msg.Append(", StartTime[" + BytePacker.unpack4ByteNum(Bytes, START_TIME_OFFSET) + "]: " + StartTime);
			msg.Append(", EndTime[" + BytePacker.unpack4ByteNum(Bytes, END_TIME_OFFSET) + "]: " + EndTime);

			byte selects = Selects;
			// The radix argument is 16, so selects print in hexadecimal without leading zeros, for
			// example 0x6 for Price and Volume.
			msg.Append(", Selects [0x" + Convert.ToString(selects, LME_HACK) + "]: ");
			if ((selects & PREVIEW_SELECT) > 0)
				msg.Append("Preview ");
			if ((selects & PRICE_SELECT) > 0)
				msg.Append("Price ");
			if ((selects & VOLUME_SELECT) > 0)
				msg.Append("Volume ");
			if ((selects & TIME_SELECT) > 0)
				msg.Append("Time ");
			if ((selects & BATE_SELECT) > 0)
				msg.Append("Bate ");
			if ((selects & BARRIER_SELECT) > 0)
				msg.Append("Barrier ");

			uint excludes = ExcludeMask;
			// Example: a mask of 6 prints Exclude[0x6]: Asks Bids, because asks are checked before
			// bids.
			msg.Append(", Exclude[0x" + Convert.ToString(excludes, LME_HACK) + "]: ");
			if ((excludes & EXCLUDE_TRADE) > 0)
				msg.Append("Trades ");
			if ((excludes & EXCLUDE_ASK) > 0)
				msg.Append("Asks ");
			if ((excludes & EXCLUDE_BID) > 0)
				msg.Append("Bids ");
			if ((excludes & EXCLUDE_SETTLE) > 0)
				msg.Append("Settles ");
			if ((excludes & LME_HACK) > 0)
				msg.Append("LME hack ");
			if ((excludes & USE_TRULE) > 0)
				msg.Append("use trule ");

			msg.Append(base.ToString() + "]");

			return msg.ToString();
		}
	}
}
