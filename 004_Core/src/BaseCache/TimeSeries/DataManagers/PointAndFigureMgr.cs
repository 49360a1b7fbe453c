using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>
    /// Builds point and figure columns from bars (daily method: highs and lows) or ticks: a column of X (up)
    /// grows while the price reaches a new box above it and reverses into a column of O when the price falls
    /// the reversal count of boxes below its top (and the other way round). Boxes are counted in feed prices.
    /// </summary>
    internal class PointAndFigureMgr
    {
        protected static readonly Logging.ILog log = Logging.LogManager.GetLogger
           (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Flags]
        internal enum ChangedVals { ERROR = -1, NO_CHANGE = 0, NEW_BAR_ADDED = 1, HIGH_CHANGED = 2, LOW_CHANGED = 4, OPEN_CHANGED = 8, CLOSE_CHANGED = 16, DIRECTION_CHANGED = 32 };

        internal PointAndFigureMgr()
        {
        }

        /// <summary>A box size (or reversal) in price units as a feed price of the scale.</summary>
        internal static int ComputeFeedPrice(decimal size, AspenScale scale)
        {
            return PriceUnitBar.ComputeFeedPrice(size, scale);
        }

        internal List<PriceUnitBar> BuildBarsFromCache(BarCache barCache, int firstIndex, int lastIndex, BarWidthVal.PointAndFigureMethod method, int boxSize, int reversal)
        {
            List<PriceUnitBar> columns = new List<PriceUnitBar>();
            if (barCache == null || boxSize <= 0)
                return columns;
            PriceUnitBar column = null;
            for (int index = firstIndex; index <= lastIndex; ++index)
            {
                ChangedVals ret = AddTick(ref column, barCache[index], method, boxSize, reversal);
                if (ret == ChangedVals.ERROR)
                    break;
                if (ret == ChangedVals.NEW_BAR_ADDED)
                    columns.Add(column);
            }
            return columns;
        }

        internal ChangedVals AddTick(ref PriceUnitBar column, BaseBar curBar, BarWidthVal.PointAndFigureMethod method, int boxSize, int reversal)
        {
            if (curBar == null || boxSize <= 0)
                return ChangedVals.ERROR;

            int high, low;
            if (method == BarWidthVal.PointAndFigureMethod.DAILY)
            {
                PlainBar bar = curBar as PlainBar;
                if (bar == null)
                    return ChangedVals.ERROR;
                high = InstEnums.IsNotANumber(bar.High) ? bar.Close : bar.High;
                low = InstEnums.IsNotANumber(bar.Low) ? bar.Close : bar.Low;
            }
            else
            {
                TimeAndSalesTick tick = curBar as TimeAndSalesTick;
                if (tick == null)
                    return ChangedVals.ERROR;
                high = low = tick.Price;
            }
            if (InstEnums.IsNotANumber(high) || InstEnums.IsNotANumber(low))
                return ChangedVals.NO_CHANGE;

            DateTime time = method == BarWidthVal.PointAndFigureMethod.DAILY ? curBar.Time : AspenDate.TruncateToMinute(curBar.Time);
            if (column == null)
            {
                int box = FloorBox(high, boxSize);
                column = new PriceUnitBar(time, box, FloorBox(low, boxSize), DirectionField.Direction.UP, FloorBox(low, boxSize) * boxSize, box * boxSize);
                return ChangedVals.NEW_BAR_ADDED;
            }

            if (column.Dir == DirectionField.Direction.UP)
            {
                int topBox = FloorBox(high, boxSize);
                if (topBox > column.HighBox)
                {
                    column.HighBox = topBox;
                    column.Close = topBox * boxSize;
                    return ChangedVals.HIGH_CHANGED | ChangedVals.CLOSE_CHANGED;
                }
                int bottomBox = CeilBox(low, boxSize);
                if (bottomBox <= column.HighBox - reversal)
                {
                    column = new PriceUnitBar(NextTime(time, column), column.HighBox - 1, bottomBox, DirectionField.Direction.DOWN,
                        (column.HighBox - 1) * boxSize, bottomBox * boxSize);
                    return ChangedVals.NEW_BAR_ADDED;
                }
            }
            else
            {
                int bottomBox = CeilBox(low, boxSize);
                if (bottomBox < column.LowBox)
                {
                    column.LowBox = bottomBox;
                    column.Close = bottomBox * boxSize;
                    return ChangedVals.LOW_CHANGED | ChangedVals.CLOSE_CHANGED;
                }
                int topBox = FloorBox(high, boxSize);
                if (topBox >= column.LowBox + reversal)
                {
                    column = new PriceUnitBar(NextTime(time, column), topBox, column.LowBox + 1, DirectionField.Direction.UP,
                        (column.LowBox + 1) * boxSize, topBox * boxSize);
                    return ChangedVals.NEW_BAR_ADDED;
                }
            }
            return ChangedVals.NO_CHANGE;
        }

        /// <summary>
        /// The price a Renko or line-break chart follows: a daily bar's close (daily method) or a tick's price;
        /// false when the bar is not of the kind the method reads.
        /// </summary>
        internal static bool ClosePrice(BaseBar curBar, BarWidthVal.PointAndFigureMethod method, out int price)
        {
            price = 0;
            if (method == BarWidthVal.PointAndFigureMethod.DAILY)
            {
                PlainBar bar = curBar as PlainBar;
                if (bar == null)
                    return false;
                price = bar.Close;
            }
            else
            {
                TimeAndSalesTick tick = curBar as TimeAndSalesTick;
                if (tick == null)
                    return false;
                price = tick.Price;
            }
            return true;
        }

        /// <summary>The bar time of a new column: its own time, or a tick after the last column when they share a time.</summary>
        internal static DateTime NextTime(DateTime time, PriceUnitBar last)
        {
            return time > last.Time ? time : new DateTime(last.Time.Ticks + 1);
        }

        private static int FloorBox(int price, int boxSize)
        {
            return (int)Math.Floor((double)price / boxSize);
        }

        private static int CeilBox(int price, int boxSize)
        {
            return (int)Math.Ceiling((double)price / boxSize);
        }
    }
}
