/*
 * Keeps the holiday lists sent by the server in one shared instance. A response with IsMain set
 * starts a new set: it clears the table, records whether one global list applies to every ID, and
 * records how many lists to expect. Each later response becomes a HolidayInfo stored under its ID.
 * Parse returns 1 once the stored count reaches the expected count. isHoliday looks up the list
 * for an ID, or always list 1 in global mode, and checks the date by calendar day only.
 * HolidayInfo keeps its dates sorted with its own comparer so that lookup can binary-search.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using SelreVel.Logging;

using SelreVel.Core.API.Util;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.Holiday
{   
    //----------------------------------- HolidayCollection -------------------------------
    public class HolidayCollection
    {
        #region private data, properties and constructors

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Value 1 plays two roles: as the state value it turns on global mode, and as a key it is
        /// the list every lookup uses in that mode.
        /// </summary>
        const int GLOBAL_HOLIDAYS = 1;
        private bool globalHolidayState;
        private IDictionary<int, HolidayInfo> holidayHash = new AGSortedDictionary<int, HolidayInfo>();
        private int countExpected;
        /// <summary>
        /// Cached copy of the stored values for display. Every Add sets it back to null, and
        /// HolidayIDSet rebuilds it on the next read.
        /// </summary>
        private HolidayInfo[] printableInfoSet = null;

        /// <summary>
        /// Parse writes its header fields and its additions through this static instance. It is
        /// expected to be called on Instance.
        /// </summary>
        static HolidayCollection holidayCollection = new HolidayCollection();
        public static HolidayCollection Instance
        {
            get { return holidayCollection; }
        }

        /// <summary>
        /// Returns null while no holiday lists are held. The same array object goes to every caller
        /// until the next Add.
        /// </summary>
        public HolidayInfo[] HolidayIDSet
        {
            get
            {
                if (printableInfoSet == null && holidayHash != null && holidayHash.Count > 0)
                {
                    ICollection<HolidayInfo> infoSet = holidayHash.Values;
                    printableInfoSet = new HolidayInfo[infoSet.Count];
                    infoSet.CopyTo(printableInfoSet, 0);
                }
                return printableInfoSet;
            }
        }
        #endregion

        /// <summary>
        /// Returns 0 for the header response. For each list response it returns 1 if that response
        /// completes the expected set, and otherwise 0. If the response's Index was ahead of the
        /// stored count, a non-completing response returns -1 instead of 0.
        /// </summary>
        internal int Parse(GetHolidaysResp resp)
        {
            if (resp.IsMain)
            {
                holidayCollection.holidayHash.Clear();
                holidayCollection.globalHolidayState = resp.State == GLOBAL_HOLIDAYS;
                holidayCollection.countExpected = resp.Count;
                return 0;
            }

            HolidayInfo holInfo = new HolidayInfo(resp.HolidayName, resp.Dates, resp.Id);
            int result = 0;
            // A gap in Index is only logged; the list is still added. Example: with 2 lists
            // stored, a response with Index 4 logs a warning and returns -1, unless it happens to
            // be the last expected list.
            if (resp.Index  > holidayHash.Count)
            {
                log.Warn("Expecting HolidayInfo Index " + holidayHash.Count + ", receiving " + resp.Index + " [" + resp.HolidayName + "]");
                result = -1;
            }

            if (!holidayCollection.Add(holInfo))
            {
                return result;
            }
            return 1;
        }

        private bool Add(HolidayInfo hInfo)
        {
            printableInfoSet = null;
            holidayHash.Add(hInfo.HolidayID, hInfo);
            // Completion needs an exact match. With countExpected 3, only the third addition
            // returns true; a fourth addition would return false.
            return holidayHash.Count == countExpected;
        }

        /// <summary>
        /// In global mode the passed ID is ignored. An unknown ID or a null entry gives false, not
        /// an exception.
        /// </summary>
        public bool isHoliday(int holidayID, DateTime holidayDate)
        {
            if (globalHolidayState) holidayID = GLOBAL_HOLIDAYS;

            HolidayInfo holDates;
            return (holidayHash.TryGetValue(holidayID, out holDates) && holDates != null && holDates.Contains(holidayDate));
        }

        private string getHolInfoStrings()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, HolidayInfo> kvPair in holidayHash)
            {
                sb.Append("<" + kvPair.Key + "> ---> <" + kvPair.Value + ">");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Diagnostic dump of the mode, the expected count and every ID with its list. ToString
        /// below deliberately returns an empty string.
        /// </summary>
        public string ToFullString()
        {
            return "globalHolidayState = " + globalHolidayState + ", countExpected = " + countExpected + ", lists = " + getHolInfoStrings();
        }


        public override string ToString()
        {
            return string.Empty;
        }
    }

    [TypeConverter(typeof(LocalizableTypeConverter))]
    //----------------------------------- HolidayInfo -------------------------------
    public class HolidayInfo
    {
        #region local data
        string listName;
        int holidayID;
        List<DateTime> dates = new List<DateTime>();
        #endregion

        #region Constructor

        /// <summary>
        /// The dates are copied and sorted once here, because Contains depends on sorted order
        /// under the same comparer.
        /// </summary>
        public HolidayInfo(string listName, DateTime[] dates, int holidayID)
        {
            this.listName = listName;
            for (int i = 0; i < dates.Length; i++) this.dates.Add(dates[i]);
            this.dates.Sort(new HolidayComparer());
            this.holidayID = holidayID;
        }
        #endregion

        #region Mirrored HolidayInfo bean properties for Property Grid
        [LocalizableCategory("Holiday ID", typeof(HolidayInfo)), LocalizableDescription("HolidayID.Description", typeof(HolidayInfo)), ReadOnly(true)]
        public int HolidayID { get { return holidayID; } }

        [LocalizableCategory("Holiday ID", typeof(HolidayInfo)), LocalizableDescription("ListName.Description", typeof(HolidayInfo)), ReadOnly(true)]
        public string ListName { get { return listName; } }

        /// <summary>
        /// Each read returns a new array, so callers cannot reorder the sorted list.
        /// </summary>
        [LocalizableCategory("Holiday ID", typeof(HolidayInfo)), LocalizableDescription("HolidayDates.Description", typeof(HolidayInfo)), ReadOnly(true)] 
        public DateTime[] HolidayDates { get { return dates.ToArray(); } }

        #endregion
        /// <summary>
        /// The binary search needs the list sorted by HolidayComparer, which ignores time of day. A
        /// date at 15:30 therefore matches a stored entry for the same day at midnight.
        /// </summary>
        public bool Contains(DateTime date)
        {
            return dates.BinarySearch(date, new HolidayComparer()) >= 0;
        }

        #region ToString
        /// <summary>
        /// A newline goes before the first date and before each change of year, so the output shows
        /// one line per year. last starts at MinValue (year 1), which is why the first date
        /// normally starts a line.
        /// </summary>
        private string getDateString()
        {
            StringBuilder sb = new StringBuilder();
            DateTime last = DateTime.MinValue;
            foreach (DateTime date in dates)
            {
                if (date.Year != last.Year) sb.Append("\n");
                sb.Append(" " + date.ToShortDateString());
                last = date;
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return "listName = " + ListName + ", holidayID = " + HolidayID + ", dates = " + getDateString();
        }
        #endregion
         
        /// <summary>
        /// Orders dates by year, then month, then day, and treats any two times on the same
        /// calendar day as equal.
        /// </summary>
        private class HolidayComparer : IComparer<DateTime>
        {
 
            int IComparer<DateTime>.Compare(DateTime date1, DateTime date2)
            {
                if (date1.Year < date2.Year) return -1;
                else if (date1.Year > date2.Year) return +1;
                else
                {
                    if (date1.Month < date2.Month) return -1;
                    else if (date1.Month > date2.Month) return +1;
                    else
                    {
                        if (date1.Day < date2.Day) return -1;
                        else if (date1.Day > date2.Day) return +1;
                    }
                }
                return 0;
            }
        }
    }
}
