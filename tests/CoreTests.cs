using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SelreVel.Core.API.Currencies;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.TimeServices;
using SelreVel.Core.Util;
using Xunit;

namespace Aspen.Tests
{
    // The core is one per process (UberMgr), with its holidays and time zones: its tests run one after another.
    [CollectionDefinition("core", DisableParallelization = true)]
    public class CoreCollection { }

    [Collection("core")]
    public class CoreTests
    {
        private const int NYSE_HOLIDAYS = 7;
        private static readonly DateTime HOLIDAY = new DateTime(2024, 7, 4);   // a Thursday

        private static CoreMain Core()
        {
            CoreMain core = UberMgr.Instance.CoreMain;
            for (int i = 0; i < 200 && !core.Initialized; i++)
                Thread.Sleep(50);
            Assert.True(core.Initialized);
            return core;
        }

        // An instrument with its data in the server's master-table layout: a stock of two decimals, one session.
        private static Instrument MakeInstrument(string symbol, int holidayId, int open, int close, int timeZone)
        {
            byte[] raw = new byte[512];
            BytePacker.pack4ByteNum(raw, 0, 4242);
            Encoding.ASCII.GetBytes(symbol).CopyTo(raw, 4);
            BytePacker.pack2ByteNum(raw, 46, InstrumentType.STOCK.Type);
            BytePacker.pack2ByteNum(raw, 74, 2);
            raw[82] = (byte)holidayId;
            LegacyInstrument data = LegacyInstrument.LegacyInstrumentFactory(raw, 0, raw.Length);
            data.SetScale(InstEnums.ScaleFactors.DECIMAL2);
            data.setOpenCloseTime(0, open, close, timeZone);
            Instrument inst = new Instrument(Core(), symbol);
            inst.SetInstrumentData(data);
            inst.SetFound(4242);
            return inst;
        }

        // Bars as the server's answer would splice them into the instrument's cache of their width.
        private static void Splice(Instrument inst, BarWidthVal width, IEnumerable<PlainBar> bars, DateTime start, DateTime end)
        {
            BarCache cache = new BarCache(width);
            foreach (PlainBar bar in bars)
                cache.AddBar(bar);
            inst.SpliceBarCache(cache, start, end, 0);
        }

        private static PlainBar Bar(DateTime time, int open, int high, int low, int close, long volume)
        {
            PlainBar bar = new PlainBar(time);
            bar.Open = open;
            bar.High = high;
            bar.Low = low;
            bar.Close = close;
            bar.TicksOrVol = volume;
            return bar;
        }

        // Daily bars of the weekdays from June to August 2024 but the holiday: open = 100 + day of the year, range +-5.
        private static List<PlainBar> DailyBars()
        {
            List<PlainBar> bars = new List<PlainBar>();
            for (DateTime d = new DateTime(2024, 6, 3); d <= new DateTime(2024, 8, 30); d = d.AddDays(1))
            {
                if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday || d == HOLIDAY)
                    continue;
                int p = (100 + d.DayOfYear) * 100;
                bars.Add(Bar(d, p, p + 500, p - 500, p + 100, 1000));
            }
            return bars;
        }

        // Builds a time series of the instrument and returns its first full answer (REPLACE with data).
        private static DataEventArgs Series(Instrument inst, BarWidthVal width, DateTime refTime, int barsBack, params TSCDescriptor[] descriptors)
        {
            BlockingCollection<DataEventArgs> events = new BlockingCollection<DataEventArgs>();
            DelegateQueue queue = new DelegateQueue("test", ThreadPriority.Normal);
            TimeSeriesCache tsc = new TimeSeriesCache(Core(), (sender, parms) => events.Add((DataEventArgs)parms), null, queue);
            try
            {
                tsc.BarWidth = width;
                tsc.TSCDataRules = new DataRules();
                tsc.SetBarWindow(refTime, barsBack, 0);
                tsc.StartWatching(inst, descriptors);
                DataEventArgs e;
                while (events.TryTake(out e, 10000))
                {
                    if (e.EventType == DataEventArgs.DataEventType.REPLACE && e.InstUpdates.Count > 0)
                        return e;
                }
                throw new TimeoutException("no data from the time-series cache");
            }
            finally
            {
                tsc.Dispose();
            }
        }

        private static void LoadHolidays(params DateTime[] dates)
        {
            HolidayCollection.Instance.Parse(new GetHolidaysResp(1, 1, 0));
            HolidayCollection.Instance.Parse(new GetHolidaysResp(1, 0, NYSE_HOLIDAYS, "NYSE", dates));
        }

        [Fact]
        public void WeeklyAndMonthlyBarsFromDailyData()
        {
            LoadHolidays(HOLIDAY);
            Instrument inst = MakeInstrument("DAILY", NYSE_HOLIDAYS, 570, 960, 11);
            List<PlainBar> daily = DailyBars();
            Splice(inst, BarWidthVal.DailyBarWidth, daily, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            TSCDescriptor[] ohlcv = { TSCDescriptor.OPEN, TSCDescriptor.HIGH, TSCDescriptor.LOW, TSCDescriptor.LAST, TSCDescriptor.VOLUME };

            DataEventArgs week = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.WEEKLY, 1), new DateTime(2024, 7, 19), 3, ohlcv);
            Assert.Equal(new[] { new DateTime(2024, 7, 1), new DateTime(2024, 7, 8), new DateTime(2024, 7, 15) }, week.TimeArray);
            InstUpdate w = week.InstUpdates[0];
            // the week of July 1st: Monday's open, Friday's close, four days' volume (the 4th is a holiday)
            Assert.Equal((100 + 183) * 100 / 100.0, w.OpenSeries[0]);
            Assert.Equal((100 + 187 + 1) * 100 / 100.0, w.CloseSeries[0]);
            Assert.Equal((100 + 187) * 100 / 100.0 + 5, w.HighSeries[0]);
            Assert.Equal((100 + 183) * 100 / 100.0 - 5, w.LowSeries[0]);
            Assert.Equal(4000, w.VolumeSeries[0]);

            DataEventArgs month = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.MONTHLY, 1), new DateTime(2024, 8, 30), 3, ohlcv);
            Assert.Equal(new[] { new DateTime(2024, 6, 3), new DateTime(2024, 7, 1), new DateTime(2024, 8, 1) }, month.TimeArray);
            Assert.Equal(22 * 1000, month.InstUpdates[0].VolumeSeries[2]);

            DataEventArgs day = Series(inst, BarWidthVal.DailyBarWidth, new DateTime(2024, 7, 5), 3, ohlcv);
            Assert.Equal(new[] { new DateTime(2024, 7, 2), new DateTime(2024, 7, 3), new DateTime(2024, 7, 5) }, day.TimeArray);
        }
    }
}
