using System;
using System.ComponentModel;

namespace SelreVel.ComponentModel
{
	/// <summary>
	/// Names the type whose resources hold the localized texts of the marked class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public sealed class LocalizationResourceTypeAttribute : Attribute
	{
		private readonly Type resourceType;

		/// <summary>
		/// Stored as given; null is not rejected. AttributeUsage allows one per class and lets
		/// subclasses inherit it.
		/// </summary>
		public LocalizationResourceTypeAttribute(Type resourceType)
		{
			this.resourceType = resourceType;
		}

		public Type ResourceType
		{
			get { return resourceType; }
		}
	}

	/// <summary>
	/// Shows an object with localized texts expanded, property by property, in property grids.
	/// </summary>
	public class LocalizableTypeConverter : ExpandableObjectConverter
	{
	}
}
