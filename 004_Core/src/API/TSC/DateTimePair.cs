/*
 * Holds a start and an end time that callers can change through the properties. Equality, the hash
 * and the ordering all read the same two fields, so pairs that are Equals also compare as 0 and
 * hash alike.
 */
using System;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// A range of time, from StartDate to EndDate (both included); ranges sort by their start, then their end.
    /// </summary>
    public class DateTimePair : IComparable
    {
        private DateTime startDate;
        private DateTime endDate;

        public DateTimePair(DateTime startDate, DateTime endDate)
        {
            this.startDate = startDate;
            this.endDate = endDate;
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        /// <summary>
        /// If the start is after the end, no time passes both tests, so the range contains nothing.
        /// </summary>
        public bool Contains(DateTime time)
        {
            return time >= startDate && time <= endDate;
        }

        public override bool Equals(object obj)
        {
            DateTimePair other = obj as DateTimePair;
            return other != null && other.startDate == startDate && other.endDate == endDate;
        }

        public int CompareTo(object obj)
        {
            // The cast throws on any object that is not a DateTimePair, and a null argument throws
            // when other.startDate is read.
            DateTimePair other = (DateTimePair)obj;
            int c = startDate.CompareTo(other.startDate);
            return c != 0 ? c : endDate.CompareTo(other.endDate);
        }

        public override int GetHashCode()
        {
            return startDate.GetHashCode() ^ endDate.GetHashCode();
        }

        public override string ToString()
        {
            // The format keeps whole seconds only, so two ranges that differ in milliseconds print
            // alike but are not Equals.
            return "[" + startDate.ToString("yyyy-MM-dd HH:mm:ss") + " - " + endDate.ToString("yyyy-MM-dd HH:mm:ss") + "]";
        }
    }
}
