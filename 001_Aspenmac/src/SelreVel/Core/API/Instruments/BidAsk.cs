using System;
using System.Text;
using System.Reflection;

namespace SelreVel.Core.API.Instruments {
	/// <summary>
	/// A class representing a top of book bid ask quote record, 
	/// indicating an offset from last traded price, the bid or ask size, 
	/// and whether or not this is the BBO in the case of and Option bid/ask, or Equity DBBO.
	/// 
	/// </summary>
	public class BidAsk {

		/// <summary>
		/// The values are set only in the constructor and exposed read-only, so equality and hash
		/// stay stable for the object's lifetime.
		/// </summary>
		private Int32 delta;
		private Int32 size;
		private Int32 tod;
		private Boolean best;

		/// <summary>
		/// Creates a BidAsk object.
		/// </summary>
		/// <param name="delta">the offset from last traded price</param>
		/// <param name="size">the bid or ask size</param>
		/// <param name="tod">the time of day for these bid ask quotes</param>
		/// <param name="best">whether or not these represent the BBO or DBBO for an Equity</param>
		public BidAsk (Int32 delta, 
		               Int32 size,
		               Int32 tod,
		               Boolean best) {
			this.delta = delta;
			this.size = size;
			this.tod = tod;
			this.best = best;
		}

		public override string ToString() {
		  StringBuilder buf = new StringBuilder();
		  // DeclaringType is BidAsk here even when this is called on a subclass instance.
		  buf.Append(MethodBase.GetCurrentMethod().DeclaringType.Name);
		  buf.Append(" delta:");
		  buf.Append(Delta);
		  buf.Append(", size:");
		  buf.Append(Size);
		  buf.Append(", tod:");
		  buf.Append(TOD);
		  buf.Append(", best:");
		  buf.Append(Best);
		  return buf.ToString();
		}

		/// <summary>
		/// All four values take part, so two quotes that differ only in Best are not equal.
		/// </summary>
		public override bool Equals(object obj) {
			BidAsk obj2 = obj as BidAsk;
			return obj2 != null
				&& this.Delta == obj2.Delta
				&& this.Size == obj2.Size
				&& this.Best == obj2.Best
				&& this.TOD ==  obj2.TOD;
		}

		public override int GetHashCode() {
			unchecked {
				int hash = 17;
				hash = hash * 31 + Delta;
				hash = hash * 31 + Size;
				hash = hash * 31 + TOD;
				// Best adds 1 or 0, so quotes that differ only in that flag usually hash apart.
				hash = hash * 31 + (Best ? 1 : 0);
				return hash;
			}
		}

		/// <summary>
		/// The price offset from last traded price in contract price units.
		/// </summary>
		public Int32 Delta {
			get {
				return delta;
			}
		}

		/// <summary>
		/// The bid or ask size in contract quantity units.
		/// </summary>
		public Int32 Size {
			get {
				return size;
			}
		}

		/// <summary>
		/// The time of day represented in the bid ask quote
		/// </summary>
		public Int32 TOD {
			get {
				return tod;
			}
		}

		/// <summary>
		/// True for an Equity DBBO (for badge representation) or an Option BBO
		/// </summary>
		public Boolean Best {
			get {
				return best;
			}
		}
	}
}
