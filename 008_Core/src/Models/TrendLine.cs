/*
 * Single-segment object. StartPoint and EndPoint read through to segment 0's points, so they
 * follow any change made to that segment.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendLine : TrendObject
	{
		public TrendLine()
		{
			TrendLineSegment line = new TrendLineSegment();
			Segments.Add(line);
		}

		public TrendPoint StartPoint
		{
			get { return Line.StartPoint; }
		}

		public TrendPoint EndPoint
		{
			get { return Line.EndPoint; }
		}

		protected TrendLineSegment Line
		{
			get { return Segments[0]; }
		}
	}
}
