/*
 * Bindable item that carries a display-color override: GetColor returns DisplayColor when
 * UseDisplayColor is set and the given color otherwise. CopyFrom assigns both backing fields
 * directly, so overrides of the virtual setters in derived classes do not run during a copy.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Windows.Data;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class DisplayItem : BindableObject, IDisplayColor
	{
		private ThemeColor displayColor;
		[Browsable(false)]
		public virtual ThemeColor DisplayColor
		{
			get { return displayColor; }
			set
			{
				displayColor = value;
			}
		}

		private bool useDisplayColor;
		[Browsable(false)]
		public virtual bool UseDisplayColor
		{
			get { return useDisplayColor; }
			set
			{
				useDisplayColor = value;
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

		public virtual void CopyFrom(DisplayItem item)
		{
			displayColor = item.displayColor;
			useDisplayColor = item.useDisplayColor;
		}
	}
}
