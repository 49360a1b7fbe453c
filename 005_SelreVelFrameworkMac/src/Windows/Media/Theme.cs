/*
 * Builds a fixed palette of 208 colours for a theme. The first 26 come from a table of RGB values,
 * the rest are computed from hue and lightness, and two entries are then overwritten. The indexer
 * looks colours up by ThemeColor, whose enum value is the array index.
 */
using System.Drawing;

namespace SelreVel.Windows.Media
{
    /// <summary>
    /// A theme that the <see cref="ThemeManager"/> holds: the colour palette that <see cref="ThemeColor"/> indexes.
    /// </summary>
    public class Theme
    {
        public Theme()
        {
            Colors = new ThemeColors();
        }

        public ThemeColors Colors { get; private set; }
    }

    /// <summary>
    /// The 208 colours of a theme, in <see cref="ThemeColor"/> order: the 26 named colours first, then shades of each hue.
    /// </summary>
    public class ThemeColors
    {
        public const int Count = 208;

        // The named colours the studies (007) take from the palette.
        public const ThemeColor Line = ThemeColor.Line1;
        public const ThemeColor Line2 = ThemeColor.Line2;
        public const ThemeColor Line3 = ThemeColor.Line3;
        public const ThemeColor Line4 = ThemeColor.Line4;
        public const ThemeColor Line5 = ThemeColor.Line5;
        public const ThemeColor Line6 = ThemeColor.Line6;
        public const ThemeColor Gray1 = ThemeColor.LightGray;
        public const ThemeColor Orange4 = ThemeColor.Orange;
        public const ThemeColor Cyan4 = ThemeColor.Cyan;
        public const ThemeColor Blue4 = ThemeColor.Blue;
        public const ThemeColor Red8 = ThemeColor.Red;
        public const ThemeColor Green8 = ThemeColor.Green;

        public ThemeColors()
        {
            Colors = new Color[Count];
            // Each int packs the colour as 0xRRGGBB; the shifts and masks below split it, with
            // alpha left at 255.
            int[] named = { 0x000000, 0x00008B, 0x008B8B, 0x404040, 0x006400, 0x8B0000, 0x800080, 0x9400D3, 0x808000,
                0x0000FF, 0x00FFFF, 0x808080, 0x008000, 0xFF0000, 0xA020F0, 0xEE82EE, 0xFFFF00,
                0xADD8E6, 0xE0FFFF, 0xD3D3D3, 0x90EE90, 0xFF7F7F, 0xD8BFD8, 0xDDA0DD, 0xFFFFE0, 0xFFFFFF };
            for (int i = 0; i < named.Length; i++)
                Colors[i] = Color.FromArgb(named[i] >> 16, (named[i] >> 8) & 0xFF, named[i] & 0xFF);
            for (int i = named.Length; i < Count; i++)
            {
                // The 182 computed entries form rows of 12 shades per hue. The hue steps by 22.5
                // degrees, and lightness runs from 0.15 to 0.865 in steps of 0.065. For example, i
                // = 26 gives hue 0, shade 0, which FromHsl turns into (61, 15, 15). The last hue,
                // 15, gets only shades 0 and 1.
                int hue = (i - named.Length) / 12, shade = (i - named.Length) % 12;
                Colors[i] = FromHsl(hue * 360.0 / 16, 0.6, 0.15 + shade * 0.065);
            }
            // These run after the fill, so they replace whatever was named or computed at those
            // indices.
            Colors[(int)ThemeColor.LightPastelRed] = Color.FromArgb(255, 209, 220);
            Colors[(int)ThemeColor.LightPastelGreen] = Color.FromArgb(204, 255, 204);
        }

        public Color[] Colors { get; private set; }

        public Color this[ThemeColor color]
        {
            // Transparent is answered without touching the array.
            get { return color == ThemeColor.Transparent ? Color.Transparent : Colors[(int)color]; }
        }

        private static Color FromHsl(double h, double s, double l)
        {
            // Converts HSL to RGB: c is the chroma, x the middle component and m the offset added
            // to all three. The 60-degree sector of h decides which channel gets c, x or 0, and
            // the int casts truncate.
            double c = (1 - System.Math.Abs(2 * l - 1)) * s, x = c * (1 - System.Math.Abs(h / 60 % 2 - 1)), m = l - c / 2;
            double r = h < 60 || h >= 300 ? c : h < 120 ? x : h >= 240 ? x : 0;
            double g = h < 60 ? x : h < 180 ? c : h < 240 ? x : 0;
            double b = h < 120 ? 0 : h < 180 ? x : h < 300 ? c : x;
            return Color.FromArgb((int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255));
        }
    }
}
