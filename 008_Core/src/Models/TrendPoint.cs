/*
 * Holds a serializable price and time pair, used for the ends of trend segments.
 */
using System;
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendPoint : Model
	{
		#region fields
		private double price;
		private DateTime time;
		#endregion
		#region constructor

		public TrendPoint()
		{
			// empty
		}

		public TrendPoint(DateTime time, double price)
		{
			this.time = time;
			this.price = price;
		}
		#endregion

		#region properties

		[DataMember]
		public DateTime Time
		{
			get { return time; }
			set { time = value; }
		}

		[DataMember]
		public double Price
		{
			get { return price; }
			set { price = value; }
		}
		#endregion

		#region static methods

		/// <summary>
		/// The copy is independent of the source because both fields are value types. A null point
		/// throws.
		/// </summary>
		public static TrendPoint Copy(TrendPoint point)
		{
			return (TrendPoint)point.MemberwiseClone();
		}
		#endregion

		#region Object overrides

		public override string ToString()
		{
			// The g4 format keeps four significant digits, so 1234.5678 prints as 1235.
			return "TrendPoint: " + price.ToString("g4") + " " + time.ToString("M/d/yy H:mm");
		}
		#endregion
	}
}
