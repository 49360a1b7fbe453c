/*
 * Holds one bar's time, width settings, total, ATO, buy and sell volumes, last update time and
 * symbol as plain settable values with no logic of its own.
 */
using System;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.BaseCache.TimeSeries.TimeManagers;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using static SelreVel.Core.BaseCache.Instruments.VOCVBuilder;
using SelreVel.Core.BaseCache.Instruments;


namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    public class TSEExtendBar
    {
        public DateTime BarDateTime { get; set; }
        public int BarWidthType { get; set; }
        public int BarWidthVal { get; set; }
        /// <summary>
        /// Volume is stored separately from BuyVolume and SellVolume, and nothing here keeps it
        /// equal to their sum.
        /// </summary>
        public double Volume { get; set; }
        public double ATOVolume { get; set; }
        public double BuyVolume { get; set; }
        public double SellVolume { get; set; }
        public DateTime LastTimeUpdate { get; set; }

        public string Symbol;
    }

 
}
