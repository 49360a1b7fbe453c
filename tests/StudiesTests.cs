/*
 * Tests the chart studies by building bar caches in memory, running each study's Calculate on them
 * and checking the values its lines hold afterwards. Every test goes through the Cache helpers,
 * which fill a StudyCacheDynamic from close (and optionally high and low) arrays and derive the
 * rest: each bar opens at the previous close, and volume follows a fixed seven-bar cycle. One
 * theory runs every discoverable study on 250 swinging bars and checks only the shape of the
 * output. The facts work small series by hand, and Equal compares them bar by bar, with NaN
 * marking bars a study leaves blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Studies;
using Xunit;

namespace Aspen.Tests
{
    public class StudiesTests
    {
        /// <summary>
        /// Number of bars SampleBars builds; the theory requires every data line to hold at least
        /// this many values.
        /// </summary>
        private const int Bars = 250;

        // A cache of bars as the chart hands them to a study: high, low, open, close, volume, time...
        private static StudyCache Cache(double[] high, double[] low, double[] close)
        {
            // The close array sets the bar count; high and low must be at least as long, as they
            // are indexed alongside it.
            int n = close.Length;
            // Bars fall on consecutive days, and the last one's time is also passed as the cache's
            // final argument.
            var time = Enumerable.Range(0, n).Select(i => new DateTime(2024, 1, 2).AddDays(i)).ToList();
            // Volume cycles every seven bars (1000, 1037, 1074, 1111, ...); the price-volume trend
            // test relies on these exact values.
            var volume = Enumerable.Range(0, n).Select(i => 1000.0 + 37 * (i % 7)).ToList();
            var cache = new StudyCacheDynamic();
            // The third series is the open: each bar opens at the previous close and bar 0 at its
            // own close, which is what creates the gaps in the true-range, bear-power and doji
            // tests.
            cache.CloneAllSeries(high.ToList(), low.ToList(), close.Select((c, i) => i == 0 ? c : close[i - 1]).ToList(), close.ToList(),
                volume, time, volume.Select((v, i) => v * close[i]).ToList(), Enumerable.Range(0, n).Select(i => 500.0 + i).ToList(),
                volume.Select(v => v * 0.6).ToList(), volume.Select(v => v * 0.4).ToList(), volume.Select(v => 10.0).ToList(), time[n - 1]);
            return cache;
        }

        /// <summary>
        /// With one array, every bar has high, low and close equal, so its range is zero unless the
        /// open differs.
        /// </summary>
        private static StudyCache Cache(params double[] close)
        {
            return Cache(close, close, close);
        }

        // Swinging, rising bars; the last one makes a new high.
        private static StudyCache SampleBars()
        {
            // A sine swing of ten points on a slope of 0.3 per bar, so that studies see both rises
            // and falls.
            var close = Enumerable.Range(0, Bars).Select(i => 100 + 10 * Math.Sin(i / 5.0) + 0.3 * i).ToArray();
            // High and low vary their distance from the close on cycles of three and two bars, so
            // bar ranges are not all equal.
            var high = close.Select((c, i) => c + 1 + (i % 3) * 0.5).ToArray();
            var low = close.Select((c, i) => c - 1 - (i % 2) * 0.5).ToArray();
            // Raised after the highs are built, so the last bar tops every earlier high by one
            // point.
            high[Bars - 1] = high.Max() + 1;
            return Cache(high, low, close);
        }

        private static void Equal(double[] expected, IList<double> actual)
        {
            // Lengths must match too, so a study that pads or trims its output fails here.
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                // NaN never equals NaN, so a bar the study leaves blank has to be checked with
                // IsNaN.
                if (double.IsNaN(expected[i]))
                    Assert.True(double.IsNaN(actual[i]), "bar " + i + ": " + actual[i]);
                else
                    Assert.Equal(expected[i], actual[i], 6);
            }
        }

        // Every study but those that ask the server for other symbols' series (StudyMultipleTSC) and those
        // that need the chart's instrument (its price scale, for price-unit bars), its bar width or its time-and-sales ticks.
        private static readonly string[] NeedInstrument = { "KagiStudy", "RenkoStudy", "LineBreakStudy", "TimeAndSales", "MovingAverageHeikinAshi" };

        /// <summary>
        /// Supplies each study by name, sorted, so the theory cases come in a fixed order.
        /// </summary>
        public static IEnumerable<object[]> StudyTypes()
        {
            return Study.GetStudyTypes()
                .Where(t => !t.IsAbstract && !typeof(StudyMultipleTSC).IsAssignableFrom(t) && !NeedInstrument.Contains(t.Name))
                .OrderBy(t => t.Name).Select(t => new object[] { t.Name });
        }

        [Theory]
        [MemberData(nameof(StudyTypes))]
        public void EveryStudyFillsItsLinesFromBars(string name)
        {
            // Activator.CreateInstance needs a parameterless constructor, so every study listed
            // here must have one; it runs on its default parameters.
            var study = (Study)Activator.CreateInstance(Study.GetStudyTypes().Single(t => t.Name == name));

            study.Calculate(SampleBars());

            Assert.NotEmpty(study.Lines);
            // Horizontal lines stand alone; direction and tic lines carry the server's price-unit and tick series.
            foreach (StudyLine line in study.Lines.Where(l => !(l is HorizontalLine || l is DirectionLine || l is TicLine)))
            {
                // Text lines hold signals rather than numbers, so only their array's presence is
                // checked.
                if (line is TextLine)
                {
                    Assert.NotNull(((TextLine)line).TextArray);
                    continue;
                }
                // At least one value per bar; the label names the failing line.
                Assert.True(line.DataArray.Count >= Bars, line.Label);
                Assert.DoesNotContain(line.DataArray, double.IsInfinity);
                // A line that is NaN throughout counts as unfilled.
                Assert.Contains(line.DataArray, v => !double.IsNaN(v));
            }
        }

        /// <summary>
        /// Simple of 1..5: bar 3 averages 2, 3, 4 to 3. Weighted gives the newest bar weight 3: (2
        /// + 2·3 + 3·4) / 6 = 20/6. In both, bar 2 holds a full window but stays blank.
        /// </summary>
        [Theory]
        [InlineData(MovingAverageType.Simple, new[] { double.NaN, double.NaN, double.NaN, 3, 4 })]
        [InlineData(MovingAverageType.Weighted, new[] { double.NaN, double.NaN, double.NaN, 20 / 6.0, 26 / 6.0 })]
        public void MovingAverageOfThreeBars(MovingAverageType type, double[] expected)
        {
            var study = new MovingAverage { Parameters = new MovingAverageParameters(type, 3) };

            study.Calculate(Cache(1, 2, 3, 4, 5));

            Equal(expected, study.Output);
        }

        [Fact]
        public void ExponentialAverageWaitsTwicePeriodThenSmoothsByHalf()
        {
            // Each value is half the close plus half the value before, seeded with the first
            // close.
            var study = new MovingAverage { Parameters = new MovingAverageParameters(MovingAverageType.Exponential, 3) };

            study.Calculate(Cache(2, 4, 6, 8, 10, 12, 14, 16));

            // 2, 3, 4.5, 6.25, 8.125, 10.0625 hidden for 2 * 3 bars.
            Equal(new[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, 12.03125, 14.015625 }, study.Output);
        }

        [Fact]
        public void RelativeStrengthIndexOfGainsAndLosses()
        {
            var study = new RelativeStrengthIndex();
            ((RelativeStrengthIndexParameters)study.Parameters).Period = 3;

            // Changes +1, +1, -1, +2, -1. Bar 3: gains 2/3, losses 1/3, RSI 200/3. Later bars
            // smooth as (2 · previous + new) / 3: bar 4 gains 10/9, losses 2/9, RSI 250/3.
            study.Calculate(Cache(10, 11, 12, 11, 13, 12));

            Assert.Equal("RSI", study.Line.Label);
            Equal(new[] { double.NaN, double.NaN, double.NaN, 200 / 3.0, 250 / 3.0, 2000 / 33.0 }, study.Output);
        }

        [Fact]
        public void MacdIsFastLessSlowAverageWithItsSignal()
        {
            // A fast period of 1 makes the fast average the close itself, so the MACD line is the
            // close less the 3-bar exponential average of the test above.
            var study = new Macd();
            var parms = (MacdParameters)study.Parameters;
            parms.Period1 = 1;
            parms.Period2 = 3;
            parms.SignalPeriod = 3;

            study.Calculate(Cache(2, 4, 6, 8, 10, 12, 14, 16));

            var nan = Enumerable.Repeat(double.NaN, 6);
            Equal(nan.Concat(new[] { 14 - 12.03125, 16 - 14.015625 }).ToArray(), study.MacdLine.DataArray);
            // The signal starts at the first MACD value, 1.96875; bar 7 is half of that plus half
            // of 1.984375.
            Equal(nan.Concat(new[] { 1.96875, 1.9765625 }).ToArray(), study.SignalLine.DataArray);
        }

        [Fact]
        public void BollingerBandsLieTwoDeviationsAroundTheAverage()
        {
            var study = new BollingerBands();
            ((BollingerParameters)study.Parameters).AveragePeriod = 2;

            // Each two-bar window holds 2 and 4: average 3, and a deviation of 1, taken over the
            // window's count rather than one less, giving bands 3 ± 2; values start at bar 3.
            study.Calculate(Cache(2, 4, 2, 4, 2, 4));

            var nan = new[] { double.NaN, double.NaN, double.NaN };
            Equal(nan.Concat(new double[] { 3, 3, 3 }).ToArray(), study.AverageLine.DataArray);
            Equal(nan.Concat(new double[] { 5, 5, 5 }).ToArray(), study.TopLine.DataArray);
            Equal(nan.Concat(new double[] { 1, 1, 1 }).ToArray(), study.BottomLine.DataArray);
        }

        /// <summary>
        /// Shared bars: bar 3 closes at 9 after a close of 12, and bar 4's low of 11 sits above
        /// that 9.
        /// </summary>
        private static readonly double[] High = { 10, 11, 12, 12, 13 }, Low = { 8, 9, 10, 9, 11 }, Close = { 9, 10, 12, 9, 12 };

        [Fact]
        public void StochasticPlacesTheCloseInTheRangeOfThreeBars()
        {
            var study = new ModifiedStochastic
            {
                Parameters = new StochasticParameters(3, MovingAverageType.Simple, 1, MovingAverageType.Simple, 2)
            };

            // Early bars use the bars available: bar 1 places 10 in 8..11 at 200/3; bar 4 places
            // 12 in 9..13 at 75. D averages two K values and starts at bar 2: (200/3 + 100) / 2 =
            // 250/3.
            study.Calculate(Cache(High, Low, Close));

            Equal(new[] { 50, 200 / 3.0, 100, 0, 75 }, study.KLine.DataArray);
            Equal(new[] { double.NaN, double.NaN, 250 / 3.0, 50, 37.5 }, study.DLine.DataArray);
        }

        [Fact]
        public void AverageTrueRangeSmoothsTheTrueRanges()
        {
            var study = new AverageTrueRange { Parameters = new PeriodParameters(3) };

            // Bar 2 averages the first three ranges; later bars weigh the previous average twice:
            // (2 · 2 + 3) / 3 = 7/3.
            study.Calculate(Cache(High, Low, Close));

            // True ranges 2, 2, 2, 3 (gap down to 9), 4 (gap up from 9).
            Equal(new[] { double.NaN, double.NaN, 2, 7 / 3.0, 26 / 9.0 }, study.Output);
        }

        [Fact]
        public void TrueLowTakesInTheCloseBeforeAGapUp()
        {
            // The true low is the lower of the bar's low and the previous close; bar 0 has no
            // previous close and keeps its low of 8.
            var study = new TrueRange();

            study.Calculate(Cache(High, Low, Close));

            // Bar 4 opens after a close of 9, under its low of 11.
            Equal(new double[] { 8, 9, 10, 9, 9 }, study.TrueLow.DataArray);
        }

        [Fact]
        public void RandomWalkIndexDividesByTheRootOfTheLookback()
        {
            var study = new RandomWalkIndex { Parameters = new PeriodParameters(2) };

            // Bar 3's numerator is its high of 12 less bar 0's low of 8; bar 4's is 13 less bar
            // 1's 9. The average true ranges smooth as (previous + new) / 2.
            study.Calculate(Cache(High, Low, Close));

            // Average true ranges 2, 2, 2.5, 3.25 from bar 1; bars 3 and 4 look two bars past bars 0 and 1.
            Equal(new[] { double.NaN, double.NaN, double.NaN, 4 / (2.5 * Math.Sqrt(2)), 4 / (3.25 * Math.Sqrt(2)) }, study.HighLine.DataArray);
        }

        [Fact]
        public void PriceVolumeTrendStartsFromTheFirstClose()
        {
            var study = new PriceVolumeTrendIndex();

            // Bar 0 has no earlier close and stays blank; each later bar adds its change in
            // percent of the earlier close times its volume.
            study.Calculate(Cache(10, 11, 11, 10));

            // Volumes 1000, 1037, 1074, 1111: +10% of 1037, then nothing, then -1/11 of 1111.
            Equal(new[] { double.NaN, 103.7, 103.7, 2.7 }, study.Output);
        }

        [Fact]
        public void PolarizedFractalEfficiencyOfAStraightRunIsAHundred()
        {
            var study = new PolarizedFractalEfficiency();
            var parms = (PolarizedFractalEfficiency.PolarizedFractalEfficiencyParameters)study.Parameters;
            parms.PfePeriod = 3;
            parms.AveragePeriod = 1;
            parms.AverageType = MovingAverageType.Simple;

            // Bar 3 runs from 1 to 4 in three equal steps, so the straight distance equals the
            // path and the value is 100.
            study.Calculate(Cache(1, 2, 3, 4, 3));

            // Bar 4: straight from 2 to 3 over three bars, sqrt(1 + 9), along a path of three steps of sqrt(2).
            Equal(new[] { double.NaN, double.NaN, double.NaN, 100, Math.Sqrt(10) / (3 * Math.Sqrt(2)) * 100 }, study.Output);
        }

        [Fact]
        public void LinearRegressionFitsTheLastPeriodBars()
        {
            var study = new LinearRegression();
            ((LinearRegressionParameters)study.Parameters).Period = 5;

            // Bars 1..5 have mean 3; centered products sum to 8 over a spread of 10, slope 0.8.
            // The fitted line is drawn back over every bar, bar 0 included: 3 - 3 · 0.8 = 0.6.
            study.Calculate(Cache(7, 1, 3, 2, 5, 4));

            // Over the last five closes (1, 3, 2, 5, 4): slope 0.8, through 3 at the middle bar.
            Equal(new[] { 0.6, 1.4, 2.2, 3.0, 3.8, 4.6 }, study.Output);
        }

        [Fact]
        public void QuadraticRegressionFollowsAParabolaPastTwoHundredBars()
        {
            var study = new LinearRegression();
            var parms = (LinearRegressionParameters)study.Parameters;
            parms.Period = 5;
            parms.Method = LinearRegressionMethod.Quadratic;
            // An exact parabola centered on bar 150, so a quadratic fit reproduces the last close.
            var close = Enumerable.Range(0, 300).Select(i => 100 + 0.001 * (i - 150) * (i - 150)).ToArray();

            study.Calculate(Cache(close));

            Assert.Equal(close[299], study.Output[299], 6);
        }

        [Fact]
        public void FlatPricesHaveTheirLevelAsInterceptAndNoSlope()
        {
            var intercept = new LinearRegressionIntercept();
            ((LinearRegressionInterceptParameters)intercept.Parameters).Period = 3;
            var slope = new LinearRegressionSlope();
            ((LinearRegressionSlopeParameters)slope.Parameters).Period = 3;

            // Each study gets its own cache.
            intercept.Calculate(Cache(5, 5, 5, 5, 5));
            slope.Calculate(Cache(5, 5, 5, 5, 5));

            Equal(new[] { double.NaN, double.NaN, double.NaN, 5, 5 }, intercept.Output);
            Equal(new[] { double.NaN, double.NaN, double.NaN, 0, 0 }, slope.Output);
        }

        [Fact]
        public void TooFewBarsGiveNoValues()
        {
            var rsi = new RelativeStrengthIndex();
            var average = new MovingAverage { Parameters = new MovingAverageParameters(MovingAverageType.Simple, 20) };

            // The RSI runs on its default period; both outputs have five values, all NaN.
            rsi.Calculate(Cache(1, 2, 3, 4, 5));
            average.Calculate(Cache(1, 2, 3, 4, 5));

            Assert.All(rsi.Output, v => Assert.True(double.IsNaN(v)));
            Assert.All(average.Output, v => Assert.True(double.IsNaN(v)));
        }

        [Fact]
        public void StochasticKeepsItsPeriodWhenGivenNone()
        {
            var parms = new StochasticParameters(3, MovingAverageType.Simple, 1, MovingAverageType.Simple, 2);

            // Zero is not taken, and the 3 given to the constructor stays.
            parms.KPeriod = 0;

            Assert.Equal(3, parms.KPeriod);
        }
        [Fact]
        public void CrossSignalFiresOnTheBarWhereTheAveragesCross()
        {
            var study = new MovingAverageCross(MovingAverageType.Simple, MovingAverageType.Simple, 1, 2);

            // Periods 1 and 2: the fast average is the close itself.
            study.Calculate(Cache(5, 4, 3, 2, 3, 4, 5));

            // Close less its 2-bar average: -0.5, -0.5, then 0.5 on bar 4.
            var signals = study.TextLine.TextArray;
            // Only bar 4 carries a signal, though bars 5 and 6 also close above their average.
            Assert.Equal(new[] { 4 }, Enumerable.Range(0, signals.Count).Where(i => signals[i] != null));
            // The signal sits at bar 4's close of 3.
            Assert.Equal(3, signals[4].Price);
            Assert.Equal(System.Windows.VerticalAlignment.Top, signals[4].VerticalAlignment);
        }

        [Fact]
        public void BearPowerOfADownBarIsItsRange()
        {
            // The study runs on its own default parameters apart from the method.
            var study = new BearPower();
            ((BearBullPowerParameters)study.Parameters).Method = BearBullPowerType.Gimelfarb;

            // Bar 1 opens at 12 and closes down at 11, its low at 9.
            study.Calculate(Cache(new[] { 12, 12.5 }, new double[] { 12, 9 }, new double[] { 12, 11 }));

            // 3.5 is bar 1's range, 12.5 less 9; bar 0 stays blank.
            Equal(new[] { double.NaN, 3.5 }, study.Output);
        }

        [Fact]
        public void BomarBandsLeaveOutTheOneJump()
        {
            var study = new BomarBands();
            var parms = (BomarParameters)study.Parameters;
            // With an average period of 1, the average is the close itself.
            parms.Price = DataSeries.Close;
            parms.AveragePeriod = 1;
            parms.VolatilityPeriod = 2;
            // Fifteen bars at 100, then six at 110; bar 20 is the last.
            var close = Enumerable.Repeat(100.0, 15).Concat(Enumerable.Repeat(110.0, 6)).ToArray();

            study.Calculate(Cache(close));

            // 92 percent of the last 15 bars lie at the average: the one jump to 110 is left out of both bands.
            Assert.Equal(110, study.TopLine.DataArray[20], 6);
            // Both bands close onto the close at bar 20, leaving no width.
            Assert.Equal(110, study.BottomLine.DataArray[20], 6);
        }

        [Fact]
        public void CandleSignalFindsTheDoji()
        {
            var study = new CandleSignal();
            ((CandleSignalParameters)study.Parameters).TrendPeriod = 2;
            // Bar 6 repeats 14, so it opens and closes at 14 with a range of 13..15.
            var close = new double[] { 9, 10, 11, 12, 13, 14, 14, 15 };

            // Each bar opens at the last close: bar 6 closes where it opened, inside its range.
            study.Calculate(Cache(close.Select(c => c + 1).ToArray(), close.Select(c => c - 1).ToArray(), close));

            var signals = study.TextLine.TextArray;
            // Bar 0 also opens at its own close, yet only bar 6 is flagged.
            Assert.Equal(new[] { 6 }, Enumerable.Range(0, signals.Count).Where(i => signals[i] != null));
            Assert.Equal("Doji", signals[6].Text);
            Assert.Equal(SentimentFlag.Neutral, signals[6].Sentiment);
        }

        [Fact]
        public void HullAverageFollowsAStraightLineWithoutLag()
        {
            var study = new HullMovingAverage();
            ((HullMovingAverageParameters)study.Parameters).Period = 4;

            // Bar 3: WMA(2) 11/3, WMA(4) 3, giving 13/3; bar 4 gives 16/3; WMA(2) of these is
            // (13/3 + 2 · 16/3) / 3 = 5.
            study.Calculate(Cache(1, 2, 3, 4, 5, 6));

            // 2 WMA(2) - WMA(4) of a line leads it by 1/3 bar; WMA(2) of that takes the 1/3 back.
            Equal(new[] { double.NaN, double.NaN, double.NaN, double.NaN, 5, 6 }, study.Output);
        }

        [Fact]
        public void FisherTransformOfThePlaceInTheRange()
        {
            var study = new FisherTransform();
            var parms = (FisherTransformParameters)study.Parameters;
            parms.Period = 3;
            parms.Price = DataSeries.Close;

            // The 3-bar range is taken over highs and lows; the place in it uses the close.
            study.Calculate(Cache(High, Low, Close));

            // Bar 3 closes at its 3-bar low: x = 0.66 * (0 - 0.5); bar 4 at three quarters: x = 0.66 * (0.75 - 0.5) + 0.67 * -0.33.
            double f3 = 0.5 * Math.Log(0.67 / 1.33), x4 = 0.66 * 0.25 + 0.67 * -0.33;
            // Each Fisher value adds half the one before; bar 2's 0 is where the line starts.
            Equal(new[] { double.NaN, double.NaN, 0, f3, 0.5 * Math.Log((1 + x4) / (1 - x4)) + 0.5 * f3 }, study.FisherLine.DataArray);
        }

        [Fact]
        public void RenkoReversalAndOpenPercentOutliveASaveAndLoad()
        {
            // Both values differ from what a fresh RenkoParameters would hold only if they survive
            // serialization, so the round trip is what is checked.
            var parms = new RenkoParameters { ReversalPercent = 50, OpenPercent = 200 };
            var ser = new System.Runtime.Serialization.DataContractSerializer(typeof(RenkoParameters));
            var stream = new System.IO.MemoryStream();
            ser.WriteObject(stream, parms);
            // Rewound so that ReadObject reads what WriteObject just wrote.
            stream.Position = 0;

            var loaded = (RenkoParameters)ser.ReadObject(stream);
            Assert.Equal(50, loaded.ReversalPercent);
            Assert.Equal(200, loaded.OpenPercent);
        }

        [Fact]
        public void ACandleClosingAboveItsOpenIsWhite()
        {
            // The first argument is the open, the second the close.
            Assert.True(CandlestickAnatomy.IsWhiteBody(10, 12));
            Assert.False(CandlestickAnatomy.IsBlackBody(10, 12));
            Assert.True(CandlestickAnatomy.IsBlackBody(12, 10));
        }
    }
}
