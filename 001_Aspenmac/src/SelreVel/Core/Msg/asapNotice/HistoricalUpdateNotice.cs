using System;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	/// <summary>
	/// Notice indication that Inum has been updated in DatabaseID dbID,
	/// the start and end times of the updated data are also provided.
	/// If this Inum was already subscribed for data, the server will Send out
	/// HistoricalData.SECURITY_UPDATES responses to continue that stream of
	/// data and keep the caller up to date with this symbol.
	/// </summary>
	internal class HistoricalUpdateNotice : BaseServerNotice {

		internal const int TICKS_UPDATE = 0;
		internal const int INTRADAY_UPDATE = 1;
		internal const int DAILY_UPDATE = 2;

		/// <summary>
		/// Layout after the header: Inum at bytes 17-20, start at 21-24, end at 25-28, and database
		/// ID at 29-30.
		/// </summary>
		private const int INUM_OFFSET = 17;

		private const int START_OFFSET = 21;
		private const int START_LEN = 4;

		private const int END_OFFSET = 25;
		private const int END_LEN = 4;

		private const int DBID_OFFSET = 29;
		private const int DBID_LEN = 2;

		internal HistoricalUpdateNotice(byte[] msg) : base(msg) {
		}

		internal Int32 Inum {
			get {
                return BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET);
			}
		} // end getInum()

		/// <summary>
		/// Start and End come back as raw four-byte values; this class applies no time conversion.
		/// </summary>
		internal Int32 Start {
			get {
				return BytePacker.unpack4ByteNum(Bytes, START_OFFSET);
			}
		} // end getStart()

		internal Int32 End {
			get {
				return BytePacker.unpack4ByteNum(Bytes, END_OFFSET);
			}
		} // end getEnd()

		internal Int32 DbID {
			get {
				return BytePacker.unpack2ByteNum(Bytes, DBID_OFFSET);
			}
		} // end getDbID()
		
		public override String ToString() {
			return "HistoricalUpdateNotice [Inum: 0x" + Convert.ToString(Inum,16) + ", Start: " + Convert.ToString(Start) + "End: " + Convert.ToString(End) + "DbID: " + Convert.ToString(DbID) + " "+ base.ToString() + "]";
		}
	} // end HistoricalUpdateNotice class
} // end package
