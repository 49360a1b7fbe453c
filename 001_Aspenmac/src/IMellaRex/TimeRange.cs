using System;

namespace IMellaRex
{
    /// <summary>The time span of one bar to build, its start and end both inside it.</summary>
    public class TimeRange
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }
}
