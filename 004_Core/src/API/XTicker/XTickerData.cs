using static SelreVel.Core.Msg.asapNotice.XTickerNotice;
using System.Collections.Generic;

namespace SelreVel.Core.API.XTicker {
	/// <summary>
	/// One instance per instrument per ticker packet. Fields are appended in arrival order, and
	/// repeats of a field id are kept.
	/// </summary>
	public class XTickerData {

		/// <summary>
		/// The numbers are the field ids of the notice, which XTickerField casts to this type.
		/// Implicit members count on from the alias, so GTFID_TRADE is 1 and GTFID_BATE is 4. That
		/// lines up with the explicit 5, 6 and 11 to 14, so inserting a member would shift every
		/// implicit one after it.
		/// </summary>
		public enum XTickerFieldID {
			GTFID_SYMBOL,
			/// <summary>the ticker's symbol (the instrument of the update)</summary>
			GTFID_TICKER = GTFID_SYMBOL,
			GTFID_TRADE,
			GTFID_PREV,
			GTFID_UNITS,
			GTFID_BATE,
			GTFID_BID = 5,
			GTFID_ASK = 6,
			GTFID_HIGH,
			GTFID_LOW,
			GTFID_OPEN,
			GTFID_TRADESIZE,
			GTFID_BIDSIZE = 11,
			GTFID_ASKSIZE = 12,
			GTFID_VOLUME = 13,
			GTFID_TIME = 14,
			GTFID_EXPANSION = 31
		}

		#region Fields
		private int inum = 0;
		private ICollection<XTickerField> fields;
		#endregion Fields

		#region Accessors
		/// <summary>
		/// Each instrument data will have the inum for that instrument. This is a good field for the  
		/// application to use as a way of uniquely referencing an instrument
		/// </summary>
		public int Inum {
			get { return inum; }
		}
		#endregion Accessors

		#region ctor
		internal XTickerData(int inum) {
			this.inum = inum;
			fields = new List<XTickerField>();
		}
		#endregion ctor

		#region methods
		/// <summary>
		/// A TickerData of any other type is dropped without adding a field.
		/// </summary>
		internal void addNotice(TickerData td) {
			if (td is IntTickerData) {
				IntTickerData i = (IntTickerData) td;
				IntTickerField itf = new IntTickerField(i.fid, i.intVal);
				fields.Add(itf);
			} else if (td is DoubleTickerData) {
				DoubleTickerData d = (DoubleTickerData) td;
				DoubleTickerField dtf = new DoubleTickerField(d.fid, d.doubleVal);
				fields.Add(dtf);
			} else if (td is StringTickerData) {
				StringTickerData s = (StringTickerData) td;
				StringTickerField stf = new StringTickerField(s.fid, s.stringVal);
				fields.Add(stf);
			}
		}
		#endregion methods

		/// <summary>
		/// This method returns the collection of fields updated in this notice for this instrument.
		/// </summary>
		public ICollection<XTickerField> UpdateFields {
			// Returns the live list the handler fills, not a copy.
			get { return fields; }
		}

		public abstract class XTickerField {

			#region Fields
			private XTickerFieldID fid;
			#endregion Fields

			#region ctor
			internal XTickerField(int fid) {
				// The cast checks no range, so an id with no named member keeps its bare number as
				// FieldID.
				this.fid = (XTickerFieldID) fid;
			}
			#endregion ctor

			#region Accessors
			/// <summary>
			/// Returns the Ticker Data field type. This will correspond to an entry in the 
			/// <see cref="XTickerData.XTickerFieldID"/> enumeration.
			/// </summary>
			public XTickerFieldID FieldID {
				get { return fid; }
			}
			#endregion Accessors
		}

		public class IntTickerField : XTickerField {

			#region Fields
			private int intVal;
			#endregion Fields

			#region ctor
			internal IntTickerField(int fid, int value) : base(fid) {
				this.intVal = value;
			}
			#endregion ctor

			#region Accessors
			/// <summary>
			/// If this notice is for a integer field, this property will return the update value. If
			/// this notice is not for an int then this property will return 0
			/// </summary>
			public int IntVal {
				get { return intVal; }
			}
			#endregion Accessors
		}

		public class DoubleTickerField : XTickerField {

			#region Fields
			private double doubleVal;
			#endregion Fields

			#region ctor
			internal DoubleTickerField(int fid, double value) : base(fid) {
				this.doubleVal = value;
			}
			#endregion ctor

			#region Accessors
			/// <summary>
			/// If this notice is for a double field, this propery will return the update value. If 
			/// this notice is not for a double then this property will return 0.0
			/// </summary>
			public double DoubleVal {
				get { return doubleVal; }
			}
			#endregion Accessors
		}

		public class StringTickerField : XTickerField {

			#region Fields
			private string stringVal;
			#endregion Fields

			#region ctor
			internal StringTickerField(int fid, string value) : base(fid) {
				this.stringVal = value;
			}
			#endregion ctor

			#region Accessors
			/// <summary>
			/// If this notice is for a string field, this propery will return the update value. If 
			/// this notice is not for a string fid, this property will return the empty string "".
			/// </summary>
			public string StringVal {
				get { return stringVal; }
			}
			#endregion Accessors
		}
	}
}
