/*
 * Folds a run of cached prices into direction bars of the kind used in Kagi charts, either as a
 * batch over a range of the bar cache or one input at a time. The input is daily plain bars, using
 * their close, when the method is DAILY, and time-and-sales ticks, using their price, otherwise.
 * For each input the current bar either extends its close in its own direction, is replaced by a
 * new bar of the opposite direction when the price moves back by more than the reversal amount, or
 * stays as it is. New bars are reported through the NEW_BAR_ADDED flag, and the batch builders
 * collect each new bar object as it appears.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    internal class KagiMgr
    {
        #region PRIVATE VARIABLES

        protected static readonly Logging.ILog log = Logging.LogManager.GetLogger
           (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region CONTRUCTOR
        internal KagiMgr()
        {
        }
        #endregion

        #region BUILD_BARS

        /// <summary>
        /// Walks the inclusive range firstIndex..lastIndex, so a range with firstIndex greater than
        /// lastIndex returns an empty list, and every slot must hold a PlainBar or the cast throws.
        /// </summary>
        private List<PriceUnitBar> BuildBarsFromPlainBars(BarCache barCache, int firstIndex, int lastIndex, int reversal)
        {
            var listOfKagiBars = new List<PriceUnitBar>();

            PriceUnitBar kagiBar = null;
            for (int index = firstIndex; index <= lastIndex; ++index)
            {
                // A null slot casts without error but makes AddOrUpdatePlainBar return ERROR,
                // which ends the loop and returns the bars built so far.
                var curBar = (PlainBar)barCache[index];

                //Build PF
                var errorVal = AddOrUpdatePlainBar(ref kagiBar, curBar, reversal);

                // Only new bars are added; later in-place changes to the close still show in the
                // list because it holds the same object that kagiBar refers to.
                if (errorVal == ChangedVals.NEW_BAR_ADDED)
                {
                    listOfKagiBars.Add(kagiBar);
                }
                else if (errorVal == ChangedVals.ERROR)
                {
                    break;
                }
            }
            return listOfKagiBars;
        }

        /// <summary>
        /// Advances the current bar by one daily close: an UP bar with close 100 and reversal 3
        /// moves its close to 102 on a price of 102, ignores 97 because it is not below 97, and is
        /// replaced by a DOWN bar on 96. A null bar is created from the first usable close and
        /// always starts as UP.
        /// </summary>
        private ChangedVals AddOrUpdatePlainBar(ref PriceUnitBar bar, PlainBar curBar, int reversal)
        {

            if (curBar == null)
            {
                return ChangedVals.ERROR;
            }

            // A NaN close leaves the bar untouched, so gaps in the daily data neither extend nor
            // reverse it.
            if (InstEnums.IsNotANumber(curBar.Close))
            {
                return ChangedVals.NO_CHANGE;
            }

            var price = curBar.Close;
            if (bar == null)
            {
                bar = new PriceUnitBar(curBar.Time, price, price,
                  DirectionField.Direction.UP, price, price);

                return ChangedVals.NEW_BAR_ADDED;
            }
            else
            {
                //Regular PF
                if (bar.Dir == DirectionField.Direction.UP)
                {
                    if (price > bar.Close)
                    {
                        bar.Close = price;
                        bar.HighBox = price;

                        return ChangedVals.HIGH_CHANGED | ChangedVals.CLOSE_CHANGED;
                    }
                    else if (price < (bar.Close - reversal))
                    {
                        // The reversal bar is built from the old close and the new price, so each
                        // new bar starts where the previous one ended.
                        bar = new PriceUnitBar(curBar.Time, bar.Close, price,
                          DirectionField.Direction.DOWN, bar.Close, price);

                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
                else
                {
                    if (price < bar.Close)
                    {
                        bar.Close = price;
                        bar.LowBox = price;

                        return ChangedVals.LOW_CHANGED | ChangedVals.CLOSE_CHANGED;
                    }
                    else if (price > (bar.Close + reversal))
                    {
                        // Mirror of the downward case: a DOWN bar at 50 with reversal 2 turns UP
                        // only on a price above 52.
                        bar = new PriceUnitBar(curBar.Time, price, bar.Close,
                          DirectionField.Direction.UP, bar.Close, price);

                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
            }

            return ChangedVals.NO_CHANGE;
        }

        /// <summary>
        /// Picks the timestamp for a reversal bar built from ticks: both times are converted with
        /// AspenDate.getMinsSince1900, and when they match the new bar sits one tick after the
        /// previous bar so that two bars never share a time.
        /// </summary>
        private DateTime SetTickTime(TimeAndSalesTick curTick, PriceUnitBar prevPfBar)
        {
            var timeSpan = AspenDate.getMinsSince1900(curTick.Time);
            var prevTimeSpan = AspenDate.getMinsSince1900(prevPfBar.Time);
            if (timeSpan == prevTimeSpan)
            {
                //If multiple ticks caused new bar. 
                //Increment the new bars time by a tick
                //to assure the uniquness of time
                return new DateTime(prevPfBar.Time.Ticks + 1);
            }

            // Otherwise the time is rebuilt from the converted value, which the cast narrows to
            // int.
            return AspenDate.minsSince1900Factory((int)timeSpan);
        }

        /// <summary>
        /// Same batch loop as the plain-bar builder, over ticks; a null slot stops it, and every
        /// slot must hold a TimeAndSalesTick.
        /// </summary>
        private List<PriceUnitBar> BuildBarsFromTicks(BarCache barCache, int firstIndex, int lastIndex, int reversal)
        {
            var listOfPFBars = new List<PriceUnitBar>();

            PriceUnitBar pfBar = null;
            for (int index = firstIndex; index <= lastIndex; ++index)
            {
                var curTick = (TimeAndSalesTick)barCache[index];

                //Build PF
                var errorVal = AddTSTick(ref pfBar, curTick, reversal);

                if (errorVal == ChangedVals.NEW_BAR_ADDED)
                {
                    listOfPFBars.Add(pfBar);
                }
                else if (errorVal == ChangedVals.ERROR)
                {
                    break;
                }
            }
            return listOfPFBars;
        }

        /// <summary>
        /// Same reversal rules as AddOrUpdatePlainBar, except that prices are not checked for NaN,
        /// the first bar's time is truncated to the minute and reversal bars take their time from
        /// SetTickTime.
        /// </summary>
        private ChangedVals AddTSTick(ref PriceUnitBar bar, TimeAndSalesTick tick, int reversal)
        {

            if (tick == null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Error Null tick");
                }

                return ChangedVals.ERROR;
            }

            var price = tick.Price;
            if (bar == null)
            {
                bar = new PriceUnitBar(AspenDate.TruncateToMinute(tick.Time), price, price,
                  DirectionField.Direction.UP, price, price);

                if (log.IsDebugEnabled)
                {
                    log.Debug("First TS PriceUnitBar:" + bar);
                }
                return ChangedVals.NEW_BAR_ADDED;
            }
            else
            {
                //Regular PF
                if (bar.Dir == DirectionField.Direction.UP)
                {
                    if (price > bar.Close)
                    {
                        bar.Close = price;
                        bar.HighBox = price;
                        return ChangedVals.HIGH_CHANGED | ChangedVals.CLOSE_CHANGED;
                    }
                    else if (price < bar.Close - reversal)
                    {
                        var timeToUse = SetTickTime(tick, bar);
                        bar = new PriceUnitBar(timeToUse, bar.Close, price,
                          DirectionField.Direction.DOWN, bar.Close, price);
                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
                else
                {
                    if (price < bar.Close)
                    {
                        bar.Close = price;
                        bar.LowBox = price;
                        return ChangedVals.LOW_CHANGED | ChangedVals.CLOSE_CHANGED;
                    }
                    else if (price > bar.Close + reversal)
                    {
                        var timeToUse = SetTickTime(tick, bar);
                        bar = new PriceUnitBar(timeToUse, price, bar.Close,
                          DirectionField.Direction.UP, bar.Close, price);
                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
            }
            return ChangedVals.NO_CHANGE;
        }

        /// <summary>
        /// Only DAILY reads the cache as plain bars; every other method reads it as ticks.
        /// </summary>
        internal List<PriceUnitBar> BuildBarsFromCache(BarCache barCache, int firstIndex, int lastIndex, BarWidthVal.PointAndFigureMethod method, int reversal)
        {
            if (method == BarWidthVal.PointAndFigureMethod.DAILY)
                return BuildBarsFromPlainBars(barCache, firstIndex, lastIndex, reversal);
            else
                return BuildBarsFromTicks(barCache, firstIndex, lastIndex, reversal);
        }

        /// <summary>
        /// Incremental form for live data: the caller keeps the current bar and passes it by ref.
        /// When the result is NEW_BAR_ADDED, bar refers to a new object and the previous one is
        /// finished.
        /// </summary>
        internal ChangedVals AddTick(ref PriceUnitBar bar, BaseBar curBar, BarWidthVal.PointAndFigureMethod method, int reversal)
        {
            if (method == BarWidthVal.PointAndFigureMethod.DAILY)
                return AddOrUpdatePlainBar(ref bar, (PlainBar)curBar, reversal);
            else
                return AddTSTick(ref bar, (TimeAndSalesTick)curBar, reversal);
        }
        #endregion

        /// <summary>
        /// ERROR is -1, with every bit set, so a bit test would match every flag; the callers here
        /// compare with == instead.
        /// </summary>
        [Flags]
        internal enum ChangedVals { ERROR = -1, NO_CHANGE = 0, NEW_BAR_ADDED = 1, HIGH_CHANGED = 2, LOW_CHANGED = 4, OPEN_CHANGED = 8, CLOSE_CHANGED = 16, DIRECTION_CHANGED = 32 };
    }
}
