/*
 * Starts with one plain segment, reachable by subclasses as BaseLine.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendArcs : TrendObject
	{
		public TrendArcs()
		{
			Segments.Add (new TrendLineSegment ());
		}

		protected TrendLineSegment BaseLine {
			get { return Segments [0]; }
		}
	}
}
