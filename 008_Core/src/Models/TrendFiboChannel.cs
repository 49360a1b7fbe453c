/*
 * Two range lines, both extended at both ends, with Values 0 and 100. BaseLine returns segment 0
 * and MoveLine returns segment 1, following the constructor's Add order.
 */
namespace SelreVel.TrendLines.Models
{
	public class TrendFiboChannel : TrendObject
	{
		public TrendFiboChannel()
		{
			RangeLineSegment moveline = new RangeLineSegment();
			moveline.Value = 0;
			moveline.ExtendedPoints = EndPoints.Both;
			Segments.Add(moveline);

			RangeLineSegment baseline = new RangeLineSegment();
			baseline.Value = 100;
			baseline.ExtendedPoints = EndPoints.Both;
			Segments.Add(baseline);
		}

		public TrendLineSegment BaseLine {
			get { return Segments[0]; }
		}

		public TrendLineSegment MoveLine {
			get { return Segments[1]; }
		}
	}
}
