using System;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    /// <summary>
    /// A request of bars of one primitive width for an instrument: a range of time (StartEnd), or a number of
    /// bars back or forward from a reference time. The message id ties the server's answer to the request.
    /// </summary>
    internal class RequestBarArgs
    {
        internal enum RqstType
        {
            StartEnd, BarsBack, BarsFwd
        }

        internal RequestBarArgs(Instrument inst, DateTime startTime, DateTime endTime, BaseInst.PrimitiveBarWidth barWidth, int messageID, RqstType rqstType)
        {
            Inst = inst;
            StartTime = startTime;
            EndTime = endTime;
            BarWidth = barWidth;
            MessageID = messageID;
            Type = rqstType;
        }

        internal RequestBarArgs(Instrument inst, DateTime refBarTime, int numBars, BaseInst.PrimitiveBarWidth barWidth, int messageID, RqstType rqstType)
        {
            Inst = inst;
            StartTime = refBarTime;
            EndTime = refBarTime;
            NumBars = numBars;
            BarWidth = barWidth;
            MessageID = messageID;
            Type = rqstType;
        }

        internal Instrument Inst { get; private set; }
        internal DateTime StartTime { get; private set; }
        internal DateTime EndTime { get; private set; }
        internal int NumBars { get; private set; }
        internal BaseInst.PrimitiveBarWidth BarWidth { get; private set; }
        internal int MessageID { get; private set; }
        internal RqstType Type { get; private set; }

        public override string ToString()
        {
            return "RequestBarArgs[" + (Inst == null ? "" : Inst.LookupSymbol) + ", " + BarWidth + ", " + Type + ", "
                + StartTime + " - " + EndTime + ", bars " + NumBars + ", msg " + MessageID + "]";
        }
    }
}
