/*
 * Converts between hex color strings, System.Drawing colors and ThemeColor positions in the
 * current theme's palette.
 */
using System;
using System.Drawing;
using SelreVel.Windows.Media;

namespace SelreVel.Utilities
{
	public class ColorConverter
	{
		/// <summary>
		/// Counts the palette entries passed before the first one equal to the parsed color, so the
		/// count is that entry's index. An index of 208 or more gives (ThemeColor)(-1).
		/// </summary>
		public static ThemeColor HexToThemeColor (string hex)
		{
			ThemeColor theme = 0;
			var color = HexToColor ( hex );
			foreach ( System.Drawing.Color c in ThemeManager.CurrentTheme.Colors.Colors )
			{
				if ( c.Equals ( color ) ) break;
				theme++;
			}
			if ( (int)theme < 208 ) return theme;
			else return (ThemeColor)(-1);
		}

		/// <summary>
		/// Strips one leading '#', parses the rest as base 16 and keeps the low three bytes. For
		/// example, "#FF8000" gives R 255, G 128, B 0 at full alpha. Null, empty or unparsable
		/// input gives Transparent.
		/// </summary>
		public static System.Drawing.Color HexToColor ( string hex )
		{
			System.Drawing.Color color = System.Drawing.Color.Transparent;
			if ( !String.IsNullOrEmpty ( hex ) )
			{
				if ( hex [ 0 ] == '#' ) hex = hex.Substring ( 1 );
				try
				{
					Int32 aRGB = Convert.ToInt32 ( hex, 16 );
					byte red = (byte)((aRGB & 0xFF0000) >> 0x10);
					byte green = (byte)((aRGB & 0xFF00) >> 8);
					byte blue = (byte)(aRGB & 0xff);
					color = System.Drawing.Color.FromArgb ( red, green, blue );
				}
				catch { }
			}
			return color;
		}

		/// <summary>
		/// Formats two uppercase hex digits per channel, so R 255, G 128, B 0 gives "#FF8000",
		/// which HexToColor reads back.
		/// </summary>
		public static string ToHexColor ( ThemeColor color )
		{
			var c = ThemeManager.CurrentTheme.Colors [ color ];
			return String.Format ( "#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B );
		}
	}
}
