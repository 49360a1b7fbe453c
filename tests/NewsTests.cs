/*
 * Checks the news handler end to end against an in-process server loaded from the data folder
 * beside the test binaries. The constructor starts the server with port 0 and connects a CoreMain
 * to the port it reports, as the demo user. Dispose closes the client, then stops the server. Each
 * test builds BatchNewsHandlers whose callbacks all feed one blocking collection. It then takes
 * events from that collection with five-second timeouts and tells them apart by their argument
 * type.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using SelreVel.Core.API;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.News;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg.asapClientRqst;
using Xunit;

namespace Aspen.Tests
{
    /// <summary>
    /// Classes in the "core" collection run one after another, never in parallel, as xUnit does for
    /// a shared collection.
    /// </summary>
    [Collection("core")]
    public class NewsTests : IDisposable
    {
        private readonly AspenServer.AsapServer server = new AspenServer.AsapServer(AspenServer.ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data")));
        private readonly CoreMain core = new CoreMain(false);

        public NewsTests()
        {
            server.Start(0);
            core.Init();
            core.InitComplete = true;
            core.OpenConnection("127.0.0.1:" + server.Port, "demo", "demo1234", null, false);
            // SpinUntil returns false on timeout, so if the connection is not ready within five
            // seconds, every test of the class fails here.
            Assert.True(SpinWait.SpinUntil(() => core.ConInfo.Ready, 5000));
        }

        public void Dispose()
        {
            core.Dispose();
            server.Stop();
        }

        private static NewsCategory Category(int code)
        {
            // Callers pass a char such as 'T', which converts to its int code.
            return new NewsCategory(AspenFeed.getFeed(NewsCategory.REAL_TIME_FEED), "test", code, null);
        }

        private BatchNewsHandler Handler(NewsCategory category, string filter, BlockingCollection<object> events)
        {
            // All four callbacks add to the same collection, so the tests check the order of
            // events and their type: NewsBatchArgs, NewsStoryEventArgs or
            // NewsInformationEventArgs.
            return new BatchNewsHandler(core, (s, e) => events.Add(e), (s, e) => events.Add(e), (s, e) => events.Add(e), (s, e) => events.Add(e),
                new Dispatcher("news"), category, new NewsFilter(filter), 10);
        }

        [Fact]
        public void HeadlinesOfASymbolAndAStory()
        {
            var events = new BlockingCollection<object>();
            // no category: the all-stories one of the categories file (Support/NewsCategories.txt)
            BatchNewsHandler handler = Handler(null, "ibm", events);
            object e;
            Assert.True(events.TryTake(out e, 5000));
            // The first event is the index batch, and exactly one headline in it matches the "ibm"
            // filter.
            StoryInformation headline = Assert.Single(((NewsBatchArgs)e).Stories);
            Assert.Equal(5001, headline.StoryID);
            Assert.Equal("IBM wins cloud contract", headline.Headline);

            handler.RequestStoryID(headline.StoryID);
            Assert.True(events.TryTake(out e, 5000));
            var story = (NewsStoryEventArgs)e;
            Assert.True(story.Success);
            Assert.Equal("IBM wins cloud contract\n\nIBM said on Wednesday it won a multi-year cloud contract.", story.Body);
            handler.RequestFeedName("IBM wins cloud contract"); // the same story asked by its name (a numbered-story request)
            Assert.True(events.TryTake(out e, 5000));
            Assert.Equal(story.Body, ((NewsStoryEventArgs)e).Body);
            handler.Dispose();
        }

        [Fact]
        public void NewHeadlinesPassTheCategoryAndTheKeywords()
        {
            var ibmEvents = new BlockingCollection<object>();
            var msftEvents = new BlockingCollection<object>();
            BatchNewsHandler ibm = Handler(Category('T'), "IBM", ibmEvents);   // IBM's story is of category E
            BatchNewsHandler msft = Handler(Category('T'), "AAPL,MSFT", msftEvents);
            object e;
            // Both index batches are taken before the watch is switched on, so neither can be
            // mistaken for a live headline below.
            Assert.True(ibmEvents.TryTake(out e, 5000) && msftEvents.TryTake(out e, 5000)); // the index batches

            core.CMSendMsgToServer(new SetNewsWatchRqst(true)); // the server sends the headlines of its stories again
            Assert.True(msftEvents.TryTake(out e, 5000));
            Assert.Equal(5002, ((NewsInformationEventArgs)e).StoryInfo.StoryID);
            // These are checked without waiting, so they cover only events already queued when the
            // MSFT headline was taken.
            Assert.Empty(msftEvents);
            Assert.Empty(ibmEvents);
            ibm.Dispose();
            msft.Dispose();
        }
    }
}
