/*
 * List that stamps its own DisplayColor and UseDisplayColor onto its items and pushes later
 * changes to all of them. Add hides List.Add rather than overriding it, so only calls made through
 * a DisplayList reference apply the colors; Insert, AddRange, the indexer, or Add through List<T>
 * or IList<T> store items unchanged.
 */
using System.Collections.Generic;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	class DisplayList<T> : List<T>, IDisplayColor where T : IDisplayColor
	{
		/// <summary>
		/// Special version of Add to maintain the colors of this list
		/// </summary>
		public new void Add(T item)
		{
			item.DisplayColor = displayColor;
			item.UseDisplayColor = useDisplayColor;

			base.Add(item);
		}

		private ThemeColor displayColor;
		public ThemeColor DisplayColor
		{
			get { return displayColor; }
			set
			{
				displayColor = value;
				foreach (T item in this)
				{
					item.DisplayColor = value;
				}
			}
		}

		private bool useDisplayColor;
		public bool UseDisplayColor
		{
			get { return useDisplayColor; }
			set
			{
				useDisplayColor = value;
				foreach (T item in this)
				{
					item.UseDisplayColor = value;
				}
			}
		}

		public ThemeColor GetColor(ThemeColor color)
		{
			if (!useDisplayColor)
			{
				return color;
			}
			return displayColor;
		}
	}
}
