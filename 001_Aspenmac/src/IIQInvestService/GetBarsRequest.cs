using System;

namespace IIQInvestService
{
    /// <summary>
    /// The client asks for the last BarBack bars of Symbol, BarWidth minutes wide (0: ticks, or time and
    /// sales with IsTimeAndSale; 1440 and up: daily, weekly, monthly, quarterly, yearly), ending at RequestTime.
    /// </summary>
    public class GetBarsRequest : BaseAspenMessage
    {
        public string RequestID;
        public string Symbol;
        public int BarWidth;
        public int BarBack;
        public DateTime RequestTime;
        public bool IsTimeAndSale;
    }
}
