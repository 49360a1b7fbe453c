using System;
using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>
    /// A batch of bars answering the client's GetBarsRequest: each bar a line "time,open,high,low,close,
    /// ticks or volume,open interest"; NextTime the time to go on from (MinValue: no more), Flag its place in
    /// the answer (ServerBarResponseMessageFlags), ErrorCode not 0 when the request fails.
    /// </summary>
    public class GetBarsResponse : BaseAspenMessage
    {
        public string RequestID;
        public string Symbol;
        public int ErrorCode;
        public int Flag;
        public DateTime NextTime;
        public List<string> TimeSeries = new List<string>();
    }
}
