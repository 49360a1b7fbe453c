/*
 * Checks quote pages and quote macros against an in-process server built with ReplayIntervalMs set
 * to 50. The tests reach it over a CoreMain connection opened in the constructor. The loaded
 * ServerData is kept so a test can compare a live price with the ticks the server was given.
 * FieldsPage opens QuotePage's protected per-symbol field map and symbol removal to the tests, and
 * records each INST_DATA change it sees. Instruments arrive asynchronously, so most checks poll
 * with SpinUntil for up to five or ten seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Util;
using SelreVel.Quotes;
using Xunit;

namespace Aspen.Tests
{
    [Collection("core")]
    public class QuotesTests : IDisposable
    {
        // A page as the chart adapter's quote manager uses one: the fields wanted of a symbol, then the symbol.
        private class FieldsPage : QuotePage
        {
            /// <summary>
            /// The thread that raises the change events fills this queue while the test thread
            /// counts it, hence a concurrent queue.
            /// </summary>
            internal readonly ConcurrentQueue<InstEventArgs> DataEvents = new ConcurrentQueue<InstEventArgs>();

            internal FieldsPage(CoreMain core) : base(core) { }

            internal void Watch(string symbol, params IQuoteField[] fields)
            {
                // The fields are stored before Symbols is set, so they are in place when the page
                // takes the symbol up.
                instFiedsOfSymbol[symbol] = new List<IQuoteField>(fields);
                // Setting Symbols replaces the page's list rather than adding to it, as the first
                // test shows, so Watch leaves this one symbol on the page.
                Symbols = "," + symbol;
            }

            internal void Unwatch(string symbol)
            {
                RemoveSymbol(symbol);
            }

            protected override void OnInstChanged(object sender, InstEventArgs e)
            {
                // The page's own handling runs first, and only data changes are queued, not other
                // kinds of change.
                base.OnInstChanged(sender, e);
                if (e.WhatChanged == InstEventArgs.ChangedVals.INST_DATA)
                    DataEvents.Enqueue(e);
            }
        }

        private readonly AspenServer.ServerData data = AspenServer.ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        private readonly AspenServer.AsapServer server;
        private readonly CoreMain core = new CoreMain(false);

        public QuotesTests()
        {
            server = new AspenServer.AsapServer(data) { ReplayIntervalMs = 50 };
            server.Start(0);
            core.Init();
            core.InitComplete = true;
            core.OpenConnection("127.0.0.1:" + server.Port, "demo", "demo1234", null, false);
            Assert.True(SpinWait.SpinUntil(() => core.ConInfo.Ready, 5000));
        }

        public void Dispose()
        {
            core.Dispose();
            server.Stop();
        }

        [Fact]
        public void SymbolsAreAddedToAndRemovedFromAPage()
        {
            var page = new QuotePage(core);
            page.Symbols = "MSFT,IBM";
            Assert.True(SpinWait.SpinUntil(() => page.Instruments.Length == 2, 5000));
            // The page gives its symbols back joined with a comma and a space, in the order they
            // were set.
            Assert.Equal("MSFT, IBM", page.Symbols);
            Assert.Equal(new[] { "MSFT", "IBM" }, page.Instruments.Select(i => i.LookupSymbol));

            // not additive: the page's symbols are replaced, the one the server doesn't know is dropped
            page.Symbols = "IBM,NOPE";
            Assert.True(SpinWait.SpinUntil(() => page.Instruments.Length == 1, 5000));
            Assert.Equal(new List<string> { "IBM" }, page.GetWatchedSymbol());
            Assert.Equal("IBM", page.Instruments[0].LookupSymbol);
        }

        [Fact]
        public void AQuoteMacroRemovedFromAPageTakesItsInstrumentsAlong()
        {
            var page = new FieldsPage(core);
            page.Symbols = "TOP@NASDAQ,IBM";
            Assert.True(SpinWait.SpinUntil(() => page.Instruments.Length == 2, 5000));
            page.Unwatch("TOP@NASDAQ");
            // This is checked at once, without polling: removing the macro takes its instruments
            // off the page before Unwatch returns.
            Assert.Equal(new[] { "IBM" }, page.Instruments.Select(i => i.LookupSymbol));
        }

        [Fact]
        public void QuoteFieldsFollowTheRealTimeTrades()
        {
            // a symbol the core has found already (the page's events come on the core's thread, as the program's do)
            IInstrument found = new InstrumentHandler(core, null, null).FindInstrument("MSFT");
            Assert.True(SpinWait.SpinUntil(() => found.State == InstState.STATE_READY, 5000));
            var page = new FieldsPage(core);
            InstField last = InstField.GetInstField((int)InstField.Vals.LAST);
            page.Watch("MSFT", last);
            Assert.True(SpinWait.SpinUntil(() => page.DataEvents.Count >= 1, 5000));
            IInstrument msft = page.Instruments.Single();
            // The page reuses the instrument the core already holds for MSFT instead of making a
            // second one.
            Assert.Same(found, msft);
            // the stand-in's contract has no trading session; a real one has (a trade's time is read in it)
            ((LegacyInstrument)msft.InstData).setOpenCloseTime(0, 570, 960, 0);

            // Waits for at least two more data events after the first one, so the replayed trades
            // have reached the instrument.
            Assert.True(SpinWait.SpinUntil(() => page.DataEvents.Count >= 3, 10000));
            // Trade ticks are those whose Bate is 'T'. The last price must equal one of their
            // prices, whichever tick the replay has reached.
            HashSet<int> trades = data.Ticks["MSFT"].Where(t => t.Bate == 'T').Select(t => t.Price).ToHashSet();
            Assert.Contains(msft.InstData.Last, trades);
            Assert.All(page.DataEvents, e => Assert.Same(msft, e.BaseInst));
        }

        [Fact]
        public void AQuoteMacroIsExpandedFromItsSegments()
        {
            // A prefix joined by '@' to a market and a dotted market name both count as macros; a
            // leading '@' or a plain symbol does not.
            Assert.True(InstrumentHandler.IsQMacroSymbol("TOP@NYSE") && InstrumentHandler.IsQMacroSymbol("NASDAQ.GAINERS"));
            Assert.False(InstrumentHandler.IsQMacroSymbol("@EURG10") || InstrumentHandler.IsQMacroSymbol("MSFT"));

            // the server's answer: the length of the whole list, then a compressed segment in two parts
            byte[] list = System.Text.Encoding.ASCII.GetBytes("MSFT,IBM AAPL\0");
            byte[] segment = new Compression().compressedData(list);
            int half = segment.Length / 2;
            var builder = new QMacroBuilder(false);
            // The first answer carries only the length of the whole list, 14 bytes here. AddData
            // returns false until the last segment is in.
            Assert.False(builder.AddData(new QMacroResp(1, list.Length)));
            Assert.False(builder.AddData(new QMacroResp(1, segment.Take(half).ToArray(), false, true)));
            Assert.True(builder.AddData(new QMacroResp(1, segment.Skip(half).ToArray(), true, true)));
            // Both the comma and the space separate symbols, and the trailing NUL adds none, so
            // three symbols come out.
            Assert.Equal(new List<string> { "MSFT", "IBM", "AAPL" }, builder.GetSymbolList());

            // a macro the server can't expand is told as not found
            var events = new ConcurrentQueue<QMacroEventArgs>();
            // Only the macro callback is given; the not-found result reaches it as
            // QMacroEventArgs.
            var handler = new InstrumentHandler(core, null, (s, e) => events.Enqueue(e), null);
            QMacro macro = handler.FindQMacro("top@nope");
            Assert.True(SpinWait.SpinUntil(() => events.Count == 1, 5000));
            Assert.Equal(QMacro.QMacroState.STATE_NOT_FOUND, macro.State);
            // The name was asked in lower case, yet the message holds it upper-cased.
            Assert.Contains("TOP@NOPE", events.Single().Message);
            handler.Dispose();
        }
    }
}
