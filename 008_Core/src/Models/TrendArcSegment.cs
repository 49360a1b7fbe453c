/*
 * Line segment that adds a serialized Size and SweepDirection, both simply stored; RangeArcSegment
 * builds on it.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendArcSegment : TrendLineSegment
	{
		private Size size;
		private SweepDirection direction;

		[DataMember]
		public Size Size
		{
			get { return size; }
			set
			{
				size = value;
			}
		}
		
		[DataMember]
		public SweepDirection SweepDirection
		{
			get { return direction; }
			set
			{
				direction = value;
			}
		}
	}
}
