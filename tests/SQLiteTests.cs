/*
 * Checks SQLiteManager, the local store of bar series, in a fresh folder under the temp path for
 * each test. The constructor points the static application data path at that folder before making
 * the manager. Dispose closes the manager and puts the static bar limit back to 1500. Store
 * asserts that a symbol isn't cached, stores daily closes for it and returns a new request, since
 * LookupLocalDB rewrites fields of the request it is given. CachedSymbols reads the cached symbols
 * from the JSON request that PreValidateLastEditTime builds. Other tests feed TSS answers through
 * HandleTSSResponse and watch them come back through the registered callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SelreVel.SQLiteEntity.Message;
using SQLiteEntity;
using Xunit;

namespace Aspen.Tests
{
    // SQLiteManager's application data path and cache limits are static: its tests run one after another.
    [CollectionDefinition("sqlite", DisableParallelization = true)]
    public class SQLiteCollection { }

    [Collection("sqlite")]
    public class SQLiteTests : IDisposable
    {
        /// <summary>
        /// Computed once, in UTC; every stored bar and expected date is counted back from this
        /// midnight.
        /// </summary>
        static readonly DateTime Today = DateTime.UtcNow.Date;
        readonly string appData = Path.Combine(Path.GetTempPath(), "aspen-sqlite-" + Guid.NewGuid().ToString("N"));
        readonly SQLiteManager manager;

        public SQLiteTests()
        {
            SQLiteManager.SetApplicationDataPath(appData);
            manager = new SQLiteManager();
        }

        public void Dispose()
        {
            manager.Dispose();
            // The bar limit is static and one test lowers it, so it is restored for the tests that
            // follow.
            SQLiteManager.SetMaxBarsInCache(1500);
        }

        static GetBarsRequestMessage Daily(string symbol, int numBack)
        {
            return new GetBarsRequestMessage { Symbol = symbol, BarType = (int)DbBarType.DAILY, BarWidth = 1, NumBack = numBack,
                ActualNumBack = numBack, RequestType = RequestTypeEnum.BackFwd, RefDate = DateTime.UtcNow, ActualRefDate = DateTime.UtcNow };
        }

        // Daily bars up to yesterday, one close each.
        static GetBarsResponseMessage Bars(params double[] closes)
        {
            // Bar i of n is dated Today minus (n - i) days. For example, closes 10, 11 and 12 fall
            // three, two and one days back, with volumes 1000, 1100 and 1200.
            return new GetBarsResponseMessage { LastEditTime = Today.AddHours(-3), LastTimeUpdate = Today.AddDays(-1),
                Bars = closes.Select((c, i) => new TSSBarResponse { D = Today.AddDays(i - closes.Length), O = c, H = c, L = c, C = c, V = 100 * c }).ToList() };
        }

        GetBarsRequestMessage Store(string symbol, params double[] closes)
        {
            // LookupLocalDB returns null for a symbol with no cached bars.
            Assert.Null(manager.LookupLocalDB(Daily(symbol, closes.Length))); // nothing cached yet: TSS is asked
            manager.StoreDB(Daily(symbol, closes.Length), Bars(closes));
            return Daily(symbol, closes.Length);
        }

        List<string> CachedSymbols()
        {
            string request = manager.PreValidateLastEditTime(false);
            // An empty request string stands for no cached symbols; otherwise the symbol keys are
            // sorted so that comparisons don't depend on order.
            return request == "" ? new List<string>()
                : JsonConvert.DeserializeObject<ValidateLastEditRequestMessage>(request).LastEditOfSymbols.Keys.OrderBy(s => s).ToList();
        }

        [Fact]
        public void DatabaseIsCreatedUnderTheApplicationDataPath()
        {
            Assert.True(File.Exists(Path.Combine(appData, "AspenDBSQLitePCL", ".items.db")));
        }

        [Fact]
        public void StoredBarsOfASymbolAndWidthAreReadBackAsItsStudyCache()
        {
            GetBarsRequestMessage request = Store("AAA", 10, 11, 12);

            DbStudyCache cache = manager.LookupLocalDB(request);

            Assert.Equal(new[] { 10d, 11, 12 }, cache.CloseSeries);
            Assert.Equal(new[] { 1000d, 1100, 1200 }, cache.VolumeSeries);
            Assert.Equal(Today.AddDays(-1), cache.TimeSeries.Last());
            Assert.Equal(Today.AddDays(-1), cache.LastTimeUpdate);
            // Looking up a cached symbol marks its request as REPLACE.
            Assert.Equal(GetBarsUpdateType.REPLACE, request.UpdateType);
        }

        [Fact]
        public void AWatchedSymbolIsNotTheOneLeftOutOfAFullCache()
        {
            // The limit is static, so it is restored in the finally block even when an assertion
            // fails.
            SQLiteManager.SetMaxSymbolsInCache(2);
            try
            {
                // This manager gets a path of its own, so it starts with nothing cached.
                SQLiteManager.SetApplicationDataPath(appData + "-small");
                using (SQLiteManager small = new SQLiteManager())
                {
                    small.QueryLocalDBStudyCache(Daily("OLD", 1), false, false);
                    small.QueryLocalDBStudyCache(Daily("NEW", 1), false, false);
                    small.AddWatchingSymbol("OLD");
                    // With room for two symbols, the third pushes one out. NEW goes even though
                    // OLD was queried before it, because OLD is watched.
                    small.QueryLocalDBStudyCache(Daily("THIRD", 1), false, false);

                    string request = small.PreValidateLastEditTime(false);
                    var symbols = JsonConvert.DeserializeObject<ValidateLastEditRequestMessage>(request).LastEditOfSymbols.Keys;
                    Assert.Equal(new[] { "OLD", "THIRD" }, symbols.OrderBy(s => s));
                }
            }
            finally
            {
                SQLiteManager.SetMaxSymbolsInCache(1000);
            }
        }

        [Fact]
        public void LookupsJustBeforeTheCacheIsClosedAreKeptForTheNextStart()
        {
            string[] symbols = Enumerable.Range(0, 20).Select(i => "K" + i).ToArray();
            foreach (string symbol in symbols)
            {
                GetBarsRequestMessage request = Store(symbol, 1, 2, 3);
                // Polled because the stored bars may not be readable at once.
                Assert.True(SpinWait.SpinUntil(() => manager.QueryLocalDBStudyCache(request, false, false)?.CloseSeries.Count == 3, 5000));
            }
            foreach (string symbol in symbols)
            {
                // Each symbol is looked up once more just before the manager is closed.
                manager.LookupLocalDB(Daily(symbol, 3));
            }
            manager.Dispose();

            using (SQLiteManager reopened = new SQLiteManager())
            {
                string request = reopened.PreValidateLastEditTime(false);
                // The reopened manager uses the same static path, so it reads the database that
                // the first manager closed.
                Assert.Equal(symbols.OrderBy(s => s), JsonConvert.DeserializeObject<ValidateLastEditRequestMessage>(request).LastEditOfSymbols.Keys.OrderBy(s => s));
            }
        }

        [Fact]
        public void StaleSymbolsAreClearedAndBarsPastTheMaximumDropped()
        {
            Store("STALE", 1, 2);
            GetBarsRequestMessage fresh = Store("FRESH", 1, 2, 3, 4, 5);
            manager.QueryLocalDBStudyCache(fresh, false, true); // counts the cached bars
            Assert.Equal(new[] { "FRESH", "STALE" }, CachedSymbols());
            SQLiteManager.SetMaxBarsInCache(1); // two bars

            string validate = manager.PreValidateLastEditTime(false);
            // The validate request built just before is passed as the request this answer belongs
            // to. STALE is named twice in the clear list and is simply removed, leaving FRESH as
            // the only cached symbol.
            manager.HandleTSSResponse(validate, "{\"ClearSymbols\":[\"STALE\",\"STALE\"]}", true);

            Assert.Equal(new[] { "FRESH" }, CachedSymbols());
            // Polled because trimming to the bar limit may not show at once.
            Assert.True(SpinWait.SpinUntil(() => manager.QueryLocalDBStudyCache(Daily("FRESH", 5), false, true).CloseSeries.Count == 2, 5000));
            // Of the five closes 1 to 5, only the newest two, 4 and 5, are kept.
            Assert.Equal(new[] { 4d, 5 }, manager.QueryLocalDBStudyCache(Daily("FRESH", 5), false, true).CloseSeries);
        }

        [Fact]
        public void TSSResponseInPiecesIsStoredAndReportedToItsWatcher()
        {
            var answers = new List<Tuple<TSSRequestMessage, WatcherDbInfo>>();
            // The callback gets the answered request and its watcher.
            manager.RegisterResponseCallback((request, watcher) => answers.Add(Tuple.Create(request, watcher)));
            GetBarsRequestMessage getBars = Daily("TSS", 2);
            Assert.Null(manager.LookupLocalDB(getBars));
            manager.AddWatcher(new WatcherDbInfo { Request = getBars });

            string response = JsonConvert.SerializeObject(Bars(7, 8));
            // The serialized answer is split after 30 characters, and only the second call is
            // flagged as the last part.
            manager.HandleTSSResponse(getBars.GetData(), response.Substring(0, 30), false);
            manager.HandleTSSResponse(getBars.GetData(), response.Substring(30), true);

            Assert.Equal(2, answers.Count);
            // Two answers come back. The first is a LastTimeUpdateMessage for yesterday's bar,
            // with volume 100 * 8 = 800. The second is the watcher's own request, marked
            // successful.
            var lastBar = Assert.IsType<LastTimeUpdateMessage>(answers[0].Item1).TseBar;
            Assert.Equal(Today.AddDays(-1), lastBar.BarDateTime);
            Assert.Equal(800, lastBar.Volume);
            Assert.Equal(getBars.RequestId, answers[1].Item1.RequestId);
            Assert.True(answers[1].Item2.Success);
            Assert.Equal(new[] { 7d, 8 }, manager.QueryLocalDBStudyCache(getBars, false, false).CloseSeries);
        }

        [Fact]
        public void TSSErrorIsReportedAndNothingStored()
        {
            var answers = new List<WatcherDbInfo>();
            manager.RegisterResponseCallback((request, watcher) => answers.Add(watcher));
            GetBarsRequestMessage getBars = Daily("ERR", 2);
            manager.LookupLocalDB(getBars);
            manager.AddWatcher(new WatcherDbInfo { Request = getBars });

            // An ErrCode answer is copied onto the request as its TSS error code; the watcher
            // fails and nothing is stored.
            manager.HandleTSSResponse(getBars.GetData(), "{\"ErrCode\":5}", true);

            Assert.False(Assert.Single(answers).Success);
            Assert.Equal(5, (int)((GetBarsRequestMessage)answers[0].Request).ResponseTSSErrCode);
            Assert.Null(manager.QueryLocalDBStudyCache(getBars, false, false));
        }

        [Fact]
        public void ManyBarsMissingAreAskedOlderThanTheCachedOnes()
        {
            Store("MORE", 1, 2, 3);
            GetBarsRequestMessage request = Daily("MORE", 700);

            Assert.Null(manager.LookupLocalDB(request));

            // With closes cached for the last three days, the lookup rewrites the 700-bar request:
            // it now asks for 698 bars back from the oldest cached day, with 20 forward.
            Assert.Equal(698, request.NumBack);
            Assert.Equal(Today.AddDays(-3), request.RefDate);
            Assert.Equal(20, request.NumFwd);
        }

        [Fact]
        public void BarTimesAreAlignedToTheirBar()
        {
            DateTime t = new DateTime(2026, 8, 13, 10, 7, 30); // a Thursday
            // Minute bars are floored to a multiple of their width: 10:07:30 gives 10:07 for width
            // 1 and 10:05 for width 5. Weekly bars go back to the Monday and quarterly ones to the
            // first day of the quarter, and MinValue passes through unchanged.
            Assert.Equal(new DateTime(2026, 8, 13, 10, 7, 0), manager.AdjustDateTime(DbBarType.MINUTE, 1, t));
            Assert.Equal(new DateTime(2026, 8, 13, 10, 5, 0), manager.AdjustDateTime(DbBarType.MINUTE, 5, t));
            Assert.Equal(new DateTime(2026, 8, 10), manager.AdjustDateTime(DbBarType.WEEKLY, 1, t));
            Assert.Equal(new DateTime(2026, 7, 1), manager.AdjustDateTime(DbBarType.QUARTERLY, 1, t));
            Assert.Equal(DateTime.MinValue, manager.AdjustDateTime(DbBarType.YEARLY, 1, DateTime.MinValue));
        }
    }
}
