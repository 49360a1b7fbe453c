/*
 * Static setters that pass startup settings straight into process-wide static configuration: the
 * BuildBarDayFromMTAB flag, the exchange numbers given to InstrumentData for lot volume and for
 * warrant or DW handling, default bar widths, the bar conflation interval, and the TSS SQLite data
 * path and cache limits. Nothing here holds state or checks its arguments; each method is a single
 * forwarding call.
 */
using System;
using System.Collections.Generic;

using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache;
using BarCacheHandler = SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Charts;
using SelreVel.Core.BaseCache.Instruments;


#region TSS
using SQLiteEntity;
#endregion

namespace ELNODOR.ChartAdapter
{
    public class AGConfigUtil
    {
        public static void setBuildBarDayFromMTAB(Boolean flag)
        {
            ChartConfig.BuildBarDayFromMTAB = flag;
        }

        public static void setLotVolumeExchanges(IList<int> exchNumList)
        {
            InstrumentData.setLotVolumeExchanges(exchNumList);
        }

        public static void setWarrantOrDWExchanges(IList<int> exchNumList)
        {
            InstrumentData.setWarrantOrDWExchanges(exchNumList);
        }

        public static void setDefaultBarWidth(BarWidthVal.BarWidthType type, int width)
        {
            BarWidthVal.SetDefaultBarWidth(type, width);
        }

        /// <summary>
        /// The value is assigned to ConflateRateInSec, so it is taken as a number of seconds.
        /// </summary>
        public static void setBarConflationInterval(int secondInterval)
        {
            BarCacheHandler.BarConflationAdmin.ConflateRateInSec = secondInterval;
        }

        public static void SetTSSApplicationDataPath(string appDataPath)
        {
            SQLiteManager.SetApplicationDataPath(appDataPath);
        }

        public static void SetTSSSymbolsPerFile(int maxSymbolsPerFile)
        {
            SQLiteManager.SetMaxSymbolsInFile(maxSymbolsPerFile);
        }

        public static void SetTSSMaxSymbolsInCache(int maxSymbolsInCache)
        {
            SQLiteManager.SetMaxSymbolsInCache(maxSymbolsInCache);
        }

        public static void SetTSSMaxBarsInCache(int maxBarsInCache)
        {
            SQLiteManager.SetMaxBarsInCache(maxBarsInCache);
        }
    }
}
