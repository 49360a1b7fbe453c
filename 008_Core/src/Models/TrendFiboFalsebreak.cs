/*
 * One range line at the default Value 0, extended at both ends, plus serialized Mirror and Repeat
 * flags like those on ChannelLines.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendFiboFalsebreak : TrendObject
	{
		public TrendFiboFalsebreak()
		{
			RangeLineSegment baseline = new RangeLineSegment();
			baseline.ExtendedPoints = EndPoints.Both;
			Segments.Add(baseline);
		}

		public TrendLineSegment BaseLine {
			get { return Segments[0]; }
		}

		[DataMember]
		public bool Mirror { get; set; }

		[DataMember]
		public bool Repeat { get; set; }
	}
}
