using System;

namespace IMellaRex
{
    /// <summary>
    /// One bar of a series sent to the client: its time, prices (in the instrument's scaled integers)
    /// and ticks or volume and open interest.
    /// </summary>
    public class TimeSeries
    {
        public DateTime dt;
        public int Open;
        public int High;
        public int Low;
        public int Close;
        public long TicksOrVol;
        public long OpenInterest;
    }
}
