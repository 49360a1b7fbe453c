using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SelreVel.Collections.ObjectModel
{
	/// <summary>
	/// A collection that property grids show expanded, item by item.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ExpandableCollection<T> : Collection<T>
	{
		public ExpandableCollection() { }

		/// <summary>
		/// Collection&lt;T&gt; wraps the list without copying it, so changes show in both.
		/// </summary>
		public ExpandableCollection(IList<T> list) : base(list) { }

		/// <summary>
		/// Adds through Add one at a time. A null sequence throws.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				Add(item);
			}
		}
	}
}
