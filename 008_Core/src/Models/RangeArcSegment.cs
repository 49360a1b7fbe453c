/*
 * Arc segment carrying one numeric Value, copied to and from TrendLineData.Value by
 * TrendViewModel.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class RangeArcSegment : TrendArcSegment
	{
		private double value;

		[DataMember]
		public double Value
		{
			get { return value; }
			set
			{
				this.value = value;
			}
		}
	}
}
