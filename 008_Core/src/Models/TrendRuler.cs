/*
 * Four plain segments, with no extension set, exposed as LineA to LineD at indices 0 to 3 in
 * constructor order.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendRuler : TrendObject
	{
		public TrendRuler()
		{
			TrendLineSegment line_a = new TrendLineSegment();
			Segments.Add(line_a);

			TrendLineSegment line_b = new TrendLineSegment();
			Segments.Add(line_b);

			TrendLineSegment line_c = new TrendLineSegment();
			Segments.Add(line_c);

			TrendLineSegment line_d = new TrendLineSegment();
			Segments.Add(line_d);
		}

		public TrendLineSegment LineA
		{
			get { return Segments[0]; }
		}

		public TrendLineSegment LineB
		{
			get { return Segments[1]; }
		}

		public TrendLineSegment LineC
		{
			get { return Segments[2]; }
		}

		public TrendLineSegment LineD
		{
			get { return Segments[3]; }
		}
	}
}
