/*
 * Starts with one plain segment, reachable by subclasses as BaseLine.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendFan : TrendObject
	{
		public TrendFan()
		{
			Segments.Add(new TrendLineSegment());
		}

		protected TrendLineSegment BaseLine {
			get { return Segments[0]; }
		}
	}
}
