using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.FlexNetNotice
{
	/// <summary>
	/// A trade, bid, ask or settle update of one contract. Data: [5] PriceCnt, the number of low
	/// nybbles of the price that change (0: price unchanged), then those nybbles in (PriceCnt + 1) / 2
	/// bytes, the volume (4 bytes), the exchange (1 byte) and the time (4 bytes, minutes since 1900);
	/// 0 is "unchanged" for volume, exchange and time.
	/// </summary>
	internal class FlexPriceNotice : FlexSingleContractNotice
	{
		private readonly int priceCnt;
		private readonly int price;
		private readonly int volume;
		private readonly int exch;
		private readonly int time;

		internal FlexPriceNotice (byte [] msg, int inum, NOTICE_TYPE type) : base (inum, type)
		{
			int curr = DATA_OFFSET;
			priceCnt = msg [curr++];
			for (int i = 0; i < (priceCnt + 1) / 2; i++)
				price = (price << 8) | msg [curr++];
			volume = BytePacker.unpack4ByteNum (msg, curr);
			exch = msg [curr + 4];
			time = BytePacker.unpack4ByteNum (msg, curr + 5);
		}

		internal int PriceCnt {
			get { return priceCnt; }
		}

		internal int Price {
			get { return price; }
		}

		internal int Volume {
			get { return volume; }
		}

		internal int Exch {
			get { return exch; }
		}

		internal int Time {
			get { return time; }
		}

		internal override string BigString ()
		{
			return base.BigString () + ", PriceCnt: " + priceCnt + ", Price: " + price + ", Volume: " + volume + ", Exch: " + exch + ", Time: " + time;
		}
	}
}
