using System;
using System.Text;
using System.Reflection;

namespace SelreVel.Core.API.Instruments {
	/// <summary>
	/// A class representing a dividend for an indexed key date.
	/// </summary>
	public class Dividend {

		private Int32 cents;
		private Int32 doc;
		private Single yield;
		
		/// <summary>
		/// Creates a Dividend object.
		/// </summary>
		/// <param name="cents">the dividend amount in cents</param>
		/// <param name="doc">the date of record</param>
		/// <param name="yield">the dividend yield on the doc</param>
		public Dividend (Int32 cents, 
		                Int32 doc,
		                Single yield) {
			this.cents = cents;
			this.doc = doc;
			this.yield = yield;
		}

		public override string ToString() {
		  StringBuilder buf = new StringBuilder();
		  buf.Append(MethodBase.GetCurrentMethod().DeclaringType.Name);
		  buf.Append(" cents:");
		  buf.Append(Cents);
		  buf.Append(", doc:");
		  buf.Append(Doc);
		  buf.Append(", yield:");
		  buf.Append(Yield);
		  return buf.ToString();
		}

		public override bool Equals(object obj) {
			Dividend obj2 = obj as Dividend;
			return obj2 != null
				&& this.Cents == obj2.Cents
				&& this.Doc == obj2.Doc
				&& this.Yield ==  obj2.Yield;
		}
		public override int GetHashCode() {
			// A zero yield hashes as 0 whatever its sign, so 0f and -0f, which compare equal in
			// Equals, give the same hash. Cents and Doc are scaled by different primes before the
			// XOR, so swapping the two values usually changes the hash.
			return unchecked((Cents * 397) ^ (Doc * 31) ^ (Yield == 0f ? 0 : Yield.GetHashCode ()));
		}

		/// <summary>
		/// The value in cents for the dividend.
		/// </summary>
		public Int32 Cents {
			get {
				return cents;
			}
		}

		/// <summary>
		/// The date of record for the dividend.
		/// </summary>
		public Int32 Doc {
			get {
				return doc;
			}
		}

		/// <summary>
		/// The yield for the record date for the dividend.
		/// </summary>
		public Single Yield {
			get {
				return yield;
			}
		}
	}
}
