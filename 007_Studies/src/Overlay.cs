/*
 * Defines an attribute carrying a single overlay flag, with shared Yes and No instances. Default
 * is the No instance, so IsDefaultAttribute is true only for a false flag.
 */
using System;
using System.Linq;

namespace SelreVel.Studies
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class OverlayAttribute : Attribute
	{
		public static readonly OverlayAttribute No = new OverlayAttribute(false);
		public static readonly OverlayAttribute Yes = new OverlayAttribute(true);
		public static readonly OverlayAttribute Default = No;
		private bool isOverlay;
		public OverlayAttribute(bool isOverlay)
		{
			this.isOverlay = isOverlay;
		}
		public override bool Equals(Object obj)
		{
			if (obj == this)
			{
				return true;
			}
			OverlayAttribute o = obj as OverlayAttribute;
			// Two instances are equal whenever their flags match, which agrees with GetHashCode
			// using the flag alone.
			return o != null && o.IsOverlay == isOverlay;
		}

		public override int GetHashCode()
		{
			return isOverlay.GetHashCode();
		}

		public override Boolean IsDefaultAttribute()
		{
			return Equals(Default);
		}
		
		public bool IsOverlay
		{
			get { return isOverlay; }
		}
	}

}
