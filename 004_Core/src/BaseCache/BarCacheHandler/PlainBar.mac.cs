/*
 * Holds one bar's open, high, low and close, its tick-or-volume count, its open interest and four
 * volume figures. Each field starts at a sentinel that marks it as unset. AddAdjustmentFactory
 * builds a price-shifted copy, and ToString prints the price and count fields.
 */
using System;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	class PlainBar:
		BaseBar
	{
		private int open;
		private int high;
		private int low;
		private int close;
		private long ticksOrVol;
		private long openInt;
		private double buyVol;
		private double sellVol;
		private double atoVol;
		private double totVol;

		internal
		PlainBar (DateTime time): base (time)
		{
			// Unset integer prices use int.MinValue, the long fields use long.MinValue and the
			// doubles use NaN; code reading a bar has to test for these before doing arithmetic.
			this.open = int.MinValue;
			this.high = int.MinValue;
			this.low= int.MinValue;
			this.close = int.MinValue;
			this.ticksOrVol = long.MinValue;
			this.openInt = long.MinValue;
			this.buyVol = double.NaN;
			this.sellVol = double.NaN;
			this.atoVol = double.NaN;
			this.totVol = double.NaN;
		}

		internal int Open
		{
			get { return open; }
			set { open = value; }
		}

		internal int High
		{
			get { return high; }
			set { high = value; }
		}

		internal int Low
		{
			get { return low; }
			set { low = value; }
		}

		internal int Close
		{
			get { return close; }
			set { close = value; }
		}

		internal long TicksOrVol
		{
			get { return ticksOrVol; }
			set { ticksOrVol = value; }
		}

		internal long OpenInterest
		{
			get { return openInt; }
			set { openInt = value; }
		}

		internal double ActualBuyVolume
		{
			get { return buyVol; }
			set { buyVol = value; }
		}

		internal double ActualSellVolume
		{
			get { return sellVol; }
			set { sellVol = value; }
		}

		internal double ActualAtoVolume
		{
			get { return atoVol; }
			set { atoVol = value; }
		}

		internal double ActualTotVolume
		{
			get { return totVol; }
			set { totVol = value; }
		}

		internal override BaseBar
		AddAdjustmentFactory
			(int adjustment)
		{
			// Shifts only prices that are set, so the sentinel survives. For example, an open of
			// 1500 with an adjustment of -25 becomes 1475, while an open of int.MinValue stays
			// int.MinValue. The count, open interest and volumes are copied unchanged.
			return new PlainBar (Time) {
				open = open == int.MinValue ? open : open + adjustment,
				high = high == int.MinValue ? high : high + adjustment,
				low = low == int.MinValue ? low : low + adjustment,
				close = close == int.MinValue ? close : close + adjustment,
				ticksOrVol = this.ticksOrVol,
				openInt = this.openInt,
				buyVol = this.buyVol,
				sellVol = this.sellVol,
				atoVol = this.atoVol,
				totVol = this.totVol
			};
		}

		public override String
		ToString ()
		{
			// The four double volume fields are not included in the text.
			return "[" + base.ToString () + "], "
				+ "Op=" + open + ", "
				+ "Hi=" + high + ", "
				+ "Lo=" + low + ", "
				+ "Cl=" + close + ", "
				+ "Tk=" + ticksOrVol + ", "
				+ "Oi=" + openInt;
		}

		internal static int NUM_FIELDS = 6;
	}
}
