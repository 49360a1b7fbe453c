/*
 * Builds and reads both shapes of the holiday response in one class. The main response is exactly
 * 21 bytes and holds a list count and a state. Each list response holds an index, an id, a date
 * count, 4-byte day numbers and a name. IsMain tells the shapes apart by length alone, and because
 * the getters of the two shapes read overlapping offsets, each getter only makes sense for its own
 * shape.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server response to GetHolidaysRqst. The main response gives the number of holiday lists and their
	/// state (1: one global list for all exchanges); one response per list follows with its index, id,
	/// dates (days since 1900) and name.
	/// </summary>
	internal class GetHolidaysResp : BaseServerSynchResp
	{
		private const int COUNT_OFFSET = 17;
		private const int STATE_OFFSET = 19;
		internal const int GET_HOLIDAYS_MAIN_LEN = 21;

		private const int INDEX_OFFSET = 17;
		private const int ID_OFFSET = 19;
		private const int DATE_COUNT_OFFSET = 21;
		private const int DATES_OFFSET = 23;
		private const int DATE_LEN = 4;

		internal GetHolidaysResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>the main response</summary>
		internal GetHolidaysResp (int seqNum, int count, int state) : base (GET_HOLIDAYS_MAIN_LEN, seqNum)
		{
			Service = ServiceCode.GET_HOLIDAYS;
			BytePacker.pack2ByteNum (Bytes, COUNT_OFFSET, count);
			BytePacker.pack2ByteNum (Bytes, STATE_OFFSET, state);
		}

		/// <summary>the response of one holiday list</summary>
		internal GetHolidaysResp (int seqNum, int index, int id, DateTime [] dates, string name)
			: base (DATES_OFFSET + dates.Length * DATE_LEN + name.Length + 1, seqNum)
		{
			Service = ServiceCode.GET_HOLIDAYS;
			BytePacker.pack2ByteNum (Bytes, INDEX_OFFSET, index);
			BytePacker.pack2ByteNum (Bytes, ID_OFFSET, id);
			BytePacker.pack2ByteNum (Bytes, DATE_COUNT_OFFSET, dates.Length);
			for (int i = 0; i < dates.Length; i++)
				BytePacker.pack4ByteNum (Bytes, DATES_OFFSET + i * DATE_LEN, AspenDate.getDaysSince1900 (dates [i]));
			BytePacker.writeString (Bytes, name, DATES_OFFSET + dates.Length * DATE_LEN, name.Length + 1);
		}

		/// <summary>
		/// A list response built by the constructor above is at least 24 bytes, so it never matches
		/// the 21-byte main length.
		/// </summary>
		internal bool IsMain {
			get { return Bytes.Length == GET_HOLIDAYS_MAIN_LEN; }
		}

		internal int Count {
			get { return BytePacker.unpack2ByteNum (Bytes, COUNT_OFFSET); }
		}

		internal int State {
			get { return BytePacker.unpack2ByteNum (Bytes, STATE_OFFSET); }
		}

		internal int Index {
			get { return BytePacker.unpack2ByteNum (Bytes, INDEX_OFFSET); }
		}

		internal int Id {
			get { return BytePacker.unpack2ByteNum (Bytes, ID_OFFSET); }
		}

		internal DateTime [] Dates {
			get {
				var dates = new DateTime [BytePacker.unpack2ByteNum (Bytes, DATE_COUNT_OFFSET)];
				for (int i = 0; i < dates.Length; i++)
					dates [i] = AspenDate.daysSince1900Factory (BytePacker.unpack4ByteNum (Bytes, DATES_OFFSET + i * DATE_LEN));
				return dates;
			}
		}

		/// <summary>
		/// The name starts right after the dates, so its offset depends on the date count read at
		/// 21; with two dates it begins at 31.
		/// </summary>
		internal string HolidayName {
			get { return BytePacker.unpackString (Bytes, DATES_OFFSET + BytePacker.unpack2ByteNum (Bytes, DATE_COUNT_OFFSET) * DATE_LEN); }
		}
	}
}
