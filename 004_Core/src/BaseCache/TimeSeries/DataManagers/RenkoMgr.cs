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
    /// Builds Renko bricks from closes (daily method) or ticks: a brick of one box is laid whenever the price
    /// moves a full box beyond the last brick in its direction; against it, a brick is laid only when the price
    /// moves the reversal distance. One price may lay several bricks: AddTick lays one a call, and answers 0
    /// when the price it was given lays no more (NONE when it laid none at all). Prices are feed prices.
    /// </summary>
    internal class RenkoMgr
    {
        protected static readonly Logging.ILog log = Logging.LogManager.GetLogger
           (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Flags]
        internal enum ChangedVals { ERROR = -1, NEW_BAR_ADDED = 1, HIGH_CHANGED = 2, LOW_CHANGED = 4, OPEN_CHANGED = 8, CLOSE_CHANGED = 16, DIRECTION_CHANGED = 32, NONE = 64 };

        private BaseBar lastPriceBar;

        internal RenkoMgr()
        {
        }

        internal List<PriceUnitBar> BuildBarsFromCache(BarCache barCache, int firstIndex, int lastIndex, BarWidthVal.PointAndFigureMethod method, int boxSize, int reversal, int openPct)
        {
            List<PriceUnitBar> bricks = new List<PriceUnitBar>();
            if (barCache == null || boxSize <= 0)
                return bricks;
            PriceUnitBar brick = null;
            for (int index = firstIndex; index <= lastIndex; ++index)
            {
                BaseBar bar = barCache[index];
                ChangedVals ret;
                do
                {
                    ret = AddTick(ref brick, bar, method, boxSize, reversal, openPct);
                    if (ret == ChangedVals.NEW_BAR_ADDED)
                        bricks.Add(brick);
                } while (ret == ChangedVals.NEW_BAR_ADDED);
                if (ret == ChangedVals.ERROR)
                    break;
            }
            return bricks;
        }

        internal ChangedVals AddTick(ref PriceUnitBar brick, BaseBar curBar, BarWidthVal.PointAndFigureMethod method, int boxSize, int reversal, int openPct)
        {
            if (curBar == null || boxSize <= 0)
                return ChangedVals.ERROR;
            bool repeat = ReferenceEquals(curBar, lastPriceBar);
            lastPriceBar = curBar;

            int price;
            if (!PointAndFigureMgr.ClosePrice(curBar, method, out price))
                return ChangedVals.ERROR;
            if (InstEnums.IsNotANumber(price))
                return repeat ? 0 : ChangedVals.NONE;
            if (reversal < boxSize)
                reversal = boxSize;

            DateTime time = method == BarWidthVal.PointAndFigureMethod.DAILY ? curBar.Time : AspenDate.TruncateToMinute(curBar.Time);
            if (brick == null)
            {
                // The first price anchors the bricks: a brick without height at the box below it.
                int box = (int)Math.Floor((double)price / boxSize);
                brick = new PriceUnitBar(time, box, box, DirectionField.Direction.UP, box * boxSize, box * boxSize);
                return ChangedVals.NEW_BAR_ADDED;
            }

            bool up = brick.Dir == DirectionField.Direction.UP;
            int top = brick.High(boxSize);
            int bottom = brick.Low(boxSize);
            if (brick.HighBox == brick.LowBox && price <= bottom - boxSize)
            {
                // From the anchor the first brick may go either way.
                brick = NewBrick(time, brick, brick.LowBox - 1, false, boxSize, openPct);
                return ChangedVals.NEW_BAR_ADDED;
            }
            if (up ? price >= top + boxSize : price <= bottom - boxSize)
            {
                int nextLow = up ? brick.HighBox : brick.LowBox - 1;
                brick = NewBrick(time, brick, nextLow, up, boxSize, openPct);
                return ChangedVals.NEW_BAR_ADDED;
            }
            if (up ? price <= top - reversal : price >= bottom + reversal)
            {
                // The reversal brick starts where the reversal distance, less one box, left the last brick.
                int startBox = up ? (top - reversal) / boxSize : (bottom + reversal) / boxSize - 1;
                brick = NewBrick(time, brick, startBox, !up, boxSize, openPct);
                return ChangedVals.NEW_BAR_ADDED;
            }
            return repeat ? 0 : ChangedVals.NONE;
        }

        private static PriceUnitBar NewBrick(DateTime time, PriceUnitBar last, int lowBox, bool up, int boxSize, int openPct)
        {
            int low = lowBox * boxSize;
            int high = low + boxSize;
            int close = up ? high : low;
            int open = up ? close - openPct : close + openPct;
            return new PriceUnitBar(PointAndFigureMgr.NextTime(time, last), lowBox + 1, lowBox,
                up ? DirectionField.Direction.UP : DirectionField.Direction.DOWN, open, close);
        }
    }
}
