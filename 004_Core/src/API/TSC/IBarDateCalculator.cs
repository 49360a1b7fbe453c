using System;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// Counts the bars of a bar width between two dates, within the trading sessions and trading days of
    /// the instruments it was made for.
    /// </summary>
    public interface IBarDateCalculator
    {
        /// <summary>The bar count for the given bounds.</summary>
        int BarCount(DateTime startDate, DateTime endDate);

        /// <summary>The bar count of a trading day on the given day of the week.</summary>
        int BarsPerDay(DayOfWeek dow);

        /// <summary>The start of the bar that lies offset bars from the reference time.</summary>
        DateTime BarOffset(DateTime refTime, int offset);
    }
}
