/*
 * Represents a bars response whose bytes after offset 17 follow one of three layouts. The first is
 * a header with error, flag, count, request ID, next time and symbol; the second is a run of
 * four-byte time values; the third is a '|'-separated string starting at offset 21. Each
 * constructor sizes the buffer for one layout and fills it, and each reader decodes the layout the
 * caller expects. So Error and Flag overlap the first time value, and Count overlaps the first
 * bytes of the string.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;
using System.Text;

namespace SelreVel.Core.Msg.asapServerResp {
	using BytePacker = Util.BytePacker;
	using AspenDate = API.TimeServices.AspenDate;

	/// <summary>
	/// ServerResponse returned by a GetBars request. Contains the header information
	/// and the times of the Bars that were requested.
	/// </summary>
	internal class GetBarsNativeResp : BaseServerSynchResp {
		private const int DATA_OFFSET = 17;

		private const int ERROR_OFFSET = 17;
		private const int ERROR_LEN = 2;

		private const int FLAG_OFFSET = 19;
		private const int FLAG_LEN = 2;

		private const int COUNT_OFFSET = 21;
		private const int COUNT_LEN = 2;

		private const int REQUEST_ID_OFFSET = 23;
		/// <summary>
		/// The request ID spans offsets 23 to 55, which leaves next time at 56 and the symbol from
		/// 60.
		/// </summary>
		private const int REQUEST_ID_LEN = 33;
		private const int NEXTTIME_OFFSET = 56;
		private const int NEXTTIME_LEN = 4;
		private const int SYMBOL_OFFSET = 60;

		private const int GET_BARS_NATIVE_RESP_LEN = 60;
		private const int DATA_LEN = 4;


		internal GetBarsNativeResp(byte[] msg) 
            : base(msg) {
		} // end Constructor

		/// <summary>
		/// Sizes the buffer as 60 bytes of header plus the symbol and one more byte after it, which
		/// the Symbol setter does not write.
		/// </summary>
		internal GetBarsNativeResp(int error, int flag, String requestID,
			DateTime nextTime,
			String symbol, uint count, int seqOfNative): base(GET_BARS_NATIVE_RESP_LEN + symbol.Length + 1, seqOfNative) {
			Symbol = symbol;
			NextTime = nextTime;
			RequestID = requestID;
			Flag = flag;
			Error = error;
			Count = count;
		} // end constructor

		/// <summary>
		/// Four bytes per time value after offset 17; three values give a 29-byte buffer.
		/// </summary>
		internal GetBarsNativeResp(List<int> timeSeries, int seqOfNative) : base(DATA_OFFSET + timeSeries.Count * DATA_LEN, seqOfNative) {
			TimeSeries = timeSeries;     	
		} // end constructor

		 
		/// <summary>
		/// Reserves the string's length plus one byte at offset 21 for the '|'-separated text.
		/// </summary>
		internal GetBarsNativeResp(String str, int seqOfNative) : base(COUNT_OFFSET + str.Length + 1, seqOfNative) {
             BytePacker.writeString(Bytes, str, COUNT_OFFSET, str.Length + 1);
             char[] delim = new char[] { '\u007c' };
             BytePacker.unpackString(Bytes, COUNT_OFFSET).Split(delim);
             Seqnum = seqOfNative;
		} // end constructor

		internal List<int> TimeSeries {
			get {
				// Integer division drops any trailing partial value: 30 bytes give (30 - 17) / 4 =
				// 3 values.
				int numBytes = ((Bytes.Length - DATA_OFFSET) / DATA_LEN);
				int[] time = new int[numBytes];
                List<int> timeList = new List<int>();
				for (int i = 0; i < numBytes; i++) {
					time[i] = BytePacker.unpack4ByteNum(Bytes, DATA_OFFSET + i
						* 4);
					timeList.Add(time[i]);
				}
				return timeList;
			}
			set {
				// Writes each value at 17 + 4i, which relies on the buffer having been sized for
				// value.Count entries.
				for (int i = 0; i < value.Count; i++) {
                    BytePacker.pack4ByteNum(Bytes, DATA_OFFSET + i * 4,
                                (uint)value[i]);
				}
			}
		} // end getTimeSeries()

		internal List<String> TimeSeriesString {
			get {
				String s = BytePacker.unpackString(Bytes, COUNT_OFFSET);
                char[] delim = new char[] { '\u007c' };
                // "a|b" yields two entries, and an empty string yields one empty entry.
                return new List<String>(s.Split(delim));
			} 
        }

		internal DateTime[] getTimesNative(bool useDate) {
			DateTime[] aDates;
			int max = (Bytes.Length - DATA_OFFSET) / DATA_LEN;
			aDates = new DateTime[max];
			if (useDate) {
				int i = 0;
				int j = DATA_OFFSET;
				while (i < max) {
					int d = BytePacker.unpack4ByteNum(Bytes, j);

					// The stored values are minutes; dividing by 1440 keeps whole days only, so
					// 2881 becomes day 2.
					aDates[i] = AspenDate.daysSince1900Factory(d / (24 * 60));
					i++;
					j += DATA_LEN;
				}
			}
			else {
				int i = 0;
				int j = DATA_OFFSET;
				while (i < max) {
					int d = BytePacker.unpack4ByteNum(Bytes, j);
					aDates[i] = AspenDate.minsSince1900Factory(d);
					i++;
					j += DATA_LEN;
				}
			}
			return aDates;
		} // end getTimesNative

		internal String Symbol {
			get {
				return	BytePacker.unpackString(Bytes, SYMBOL_OFFSET);
			}
			set {
					byte[] ba = Encoding.ASCII.GetBytes(value.ToCharArray());
					System.Array.Copy(ba, 0, Bytes, SYMBOL_OFFSET, ba.Length);
			}
		} // end getSymbol()

		internal String RequestID {
			get {
				return BytePacker.unpackString(Bytes, REQUEST_ID_OFFSET);
			}
			set {
				byte[] ba = Encoding.ASCII.GetBytes(value.ToCharArray());
				System.Array.Copy(ba, 0, Bytes, REQUEST_ID_OFFSET, ba.Length);
			}
		} // end getRequestID()

		internal DateTime NextTime {
			get {
				return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(Bytes, NEXTTIME_OFFSET));
			}

			set {
				// Stored as whole minutes since 1900, the same unit the getter converts back to a
				// date.
				uint lvalue = (uint)AspenDate.getMinsSince1900(value);
				BytePacker.pack4ByteNum(Bytes, NEXTTIME_OFFSET, lvalue);
			}
		} // end getNextTime

		internal int Error {
			get {
				return BytePacker.unpack2ByteNum(Bytes, ERROR_OFFSET);
			}
			set {
				BytePacker.pack2ByteNum(Bytes, ERROR_OFFSET, value);
			}
		} // end getError()

		internal int Flag {
			get {
				return BytePacker.unpack2ByteNum(Bytes, FLAG_OFFSET);
			}
			set {
				BytePacker.pack2ByteNum(Bytes, FLAG_OFFSET, value);
			}
		} // end getFlag()

		internal uint Count {
			get {	
				return (uint)BytePacker.unpack2ByteNum(Bytes, COUNT_OFFSET);
			}
			set {
				BytePacker.pack2ByteNum(Bytes, COUNT_OFFSET, value);
			}
		} // end getCount()

	} // end GetBarsNativeResp
} // end package
