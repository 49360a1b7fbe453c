using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to GetTicksRqst. The first (header) response gives the time to ask from next
	/// (0: none), the number of ticks and the next block, and in QData whether this block is the final one.
	/// Then one response for each selected item, in the order of the select bits: prices (4 bytes each),
	/// volumes (4 bytes), times (4 bytes minutes since 1900: the ticks of a minute share its time, as UpdateBarCache
	/// builds them up one minute at a time), bates (4 bytes).
	/// </summary>
	internal class GetTicksResp : BaseServerSynchResp
	{
		private const int NEXT_START_TIME_OFFSET = 17;
		private const int COUNT_OFFSET = 21;
		private const int NEXT_BLOCK_OFFSET = 23;
		internal const int GET_TICKS_HEADER_LEN = 27;
		private const int DATA_OFFSET = 17;
		private const int FINAL_BLOCK = 0x01;
		private const int INT_LEN = 4;

		internal GetTicksResp (byte [] msg) : base (msg)
		{
		}

		private GetTicksResp (int seqNum, int dataLen) : base (DATA_OFFSET + dataLen, seqNum)
		{
			Service = ServiceCode.GET_TICKS;
		}

		/// <summary>the header response of a block of count ticks</summary>
		internal static GetTicksResp header (int seqNum, DateTime nextStartTime, uint count, uint nextBlock, bool isFinal)
		{
			var resp = new GetTicksResp (seqNum, GET_TICKS_HEADER_LEN - DATA_OFFSET);
			if (nextStartTime != DateTime.MinValue)
				BytePacker.pack4ByteNum (resp.Bytes, NEXT_START_TIME_OFFSET, (int) AspenDate.getMinsSince1900 (nextStartTime));
			BytePacker.pack2ByteNum (resp.Bytes, COUNT_OFFSET, count);
			BytePacker.pack4ByteNum (resp.Bytes, NEXT_BLOCK_OFFSET, nextBlock);
			resp.QData = isFinal ? FINAL_BLOCK : 0;
			return resp;
		}

		/// <summary>a data response of 4-byte values: prices, volumes or packed bates</summary>
		internal static GetTicksResp values (int seqNum, long [] values)
		{
			var resp = new GetTicksResp (seqNum, values.Length * INT_LEN);
			for (int i = 0; i < values.Length; i++)
				BytePacker.pack4ByteNum (resp.Bytes, DATA_OFFSET + i * INT_LEN, (int) values [i]);
			return resp;
		}

		/// <summary>the data response of the tick times</summary>
		internal static GetTicksResp times (int seqNum, DateTime [] times)
		{
			var resp = new GetTicksResp (seqNum, times.Length * INT_LEN);
			for (int i = 0; i < times.Length; i++)
				BytePacker.pack4ByteNum (resp.Bytes, DATA_OFFSET + i * INT_LEN, (int) AspenDate.getMinsSince1900 (times [i]));
			return resp;
		}

		internal bool isFinal {
			get { return (QData & FINAL_BLOCK) != 0; }
		}

		internal uint Count {
			get { return (uint) BytePacker.unpack2ByteNum (Bytes, COUNT_OFFSET); }
		}

		internal DateTime NextStartTime {
			get {
				int mins = BytePacker.unpack4ByteNum (Bytes, NEXT_START_TIME_OFFSET);
				return mins == 0 ? DateTime.MinValue : AspenDate.minsSince1900Factory (mins);
			}
		}

		internal uint NextBlock {
			get { return (uint) BytePacker.unpack4ByteNum (Bytes, NEXT_BLOCK_OFFSET); }
		}

		internal int [] getPrices (uint count)
		{
			var prices = new int [count];
			for (int i = 0; i < count; i++)
				prices [i] = BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET + i * INT_LEN);
			return prices;
		}

		internal long [] getVolumes (uint count)
		{
			var volumes = new long [count];
			for (int i = 0; i < count; i++)
				volumes [i] = (uint) BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET + i * INT_LEN);
			return volumes;
		}

		internal DateTime [] getTimes (uint count)
		{
			var times = new DateTime [count];
			for (int i = 0; i < count; i++)
				times [i] = AspenDate.minsSince1900Factory (BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET + i * INT_LEN));
			return times;
		}

		internal AspenBate [] getBates (uint count)
		{
			var bates = new AspenBate [count];
			for (int i = 0; i < count; i++)
				bates [i] = new AspenBate (BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET + i * INT_LEN));
			return bates;
		}

		public override string ToString ()
		{
			if (Bytes.Length == GET_TICKS_HEADER_LEN)
				return "GetTicksResp header [Count: " + Count + ", NextStartTime: " + NextStartTime + ", final: " + isFinal + ", " + base.ToString () + "]";
			return "GetTicksResp data [" + base.ToString () + "]";
		}
	}
}
