namespace SelreVel.Windows.Media
{
	/// <summary>
	/// An item that can be drawn in one display colour instead of its own colours.
	/// </summary>
	public interface IDisplayColor
	{
		ThemeColor DisplayColor { get; set; }

		bool UseDisplayColor { get; set; }

		/// <summary>
		/// Maps an item's own colour to the colour it should be drawn in.
		/// </summary>
		ThemeColor GetColor(ThemeColor color);
	}
}
