/*
 * Same four-segment layout as Pitchfork: a base line, a center line extended both ways, then start
 * and end lines extended at their end. It does not derive from Pitchfork, so a change to one
 * leaves the other untouched, and accessors must track this constructor's Add order.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendFiboPitchfork : TrendObject
	{
		public TrendFiboPitchfork()
		{
			TrendLineSegment baseline = new TrendLineSegment();
			Segments.Add(baseline);

			TrendLineSegment center_line = new TrendLineSegment();
			center_line.ExtendedPoints = EndPoints.Both;
			Segments.Add(center_line);

			TrendLineSegment start_line = new TrendLineSegment();
			start_line.ExtendedPoints = EndPoints.End;
			Segments.Add(start_line);

			TrendLineSegment end_line = new TrendLineSegment();
			end_line.ExtendedPoints = EndPoints.End;
			Segments.Add(end_line);
		}

		public TrendLineSegment BaseLine {
			get { return Segments[0]; }
		}

		public TrendLineSegment CenterLine {
			get { return Segments[1]; }
		}

		public TrendLineSegment StartLine {
			get { return Segments[2]; }
		}

		public TrendLineSegment EndLine {
			get { return Segments[3]; }
		}
	}
}
