/*
 * Holds the data for one drawn trend segment: two TrendPoint ends, a label and its rectangle,
 * color, line thickness, opacity, visibility and a baseline flag. Which ends are extended is
 * stored in a single EndPoints bit field. The IsExtended properties read single bits from that
 * field and write through Extend, so they stay in step with ToggleExtend, Extend and Truncate.
 * Clone gives the copy its own end points, so moving the copy's ends does not move the original.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class TrendLineSegment : Model
	{
		#region fields

		private EndPoints extendedPoints;
		private string label;
		private Rectangle labelRect;
		private bool baseline;
		private TrendPoint startPoint = new TrendPoint();
		private TrendPoint endPoint = new TrendPoint();
		private ThemeColor color = ThemeColor.TextForeground;
		private double lineThickness = 1d;
		private bool visible = true;
		private Dictionary<string, object> properties = new Dictionary<string, object>();
		private double opacityLevel;

		#endregion

		#region properties

		[DataMember]
		public ThemeColor Color
		{
			get { return color; }
			set { color = value; }
		}

		[DataMember]
		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		[DataMember]
		public Rectangle LabelRect
		{
			get { return labelRect; }
			set { labelRect = value; }
		}

		[DataMember]
		public double LineThickness
		{
			get { return lineThickness; }
			set { lineThickness = value; }
		}

		[DataMember]
		public TrendPoint StartPoint
		{
			get { return startPoint; }
			set { startPoint = value; }
		}

		[DataMember]
		public TrendPoint EndPoint
		{
			get { return endPoint; }
			set { endPoint = value; }
		}

		[DataMember]
		public EndPoints ExtendedPoints
		{
			get { return extendedPoints; }
			set { extendedPoints = value; }
		}

		[DataMember]
		public double OpacityLevel
		{
			get { return opacityLevel; }
			set { opacityLevel = value; }
		}

		/// <summary>
		/// Excluded from serialization because it only views one bit of ExtendedPoints, which is
		/// serialized itself.
		/// </summary>
		[IgnoreDataMember]
		public bool IsExtendedStartPoint
		{
			get
			{
				return (extendedPoints & EndPoints.Start) != 0;
			}
			set
			{
				Extend(value, EndPoints.Start);
			}
		}

		[IgnoreDataMember]
		public bool IsExtendedEndPoint
		{
			get
			{
				return (extendedPoints & EndPoints.End) != 0;
			}
			set
			{
				Extend(value, EndPoints.End);
			}
		}

		[DataMember]
		public bool IsVisible
		{
			get { return visible; }
			set { visible = value; }
		}

		/// <summary>
		/// Has no DataMember attribute, so the data contract serializer skips it. Clone leaves the
		/// original and the copy sharing this dictionary.
		/// </summary>
		public Dictionary<string, object> Properties
		{
			get { return properties; }
			set { properties = value; }
		}

		/// <summary>
		/// True if this is part of a baseline drawing of some sort.
		/// </summary>
		[DataMember]
		public bool IsBaseline
		{
			get { return baseline; }
			set { baseline = value; }
		}

		#endregion

		#region interface
		public virtual TrendLineSegment Clone()
		{
			// MemberwiseClone copies fields and references as they are, so the points are replaced
			// below. StartPoint and EndPoint must not be null here.
			TrendLineSegment clone = (TrendLineSegment)base.MemberwiseClone();
			if (label != null)
				clone.label = string.Copy(label);

			clone.startPoint = TrendPoint.Copy(startPoint);
			clone.endPoint = TrendPoint.Copy(endPoint);

			return clone;
		}

		public void ToggleExtend(EndPoints ep)
		{
			// Toggles ep as a unit: if none of its bits is set, all are set, otherwise all are
			// cleared. With only Start set and ep = Both, 1 & 3 is nonzero, so both ends end up
			// off.
			if ((extendedPoints & ep) == 0)
			{
				// turn on
				extendedPoints |= ep;
			}
			else
			{
				// turn off
				extendedPoints &= ep ^ EndPoints.Both;
			}
		}

		public void Extend(EndPoints ep)
		{
			Extend(true, ep);
		}

		public void Truncate(EndPoints ep)
		{
			Extend(false, ep);
		}

		/// <summary>
		/// Shared by the public Extend and Truncate, the IsExtended setters and TrendObject.
		/// Clearing ANDs with ep ^ Both as a keep mask: for ep = Start, 1 ^ 3 = 2, so only End
		/// survives.
		/// </summary>
		internal void Extend(bool extend, EndPoints ep)
		{
			if (extend)
			{
				// turn on
				extendedPoints |= ep;
			}
			else
			{
				// turn off
				extendedPoints &= ep ^ EndPoints.Both;
			}
		}
		#endregion
		#region Object overrides

		public override string ToString()
		{
			// Returns null when no label has been set.
			return label;
		}
		#endregion
	}
}
