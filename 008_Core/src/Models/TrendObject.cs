/*
 * Models a named, serializable drawing object made of TrendLineSegment items, with a property bag.
 * Clone builds a new segment list and clones each segment into it. Extend, Truncate and
 * ToggleExtend pass the same EndPoints value to every segment in turn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	[KnownType(typeof(TrendArcSegment))]
	[KnownType(typeof(RangeArcSegment))]
	[KnownType(typeof(RangeLineSegment))]
	public abstract class TrendObject : TrendModel
	{
		private List<TrendLineSegment> segments = new List<TrendLineSegment>();
		private Dictionary<string, object> properties = new Dictionary<string, object>();

		[DataMember]
		public List<TrendLineSegment> Segments
		{
			get { return segments; }
			set { segments = value; }
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public Dictionary<string, object> Properties
		{
			get { return properties; }
			set { properties = value; }
		}

		public override TrendModel Clone()
		{
			// The Properties dictionary stays shared with the clone. Only the segment list and the
			// segments are new.
			TrendObject clone = (TrendObject)base.MemberwiseClone();
			clone.segments = new List<TrendLineSegment>(segments.Count);
			foreach (TrendLineSegment seg in segments)
				clone.segments.Add(seg.Clone());

			return clone;
		}

		/// <summary>
		/// Set all segments to extended in the manner indicated.
		/// </summary>
		public virtual void Extend(EndPoints ep)
		{
			foreach (TrendLineSegment seg in segments)
			{
				seg.Extend(true, ep);
			}
		}

		/// <summary>
		/// Set all segments to truncated in the manner indicated.
		/// </summary>
		public virtual void Truncate(EndPoints ep)
		{
			foreach (TrendLineSegment seg in segments)
			{
				seg.Extend(false, ep);
			}
		}

		/// <summary>
		/// Toggle end point extension as indicated.
		/// </summary>
		public virtual void ToggleExtend(EndPoints ep)
		{
			// Each segment toggles based on its own state, so segments that differ before the call
			// still differ after it.
			foreach (TrendLineSegment seg in segments)
			{
				seg.ToggleExtend(ep);
			}
		}
	}
}
