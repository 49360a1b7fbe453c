/*
 * Turns a plain bar of feed prices into doubles in the instrument's scale: any price the feed
 * marks as NaN becomes double.NaN, while a NaN count of ticks, volume or open interest becomes 0.
 */
using System;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    /// <summary>A plain bar with its prices in the instrument's scale (NaN for none), as the series hold them.</summary>
    internal class TSCBar
    {
        internal TSCBar(PlainBar bar, AspenScale scale)
        {
            Open = Scale(bar.Open, scale);
            High = Scale(bar.High, scale);
            Low = Scale(bar.Low, scale);
            Close = Scale(bar.Close, scale);
            // Counts stay raw longs and are not scaled; 0 stands in for a NaN count because a long
            // has no NaN.
            TicksOrVol = InstEnums.IsNotANumber(bar.TicksOrVol) ? 0 : bar.TicksOrVol;
            OpenInterest = InstEnums.IsNotANumber(bar.OpenInterest) ? 0 : bar.OpenInterest;
        }

        private static double Scale(int feedPrice, AspenScale scale)
        {
            return InstEnums.IsNotANumber(feedPrice) ? double.NaN : scale.ToDouble(feedPrice);
        }

        internal double Open { get; private set; }
        internal double High { get; private set; }
        internal double Low { get; private set; }
        internal double Close { get; private set; }
        internal long TicksOrVol { get; private set; }
        internal long OpenInterest { get; private set; }
    }
}
