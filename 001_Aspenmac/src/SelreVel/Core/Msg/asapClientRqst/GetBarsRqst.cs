/*
 * Requests up to 250 price bars for one instrument as a fixed 33-byte message with code 19. The
 * constructor writes each field at its offset, and the properties read and write those same bytes,
 * so the bytes are the only copy of those fields. instID and requestID live only on the object.
 * ResponseExpected always reports true.
 */
using System;
using System.Text;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetBarsRqst : BaseClientSynchRqst {
		internal const int MAX_BARS = 250;
		internal const int IGNORE_DELETED_BARS = 1;
		internal const int INCLUDED_DELETED_BARS = 0;

		private const int INUM_OFFSET = 17;
		private const int INUM_LEN = 4;

		private const int MAX_COUNT_OFFSET = 21;
		private const int MAX_COUNT_LEN = 2;

		private const int BAR_WIDTH_OFFSET = 23;
		private const int BAR_WIDTH_LEN = 2;

		private const int START_TIME_OFFSET = 25;
		private const int START_TIME_LEN = 4;

		private const int END_TIME_OFFSET = 29;
		private const int END_TIME_LEN = 4;

		/// <summary>
		/// 17 leading bytes plus inum 4, count 2, width 2, start 4 and end 4 gives 33.
		/// </summary>
		internal const int GET_BARS_RQST_LEN = 33;
		internal const int SERVER_DAILY_BAR = 1440; // in minutes
		private int instID;
		private string requestID;

		internal GetBarsRqst(byte[] msg) : base(msg) {}

		internal GetBarsRqst(int inum, uint maxBars, DateTime startTime, DateTime endTime, uint barWidth, int instID, string requestID) : base(GET_BARS_RQST_LEN, (byte)19, (byte)IGNORE_DELETED_BARS, 1) {
			Inum = inum;
			// Larger counts are cut to MAX_BARS, so asking for 1000 bars sends 250.
			if (maxBars > MAX_BARS) {
				MaxCount = MAX_BARS;
			} else {
				MaxCount = maxBars;
			}
			StartTime = startTime;
			EndTime = endTime;
			BarWidth = barWidth;
			InstID = instID;
			this.requestID = requestID;
		}
		internal string RequestID {
			get { return requestID; }
			set { requestID = value; }
		}

		internal int Inum {
			get { return (BytePacker.unpack4ByteNum(Bytes, INUM_OFFSET)); }
			set { BytePacker.pack4ByteNum(Bytes, INUM_OFFSET, (uint)value); }
		}

		internal int InstID {
			get { return instID; }
			set { instID = value; }
		}

		internal uint MaxCount {
			get { return ((uint)BytePacker.unpack2ByteNum(Bytes, MAX_COUNT_OFFSET)); }
			set { BytePacker.pack2ByteNum(Bytes, MAX_COUNT_OFFSET, (uint)value);}
		}

		/// <summary>
		/// Stored in 2 bytes; SERVER_DAILY_BAR gives 1440 as the daily width in minutes.
		/// </summary>
		internal uint BarWidth {
			get { return ((uint)BytePacker.unpack2ByteNum(Bytes, BAR_WIDTH_OFFSET)); }
			set { BytePacker.pack2ByteNum(Bytes, BAR_WIDTH_OFFSET, (uint)value); }
		}

		/// <summary>
		/// Times are packed as a 4-byte minute count from AspenDate.getMinsSince1900. Reading
		/// returns the DateTime that minsSince1900Factory rebuilds from that count, not the value
		/// that was assigned. EndTime uses the same encoding at offset 29.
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

		internal override bool ResponseExpected {
			get {
				return (true);
			}
		}

		/// <summary>
		/// Lists the fields decoded from the bytes; instID and requestID are left out.
		/// </summary>
		public override string ToString() {
			StringBuilder msg = new StringBuilder();
			msg.Append(this.GetType().FullName);
			msg.Append("[ Inum: " + Inum);
			msg.Append(", MaxCount: " + MaxCount);
			msg.Append(", BarWidth: " + BarWidth);
			msg.Append(", StartTime: " + StartTime);
			msg.Append(", EndTime: " + EndTime);
			msg.Append(base.ToString() + "]");

			return msg.ToString();
		}
	}
}
