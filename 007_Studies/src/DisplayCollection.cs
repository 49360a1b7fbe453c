/*
 * Observable collection that keeps every item's DisplayColor and UseDisplayColor equal to its own.
 * Items take the collection's values when added, inserted or replaced, and setting either property
 * on the collection overwrites it on all current items. GetColor returns the collection's
 * DisplayColor when UseDisplayColor is on, and otherwise the color passed in.
 */
using System.Collections.ObjectModel;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	public class DisplayCollection<T> : ObservableCollection<T>, IDisplayColor where T : IDisplayColor
	{
		protected override void InsertItem(int index, T item)
		{
			item.DisplayColor = displayColor;
			item.UseDisplayColor = useDisplayColor;

			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			item.DisplayColor = displayColor;
			item.UseDisplayColor = useDisplayColor;

			base.SetItem(index, item);
		}

		private ThemeColor displayColor;
		public virtual ThemeColor DisplayColor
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
		public virtual bool UseDisplayColor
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

		public virtual ThemeColor GetColor(ThemeColor color)
		{
			if (!useDisplayColor)
			{
				return color;
			}
			return displayColor;
		}
	}
}
