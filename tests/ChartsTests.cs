/*
 * Tests the chart and study models without a server. Instruments are built from a raw master-table
 * record, and studies are created from JSON inputs by StudyConverter. The assertions trace how a
 * chart expression merges cached and live bars, how study collections order and colour their
 * studies, and what layer settings, chart commands, seasonal settings and table templates yield.
 * Instruments need UberMgr's core, so the class runs in the "core" collection, one test at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using SelreVel.Charts;
using SelreVel.Charts.Converters;
using SelreVel.Charts.DataModels;
using SelreVel.Charts.Models;
using SelreVel.Charts.ViewModels;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Util;
using SelreVel.Ribbon;
using SelreVel.Studies;
using SelreVel.Utilities;
using SelreVel.Windows.Media;
using SQLiteEntity;
using Xunit;

namespace Aspen.Tests
{
    // The instruments belong to the one core of the process (UberMgr): these tests run with the core's.
    [Collection("core")]
    public class ChartsTests
    {
        /// <summary>
        /// March 4, 2024, a Monday; the test days count from it.
        /// </summary>
        private static readonly DateTime Day0 = new DateTime(2024, 3, 4);

        // A stock with its data as the server's master table holds it.
        private static Instrument Stock(string symbol)
        {
            // A zeroed 512-byte record with only the symbol's ASCII bytes from offset 4 and the
            // stock type at offset 46 written in; every other byte stays zero.
            byte[] raw = new byte[512];
            Encoding.ASCII.GetBytes(symbol).CopyTo(raw, 4);
            BytePacker.pack2ByteNum(raw, 46, InstrumentType.STOCK.Type);
            var inst = new Instrument(UberMgr.Instance.CoreMain, symbol);
            inst.SetInstrumentData(LegacyInstrument.LegacyInstrumentFactory(raw, 0, raw.Length));
            return inst;
        }

        private static Study Study(string type, string inputs)
        {
            // Returns null for a type it does not know, as the last assert of the colour test
            // shows.
            return StudyConverter.CreateStudy(type, JObject.Parse(inputs));
        }

        [Fact]
        public void ExpressionMergesItsDatabaseBarsWithTheLiveOnesAndItsStudiesCalculateOnThem()
        {
            var expr = new ChartExpression(Stock("IBM"));
            Assert.Equal("IBM", expr.ShortTitle);

            // Live daily bars of days 3 to 5; the database holds days 0 to 3.
            var e = new DataEventArgs(Enumerable.Range(3, 3).Select(i => Day0.AddDays(i)).ToList(), null, 2, DataEventArgs.DataEventType.REPLACE)
            {
                BarWidthVal = BarWidthVal.DailyBarWidth,
                BarWindow = new BarWindowState(DateTime.MaxValue, 6, 0)
            };
            // The REPLACE event gives the live cache its three times, days 3 to 5. CloneAllSeries
            // then fills every live series with 13, 14, 15 and is passed day 5, the last live
            // time, as its last argument.
            expr.StudyCache.Calculate((InstUpdate)null, e);
            // Builds a new list on each call, so no two series share one list.
            Func<List<double>> live = () => new List<double> { 13, 14, 15 };
            expr.StudyCache.CloneAllSeries(live(), live(), live(), live(), live(), e.TimeArray, live(), live(), live(), live(), live(), e.TimeArray[2]);
            // The database cache holds days 0 to 3; each of its series gets 10, 11, 12 and then 99
            // for day 3.
            var db = new DbStudyCache(false, false);
            for (int i = 0; i < 4; i++)
            {
                db.TimeSeries.Add(Day0.AddDays(i));
                foreach (var s in new[] { db.OpenSeries, db.HighSeries, db.LowSeries, db.CloseSeries, db.VolumeSeries, db.ValueSeries,
                    db.OpenInterestSeries, db.BuyVolumeSeries, db.SellVolumeSeries, db.ATOVolume })
                    s.Add(i == 3 ? 99 : 10 + i);   // the live bar of day 3 replaces the database's
            }
            expr.DbStudyCache = db;

            // Merging keeps the database days the live bars lack and takes the live bars from day
            // 3 on. That gives closes 10, 11, 12 from the database, then 13, 14, 15, so the 99
            // never shows.
            var merged = (StudyCacheDynamic)expr.MergeStudyCache(2);
            Assert.Equal(Enumerable.Range(0, 6).Select(i => Day0.AddDays(i)), merged.TimeSeries);
            Assert.Equal(new double[] { 10, 11, 12, 13, 14, 15 }, merged.CloseSeries);
            // The current bar is the last of the six merged bars, index 5.
            Assert.Equal(5, merged.RealtimeCurBar);

            var group = new StudyGroup(new ChartPanelViewModel(), expr, true);
            group.Studies.Add(Study("MAV", "{ 'Period': 3, 'AverageType': 0 }"));
            // The three-bar average at the last bar is (13 + 14 + 15) / 3 = 14, taken from the
            // merged closes.
            group.CalculateTSE(2);
            Assert.Equal(14, group.FirstStudy.Output[5], 6);
            Assert.Equal(3, group.BarsBack);
        }

        [Fact]
        public void StudyConvertedIntoAPanelTakesItsExpressionsColourOnceTheChartComparesTwo()
        {
            var colors = new StudyColors();
            var expressions = new ChartExpressionCollection();
            var first = new ChartExpression(Stock("AAA"));
            var second = new ChartExpression(Stock("BBB"));
            expressions.Add(first);
            Assert.False(first.UseColor);   // one expression keeps the studies' own colours

            var panel = new ChartPanelViewModel();
            var group = new StudyGroup(panel, second);
            second.StudyGroups.Add(group);
            panel.StudyGroups.Add(group);
            var macd = Study("MACDCS", "{ 'Fast MA Period': 8, 'Slow MA Period': 21, 'Signal Period': 0 }");
            group.Studies.Add(macd);
            // Adding the second expression, after its study group is in place, is what gives the
            // first one colour 0 and the MACD lines colour 1.
            expressions.Add(second);

            Assert.IsType<Macdc>(macd);
            // Input names map onto the parameters: 'Fast MA Period' to Period1 and 'Slow MA
            // Period' to Period2.
            var parms = Assert.IsType<MacdcParameters>(macd.Parameters);
            Assert.Equal(8, parms.Period1);
            Assert.Equal(21, parms.Period2);
            Assert.Equal(new MacdcParameters().SignalPeriod, parms.SignalPeriod);   // 0: the default stays
            Assert.Equal(colors[0], first.Color);
            Assert.True(first.UseColor);
            // Every line of the study takes the second expression's colour, as GetColor returns it
            // for ThemeColor.Black.
            Assert.All(macd.Lines, l => Assert.Equal(colors[1], l.GetColor(ThemeColor.Black)));
            Assert.Null(Study("XYZ", "{}"));
        }

        [Fact]
        public void LayerAxesComeFromTheTimeSeriesSettings()
        {
            var refTime = Day0.AddHours(15);
            var layer = new ChartLayerFullUpdate
            {
                BarWidth = new SelreVel.Charts.DataModels.BarWidth(BarWidthVal.FiveMinuteBarWidth),
                BarWindow = new BarWindow(new BarWindowState(refTime, 200, 10)),
                DataRules = new SelreVel.Charts.DataModels.DataRules(new SelreVel.Core.API.TSC.DataRules { NoGap = true, CacheBar = 500 })
            };
            // A five-minute width becomes type MINUTE with width 5.
            Assert.Equal(BarWidthVal.BarWidthType.MINUTE, layer.BarWidth.Type);
            Assert.Equal(5, layer.BarWidth.Width);
            // The window's DateTime is kept as a timestamp, and its third argument, 10, becomes
            // BarsForward.
            Assert.Equal(refTime.ToTimestamp(), layer.BarWindow.RefTime);
            Assert.Equal(10, layer.BarWindow.BarsForward);
            // NoGap shows up as NoGaps, and AllData reads true although only NoGap and CacheBar
            // were set.
            Assert.True(layer.DataRules.NoGaps && layer.DataRules.AllData);
            // Sessions that were never set come out as ALL.
            Assert.Equal(SelreVel.Core.API.TSC.DataRules.SessionFlags.ALL, layer.DataRules.Sessions);
        }

        [Fact]
        public void SeasonalTakesItsTypeFromTheFirstLetterAndKeepsDepthAndCycleInRange()
        {
            // Only the first letter counts, upper or lower case: "d" gives daily, "Week" weekly
            // and "M" monthly.
            Assert.Equal(SeasonalType.Daily, Seasonal.ParseType("d"));
            Assert.Equal(SeasonalType.Weekly, Seasonal.ParseType("Week"));
            Assert.Equal(SeasonalType.Monthly, Seasonal.ParseType("M"));
            Assert.Equal(SeasonalType.Yearly, Seasonal.ParseType("Annual"));
            // Any other letter, such as the "A" of "Annual" or "x", gives Yearly; null throws
            // ArgumentNullException.
            Assert.Equal(SeasonalType.Yearly, Seasonal.ParseType("x"));
            Assert.Throws<ArgumentNullException>(() => Seasonal.ParseType(null));

            // Depth 60 and cycle 0 are outside what the constructor takes, so the defaults 5 and 1
            // remain.
            var seasonal = new Seasonal(60, 0, SeasonalType.Monthly);   // both out of range: defaults stay
            Assert.Equal(5, seasonal.Depth);
            Assert.Equal(1, seasonal.Cycle);
            // The setters keep 50 and 1000 as given.
            seasonal.Depth = 50;
            seasonal.Cycle = 1000;
            Assert.Equal(50, seasonal.Depth);
            Assert.Equal(1000, seasonal.Cycle);
        }

        [Fact]
        public void EveryChartCommandIsFoundByItsKey()
        {
            // Collects every public static RibbonCommand field of ChartCommands, so the next
            // assert holds only if Commands has as many entries as there are such fields.
            var fields = typeof(ChartCommands).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(RibbonCommand)).ToList();
            Assert.Equal(fields.Count, ChartCommands.Commands.Count);
            // Commands are keyed by key strings, not field names: ShiftUp is under "PGUP" and
            // ZeroMinute under "0", so "ShiftUp" is not a key.
            Assert.Same(ChartCommands.ShiftUp, ChartCommands.Commands["PGUP"]);
            Assert.Same(ChartCommands.ZeroMinute, ChartCommands.Commands["0"]);
            Assert.Same(ChartCommands.AddLayer, ChartCommands.Commands["AddLayer"]);
            // For AddIndicatorPanelThai the key is the command's ID.
            Assert.Equal("AddIndicatorPanelThai", ((RibbonCommand)ChartCommands.Commands["AddIndicatorPanelThai"]).ID);
            Assert.False(ChartCommands.Commands.ContainsKey("ShiftUp"));
        }

        [Fact]
        public void NewPrimitiveStudyGoesBeforeThePrimitivesAndRemovingKeepsThePriceStudy()
        {
            var studies = new StudyCollection();
            var bars = new BarStudy();
            var rsi = new RelativeStrengthIndex();
            var ma = new MovingAverage();
            var candle = new CandleStudy();
            studies.Add(bars);
            studies.Add(rsi);
            studies.Add(ma);
            studies.Add(candle);   // a primitive goes before the primitives already there
            // The candle lands at index 0, ahead of the bar study that was added first.
            Assert.Equal(new Study[] { candle, bars, rsi, ma }, studies);

            // Of the other three studies, RemoveStudies(true) removes only the moving average; the
            // RSI stays.
            studies.RemoveStudies(true);   // the overlays go
            Assert.Equal(new Study[] { candle, bars, rsi }, studies);
            studies.RemoveStudies();   // all but the first, the price
            Assert.Equal(new Study[] { candle }, studies);
        }

        [Fact]
        public void StudyColorsWrapAroundAndCandleColorsSkipTheUsedOnes()
        {
            var colors = new StudyColors();
            // Indexes wrap around: Count maps to index 0, and -1 gives BarBlue.
            Assert.Equal(colors[0], colors[colors.Count]);
            Assert.Equal(ThemeColor.BarBlue, colors[-1]);

            var candle = new CandleStudyColors();
            var used = new List<ThemeColor> { ThemeColor.BarBlue, ThemeColor.BarOrange };
            // BarBlue and BarOrange are taken, so BarPurple comes next.
            Assert.Equal(ThemeColor.BarPurple, candle.GetNextColor(used, ThemeColor.Red));
            used.AddRange(new[] { ThemeColor.BarPurple, ThemeColor.BarPink });
            // With BarBlue, BarOrange, BarPurple and BarPink all used, the given fallback Red
            // comes back.
            Assert.Equal(ThemeColor.Red, candle.GetNextColor(used, ThemeColor.Red));
        }

        [Fact]
        public void TableTemplateKeepsFieldsByPanelAndStudy()
        {
            // Fields are filed by panel and study index; both go under panel 0, study 1, in the
            // order they are added.
            var template = new ChartTableTemplate();
            template.AddField("MA", 0, 1, 0, "MA 10");
            template.AddField("Trigger", 0, 1, (int)ChartTableFieldTemplate.FieldType.TriggerPrice, null);

            var fields = template.GetFieldList(0, 1);
            Assert.Equal(2, fields.Count);
            Assert.Equal(ChartTableFieldTemplate.FieldType.TriggerPrice, fields[1].Type);
            // A panel and study pair with no fields gives null, not an empty list.
            Assert.Null(template.GetFieldList(0, 2));
            Assert.Null(template.GetFieldList(1, 1));
        }
    }
}
