/*
 * Line segment carrying one numeric Value, which TrendViewModel copies to and from
 * TrendLineData.Value.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class ForkRangeLineSegment : TrendLineSegment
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
