/*
 * Marks any target with a yes-or-no primitive flag. Instances compare equal and hash alike when
 * their flags match, and the default is No, so an attribute whose flag is false counts as default.
 */
using System;

namespace SelreVel.Studies
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PrimitiveAttribute : Attribute
	{
		private bool isPrimitive;

		/// <summary>
		/// The argument becomes the IsPrimitive value.
		/// </summary>
		public PrimitiveAttribute(bool isOverlay)
		{
			isPrimitive = isOverlay;
		}

		public bool IsPrimitive
		{
			get { return isPrimitive; }
		}

		public static readonly PrimitiveAttribute No = new PrimitiveAttribute(false);
		public static readonly PrimitiveAttribute Yes = new PrimitiveAttribute(true);
		public static readonly PrimitiveAttribute Default = No;

		public override bool Equals(object obj)
		{
			if (obj == this)
			{
				return true;
			}

			PrimitiveAttribute other = obj as PrimitiveAttribute;
			return (other != null) && (other.IsPrimitive == isPrimitive);
		}

		public override int GetHashCode()
		{
			return isPrimitive.GetHashCode();
		}

		public override bool IsDefaultAttribute()
		{
			return Equals(Default);
		}
	}
}
