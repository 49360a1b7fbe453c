namespace SelreVel.Windows.Media
{
    /// <summary>
    /// Colors found inside a theme.
    /// </summary>
    public enum ThemeColor
    {
        Transparent = -1,
        Black = 0,
        DarkBlue = 1,
        DarkCyan = 2,
        DarkGray = 3,
        DarkGreen = 4,
        DarkRed = 5,
        DarkPurple = 6,
        DarkViolet = 7,
        DarkYellow = 8,
        Blue = 9,
        Cyan = 10,
        Gray = 11,
        Green = 12,
        Red = 13,
        Purple = 14,
        Violet = 15,
        Yellow = 16,
        LightBlue = 17,
        LightCyan = 18,
        LightGray = 19,
        LightGreen = 20,
        LightRed = 21,
        LightPurple = 22,
        LightViolet = 23,
        LightYellow = 24,
        White = 25,
        LightPastelRed = 182,
        LightPastelGreen = 194,
        /// <summary>
        /// The colour of text on the theme's background.
        /// </summary>
        TextForeground = Black
    }
}
