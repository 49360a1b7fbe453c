using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelreVel.Core.API.TimeServices
{
    /// <summary>
    /// The server's dates: minutes or days since 1900-01-01. Several ticks of one minute are told apart
    /// by a count kept in the ticks below the minute.
    /// </summary>
    public static class AspenDate
    {
        private static readonly DateTime BASE_DATE = new DateTime(1900, 1, 1);

        /// <summary>No date: what a zero or missing server date stands for.</summary>
        public static readonly DateTime NO_DATE = DateTime.MinValue;

        /// <summary>Orders dates, for binary searches in time arrays.</summary>
        public static readonly IComparer<DateTime> DTC = Comparer<DateTime>.Default;

        public static DateTime minsSince1900Factory(long mins)
        {
            if (mins <= 0)
                return NO_DATE;
            return BASE_DATE.AddMinutes(mins);
        }

        public static DateTime daysSince1900Factory(long days)
        {
            if (days <= 0)
                return NO_DATE;
            return BASE_DATE.AddDays(days);
        }

        public static long getMinsSince1900(DateTime time)
        {
            if (time <= BASE_DATE)
                return 0;
            return (time.Ticks - BASE_DATE.Ticks) / TimeSpan.TicksPerMinute;
        }

        public static int getDaysSince1900(DateTime time)
        {
            if (time <= BASE_DATE)
                return 0;
            return (int)((time.Ticks - BASE_DATE.Ticks) / TimeSpan.TicksPerDay);
        }

        public static DateTime TruncateToMinute(this DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerMinute, time.Kind);
        }

        /// <summary>The count of the tick within its minute.</summary>
        public static long TicksSinceMinute(this DateTime time)
        {
            return time.Ticks % TimeSpan.TicksPerMinute;
        }

        /// <summary>The minute of the time with the tick count set below it.</summary>
        public static DateTime SetTickCount(this DateTime time, long tickCount)
        {
            return TruncateToMinute(time).AddTicks(tickCount);
        }

        public static string TimePattern()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        }
    }
}
