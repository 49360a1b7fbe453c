/*
 * Provides the time stamp shared by bars and ticks, and decides whether two times fall in the same
 * bar for a given bar width. SameBarTime buckets each time by the width's unit: minutes within a
 * day, days or weeks within a year, calendar months, quarters or years. Bars compare, sort and
 * hash by their time alone. Subclasses override AddAdjustmentFactory to return an adjusted copy.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;

namespace SelreVel.Core.API.BarCaches
{
    public class BaseBar : IComparable
    {
        /// <summary>
        /// Custom DateTime pattern used by ToString: month/day/year, 24-hour time, then '#'
        /// followed by seven fractional-second digits.
        /// </summary>
        internal const String TICK_COUNT_FORMAT = "MM/dd/yyyy HH:mm:ss #fffffff";

        DateTime time;

        public static bool SameBarTime(DateTime dt1, DateTime dt2, BarWidthVal barWidthVal)
        {
            // A zero width never matches, and returning here keeps the divisions below from
            // dividing by zero.
            if (barWidthVal.BarWidth == 0)
            {
                return false;
            }

            switch (barWidthVal.WidthType)
            {
                case BarWidthVal.BarWidthType.MINUTE:
                    if (barWidthVal.BarWidth <= 1)
                    {
                        return (AspenDate.getMinsSince1900(dt1) == AspenDate.getMinsSince1900(dt2));
                    }

                    // Wider minute bars are only compared within the same calendar day, so the
                    // same time of day on different days never shares a bar.
                    if ((dt1.Year != dt2.Year) || (dt1.DayOfYear != dt2.DayOfYear))
                    {
                        return false;
                    }

                    Int32 time1 = dt1.Hour * 60 + dt1.Minute;
                    Int32 time2 = dt2.Hour * 60 + dt2.Minute;

                    // With width 5, 10:07 gives 607/5 = 121 and 10:09 gives 609/5 = 121, so they
                    // match; 10:10 gives 610/5 = 122 and starts a new bar.
                    return (time1 / barWidthVal.BarWidth == time2 / barWidthVal.BarWidth);

                case BarWidthVal.BarWidthType.DAILY:
                    if (dt1.Year != dt2.Year)
                    {
                        return false;
                    }

                    // DayOfYear is shifted to zero-based before dividing; with width 7, days 1 to
                    // 7 map to bucket 0 and day 8 maps to bucket 1.
                    return (dt1.DayOfYear - 1) / barWidthVal.BarWidth == (dt2.DayOfYear - 1) / barWidthVal.BarWidth;

                case BarWidthVal.BarWidthType.WEEKLY:
                    if (dt1.Year != dt2.Year)
                    {
                        return false;
                    }

                    // Weekly buckets ignore BarWidth and start on Sunday. If January 1 is a
                    // Wednesday, dow1st is 3, so days 1 to 4 give (0+3)/7 to (3+3)/7 = 0, and day
                    // 5, a Sunday, gives (4+3)/7 = 1.
                    DateTime year1st = new DateTime(dt1.Year, 1, 1);
                    int dow1st = (int)year1st.DayOfWeek;

                    return ((dt1.DayOfYear - 1 + dow1st) / 7) == ((dt2.DayOfYear - 1 + dow1st) / 7);

                case BarWidthVal.BarWidthType.MONTHLY:
                    return (dt1.Year == dt2.Year) && (dt1.Month == dt2.Month);

                case BarWidthVal.BarWidthType.QUARTERLY:
                    return (dt1.Year == dt2.Year) && ((dt1.Month - 1) / 3) == ((dt2.Month - 1) / 3);

                case BarWidthVal.BarWidthType.YEARLY:
                    return (dt1.Year == dt2.Year);

                default:
                    return false;
            }
        }

        public BaseBar(DateTime time)
        {
            this.time = time;
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        internal void SetTime(DateTime time)
        {
            this.time = time;
        }

        internal virtual BaseBar AddAdjustmentFactory(int adjustment)
        {
            return this;
        }

        /// <summary>
        /// Equality uses only the time, matching GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            BaseBar other = obj as BaseBar;

            return (other != null) && other.Time.Equals(Time);
        }

        public override int GetHashCode()
        {
            return time.GetHashCode();
        }

        public override string ToString()
        {
            return "Bar:" + time.ToString(TICK_COUNT_FORMAT);
        }

        #region IComparable Members

        public int CompareTo(Object obj)
        {
            BaseBar other = obj as BaseBar;

            // A null or non-BaseBar argument returns -1, so this bar orders before it.
            if (other == null)
            {
                return -1;
            }

            return DateTime.Compare(Time, other.Time);
        }
        #endregion
    }
}
