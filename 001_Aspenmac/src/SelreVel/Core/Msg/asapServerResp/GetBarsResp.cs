/*
 * Wraps a bar-data reply in one of two shapes. The first is a 23-byte header carrying the next
 * block's start time and a bar count. The second is a message whose bytes after offset 17 hold one
 * compressed block. Two constructors build either shape, and the byte-array constructor wraps a
 * received message. The data accessors decompress the block on every call and read it as 4-byte
 * values, either as plain integers or as times in minutes since 1900.
 */
using System;
using System.Text;

using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {

	class GetBarsResp : BaseServerSynchResp {

		#region constants
		// crucial constants
		const int DATA_OFFSET = 17;

		const int NEXT_START_TIME_OFFSET = 17;
		const int NEXT_START_TIME_LEN = 4;

		const int COUNT_OFFSET = 21;
		const int COUNT_LEN = 2;

		internal const int GET_BARS_RESP_LEN = 23;
		#endregion

		const int INT_LEN = 4;

		const int DATE_TIME_LEN = 4;

		#region constructors
		internal GetBarsResp (byte [] msg) : base (msg) { }

		// the server's header response: where the next block starts (MinValue: none) and the number of bars
		internal GetBarsResp (int seqNum, DateTime nextStartTime, uint count) : base (GET_BARS_RESP_LEN, seqNum) {
			// For MinValue the four bytes are left as they are; NextStartTime reads a zero there
			// back as MinValue.
			if (nextStartTime != DateTime.MinValue)
				BytePacker.pack4ByteNum (Bytes, NEXT_START_TIME_OFFSET, (int) AspenDate.getMinsSince1900 (nextStartTime));
			BytePacker.pack2ByteNum (Bytes, COUNT_OFFSET, count);
		}

		// the server's data response: one field of the bars (or their times, minutes since 1900), compressed
		internal GetBarsResp (int seqNum, byte [] compressedData) : base (DATA_OFFSET + compressedData.Length, seqNum) {
			Array.Copy (compressedData, 0, Bytes, DATA_OFFSET, compressedData.Length);
		}
		#endregion

		#region properties
		internal DateTime NextStartTime {
			get {
				int temp = BytePacker.unpack4ByteNum (Bytes, NEXT_START_TIME_OFFSET);

				// Zero marks that there is no next block.
				if (temp == 0)
					return DateTime.MinValue;

				return AspenDate.minsSince1900Factory (temp);
			}
		}

		// count
		internal uint Count {
			get {
				// The field is two bytes wide, so it holds counts up to 65535.
				return (uint) BytePacker.unpack2ByteNum (Bytes, COUNT_OFFSET);
			}
		}
		#endregion

		/// <summary>
		/// Copies everything after offset 17 and decompresses it with no caching, so each accessor
		/// call repeats this work.
		/// </summary>
		byte [] getUncompressedData () {
			var cData = new byte [Bytes.Length - DATA_OFFSET];
			Array.Copy ((Array) Bytes, DATA_OFFSET, (Array) cData, 0, cData.Length);
			var data = new Compression ();
			return data.uncompressedData (cData);
		}

		internal int [] getDataInt () {
			var uData = getUncompressedData ();
			// Trailing bytes that don't fill a whole int are dropped; for example, 10 uncompressed
			// bytes give 2 values.
			var intArr = new int [uData.Length / 4];
			int arrIndex = 0, intIndex = 0;
			while (arrIndex < intArr.Length) {
				intArr[arrIndex] = BytePacker.unpack4ByteNum (uData, intIndex);
				arrIndex++;
				intIndex += INT_LEN;
			}

			return intArr;
		}

		internal DateTime [] getTimes (bool useDate) {
			var uData = getUncompressedData ();
			var timeArr = new DateTime [uData.Length / 4];
			if (useDate) {
				int arrIndex = 0, intIndex = 0;
				while (arrIndex < timeArr.Length) {
					int temp = BytePacker.unpack4ByteNum (uData, intIndex);
					// With useDate the minute count is cut to whole days: 2880 minutes gives
					// 2880/60/24 = 2 days since 1900, and the time of day is lost.
					timeArr[arrIndex] = AspenDate.daysSince1900Factory (temp / 60 / 24);
					arrIndex++;
					intIndex += INT_LEN;
				}
			} else {
				int arrIndex = 0, intIndex = 0;
				while (arrIndex < timeArr.Length) {
					int temp = BytePacker.unpack4ByteNum (uData, intIndex);
					timeArr [arrIndex] = AspenDate.minsSince1900Factory (temp);
					arrIndex++;
					intIndex += INT_LEN;
				}
			}
			return timeArr;
		}

		public override string ToString () {
			// Length alone picks the shape: exactly 23 bytes is read as the header, and any other
			// length is decompressed as data.
			if (Bytes.Length == GET_BARS_RESP_LEN) {
				var sb1 = new StringBuilder ("GetBarsResp header[");
				sb1.Append ("NextStartTime: " + NextStartTime + ", ");
				sb1.Append ("Count: " + Count + ", ");
				sb1.Append (" " + base.ToString () + "]");
				return sb1.ToString ();
			}

			var sb = new StringBuilder ("GetBarsResp data[ Vals:");

			foreach (int val in getDataInt ())
				sb.Append (" " + val);

			sb.Append (" Times:");

			// The same block is decompressed again and read as minute times, so each value prints
			// both as a number and as a time.
			foreach (var val in getTimes (false))
				sb.Append (" " + val);
			
			sb.Append (" " + base.ToString () + "]");

			return sb.ToString ();
		}
	}
}
