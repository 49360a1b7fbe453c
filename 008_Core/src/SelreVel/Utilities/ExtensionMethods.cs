/*
 * Extension helpers that convert a DateTime to and from milliseconds since the Unix epoch, and a
 * ThemeColor to and from hex through ColorConverter.
 */
using System;
using SelreVel.Windows.Media;

namespace SelreVel.Utilities
{
	public static class ExtensionMethods
	{
		public const double MAX_TIMESTAMP = 8.64E+15;
		public const double MIN_TIMESTAMP = -8.64E+15;
		public const int CHART_BARSBACK_RESET = 800;
		public const int SPECIAL_CHART_BARSBACK = 3000;
		public const int SPECIAL_CHART_BARSFWD = 200;

		/// <summary>
		/// Converts to UTC first, which treats an unspecified kind as local time. For example, a
		/// UTC time one second past the epoch gives 1000. DateTime.MaxValue maps to MAX_TIMESTAMP
		/// so that ToDateTime can restore it.
		/// </summary>
		public static double ToTimestamp ( this DateTime dt )
		{
			if ( dt == DateTime.MaxValue ) return MAX_TIMESTAMP;
			var ticks = dt.ToUniversalTime ().Ticks - EpochTime.Ticks;
			var ts = new TimeSpan ( ticks );
			return ts.TotalMilliseconds;
		}

		/// <summary>
		/// Returns a UTC DateTime. Only exactly MAX_TIMESTAMP maps back to MaxValue; other values
		/// outside DateTime's range make AddMilliseconds throw.
		/// </summary>
		public static DateTime ToDateTime ( this double timestamp )
		{
			if ( timestamp == MAX_TIMESTAMP ) return DateTime.MaxValue;
			return EpochTime.AddMilliseconds ( timestamp );
		}

		static DateTime EpochTime =
			DateTime.SpecifyKind ( new DateTime ( 1970, 1, 1 ), DateTimeKind.Utc );

		public static string ToHexColor ( this ThemeColor color )
		{
			return ColorConverter.ToHexColor ( color );
		}

		public static ThemeColor ToThemeColor ( this string hex )
		{
			return ColorConverter.HexToThemeColor ( hex );
		}
	}
}
