/*
 * Three segments, each extended at its end point only. The protected accessors Line1 to Line3 map
 * to positions 0 to 2 in constructor order, for use by subclasses.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class SpeedLines : TrendObject
	{
		public SpeedLines()
		{
			TrendLineSegment line1 = new TrendLineSegment();
			line1.ExtendedPoints = EndPoints.End;
			Segments.Add(line1);

			TrendLineSegment line2 = new TrendLineSegment();
			line2.ExtendedPoints = EndPoints.End;
			Segments.Add(line2);

			TrendLineSegment line3 = new TrendLineSegment();
			line3.ExtendedPoints = EndPoints.End;
			Segments.Add(line3);
		}

		protected TrendLineSegment Line1 {
			get { return Segments[0]; }
		}

		protected TrendLineSegment Line2 {
			get { return Segments[1]; }
		}

		protected TrendLineSegment Line3 {
			get { return Segments[2]; }
		}
	}
}
