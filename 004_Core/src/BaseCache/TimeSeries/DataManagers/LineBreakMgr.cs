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
    /// Builds line-break lines from closes (daily method) or ticks: a new line in the direction of the last one
    /// when the price goes beyond its end; a line the other way only when the price breaks the border line,
    /// the far end of the last lines (as many as the reversal count). Lines are kept in feed prices (box 1).
    /// </summary>
    internal class LineBreakMgr
    {
        protected static readonly Logging.ILog log = Logging.LogManager.GetLogger
           (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Flags]
        internal enum ChangedVals { ERROR = -1, NEW_BAR_ADDED = 1, HIGH_CHANGED = 2, LOW_CHANGED = 4, OPEN_CHANGED = 8, CLOSE_CHANGED = 16, DIRECTION_CHANGED = 32, NONE = 64 };

        internal LineBreakMgr()
        {
        }

        internal List<PriceUnitBar> BuildBarsFromCache(BarCache barCache, int firstIndex, int lastIndex, BarWidthVal.PointAndFigureMethod method, int reversal)
        {
            List<PriceUnitBar> lines = new List<PriceUnitBar>();
            if (barCache == null)
                return lines;
            PriceUnitBar endLine = null;
            for (int index = firstIndex; index <= lastIndex; ++index)
            {
                // The border is taken from all lines built so far, including the current end line.
                ChangedVals ret = AddTick(ref endLine, barCache[index], method, BorderLine(lines, reversal));
                if (ret == ChangedVals.ERROR)
                    break;
                if (ret == ChangedVals.NEW_BAR_ADDED)
                    lines.Add(endLine);
            }
            return lines;
        }

        /// <summary>
        /// The price a line against the direction of the last one must break: the lowest low (rising lines) or
        /// highest high (falling lines) of the last reversal lines; none while there are fewer lines.
        /// </summary>
        internal static int BorderLine(List<PriceUnitBar> lines, int reversal)
        {
            // No lines means there is no end line yet. AddTick then opens the first line without
            // using the border.
            if (lines.Count == 0)
                return Int32.MinValue;
            PriceUnitBar endLine = lines[lines.Count - 1];
            bool up = endLine.Dir == DirectionField.Direction.UP;
            // With reversal below 1 or fewer lines than reversal, the border can never be broken.
            // It is MinValue for rising lines and MaxValue for falling ones, so only a move in the
            // last direction adds a line.
            if (reversal < 1 || lines.Count < reversal)
                return up ? Int32.MinValue : Int32.MaxValue;
            int border = up ? Int32.MaxValue : Int32.MinValue;
            for (int i = lines.Count - reversal; i < lines.Count; ++i)
                border = up ? Math.Min(border, lines[i].Low(1)) : Math.Max(border, lines[i].High(1));
            return border;
        }

        internal ChangedVals AddTick(ref PriceUnitBar endLine, BaseBar curBar, BarWidthVal.PointAndFigureMethod method, int borderLine)
        {
            if (curBar == null)
                return ChangedVals.ERROR;
            int price;
            // A price that cannot be read ends the build like a null bar does. A NaN price is only
            // skipped.
            if (!PointAndFigureMgr.ClosePrice(curBar, method, out price))
                return ChangedVals.ERROR;
            if (InstEnums.IsNotANumber(price))
                return ChangedVals.NONE;

            DateTime time = method == BarWidthVal.PointAndFigureMethod.DAILY ? curBar.Time : AspenDate.TruncateToMinute(curBar.Time);
            if (endLine == null)
            {
                endLine = new PriceUnitBar(time, price, price, DirectionField.Direction.UP, price, price);
                return ChangedVals.NEW_BAR_ADDED;
            }

            int high = endLine.High(1);
            int low = endLine.Low(1);
            bool up = endLine.Dir == DirectionField.Direction.UP;
            // A line without height (the first one) lets the first move set the direction.
            if (price > high && (up || high == low || price > borderLine))
            {
                // The new line spans from the old high to the price. Example: a line from 10 to 12
                // and a price of 15 give a line from 12 to 15. A price equal to the high or low
                // adds nothing.
                endLine = new PriceUnitBar(PointAndFigureMgr.NextTime(time, endLine), price, high, DirectionField.Direction.UP, high, price);
                return ChangedVals.NEW_BAR_ADDED;
            }
            if (price < low && (!up || high == low || price < borderLine))
            {
                endLine = new PriceUnitBar(PointAndFigureMgr.NextTime(time, endLine), low, price, DirectionField.Direction.DOWN, low, price);
                return ChangedVals.NEW_BAR_ADDED;
            }
            return ChangedVals.NONE;
        }
    }
}
