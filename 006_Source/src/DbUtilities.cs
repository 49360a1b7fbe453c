/*
 * Packs bar keys and converts bar times and symbols into the forms kept in the SQLite cache: a bar
 * width type fits in 16 bits, a symbol-info key puts the symbol id above it, and times are minutes
 * from 1900 UTC.
 */
using System;
using System.Text;

namespace SQLiteEntity
{
	public static class DbUtilities
	{
		static readonly DateTime BASE_1900 = new DateTime (1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static bool IsLessThanThirtyMinute (int barType, int barWidth)
		{
			return barType == (int)DbBarType.MINUTE && barWidth <= 30;
		}

		/// <summary>
		/// Bar width type kept in db: bit 15 outside market, bits 11-14 bar type, bits 0-10 bar width.
		/// </summary>
		public static ushort GetBarWidthType (int barType, int barWidth, bool includeOutsideMkt)
		{
			// Example: minute bars (type 1), width 5 and outside market give 0x8000 | 0x0800 | 5 =
			// 0x8805.
			return (ushort)((includeOutsideMkt ? 0x8000 : 0) | ((barType & 0xF) << 11) | (barWidth & 0x7FF));
		}

		public static int GetSymbolInfoEntityKey (int symbolId, ushort barWidthType)
		{
			return (symbolId << 16) | barWidthType;
		}

		public static ushort GetDbBarWidthTypeFromSymbolInfoEntityKey (int symbolInfoKey)
		{
			return (ushort)(symbolInfoKey & 0xFFFF);
		}

		/// <summary>
		/// SpecifyKind only relabels the kind as Utc, so the clock value is used as is and is not
		/// converted.
		/// </summary>
		public static double TotalMinutesFrom1900 (DateTime dateTime)
		{
			return (DateTime.SpecifyKind (dateTime, DateTimeKind.Utc) - BASE_1900).TotalMinutes;
		}

		public static DateTime ToDateTime (double minutesFrom1900)
		{
			return BASE_1900.AddMinutes (minutesFrom1900);
		}

		public static string EncryptSymbol (string symbol)
		{
			return Convert.ToBase64String (Encoding.UTF8.GetBytes (symbol));
		}

		public static string DecryptSymbol (string encryptSymbol)
		{
			return Encoding.UTF8.GetString (Convert.FromBase64String (encryptSymbol));
		}
	}
}
