using System;
using System.Collections.Generic;

namespace IMellaRex
{
    /// <summary>
    /// Builds wider bars from smaller ones: one bar per time range, from the smaller bars inside it.
    /// </summary>
    public static class BarBuild
    {
        public static bool IsTimeInRange(DateTime time, TimeRange range)
        {
            return time >= range.StartTime && time <= range.EndTime;
        }

        /// <summary>
        /// One bar for each range holding bars of the series. The series' oldest bar may start its range
        /// late (the range's older bars are still to come): that range is built only when withFragment is set.
        /// </summary>
        public static List<TimeSeries> Build(List<TimeSeries> series, List<TimeRange> ranges, bool withFragment)
        {
            List<TimeSeries> result = new List<TimeSeries>();
            if (series == null || series.Count == 0)
                return result;
            DateTime oldest = series[0].dt;
            foreach (TimeSeries ts in series)
            {
                if (ts.dt < oldest)
                    oldest = ts.dt;
            }
            foreach (TimeRange range in ranges)
            {
                if (!withFragment && IsTimeInRange(oldest, range) && oldest > range.StartTime)
                    continue;
                TimeSeries bar = null;
                TimeSeries first = null;
                TimeSeries last = null;
                foreach (TimeSeries ts in series)
                {
                    if (!IsTimeInRange(ts.dt, range))
                        continue;
                    if (bar == null)
                    {
                        bar = new TimeSeries();
                        bar.dt = range.StartTime;
                        bar.High = ts.High;
                        bar.Low = ts.Low;
                    }
                    bar.High = Math.Max(bar.High, ts.High);
                    bar.Low = Math.Min(bar.Low, ts.Low);
                    if (ts.TicksOrVol > 0)
                        bar.TicksOrVol += ts.TicksOrVol;
                    if (first == null || ts.dt < first.dt)
                        first = ts;
                    if (last == null || ts.dt >= last.dt)
                        last = ts;
                }
                if (bar != null)
                {
                    bar.Open = first.Open;
                    bar.Close = last.Close;
                    bar.OpenInterest = last.OpenInterest;
                }
                if (bar != null)
                    result.Add(bar);
            }
            return result;
        }
    }
}
