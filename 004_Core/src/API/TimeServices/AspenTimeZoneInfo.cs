using System;
using System.Collections.Generic;
using SelreVel.Core.API.Main;
using SelreVel.Core.TimeServices;

namespace SelreVel.Core.API.TimeServices
{
    /// <summary>
    /// An Aspen time zone: its number, its offset from UTC in minutes and the summer-time rule (table of
    /// summer-time ranges) it follows. Times of instruments and bars are kept in UTC and converted with these.
    /// </summary>
    public class AspenTimeZoneInfo
    {
        /// <summary>Numbers of some named Aspen time zones (those the server's time-zone text defines).</summary>
        public enum AspenTZ
        {
            Local = 0,
            UTC = 11,
            America__New_York = 28,
            America__Chicago = 29,
            Europe__London = 30,
            Asia__Bangkok = 31,
            Asia__Tokyo = 32
        }

        public static readonly AspenTimeZoneInfo UndefinedTimeZoneInfo = new AspenTimeZoneInfo(-1, 0, -1, "", "", "");

        private readonly int aspenTimeZone;
        private readonly int baseUtcOffset;
        private readonly int summerRule;
        private readonly string stdName;
        private readonly string dstName;
        private readonly string cityName;
        private AspenSummerTime summerTime;

        public AspenTimeZoneInfo(int aspenTimeZone, int baseUtcOffset, int summerRule, string stdName, string dstName, string cityName)
        {
            this.aspenTimeZone = aspenTimeZone;
            this.baseUtcOffset = baseUtcOffset;
            this.summerRule = summerRule;
            this.stdName = stdName ?? "";
            this.dstName = dstName ?? "";
            this.cityName = cityName ?? "";
        }

        public int AspenTimeZone
        {
            get { return aspenTimeZone; }
        }

        /// <summary>Minutes to add to UTC to get standard time.</summary>
        public int BaseUtcOffset
        {
            get { return baseUtcOffset; }
        }

        public int SummerRule
        {
            get { return summerRule; }
        }

        public AspenSummerTime SummerTime
        {
            get { return summerTime; }
            set { summerTime = value; }
        }

        public bool ObservesDaylightTime
        {
            get { return summerRule >= 0; }
        }

        public string StdName
        {
            get { return stdName; }
        }

        public string DstName
        {
            get { return dstName; }
        }

        public string CityName
        {
            get { return cityName; }
        }

        public string Name
        {
            get { return cityName.Length > 0 ? cityName : stdName; }
        }

        /// <summary>The offset from UTC (minutes) at the given UTC time, summer time included.</summary>
        public int GetUtcOffset(DateTime utc)
        {
            int offset = baseUtcOffset;
            if (summerTime != null && summerTime.IsSummerTime(utc.AddMinutes(baseUtcOffset)))
                offset += summerTime.Difference;
            return offset;
        }

        public DateTime FromUTC(DateTime utc)
        {
            if (utc == DateTime.MinValue || utc == DateTime.MaxValue)
                return utc;
            return utc.AddMinutes(GetUtcOffset(utc));
        }

        public DateTime ToUTC(DateTime local)
        {
            if (local == DateTime.MinValue || local == DateTime.MaxValue)
                return local;
            DateTime utc = local.AddMinutes(-baseUtcOffset);
            if (summerTime != null && summerTime.IsSummerTime(local.AddMinutes(-summerTime.Difference)))
                utc = utc.AddMinutes(-summerTime.Difference);
            return utc;
        }

        /// <summary>The Aspen time zone of the given number (the default one when there is no such number).</summary>
        public static AspenTimeZoneInfo GetAspenTimeZone(int timeZoneNumber)
        {
            return TimeZoneInfoCollection.Instance.GetAspenTimeZone(timeZoneNumber);
        }

        public static AspenTimeZoneInfo GetAspenTimeZone(AspenTZ tz)
        {
            return GetAspenTimeZone((int)tz);
        }

        /// <summary>The offset from UTC (minutes) of the numbered time zone at the given UTC time.</summary>
        public static int GetUtcOffset(int timeZoneNumber, DateTime utc)
        {
            AspenTimeZoneInfo tz = GetAspenTimeZone(timeZoneNumber);
            return tz == null ? 0 : tz.GetUtcOffset(utc);
        }

        public static DateTime ConvertToUTC(AspenTimeZoneInfo tz, DateTime local)
        {
            return tz == null ? local : tz.ToUTC(local);
        }

        public static DateTime ConvertFromUTC(AspenTimeZoneInfo tz, DateTime utc)
        {
            return tz == null ? utc : tz.FromUTC(utc);
        }

        /// <summary>The UTC time in the display time zone the user chose (GlobalConfig.TimeZone; the default zone when none).</summary>
        public static DateTime ConvertFromUTCToDisplay(DateTime utc)
        {
            int displayZone = UberMgr.Instance.GlobalConfig.TimeZone;
            return ConvertFromUTC(GetAspenTimeZone(displayZone < 0 ? 0 : displayZone), utc);
        }

        public static DateTime ConvertFromDisplayToUTC(DateTime display)
        {
            int displayZone = UberMgr.Instance.GlobalConfig.TimeZone;
            return ConvertToUTC(GetAspenTimeZone(displayZone < 0 ? 0 : displayZone), display);
        }

        public override string ToString()
        {
            return "ATZ " + aspenTimeZone + " (" + stdName + "/" + dstName + ", " + baseUtcOffset + "min, rule " + summerRule + ")";
        }
    }

    /// <summary>
    /// A summer-time rule: the ranges of local standard time in which the clocks are moved by Difference minutes.
    /// </summary>
    public class AspenSummerTime
    {
        private readonly int id;
        private readonly int difference;
        private readonly List<DateTime[]> ranges = new List<DateTime[]>();

        public AspenSummerTime(int id, int difference)
        {
            this.id = id;
            this.difference = difference;
        }

        public int Id
        {
            get { return id; }
        }

        /// <summary>Minutes added to standard time during summer time.</summary>
        public int Difference
        {
            get { return difference; }
        }

        public void addDateRange(DateTime start, DateTime end)
        {
            ranges.Add(new DateTime[] { start, end });
        }

        /// <summary>True when the local standard time lies in one of the summer-time ranges.</summary>
        public bool IsSummerTime(DateTime localStandard)
        {
            foreach (DateTime[] r in ranges)
            {
                if (localStandard >= r[0] && localStandard < r[1])
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "Summer " + id + " (" + difference + "min, " + ranges.Count + " ranges)";
        }
    }
}
