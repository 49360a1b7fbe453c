using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using System;

namespace SelreVel.Core.API.BarCaches { 

	/// <summary>
	/// Implements a time and sales tick DataBar class.
	/// </summary>
	public partial class TimeAndSalesTick : BaseBar {

		private int price;

		private long size;

		private AspenBate bate;

		private bool mergeToNextTick;

		public TimeAndSalesTick(DateTime time, int price, long size, AspenBate bate) : base(time) {
			this.price = price;
			this.size = size;
			this.bate = bate;

			// Only the SPLIT bit marks a tick for merging with its neighbour.
			if ((bate.MyBateExtension & AspenBate.BateExtension.SPLIT) == AspenBate.BateExtension.SPLIT) {
				mergeToNextTick = true;
			}
		}
		/// <summary>
		/// The merge flag is not copied. It is worked out again from the bate's SPLIT bit, which
		/// merging never clears.
		/// </summary>
		public TimeAndSalesTick(TimeAndSalesTick copy) : this(copy.Time, copy.Price, copy.Size, copy.Bate) {
		}

		/// <summary>
		/// Returns true if the <see cref="TimeAndSalesTick"/>s trade size was rounded to 
		/// service a request for a 'full lot' of shares during Level 2 book study. This
		/// methods returns false if no rounding occured.
		/// </summary>
		public bool IsSizeRoundUp {
			get {
				if ((bate.MyBateExtension & AspenBate.BateExtension.ROUND_UP) == AspenBate.BateExtension.ROUND_UP) {
					return true;
				} else {
					return false;
				}
			}
			set {
				// Only ROUND_UP is set or cleared; the other extension bits are kept.
				bate.MyBateExtension = value ? bate.MyBateExtension | AspenBate.BateExtension.ROUND_UP : bate.MyBateExtension & ~AspenBate.BateExtension.ROUND_UP;
			}
		}

		/// <summary>
		/// Returns true if Time&amp;Sales can merge these ticks based on date, price and trade vol.
		/// </summary>
		/// <param name="tick1"> first of 2 ticks </param>
		/// <param name="tick2"> second of 2 ticks </param>
		/// <param name="reverse"> true if tick order is reversed </param>
		public static bool MergeTimeAndSaleTick(TimeAndSalesTick tick1, TimeAndSalesTick tick2, bool reverse) {

			TimeAndSalesTick firstTick = (reverse ? tick2 : tick1);
			TimeAndSalesTick secondTick = (reverse ? tick1 : tick2);

			// Ticks merge only when all of these hold. Both ticks are still marked for merging.
			// They share a price. The first tick in merge order is at least as large as the
			// second. Their packed bates match once the second tick's ROUND_UP bit is masked. The
			// first tick's own ROUND_UP bit is not masked, so it must match as well.
			if ((firstTick.mergeToNextTick == true) &&
				(secondTick.mergeToNextTick == true)  &&
				(firstTick.Price == secondTick.Price) &&
				(firstTick.size >= secondTick.size) &&
				firstTick.bate.PackedBate == (secondTick.bate.PackedBate & ~(int) AspenBate.BateExtension.ROUND_UP)) {

				// The two times must be within 0.1 s of each other, in either order. Ticks 0.05 s
				// apart merge; ticks 0.1 s apart do not.
				if (Math.Abs((firstTick.Time - secondTick.Time).TotalSeconds) < .1) {
					firstTick.size += secondTick.size;

					// This test uses the second tick's size before the line below overwrites it. A
					// rounded-up second tick, or one under 100, ends the chain: both merge flags
					// and both SPLIT_OVERFLOW bits are cleared.
					if (secondTick.IsSizeRoundUp || secondTick.size < 100) {
						// Once we have merged a tick into another make sure we reset the round off and 
						// the merge next tick bits.
						if (secondTick.IsSizeRoundUp) {
							firstTick.IsSizeRoundUp = true;
						}
						// Turn of merge to next tick bit of both ticks if the second tick was rounded off.
						firstTick.mergeToNextTick = secondTick.mergeToNextTick = false;
						firstTick.bate.MyBateExtension &= ~AspenBate.BateExtension.SPLIT_OVERFLOW;
						secondTick.bate.MyBateExtension &= ~AspenBate.BateExtension.SPLIT_OVERFLOW;
					}

					// Both ticks end up holding the summed size. For example, 300 and 50 leave
					// both at 350.
					secondTick.size = firstTick.size;
					return true;
				}
			}

			// On failure tick1 is unmarked, not firstTick. With reverse set, that is the second
			// tick in merge order.
			tick1.mergeToNextTick = false;
			tick1.bate.MyBateExtension &= ~AspenBate.BateExtension.SPLIT_OVERFLOW;
			return false;
		}


		public int Price {
			get { return price; }
		}

		public long Size {
			get { return size; }
		}

		public AspenBate Bate {
			get { return bate; }
		}

		override internal BaseBar AddAdjustmentFactory(int adjustment) {
			// Only the price shifts by the adjustment, e.g. 1000 with 25 gives 1025. Time, size
			// and bate carry over unchanged.
			return new TimeAndSalesTick(Time, this.price + adjustment, this.size, this.bate);
		}

		public static TimeAndSalesTick EMPTY_TICK = new TimeAndSalesTick(AspenDate.NO_DATE, 0, 0, AspenBate.LastBate);

		/// <summary>
		/// This tick is sent whenever we want to fill in a gap of data. Since the notice was send to fill
		/// in a gap, we need to move our time to that tick so it will get filled in.
		/// </summary>
		public static TimeAndSalesTick SKIP_TICK = new TimeAndSalesTick(AspenDate.NO_DATE, InstEnums.NoNum, InstEnums.NoNumLong, AspenBate.LastBate);

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		public override bool Equals(Object obj) {
			TimeAndSalesTick other = obj as TimeAndSalesTick;

			return (other != null) && base.Equals(other) && other.price == this.price && other.size == size && other.bate.Equals(bate);
		}

		/// <summary>
		/// Returns a hash code for the current object.
		/// </summary>
		public override int GetHashCode() {
			// Ticks that differ only in price, size or bate share a hash code.
			return base.GetHashCode();
		}

		public override string ToString() {
			return "[" + base.ToString() + "] TimeAndSalesTick: " + FormatPrice() + FormatBate() + FormatVolume();
		}

		public string FormatPrice() {
			return price.ToString();
		}

		public string FormatBate() {
            string bat = null;
            // Bate codes other than these four leave the result null, which ToString adds as
            // nothing.
            switch (bate.MyBateCode)
            {
				case AspenBate.BateCode.ASK:
					bat = "a";
					break; 
				case AspenBate.BateCode.BID:
					bat = "b";
					break;
				case AspenBate.BateCode.TRADE:
					bat = " ";
					break;
				case AspenBate.BateCode.SETTLE:
					bat = "s";
					break;
            }
			return bat;
		}

		public string FormatVolume() {
			return (":" + size);
		}
	}
}
