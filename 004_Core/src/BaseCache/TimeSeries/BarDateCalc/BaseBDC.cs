using System;
using System.Reflection;
using System.Collections.Generic;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache;
using SelreVel.Core.API;
using SelreVel.Core.API.Holiday;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries.BarDateCalc {
    /// <summary>
    /// Base implementation for bar date calculators.
    /// </summary>
    internal abstract class BaseBDC : IBarDateCalculator {
        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// User session flag
        /// </summary>
        protected abstract bool UseSessions { get; }
        
        /// <summary>
        /// List of instrumentdatas
        /// </summary>
        protected List<InstrumentData> instDatas;
                
        /// <summary>
        /// The current data rules
        /// </summary>
        protected DataRules dataRules;
        
        /// <summary>
        /// The current barwidth
        /// </summary>
        protected BarWidthVal barWidth;
        
        /// <summary>
        /// Flag maintaining whether initialization succeeded
        /// </summary>
        protected bool initializationSuccess;

        /// <summary>
        /// Returns the bar count for the given bounds, subject to OC hours,
        /// time bounds, and other factors.
        /// </summary>
        /// <param name="startDate">a non-null start date</param>
        /// <param name="endDate">a non-null end date</param>
        /// <returns>Returns a positive non-zero bar count for the given bounds.</returns>
        public abstract int BarCount(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Returns the bar count for the given day of week
        /// </summary>
        /// <param name="dow">day of week</param>
        /// <returns>bar count for given day</returns>
        public abstract int BarsPerDay(DayOfWeek dow);

        /// <summary>
        /// Returns the bar start given the ref date
        /// </summary>
        /// <param name="refTime">the reference date</param>
        /// <param name="offset">the bar offset (usually negative)</param>
        /// <returns>returns the bar start date</returns>
        public abstract DateTime BarOffset(DateTime refTime, int offset);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataRules">the data rules to use</param>
        /// <param name="barWidth">the bar width with which to initialize this BarDateCalculator</param>
        protected BaseBDC(List<InstrumentData> instDatas, DataRules dataRules, BarWidthVal barWidth) {
            // The list is kept by reference, so the pruning in Initialize removes entries from the
            // caller's list as well.
            this.instDatas = instDatas;
            this.dataRules = dataRules;
            this.barWidth = barWidth;
            // Stays false here; the base class never sets it, so any change is left to derived
            // classes.
            initializationSuccess = false;
        }
        
        /// <summary>
        /// Returns true iff the specified date is either on a weekend
        /// or a holiday date (subject to RegSess and UserSession).
        /// </summary>
        /// <param name="date">the date to check</param>
        /// <returns>returns true iff the specified date is either on a weekend or a holiday date</returns>
        protected bool IsWeekendOrHoliday(DateTime date) {
            return IsWeekend(date) || IsHoliday(date);
        }
        
        /// <summary>
        /// Returns true iff the day-of-week of the specified date is on a weekend
        /// </summary>
        /// <param name="date">the date to check</param>
        /// <returns>returns true iff specified date is either on a weekend</returns>
        protected bool IsWeekend(DateTime date) {
            return date.DayOfWeek == DayOfWeek.Saturday
                || date.DayOfWeek == DayOfWeek.Sunday;
        }
        
        /// <summary>
        /// Returns true iff the specified date is either a holiday
        /// </summary>
        /// <param name="date">the date to check</param>
        /// <returns>returns true iff the specified date is either a holiday</returns>
        protected bool IsHoliday(DateTime date) { 
            // With AllTimes set, a date is a holiday only if every instrument's calendar marks it.
            // An empty instrument list returns true here.
            if (dataRules.AllTimes) { // union - only if it's holiday everywhere
                foreach (InstrumentData inst in instDatas) { 
                    if (!HolidayCollection.Instance.isHoliday(inst.HolidayID, date)) {
                        return false;
                    } 
                } 
                return true; 
            } 
            // intersection - only if it's not a holiday anywhere
            foreach (InstrumentData inst in instDatas) { 
                if (HolidayCollection.Instance.isHoliday(inst.HolidayID, date)) {
                    return true;
                } 
            } 
            return false; 
        }
        
        /// <summary>
        /// Prune the entries that have identical info (hours of operation, holidays, etc)
        /// </summary>
       private void PruneInstruments() { 
            // Keeps the first instrument of each group of matching entries and drops later ones.
            // For example, [A, B, A'] with A matching A' becomes [A, B].
            int size = instDatas.Count; 
            // Make sure that the InstrumentDatas all have unique minute indices per RegOrUserHours, HolidayId
            // and request type (zero minute or number minute). They all have the same timezone by now. 
            for (int i = 0; i < size - 1; i++) { 
                int j = i + 1; 
                while (j < size) {  
                    // If any of the hours, holidays, or request types do not match, don't remove j 
                    // If the hours, holidays and request types match, remove j 
                    //   [remove j and don't increment j because next elt takes its place] 
                    if( IdenticalSessionsHolidays(instDatas[i], instDatas[j])) {
                        // Removing at j shifts the next entry into slot j, so j is not advanced.
                        // size is reduced to match the list.
                        instDatas.RemoveAt(j);
                        size--;
                    } else {
                        j++;
                    } 
                } 
            } 
        } 


        /// <summary>
        /// Initializes the BDC
        /// </summary>
        /// <returns>boolean to indicate initialization success</returns>
        internal virtual bool Initialize() {
            if (dataRules == null) {
                return false;
            }
            if (barWidth == null) {
                return false;
            }
            if (instDatas == null) {
                return false;
            }
            // Runs only after all three null checks pass, so a failed Initialize leaves the list
            // unpruned.
            PruneInstruments();
            return true;
        }

        /// <summary>
        /// Determines if two insts have the same sessions and holidays
        /// </summary>
        /// <param name="inst1">the first inst</param>
        /// <param name="inst2">the second inst</param>
        /// <returns>boolean to indicate whether the two instruments have equal sessions and holidays</returns>
        private Boolean IdenticalSessionsHolidays(InstrumentData inst1, InstrumentData inst2) {
            // Holiday calendars must match in every case, including when sessions are not
            // compared.
            if (inst1.HolidayID != inst2.HolidayID) {
                return false;
            }
            
            // User session-based info will never be the same among instruments, so treat this completely differently,
            // and earlier
            if (!UseSessions || dataRules.UserSession != null) {
                // Sessions are not compared when this calculator doesn't use them, or when a user
                // session is set. Then matching holiday IDs alone make two instruments identical.
                return true;
            } 
            List<OpenCloseTime> occ1 = inst1.OpenCloseTimes;
            List<OpenCloseTime> occ2 = inst2.OpenCloseTimes;
            // Different session counts never match, even if the differing sessions are excluded by
            // the rules.
            if (occ1.Count != occ2.Count) {
                return false;
            }
            for (int i = 0; i < occ1.Count; i++) {
                // Bit i of IncludedSessions selects session i. For example, 5 (binary 101)
                // compares only sessions 0 and 2.
                if (((int)dataRules.IncludedSessions & (1 << i)) != 0) {
                    OpenCloseTime occ = occ1[i];

                    // only test session times that are included in the data rule
                    OpenCloseTime occo =  occ2[i];
                    if (!occ.Equals(occo)) {
                        return false;
                    }
                }    
            }
            return true;
        }

        /// <summary>
        /// Determines if the current info in this BDC is the same for instDatas, dataRules and barWidth
        /// </summary>
        /// <param name="instdatas">list of instrumentDatas</param>
        /// <param name="dataRules">the datarules</param>
        /// <param name="barWidth">the barwidth</param>
        /// <returns>boolean to indicate whether the information compares equal</returns>
        internal Boolean IsCompatible(List<InstrumentData> instdatas, DataRules dataRules, BarWidthVal barWidth) {
            if (instdatas == null || dataRules == null || barWidth == null) {
                return false;
            }
            if (!this.dataRules.Equals(dataRules)) {
                return false;
            }
            if (!this.barWidth.Equals(barWidth)) {
                return false;
            }
            
            // Each incoming instrument must match one of the stored, pruned instruments. The
            // reverse is not checked, so a subset counts as compatible, and an empty list is
            // compatible whenever the rules and width are equal.
            foreach (InstrumentData data in instdatas)  {
                bool match = false;
                foreach (InstrumentData inst in instDatas) {
                    if (IdenticalSessionsHolidays(data, inst)) {
                        match = true;
                        break;
                    }
                }
                if (!match) {
                    return false;
                }
            }
            return true;
        }        
    }
}
