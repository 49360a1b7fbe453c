/*
 * Exercises the core through its process-wide CoreMain and its holiday and time-zone collections.
 * Instruments are built from a raw record, given bars through Splice or SpliceBarCache, and read
 * back by Series through a TimeSeriesCache on a private queue, which waits for the first
 * replacement that carries data. Other tests call the builders behind those series directly: the
 * daily time manager, the line-break and Renko managers and time-and-sales lines, along with
 * holidays, time zones, currencies, file info through the local client-data handler, and an
 * instrument lookup against a local server. Because the state is shared, the class sits in a
 * collection that runs its tests one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Currencies;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeAndSales;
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
        /// <summary>
        /// The holiday-set id given both to the instruments and to the holiday response in
        /// LoadHolidays, so the instruments look their holidays up in that set.
        /// </summary>
        private const int NYSE_HOLIDAYS = 7;
        /// <summary>
        /// Both days are left out of DailyBars; each counts as a holiday only in the tests that
        /// pass it to LoadHolidays.
        /// </summary>
        private static readonly DateTime HOLIDAY = new DateTime(2024, 7, 4);   // a Thursday
        private static readonly DateTime LABOR_DAY = new DateTime(2024, 9, 2); // a Monday

        private static CoreMain Core()
        {
            // Polls up to 200 times at 50 ms, about ten seconds, before the assertion fails.
            CoreMain core = UberMgr.Instance.CoreMain;
            for (int i = 0; i < 200 && !core.Initialized; i++)
                Thread.Sleep(50);
            Assert.True(core.Initialized);
            return core;
        }

        // An instrument with its data in the server's master-table layout: a stock of two decimals, one session.
        private static Instrument MakeInstrument(string symbol, int holidayId, int open, int close, int timeZone)
        {
            // A zeroed 512-byte record filled at fixed offsets and parsed by the legacy factory;
            // the number packed first is the same one SetFound receives.
            byte[] raw = new byte[512];
            BytePacker.pack4ByteNum(raw, 0, 4242);
            Encoding.ASCII.GetBytes(symbol).CopyTo(raw, 4);
            BytePacker.pack2ByteNum(raw, 46, InstrumentType.STOCK.Type);
            BytePacker.pack2ByteNum(raw, 74, 2);
            // The holiday-set id is stored in a single byte, so ids above 255 would wrap.
            raw[82] = (byte)holidayId;
            LegacyInstrument data = LegacyInstrument.LegacyInstrumentFactory(raw, 0, raw.Length);
            data.SetScale(InstEnums.ScaleFactors.DECIMAL2);
            // Open and close are minutes after midnight: 570 is 9:30 and 960 is 16:00, in the zone
            // passed last.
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
            // The start and end bound the range the spliced cache covers; the daily tests pass the
            // whole year.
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
            for (DateTime d = new DateTime(2024, 6, 3); d <= new DateTime(2024, 9, 6); d = d.AddDays(1))
            {
                if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday || d == HOLIDAY || d == LABOR_DAY)
                    continue;
                // Prices are in hundredths: on day 183 of the year, p is 28300 (283.00), high and
                // low are 288.00 and 278.00, and the close is 284.00.
                int p = (100 + d.DayOfYear) * 100;
                bars.Add(Bar(d, p, p + 500, p - 500, p + 100, 1000));
            }
            return bars;
        }

        // Builds a time series of the instrument and returns its first full answer (REPLACE with data).
        private static DataEventArgs Series(Instrument inst, BarWidthVal width, DateTime refTime, int barsBack, params TSCDescriptor[] descriptors)
        {
            // No dispatcher is passed, so the handler runs on the queue's thread and hands events
            // to the test's thread through the blocking collection.
            BlockingCollection<DataEventArgs> events = new BlockingCollection<DataEventArgs>();
            DelegateQueue queue = new DelegateQueue("test", ThreadPriority.Normal);
            TimeSeriesCache tsc = new TimeSeriesCache(Core(), (sender, parms) => events.Add((DataEventArgs)parms), null, queue);
            try
            {
                // The cache has no bar type yet, so setting the width always queues a rebuild that
                // creates one, even when the width equals the default.
                tsc.BarWidth = width;
                tsc.TSCDataRules = new DataRules();
                tsc.SetBarWindow(refTime, barsBack, 0);
                tsc.StartWatching(inst, descriptors);
                DataEventArgs e;
                // Each wait lasts up to ten seconds; events that are not replacements, or carry no
                // instrument updates, are skipped, and ten seconds without an event end in a
                // timeout.
                while (events.TryTake(out e, 10000))
                {
                    if (e.EventType == DataEventArgs.DataEventType.REPLACE && e.InstUpdates.Count > 0)
                        return e;
                }
                throw new TimeoutException("no data from the time-series cache");
            }
            finally
            {
                // Disposing in finally stops the new-bar timer and queues the disposal of the bar
                // type even when the wait times out.
                tsc.Dispose();
            }
        }

        private static void LoadHolidays(params DateTime[] dates)
        {
            // Two responses are parsed in turn; the second carries the given dates under the set
            // id NYSE_HOLIDAYS.
            HolidayCollection.Instance.Parse(new GetHolidaysResp(1, 1, 0));
            HolidayCollection.Instance.Parse(new GetHolidaysResp(1, 0, NYSE_HOLIDAYS, dates, "NYSE"));
        }

        [Fact]
        public void WeeklyAndMonthlyBarsFromDailyData()
        {
            LoadHolidays(HOLIDAY);
            Instrument inst = MakeInstrument("DAILY", NYSE_HOLIDAYS, 570, 960, 11);
            List<PlainBar> daily = DailyBars();
            Splice(inst, BarWidthVal.DailyBarWidth, daily, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            TSCDescriptor[] ohlcv = { TSCDescriptor.OPEN, TSCDescriptor.HIGH, TSCDescriptor.LOW, TSCDescriptor.LAST, TSCDescriptor.VOLUME };

            // Three weeks back from the reference Friday gives three weekly bars, each dated by
            // its Monday.
            DataEventArgs week = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.WEEKLY, 1), new DateTime(2024, 7, 19), 3, ohlcv);
            Assert.Equal(new[] { new DateTime(2024, 7, 1), new DateTime(2024, 7, 8), new DateTime(2024, 7, 15) }, week.TimeArray);
            InstUpdate w = week.InstUpdates[0];
            // the week of July 1st: Monday's open, Friday's close, four days' volume (the 4th is a holiday)
            Assert.Equal((100 + 183) * 100 / 100.0, w.OpenSeries[0]);
            // Friday is day 187 and closes are p + 100, so the close is (100 + 187 + 1) × 100
            // hundredths, 288.00.
            Assert.Equal((100 + 187 + 1) * 100 / 100.0, w.CloseSeries[0]);
            // The opens rise by 1.00 a day, so the high is Friday's open plus 5.00 and the low is
            // Monday's open less 5.00.
            Assert.Equal((100 + 187) * 100 / 100.0 + 5, w.HighSeries[0]);
            Assert.Equal((100 + 183) * 100 / 100.0 - 5, w.LowSeries[0]);
            // Each daily bar carries 1000, so four trading days sum to 4000.
            Assert.Equal(4000, w.VolumeSeries[0]);

            DataEventArgs month = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.MONTHLY, 1), new DateTime(2024, 8, 30), 3, ohlcv);
            // The first month begins on a weekend and is dated by its first trading day; the next
            // two begin on weekdays and keep their first day.
            Assert.Equal(new[] { new DateTime(2024, 6, 3), new DateTime(2024, 7, 1), new DateTime(2024, 8, 1) }, month.TimeArray);
            // The last month has 22 weekdays and no loaded holiday, so 22 bars of 1000 each.
            Assert.Equal(22 * 1000, month.InstUpdates[0].VolumeSeries[2]);

            DataEventArgs day = Series(inst, BarWidthVal.DailyBarWidth, new DateTime(2024, 7, 5), 3, ohlcv);
            // With the reference on the day after the holiday, three bars back are the two trading
            // days before the holiday and the reference day.
            Assert.Equal(new[] { new DateTime(2024, 7, 2), new DateTime(2024, 7, 3), new DateTime(2024, 7, 5) }, day.TimeArray);
        }

        [Fact]
        public void ALiveBarOfThreeTradingDaysTakesTheTicksOfItsDays()
        {
            // Three-day bars on weekdays, with a window of five bars back from the live end.
            SelreVel.Core.BaseCache.TimeSeries.TimeManagers.DailyTimeMgr days = new SelreVel.Core.BaseCache.TimeSeries.TimeManagers.DailyTimeMgr(
                new BarWindowState(DateTime.MaxValue, 5, 0), new BarWidthVal(BarWidthVal.BarWidthType.DAILY, 3), Core().TimeKeeper, null, null,
                SelreVel.Core.BaseCache.TimeSeries.TimeManagers.DayOfWeekMap.WEEKDAYS);
            days.Initialize();
            int bars = days.TimeArray.Count;
            List<DateTime> after = new List<DateTime>();
            // Collects the first three trading days after the start of the last bar, asking the
            // manager itself which days trade.
            for (DateTime d = days.TimeArray[bars - 1].AddDays(1); after.Count < 3; d = d.AddDays(1))
            {
                if (days.IsTradingDay(d))
                    after.Add(d);
            }
            // the last bar holds its first day and the two after it; the third day after it opens a new bar
            Assert.Equal(bars - 1, days.InsertUpdateNewTick(after[0].AddHours(15)));
            Assert.Equal(bars - 1, days.InsertUpdateNewTick(after[1].AddHours(15)));
            Assert.Equal(bars, days.InsertUpdateNewTick(after[2].AddHours(15)));
            Assert.Equal(bars + 1, days.TimeArray.Count);
        }

        [Fact]
        public void FiveMinuteBarsFromOneMinuteDataWithinTheSession()
        {
            // session 9:30 to 16:00 in Aspen time zone 11 (UTC); trades from 9:25 to 10:04, the first five minutes before the open.
            // The server answers one-minute requests with the trades; the instrument's cache makes the one-minute bars.
            Instrument inst = MakeInstrument("INTRA", 0, 570, 960, 11);
            DateTime day = new DateTime(2024, 7, 8);
            BarCache ticks = new BarCache(BarWidthVal.OneMinuteBarWidth);
            for (int m = 0; m < 40; m++)
            {
                // Minutes 565 to 604 after midnight, that is 9:25 to 10:04; each minute has four
                // one-lot trades at p, p + 0.50, p − 0.50 and p + 0.10.
                DateTime minute = day.AddMinutes(565 + m);
                int p = 10000 + m;
                ticks.AddBar(new TimeAndSalesTick(minute, p, 1, AspenBate.TradeBate));
                ticks.AddBar(new TimeAndSalesTick(minute.AddSeconds(20), p + 50, 1, AspenBate.TradeBate));
                ticks.AddBar(new TimeAndSalesTick(minute.AddSeconds(40), p - 50, 1, AspenBate.TradeBate));
                ticks.AddBar(new TimeAndSalesTick(minute.AddSeconds(50), p + 10, 1, AspenBate.TradeBate));
            }
            inst.SpliceBarCache(ticks, day, day.AddDays(1), 0);

            // A reference of 9:55 with six bars back gives the bars of 9:30 to 9:55, so index 0 is
            // the session's first bar and the five minutes before the open fall in none.
            DataEventArgs e = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.MINUTE, 5), day.AddMinutes(595), 6,
                TSCDescriptor.OPEN, TSCDescriptor.HIGH, TSCDescriptor.LOW, TSCDescriptor.LAST, TSCDescriptor.VOLUME);

            Assert.Equal(day.AddMinutes(570), e.TimeArray[0]);
            Assert.Equal(day.AddMinutes(595), e.TimeArray[5]);
            InstUpdate u = e.InstUpdates[0];
            // 9:30-9:34: the open of 9:30, the close of 9:34, the highest and lowest trades, five minutes' trades
            Assert.Equal(100.05, u.OpenSeries[0], 6);
            Assert.Equal(100.19, u.CloseSeries[0], 6);
            Assert.Equal(100.59, u.HighSeries[0], 6);
            Assert.Equal(99.55, u.LowSeries[0], 6);
            Assert.Equal(20, u.VolumeSeries[0]);
        }

        // Price-unit series of daily closes 100, 101, ... 106, 104, 103, 102, 105 (two decimals).
        private static DataEventArgs PriceUnitSeries(BarWidthVal.BarWidthType type, decimal boxSize, int reversal)
        {
            // The symbol carries the bar type, so each call makes its own instrument.
            Instrument inst = MakeInstrument("UNITS" + type, 0, 570, 960, 11);
            int[] closes = { 100, 101, 102, 103, 104, 105, 106, 104, 103, 102, 105 };
            List<PlainBar> bars = new List<PlainBar>();
            DateTime d = new DateTime(2024, 3, 4);
            foreach (int c in closes)
            {
                // Every bar has open, high, low and close equal to the close in hundredths, with
                // volume 10; a Friday steps three days to skip the weekend.
                bars.Add(Bar(d, c * 100, c * 100, c * 100, c * 100, 10));
                d = d.AddDays(d.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
            }
            Splice(inst, BarWidthVal.DailyBarWidth, bars, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            // The box size and reversal are passed on unchanged; the tests give the reversal in
            // boxes, lines or percent by bar type, as their comments state.
            BarWidthVal width = new BarWidthVal(type, 1, BarWidthVal.PointAndFigureMethod.DAILY, boxSize, reversal);
            // A month-end reference with 50 bars back takes in all eleven closes.
            return Series(inst, width, new DateTime(2024, 3, 29), 50, TSCDescriptor.OPEN, TSCDescriptor.HIGH, TSCDescriptor.LOW,
                TSCDescriptor.LAST, TSCDescriptor.PF_DIRECTION);
        }

        [Fact]
        public void PriceUnitSeriesFromDailyCloses()
        {
            // Point and figure, box 1, reversal 3: an X column 100-106, an O column 105-102 (from 103, three boxes down),
            // an X column 103-105 (105 is three boxes above 102)
            InstUpdate pf = PriceUnitSeries(BarWidthVal.BarWidthType.POINT_AND_FIGURE, 1m, 3).InstUpdates[0];
            // The O column tops out one box below the X column's 106 and falls to 102; the last X
            // column starts one box above that low.
            Assert.Equal(new[] { 106.0, 105.0, 105.0 }, pf.HighSeries);
            Assert.Equal(new[] { 100.0, 102.0, 103.0 }, pf.LowSeries);
            Assert.Equal(DirectionField.Direction.DOWN, pf.DirectionSeries[1].Dir);

            // Renko, box 2, reversal 200% (two boxes): bricks 100-102, 102-104, 104-106, then 102-104 down, nothing more
            InstUpdate renko = PriceUnitSeries(BarWidthVal.BarWidthType.RENKO, 2m, 200).InstUpdates[0];
            Assert.Equal(new[] { 100.0, 102.0, 104.0, 106.0, 104.0 }, renko.HighSeries);
            Assert.Equal(DirectionField.Direction.DOWN, renko.DirectionSeries[4].Dir);

            // Kagi, reversal 2: up to 106, down to 102 (a fall of 4 > 2), then up to 105 (a rise of 3 > 2)
            InstUpdate kagi = PriceUnitSeries(BarWidthVal.BarWidthType.KAGI, 1m, 2).InstUpdates[0];
            Assert.Equal(new[] { 106.0, 102.0, 105.0 }, kagi.CloseSeries);

            // Three-line break: lines up to 106; 104 and 103 do not go below the low of the third line back (103),
            // 102 does: a line down from 105 to 102; 105 does not pass its top
            InstUpdate lb = PriceUnitSeries(BarWidthVal.BarWidthType.LINE_BREAK, 1m, 3).InstUpdates[0];
            int last = lb.CloseSeries.Count - 1;
            Assert.Equal(DirectionField.Direction.DOWN, lb.DirectionSeries[last].Dir);
            Assert.Equal(105.0, lb.OpenSeries[last]);
            Assert.Equal(102.0, lb.CloseSeries[last]);
            Assert.Equal(DirectionField.Direction.UP, lb.DirectionSeries[last - 1].Dir);
        }

        [Fact]
        public void ALineAgainstTheLastOnesMustPassTheFarEndOfTheReversalLines()
        {
            // three-line break of closes 100, 101, 102, 103, 99 (a line down), 102.50: the last three lines reach 103, no line up
            BarCache closes = new BarCache(BarWidthVal.DailyBarWidth);
            DateTime d = new DateTime(2024, 3, 4);
            foreach (int c in new[] { 10000, 10100, 10200, 10300, 9900, 10250 })
            {
                closes.AddBar(Bar(d, c, c, c, c, 10));
                d = d.AddDays(d.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
            }
            // Calls the line-break builder directly over bar indexes 0 to Count − 1, with three
            // lines to break.
            List<PriceUnitBar> lines = new SelreVel.Core.BaseCache.TimeSeries.DataManagers.LineBreakMgr().BuildBarsFromCache(closes, 0,
                closes.Count - 1, BarWidthVal.PointAndFigureMethod.DAILY, 3);
            // The count stays at five: the close of 102.50 adds no line, so the last line is still
            // the one down.
            Assert.Equal(5, lines.Count);
            Assert.Equal(DirectionField.Direction.DOWN, lines[4].Dir);
        }

        [Fact]
        public void TradingDaysSkipWeekendsAndHolidays()
        {
            LoadHolidays(HOLIDAY, new DateTime(2024, 12, 25));
            Assert.True(HolidayCollection.Instance.isHoliday(NYSE_HOLIDAYS, new DateTime(2024, 12, 25)));
            Assert.False(HolidayCollection.Instance.isHoliday(NYSE_HOLIDAYS, new DateTime(2024, 12, 24)));
            // Holidays belong to a set: the date is a holiday in the loaded set but not in set 1.
            Assert.False(HolidayCollection.Instance.isHoliday(1, new DateTime(2024, 12, 25)));
        }

        [Fact]
        public void TimeZonesFromTheServersTextConvertWithSummerTime()
        {
            // zone 29: six hours behind UTC (bias 600 - 360), summer time (rule 1) from March 10 to November 3, 2024
            TimeZoneInfoCollection.Instance.AppendTimeZoneTextInfo(1, "29 240 CST 1 CDT\r\nSUMMER 1\r\n03/10/24 02:00 11/03/24 02:00\r\n");
            TimeZoneInfoCollection.Instance.CompleteTimeZoneTextInfo();
            AspenTimeZoneInfo chicago = AspenTimeZoneInfo.GetAspenTimeZone(AspenTimeZoneInfo.AspenTZ.America__Chicago);

            // 9:30 local time is 15:30 UTC in winter and 14:30 in summer; GetUtcOffset gives
            // minutes, so −300 is five hours behind in summer.
            Assert.Equal(new DateTime(2024, 1, 15, 15, 30, 0), AspenTimeZoneInfo.ConvertToUTC(chicago, new DateTime(2024, 1, 15, 9, 30, 0)));
            Assert.Equal(new DateTime(2024, 7, 15, 14, 30, 0), AspenTimeZoneInfo.ConvertToUTC(chicago, new DateTime(2024, 7, 15, 9, 30, 0)));
            Assert.Equal(new DateTime(2024, 7, 15, 9, 30, 0), AspenTimeZoneInfo.ConvertFromUTC(chicago, new DateTime(2024, 7, 15, 14, 30, 0)));
            Assert.Equal(-300, AspenTimeZoneInfo.GetUtcOffset(29, new DateTime(2024, 7, 15)));
        }

        [Fact]
        public void CurrenciesAreFoundByIdAndName()
        {
            Currency.BuildLocalizedDescriptors();
            Assert.Same(Currency.YenCurrency, Currency.FindCurrencyByID(Currency.CurrencyID.YEN));
            Assert.Same(Currency.EuroCurrency, Currency.FindCurrencyByFullName("Euro"));
            Assert.Equal("EUR", Currency.EuroCurrency.ShortName);
            // An id with no currency gives the UnknownCurrency object rather than null.
            Assert.Same(Currency.UnknownCurrency, Currency.FindCurrencyByID((Currency.CurrencyID)9999));
        }

        [Fact]
        public void AGapOfSplitInfoHasAnEmptyValue()
        {
            Assert.Equal("", SplitInfoField.Gap.ToPrimitiveObject());
        }

        [Fact]
        public void TheInfoOfAFileHoldsItsSizeAndKind()
        {
            // A fresh folder named with a new GUID, so nothing from earlier runs sits at its path.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aspen-info-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "sub"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "a.txt"), "hello");
            // The server-style file system wraps any handler; here it wraps the local one rooted
            // at the new folder, so paths are relative to that folder.
            SelreVel.IO.IAspenFileSystem fs = SelreVel.IO.FileSystemManager.CreateServerFileSystem(new SelreVel.IO.LocalClientDataHandler(dir));
            string err;

            SelreVel.IO.AspenFileInfo info = fs.GetFileInfo("a.txt", out err);
            // "hello" is written as five bytes.
            Assert.Equal(5, info.FileSize);
            Assert.False(info.IsDirectory);
            // The high part holds the FILETIME bits above the low 32, which are nonzero for any
            // present-day time.
            Assert.NotEqual(0, info.ModDateHigh);
            Assert.True(fs.GetFileInfo("sub", out err).IsDirectory);
            System.IO.Directory.Delete(dir, true);
        }

        [Fact]
        public void ABarThatBeginsOnAHolidayIsDatedByItsFirstTradingDay()
        {
            // Both days are loaded as holidays here, unlike in the first test.
            LoadHolidays(HOLIDAY, LABOR_DAY);
            Instrument inst = MakeInstrument("HOLIDAYS", NYSE_HOLIDAYS, 570, 960, 11);
            Splice(inst, BarWidthVal.DailyBarWidth, DailyBars(), new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));

            DataEventArgs week = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.WEEKLY, 1), new DateTime(2024, 9, 6), 2, TSCDescriptor.VOLUME);
            // The week whose Monday is LABOR_DAY starts on a holiday and is dated by its Tuesday;
            // its four days of 1000 give 4000.
            Assert.Equal(new[] { new DateTime(2024, 8, 26), new DateTime(2024, 9, 3) }, week.TimeArray);
            Assert.Equal(4000, week.InstUpdates[0].VolumeSeries[1]);

            DataEventArgs day = Series(inst, BarWidthVal.DailyBarWidth, new DateTime(2024, 9, 3), 2, TSCDescriptor.VOLUME);
            // Two daily bars back from the day after LABOR_DAY are the Friday before and that day,
            // since the holiday Monday has no bar.
            Assert.Equal(new[] { new DateTime(2024, 8, 30), new DateTime(2024, 9, 3) }, day.TimeArray);
        }

        [Fact]
        public void TradesAfterTheSessionCloseFallInNoBar()
        {
            // session 9:30 to 10:00; trades every minute from 9:30 to 10:09
            Instrument inst = MakeInstrument("CLOSE", 0, 570, 600, 11);
            DateTime day = new DateTime(2024, 7, 8);
            BarCache ticks = new BarCache(BarWidthVal.OneMinuteBarWidth);
            for (int m = 0; m < 40; m++)
                ticks.AddBar(new TimeAndSalesTick(day.AddMinutes(570 + m), 10000, 1, AspenBate.TradeBate));
            inst.SpliceBarCache(ticks, day, day.AddDays(1), 0);

            DataEventArgs e = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.MINUTE, 5), day.AddMinutes(609), 2, TSCDescriptor.VOLUME);
            // The reference 10:09 lies after the 10:00 close, so the reference bar is the
            // session's last, 9:55, holding the one-lot trades of 9:55 to 9:59; trades from 10:00
            // on fall in no bar.
            Assert.Equal(day.AddMinutes(595), e.TimeArray[e.RefBar]);
            Assert.Equal(5, e.InstUpdates[0].VolumeSeries[e.RefBar]);
        }

        [Fact]
        public void EquitickAndEquivolumeBarsHoldTheirSizeFromTheFirstBar()
        {
            // a Monday in the session: nine trades of two lots, ten seconds apart, rising a cent each; bars of three trades
            Instrument inst = MakeInstrument("EQTICK", 0, 570, 960, 11);
            DateTime day = new DateTime(2024, 7, 8);
            BarCache ticks = new BarCache(BarWidthVal.ZeroMinuteBarWidth);
            for (int i = 0; i < 9; i++)
                ticks.AddBar(new TimeAndSalesTick(day.AddMinutes(600).AddSeconds(10 * i), 10000 + i, 2, AspenBate.TradeBate));
            inst.SpliceBarCache(ticks, day, day.AddDays(1), 0);

            // Bars of three trades close at trades 3, 6 and 9, that is 100.02, 100.05 and 100.08;
            // ten bars back from the live end take them all in.
            DataEventArgs e = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.EQUITICK, 3), DateTime.MaxValue, 10, TSCDescriptor.LAST);
            InstUpdate u = e.InstUpdates[0];
            // the first bar closes at its third trade, as do the next ones
            Assert.Equal(new[] { 100.02, 100.05, 100.08 }, u.CloseSeries);

            // bars of three lots from trades of two: a trade that fills a bar starts the next with its excess
            u = Series(inst, new BarWidthVal(BarWidthVal.BarWidthType.EQUIVOL, 3), DateTime.MaxValue, 10, TSCDescriptor.LAST).InstUpdates[0];
            // Running volumes 2, 4, … 18 reach a multiple of 3 at trades 2, 3, 5, 6, 8 and 9,
            // whose prices 100.01 to 100.08 close the six bars.
            Assert.Equal(new[] { 100.01, 100.02, 100.04, 100.05, 100.07, 100.08 }, u.CloseSeries);
        }

        [Fact]
        public void ARenkoBrickTurnsExactlyAtTheReversal()
        {
            SelreVel.Core.BaseCache.TimeSeries.DataManagers.RenkoMgr renko = new SelreVel.Core.BaseCache.TimeSeries.DataManagers.RenkoMgr();
            PriceUnitBar brick = null;
            DateTime t = new DateTime(2024, 3, 4);
            // Each call moves t one day on before building the bar, so every tick falls on a new
            // day; the result is cast to int for the asserts.
            Func<int, int> add = price => (int)renko.AddTick(ref brick, Bar(t = t.AddDays(1), price, price, price, price, 1),
                BarWidthVal.PointAndFigureMethod.DAILY, 100, 100, 0);

            add(1000);
            Assert.Equal(1, add(1100));          // one box up: a brick 1000-1100
            Assert.Equal(64, add(1001));         // 99 below its top: no brick
            Assert.Equal(1, add(1000));          // the reversal (one box) below its top: a brick down to 1000
            Assert.Equal(DirectionField.Direction.DOWN, brick.Dir);
            Assert.Equal(1000, brick.Close);
        }
        [Fact]
        public void TimeAndSalesLinesHoldAMinuteEachUpToTheirTickCountAndTheFilterLeavesOutBids()
        {
            DateTime t = new DateTime(2024, 3, 5, 14, 30, 0);
            AspenBate trade = new AspenBate(AspenBate.BateCode.TRADE, AspenBate.BateExtension.NONE);
            AspenBate bid = new AspenBate(AspenBate.BateCode.BID, AspenBate.BateExtension.NONE);
            FilterState tradesOnly = new FilterState(true, false, true, true, 0);
            // The window sits at the live end; the test expects each line to hold two ticks.
            LineList lines = new LineList(new LineWindowState(DateTime.MaxValue, 10, 0, 2));
            TimeAndSalesTick[] ticks =
            {
                new TimeAndSalesTick(t, 10100, 100, trade), new TimeAndSalesTick(t.AddSeconds(1), 10050, 5, bid),
                new TimeAndSalesTick(t.AddSeconds(2), 10105, 200, trade), new TimeAndSalesTick(t.AddSeconds(3), 10110, 300, trade),
                new TimeAndSalesTick(t.AddMinutes(1), 10120, 400, trade),
            };
            // The bid fails the filter, so four trades reach the lines: three at 14:30 and one at
            // 14:31.
            foreach (TimeAndSalesTick tick in ticks)
                if (tradesOnly.BarPassesFilter(tick))
                    Assert.True(lines.AddTick(new ScaledTSTick(tick, AspenScale.AspenScaleDecimal2), true));

            // 14:30 holds two trades, its third starts a line of the same minute, 14:31 has its own line
            Assert.True(tradesOnly.IsFilterOn);
            Assert.Equal(3, lines.LineCount);
            Assert.Equal(101.05, ((ScaledTSTick)lines.GetTick(0, 1)).Price.DoubleValue, 6);
            Assert.Equal(300, ((ScaledTSTick)lines.GetTick(1, 0)).Size);
            Assert.Null(lines.GetTick(2, 1));
            Assert.Equal(2, lines.RefLineIndex);
            // Adding the first trade again is refused.
            Assert.False(lines.AddTick(new ScaledTSTick(ticks[0], AspenScale.AspenScaleDecimal2), true));
        }
        [Fact]
        public void AnInstrumentHandlerFindsASymbolOnTheServerAndTellsOfAnUnknownOne()
        {
            // A local server over the test data folder, started and then reached at the port it
            // reports.
            var server = new AspenServer.AsapServer(AspenServer.ServerData.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "data")));
            server.Start(0);
            var core = new CoreMain(false);
            try
            {
                core.Init();
                core.InitComplete = true;
                core.OpenConnection("127.0.0.1:" + server.Port, "demo", "demo1234", null, false);
                Assert.True(SpinWait.SpinUntil(() => core.ConInfo.Ready, 5000));

                var events = new ConcurrentQueue<InstEventArgs>();
                var handler = new InstrumentHandler(core, (sender, e) => events.Enqueue(e), null);
                IInstrument msft = handler.FindInstrument("msft");
                IInstrument nope = handler.FindInstrument("NOPE");
                // Lookup ignores case: the lower-case and upper-case symbols give the same
                // instrument object.
                Assert.Same(msft, handler.FindInstrument("MSFT"));
                // Both lookups resolve asynchronously; the test waits up to five seconds for the
                // found and not-found states.
                Assert.True(SpinWait.SpinUntil(() => msft.State == InstState.FOUND && nope.State == InstState.NOT_FOUND, 5000));
                Assert.Equal(1002, ((Instrument)msft).LookupInum);
                // The unknown symbol's state change reaches the handler's callback with a message
                // that names it.
                Assert.True(SpinWait.SpinUntil(() => System.Linq.Enumerable.Any(events, e => e.BaseInst == nope && e.WhatChanged == InstEventArgs.ChangedVals.INST_STATE && e.Message.Contains("NOPE")), 5000));
                handler.Dispose();
            }
            finally
            {
                // The core is disposed and the server stopped even when an assertion fails.
                core.Dispose();
                server.Stop();
            }
        }
    }
}
