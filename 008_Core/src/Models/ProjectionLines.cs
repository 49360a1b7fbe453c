/*
 * Adds segments labelled A and B after the two range lines from ChannelLines. The base constructor
 * runs first, which is why ProjectionA and ProjectionB read indices 2 and 3.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class ProjectionLines : ChannelLines
	{
		public ProjectionLines()
		{
			TrendLineSegment projectionA = new TrendLineSegment();
			projectionA.Label = "A";
			Segments.Add(projectionA);

			TrendLineSegment projectionB = new TrendLineSegment();
			projectionB.Label = "B";
			Segments.Add(projectionB);
		}

		public TrendLineSegment ProjectionA {
			get { return Segments[2]; }
		}

		public TrendLineSegment ProjectionB {
			get { return Segments[3]; }
		}
	}
}
