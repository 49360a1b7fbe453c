using System;
using System.Text;
using System.Reflection;

namespace SelreVel.Core.API.Instruments {
	/// <summary>
	/// A class representing a generic record in an intra-day bar history.
	/// </summary>
	public class BarBuffer {

		private Int32 low;
		private Int32 open;
		private Int32 high;
		private Int32 close;
		private Int32 ticks;
		private Int32 time;

		/// <summary>
		/// Creates a BarBuffer object.
		/// </summary>
		/// <param name="low">the low in the time period</param>
		/// <param name="high">the high in the time period</param>
		/// <param name="open">the open in the time period</param>
		/// <param name="close">the close in the time period</param>
		/// <param name="ticks">the traded volume</param>
		/// <param name="time">the market period number</param>
		public BarBuffer (Int32 low, Int32 open, Int32 high, Int32 close, Int32 ticks, Int32 time) {
			this.low = low;
			this.open = open;
			this.high = high;
			this.close = close;
			this.ticks = ticks;
			this.time = time;
		}

		/// <summary>
		/// DeclaringType is the type that declares this method. A subclass that does not override
		/// ToString therefore still prints "BarBuffer".
		/// </summary>
		public override string ToString() {
		  StringBuilder buf = new StringBuilder();
		  buf.Append(MethodBase.GetCurrentMethod().DeclaringType.Name);
		  buf.Append(" low:");
		  buf.Append(Low);
		  buf.Append(", open:");
		  buf.Append(Open);
		  buf.Append(", high:");
		  buf.Append(High);
		  buf.Append(", close:");
		  buf.Append(Close);
		  buf.Append(", ticks:");
		  buf.Append(Ticks);
		  buf.Append(", time:");
		  buf.Append(Time);
		  return buf.ToString();
		}

		/// <summary>
		/// Two buffers are equal only when all six values match. A null or non-BarBuffer argument
		/// gives false.
		/// </summary>
		public override bool Equals(object obj) {
			BarBuffer obj2 = obj as BarBuffer;
			return obj2 != null
				&& this.Low == obj2.Low
				&& this.Open == obj2.Open
				&& this.High == obj2.High
				&& this.Close == obj2.Close
				&& this.Ticks == obj2.Ticks
				&& this.Time == obj2.Time;
		}

		/// <summary>
		/// unchecked lets the multiply-and-add wrap on overflow instead of throwing when the
		/// project builds with overflow checking.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = 17;
				hash = hash * 31 + Low;
				hash = hash * 31 + Open;
				hash = hash * 31 + High;
				hash = hash * 31 + Close;
				hash = hash * 31 + Ticks;
				hash = hash * 31 + Time;
				return hash;
			}
		}

		/// <summary>
		/// Every property has a setter. Changing a value after the object is used as a dictionary
		/// key or put in a hash set changes its hash, and the lookup no longer finds it.
		/// </summary>
		public Int32 Low {
			get {
				return low;
			}
			set {
				low = value;
			}
		}
		
		public Int32 Open {
			get {
				return open;
			}
			set {
				open = value;
			}
		}
		
		public Int32 High {
			get {
				return high;
			}
			set {
				high = value;
			}
		}
		
		public Int32 Close {
			get {
				return close;
			}
			set {
				close = value;
			}
		}
		
		public Int32 Ticks {
			get {
				return ticks;
			}
			set {
				ticks = value;
			}
		}
		
		public Int32 Time {
			get {
				return time;
			}
			set {
				time = value;
			}
		}
	}
}
