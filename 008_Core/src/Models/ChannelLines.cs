/*
 * Two-line channel: a range line at the default Value 0 and one at 100, both extended at both
 * ends, plus serialized Mirror and Repeat flags.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class ChannelLines : TrendObject
	{
		public ChannelLines()
		{
			RangeLineSegment line_a = new RangeLineSegment();
			line_a.ExtendedPoints = EndPoints.Both;
			Segments.Add(line_a);
			RangeLineSegment line_b = new RangeLineSegment();
			line_b.Value = 100;
			line_b.ExtendedPoints = EndPoints.Both;
			Segments.Add(line_b);
		}

		/// <summary>
		/// The accessors depend on the constructor's Add order; subclasses append their segments
		/// after index 1.
		/// </summary>
		public TrendLineSegment BaseLine { get { return Segments[0]; } }

		public TrendLineSegment RangeLine { get { return Segments[1]; } }

		[DataMember]
		public bool Mirror { get; set; }

		[DataMember]
		public bool Repeat { get; set; }
	}
}
