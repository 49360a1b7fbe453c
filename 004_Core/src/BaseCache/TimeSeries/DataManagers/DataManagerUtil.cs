/*
 * Merges one bar or tick into a running slot value, with the rule chosen by descriptor.Id. Id 1
 * keeps the first value, 2 keeps the highest, 3 the lowest, 4 and 8 the latest, and 7 yields zero.
 * Id 5 sums volume, and 6 merges open interest. barModified reports whether the result came from
 * the new input. The two accumulator classes are mutable holders that DailyDataMgr keeps per
 * instrument and updates in place.
 */
using System;
using System.Reflection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.TimeSeries.DataManagers
{
    internal sealed class DataManagerUtil
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DataManagerUtil() { }
        /// <summary>
        /// Holds the cache bar index and raw volume last counted for an instrument, so a repeated
        /// update of the same bar can replace rather than add its volume.
        /// </summary>
        internal class VolumeAccumulator
        {
            private int barIndex;
            private long volume;

            internal VolumeAccumulator(int barIndex, long volume)
            {
                this.barIndex = barIndex;
                this.volume = volume;
            }

            internal int BarIndex
            {
                set { barIndex = value; }
                get { return barIndex; }
            }

            internal long Volume
            {
                set { volume = value; }
                get { return volume; }
            }
        }
        /// <summary>
        /// Open-interest counterpart of VolumeAccumulator.
        /// </summary>
        internal class OpenInterestAccumulator
        {
            private int barIndex;
            private long openInt;

            internal OpenInterestAccumulator(int _barIndex, long _openInt)
            {
                barIndex = _barIndex;
                openInt = _openInt;
            }

            internal int BarIndex
            {
                set { barIndex = value; }
                get { return barIndex; }
            }

            internal long OpenInt
            {
                set { openInt = value; }
                get { return openInt; }
            }
        }

        /// <summary>
        /// Works on scaled integer prices. Example for Id 2: a running 105 and a bar high of 108
        /// give 108, flagged modified. Id 4 or 8 takes any valid close that differs, so the last
        /// bar's close wins. Unsupported ids log a warning and return int.MinValue.
        /// </summary>
        internal static int MergePlainBar(PlainBar newBar, int price, TSCDescriptor descriptor, out bool barModified)
        {
            barModified = false;
            var newVal = int.MinValue;
            switch (descriptor.Id)
            {
                case 1:
                    if (InstEnums.IsNotANumber(price)) {
                        barModified = true;
                        newVal = newBar.Open;
                    } else
                        newVal = price;
                    break;
                case 2:
                    if (price < newBar.High) {
                        barModified = true;
                        newVal = newBar.High;
                    } else
                        newVal = price;
                    break;
                case 3:
                    if (InstEnums.IsNotANumber(price) || (price > newBar.Low && !InstEnums.IsNotANumber(newBar.Low))) {
                        barModified = true;
                        newVal = newBar.Low;
                    } else
                        newVal = price;
                    break;
                case 4:
                case 8:
                    if (price != newBar.Close && !InstEnums.IsNotANumber(newBar.Close)) {
                        barModified = true;
                        newVal = newBar.Close;
                    } else
                        newVal = price;
                    break;
                case 7:
                    newVal = 0;
                    break;
                default:
                    log.Warn(descriptor + " not supported");
                    break;
            }

            return newVal;
        }

        /// <summary>
        /// Example: a running 1200 plus a bar volume of 300 gives 1500. A total of 0 is returned as
        /// NaN, so slots without volume stay NaN. A non-5 id warns and yields NaN.
        /// </summary>
        internal static double MergePlainBarVolume(PlainBar newBar, double price, TSCDescriptor descriptor, out bool barModified)
        {
            long newVal = 0;
            barModified = false;
            if (descriptor.Id == 5)
            {
                barModified = true;
                if (!double.IsNaN(price))
                    newVal = (long) price;
                if (!InstEnums.IsNotANumber(newBar.TicksOrVol))
                    newVal += newBar.TicksOrVol;
            }
            else
            {
                log.Warn(descriptor + " not supported");
            }

            if (newVal != 0)
                return newVal;
            return double.NaN;
        }

        /// <summary>
        /// A missing bar value counts as 0, and only a positive bar value sets barModified.
        /// </summary>
        internal static double MergePlainBarValue_OI(PlainBar newBar, double price, TSCDescriptor descriptor, out bool barModified, InstrumentType instType)
        {
            long newVal = 0;
            barModified = false;
            if (descriptor.Id == 6)
            {
                var barVal = newBar.OpenInterest;
                if (InstEnums.IsNotANumber(barVal))
                    barVal = 0;
                if (barVal > 0)
                    barModified = true;
                if (!double.IsNaN(price))
                    newVal = (long) price;
                
                // With bit 1 of the type set, a positive bar value replaces the running value.
                // Example: running 4000 and bar 4100 give 4100. Type 2 with negative TicksOrVol
                // also replaces it, even with 0. Otherwise values are summed, so 4000 and 4100
                // give 8100. A result of 0 becomes NaN.
                if ((instType.Type & 1) != 0)
                {
                    if (barModified)
                        newVal = barVal;
                }
                else if (instType.Type == 2 && newBar.TicksOrVol < 0) 
                {
                    newVal = barVal;
                }
                else
                {
                    newVal += barVal;
                }
            }
            else
            {
                log.Warn(descriptor + " not supported");
            }

            if (newVal != 0)
                return newVal;
            return double.NaN;
        }

        /// <summary>
        /// Works on doubles, where NaN marks an empty slot. Id 5 adds only positive volume and
        /// otherwise keeps the running value, which may be NaN. Id 6 adds open interest only when
        /// it is positive and differs from the running value. Ids 16 to 18 return NaN with
        /// barModified false, so callers write nothing unless another source replaces the value.
        /// </summary>
        internal static double MergeTSCBar (TSCBar bar, double price, TSCDescriptor descriptor, out bool barModified)
        {
            barModified = false;
            var newVal = double.NaN;
            long volume = 0;
            switch (descriptor.Id)
            {
                case 1:
                    if (double.IsNaN(price))
                    {
                        barModified = true;
                        newVal = bar.Open;
                    }
                    else
                        newVal = price;
                    break;
                case 2:
                    if (double.IsNaN(price) || (!double.IsNaN(bar.High) && price < bar.High))
                    {
                        barModified = true;
                        newVal = bar.High;
                    }
                    else
                        newVal = price;
                    break;
                case 3:
                    if (double.IsNaN(price) || (!double.IsNaN(bar.Low) && price > bar.Low))
                    {
                        barModified = true;
                        newVal = bar.Low;
                    }
                    else
                        newVal = price;
                    break;
                case 4:
                case 8:
                    if (!double.IsNaN(bar.Close) && price != bar.Close)
                    {
                        barModified = true;
                        newVal = bar.Close;
                    }
                    else
                        newVal = price;
                    break;
                case 7:
                    newVal = 0;
                    break;
                case 5:
                    if (!double.IsNaN(price))
                        volume = (long)price;
                    if (bar.TicksOrVol > 0)
                    {
                        volume += bar.TicksOrVol;
                        newVal = volume;
                        barModified = true;
                    }
                    else
                        newVal = price;
                    break;
                case 6:
                    if (!double.IsNaN(price))
                        volume = (long)price;
                    if (bar.OpenInterest > 0 && volume != bar.OpenInterest)
                    {
                        volume += bar.OpenInterest;
                        newVal = volume;
                        barModified = true;
                    }
                    else
                        newVal = price;
                    break;
                case 16:
                case 17:
                case 18:
                    //do nothing; skip to next value
                    break;
                default:
                    log.Warn(descriptor + " not supported");
                    break;
            }
            return newVal;
        }

        /// <summary>
        /// Works on an integer time-and-sales tick. Id 5 treats a missing running value as 0, and
        /// zeroes a missing or int-overflowing volume before adding it. It then caps the sum at
        /// maxVolume. Example: 900 + 150 with a cap of 1000 gives 1000. Id 6 and unsupported ids
        /// return int.MinValue with barModified false.
        /// </summary>
        internal static int MergeTSTick(TimeAndSalesTick newTick, long volume, int price, TSCDescriptor descriptor, out bool barModified, int maxVolume)
        {
            barModified = false;
            switch (descriptor.Id)
            {
                case 1:
                    if (InstEnums.IsNotANumber(price))
                    {
                        barModified = true;
                        return newTick.Price;
                    }
                    return price;
                case 2:
                    if (price < newTick.Price)
                    {
                        barModified = true;
                        return newTick.Price;
                    }
                    return price;
                case 3:
                    if (InstEnums.IsNotANumber(price) || (price > newTick.Price && !InstEnums.IsNotANumber(newTick.Price)))
                    {
                        barModified = true;
                        return newTick.Price;
                    }
                    return price;
                case 4:
                case 8:
                    if (price != newTick.Price && !InstEnums.IsNotANumber(newTick.Price))
                    {
                        barModified = true;
                        return newTick.Price;
                    }
                    return price;
                case 7:
                    return 0;
                case 5:
                    barModified = true;
                    if (InstEnums.IsNotANumber(price))
                        price = 0;
                    if (InstEnums.IsNotANumber(volume) || InstEnums.IntOverflow(volume))
                      volume = 0;
                    price += (int)volume;
                    if (price > maxVolume)
                        price = maxVolume;
                    return price;
                case 6:
                    break;
                default:
                    log.Info(descriptor + " not supported");
                    break;
            }

            return int.MinValue;
        }
    }
}
