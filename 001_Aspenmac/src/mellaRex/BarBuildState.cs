using System.Collections.Generic;
using IMellaRex;

namespace mellaRex
{
    /// <summary>
    /// A bar left half built between two batches of a bar request: the range it covers and the
    /// smaller bars of it received so far (the older ones come with the next batch).
    /// </summary>
    public class BarBuildState
    {
        /// <summary>
        /// The range of the unfinished bar; it stays default while BarFragment is empty.
        /// </summary>
        public TimeRange TimeRange;
        public List<TimeSeries> BarFragment;
    }
}
