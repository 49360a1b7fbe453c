/*
 * Keeps one news view for a caller. When it is built, it sends the server a news index request for
 * one category, with an optional keyword filter. It then fetches story information for the indexed
 * IDs in batches and hands each batch to the batch callback. Once any index response has arrived,
 * incoming notices become information, deletion or streamed-story callbacks. The public Request
 * methods only enqueue work on the core queue, and the queued handlers and message callbacks read
 * and write the same builder and index fields without locking. Every callback is posted through
 * objectToNotify.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Main;

namespace SelreVel.Core.API.News
{
    public class BatchNewsHandler : NewsMessageHandler, IAspenDisposable
    {
        /// <summary>
        /// If a completed story body contains this text anywhere, the same story is requested
        /// again, so each such reply causes another request.
        /// </summary>
        const string PENDING_STORY_KLUDGE_STRING = "Waiting...";
        /// <summary>
        /// Upper cap for maxBatchSize. The constructor lowers larger values to this, but smaller
        /// values, including zero or negative ones, are kept as given.
        /// </summary>
        public const int MAX_BATCH_SIZE_LIMIT = 255;

        /// <summary>
        /// Created once in the constructor and reused for every Enqueue call.
        /// </summary>
        DQDelegate RequestStoryIDDelegate;
        DQDelegate RequestFeedIDDelegate;
        DQDelegate RequestFeedNameDelegate;

        NewsInformationEventHandler newsInformationEventHandler;
        NewsBatchEventHandler newsBatchEventHandler;
        NewsStoryEventHandler newsStoryEventHandler;
        NewsDeletionEventHandler newsDeletionEventHandler;
        CoreMain coreMain;
        /// <summary>
        /// Receives every callback through BeginInvoke in InvokeControlDelegate. None of the four
        /// handlers is called directly.
        /// </summary>
        Dispatcher objectToNotify;

        /// <summary>
        /// Set once by Dispose and never cleared. It is checked at the start of each queued request
        /// handler and of both message callbacks.
        /// </summary>
        bool isDisposed;

        NewsCategory newsCategory;
        NewsFilter newsFilter;
        int maxBatchSize;
        NewsNotifyBuilder newsNotifyBuilder;

        //message builders
        bool receivedIndexResponse;
        /// <summary>
        /// Complete ID list from the finished index. Null means no historical fetch is running, and
        /// story-info replies are dropped while it is null.
        /// </summary>
        IndexBuilder.StoryIDWithAttribute[] historicalStoryIDs;
        /// <summary>
        /// Position in historicalStoryIDs of the next expected story-info reply. It advances by one
        /// per reply.
        /// </summary>
        int historicalCurrentResponseIndex;
        /// <summary>
        /// Last index, inclusive, of the batch currently requested. The batch is complete when
        /// historicalCurrentResponseIndex moves past it.
        /// </summary>
        int historicalFinalBatchIndex;
        /// <summary>
        /// Story information collected for the current batch. It stays null until the first
        /// successful reply and goes back to null after SendNextHistorical hands it on.
        /// </summary>
        List<StoryInformation> storyInfoBatchSet;
        /// <summary>
        /// Assembles a multi-message index reply. It is kept between replies only while they answer
        /// the same request.
        /// </summary>
        IndexBuilder indexBuilder;
        /// <summary>
        /// Shared by plain and numbered story replies. A reply whose request does not match
        /// replaces it with a fresh builder and drops any partial body.
        /// </summary>
        StoryBuilder storyBuilder;


        /// <summary>
        /// Takes the CoreMain from UberMgr.Instance and otherwise behaves like the other
        /// constructor.
        /// </summary>
        public BatchNewsHandler(NewsInformationEventHandler newsInformationEventHandler,
            NewsBatchEventHandler newsBatchEventHandler, NewsStoryEventHandler newsStoryEventHandler,
            NewsDeletionEventHandler newsDeletionEventHandler, Dispatcher objectToNotify,
            NewsCategory newsCategory, NewsFilter newsFilter, int maxBatchSize)
            : this(UberMgr.Instance.CoreMain, newsInformationEventHandler, newsBatchEventHandler, newsStoryEventHandler,
            newsDeletionEventHandler, objectToNotify, newsCategory, newsFilter, maxBatchSize)
        {
        }

        public BatchNewsHandler(CoreMain coreMain, NewsInformationEventHandler newsInformationEventHandler,
            NewsBatchEventHandler newsBatchEventHandler, NewsStoryEventHandler newsStoryEventHandler,
            NewsDeletionEventHandler newsDeletionEventHandler, Dispatcher objectToNotify,
            NewsCategory newsCategory, NewsFilter newsFilter, int maxBatchSize)
        {
            this.coreMain = coreMain;
            initMessageDelegates(new DQDelegate(OnNewsNotice), new DQDelegate(OnNewsResponse));

            RequestStoryIDDelegate = new DQDelegate(DoRequestStoryID);
            RequestFeedIDDelegate = new DQDelegate(DoRequestFeedID);
            RequestFeedNameDelegate = new DQDelegate(DoRequestFeedName);

            this.newsInformationEventHandler = newsInformationEventHandler;
            this.newsBatchEventHandler = newsBatchEventHandler;
            this.newsStoryEventHandler = newsStoryEventHandler;
            this.newsDeletionEventHandler = newsDeletionEventHandler;
            this.objectToNotify = objectToNotify; //the handler holding the call backs

            this.newsCategory = newsCategory;
            this.newsFilter = newsFilter;
            newsNotifyBuilder = new NewsNotifyBuilder();

            this.maxBatchSize = maxBatchSize;
            // Example: 1000 becomes 255, while 10 stays 10.
            if (this.maxBatchSize > MAX_BATCH_SIZE_LIMIT)
                this.maxBatchSize = MAX_BATCH_SIZE_LIMIT;

            // Called directly rather than enqueued, so the index request is sent before the
            // constructor returns.
            DoInitialize(this, null);
        }

        /// <summary>
        /// Fills a null category or filter with defaults, sends the index request, then registers
        /// with the cache message handler. Exceptions are only logged, so construction still
        /// succeeds if this fails.
        /// </summary>
        private void DoInitialize(object sender, Object parms)
        {
            try
            {
                if (newsCategory == null)
                    newsCategory = newsCategoryFactory.AllCategory();
                if (newsFilter == null)
                    newsFilter = NewsFilter.NoFilter;

                GetNewsIndexRqst indexRequest;

                // With no keyword filter the request carries only the category. With a filter it
                // also carries the filter's server string, and the third argument is 2 instead of
                // 0.
                if (newsFilter.IsNoFilter)
                {
                    indexRequest = new GetNewsIndexRqst(
                        newsCategory.Code, -1, 0, this);
                }
                else
                {
                    indexRequest = new GetNewsIndexRqst(
                        newsCategory.Code, -1, 2,
                        newsFilter.ServerFilterString, this);
                }

                coreMain.CMSendMsgToServer(indexRequest);
                // Dispose undoes this registration through DeregisterNewsHandler.
                coreMain.MyCacheMsgHandler.RegisterNewsHandler(this);

            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
            }

        } //end doInitialize()



        public NewsFilter NewsFilter
        {
            get { return newsFilter; }
        }

        public NewsCategory NewsCategory
        {
            get { return newsCategory; }
        }

        /// <summary>
        /// Returns at once. DoRequestStoryID makes the request later, when the core queue runs it,
        /// and skips it if the handler has been disposed by then.
        /// </summary>
        public void RequestStoryID(int storyID)
        {
            if (log.IsDebugEnabled)
                log.Debug("RequestStoryID called with id " + storyID);
            coreMain.CoreDQ.Enqueue(RequestStoryIDDelegate, this, storyID);
        }

        private void DoRequestStoryID(IAspenDisposable sender, Object parms)
        {
            try
            {
                if (isDisposed) return;
                // parms is the boxed int that RequestStoryID passed to Enqueue.
                int storyID = (int)parms;
                Msg.asapClientRqst.GetNewsStoryRqst newsRequest =
                    new Msg.asapClientRqst.GetNewsStoryRqst(storyID, this);
                // Points the notify builder at this story and empties its body. Later streamed
                // chunks for this ID then start from nothing, and chunks for any other ID are
                // dropped.
                newsNotifyBuilder.ResetStoryID(storyID);
                coreMain.CMSendMsgToServer(newsRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
            }
        }

        /// <summary>
        /// Same queue pattern as RequestStoryID, but it sends a numbered-story request and leaves
        /// the notify builder untouched.
        /// </summary>
        public void RequestFeedID(int feedID)
        {
            if (log.IsDebugEnabled)
                log.Debug("RequestFeedID called with id " + feedID);
            coreMain.CoreDQ.Enqueue(RequestFeedIDDelegate, this, feedID);
        }

        private void DoRequestFeedID(IAspenDisposable sender, Object parms)
        {
            try
            {
                if (isDisposed) return;
                int feedID = (int)parms;
                Msg.asapClientRqst.GetNumberedStoryRqst newsRequest =
                    new Msg.asapClientRqst.GetNumberedStoryRqst(feedID, this);
                coreMain.CMSendMsgToServer(newsRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
            }
        }

        /// <summary>
        /// Same queue pattern, except that the numbered-story request is built from a string rather
        /// than an int.
        /// </summary>
        public void RequestFeedName(string storyName)
        {
            if (log.IsDebugEnabled)
                log.Debug("RequestFeedName called with id " + storyName);
            coreMain.CoreDQ.Enqueue(RequestFeedNameDelegate, this, storyName);
        }

        private void DoRequestFeedName(IAspenDisposable sender, Object parms)
        {
            try
            {
                if (isDisposed) return;
                string storyName = (string)parms;
                Msg.asapClientRqst.GetNumberedStoryRqst newsRequest =
                    new Msg.asapClientRqst.GetNumberedStoryRqst(storyName, this);
                coreMain.CMSendMsgToServer(newsRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
            }
        }

        /// <summary>
        /// The sender and args pair becomes the argument array that BeginInvoke passes with the
        /// handler.
        /// </summary>
        private void InvokeControlDelegate(Delegate theDelegate, object[] parms)
        {
            objectToNotify.BeginInvoke(theDelegate, parms);
        }

        /// <summary>
        /// Passes when any category character on the notice equals this handler's category code. A
        /// notice with no categories fails.
        /// </summary>
        private bool PassesCategoryFilter(NewsNotice newsNotice)
        {
            foreach (char noticeCategory in newsNotice.Categories)
                if (noticeCategory == newsCategory.Code)
                    return true;
            return false;
        }

        /// <summary>
        /// Matching is left entirely to NewsFilter.SearchKeywords on the notice's keywords.
        /// </summary>
        private bool PassesKeywordFilter(NewsNotice newsNotice)//don't need newsCategory filter for notices
        {
            return newsFilter.SearchKeywords(newsNotice.Keywords);
        }

        private void OnNewsNotice(IAspenDisposable sender, Object parms)
        {
            if (isDisposed)
                return;
            // The first index reply sets receivedIndexResponse, whether it succeeded or not.
            // Notices that arrive before any index reply are dropped.
            if (!receivedIndexResponse) // we only want to get news notices if post index response
                return;
            BaseServerNotice noticeMsg = parms as BaseServerNotice;
            if (log.IsDebugEnabled)
                log.Debug("Got news notice: " + noticeMsg.ToDebugString());
            switch (noticeMsg.NoticeType)
            {
                case 2:
                    {
                        NewsNotice newsNotice = (NewsNotice)noticeMsg;
                        // One news notice can carry both deletions and a new story, so it may
                        // raise a deletion callback followed by an information callback.
                        int[] deletedStoryIDs = newsNotice.DeletedStoryIDs;
                        if (deletedStoryIDs != null)
                        {
                            NewsDeletionEventArgs args =
                                new NewsDeletionEventArgs(deletedStoryIDs);
                            InvokeControlDelegate(newsDeletionEventHandler, new Object[] { this, args });
                        }
                        // The deletions above are reported regardless of filters. Only the new
                        // story's information is filtered, and it must pass both the category
                        // check and the keyword check.
                        if (PassesCategoryFilter(newsNotice) && PassesKeywordFilter(newsNotice))
                        {
                            NewsInformationEventArgs args = new NewsInformationEventArgs(
                                new StoryInformation(newsNotice.StoryID, newsNotice.FeedID, 
                                newsNotice.StoryTime, newsNotice.Title, newsNotice.CharacterSet));
                            InvokeControlDelegate(newsInformationEventHandler, new Object[] { this, args });
                        }
                        break;
                    }
                case 3:
                    {
                        NewsDeleteNotice deleteNotice = (NewsDeleteNotice)noticeMsg;
                        NewsDeletionEventArgs args =
                            new NewsDeletionEventArgs(deleteNotice.DeletedStoryIDs);
                        InvokeControlDelegate(newsDeletionEventHandler, new Object[] { this, args });
                        break;
                    }
                case 21:
                    {
                        NewsNotifyNotice newsNotifyNotice = (NewsNotifyNotice)noticeMsg;
                        // AppendData returns the whole body received so far, not just this chunk,
                        // so each callback carries the full text to date. It returns null when the
                        // chunk is empty or its ID differs from the one last set by
                        // DoRequestStoryID.
                        string newsBodyString = newsNotifyBuilder.AppendData(newsNotifyNotice.StoryID,
                            newsNotifyNotice.Story);
                        if (newsBodyString != null) //else we got new data on the wrong stroy..
                        {
                            NewsStoryEventArgs args = new NewsStoryEventArgs(newsNotifyNotice.StoryID,
                                newsBodyString);
                            InvokeControlDelegate(newsStoryEventHandler, new Object[] { this, args });
                        }
                        break;
                    }
                default:
                    {
                        log.Warn("News notice not handled: " + noticeMsg);
                        break;
                    }

            }//end switch
        }

        /// <summary>
        /// Dispatches on the service code of the request being answered. Codes 22 and 23 share the
        /// story-info path.
        /// </summary>
        private void OnNewsResponse(IAspenDisposable sender, Object parms)
        {
            if (isDisposed)
                return;
            BaseServerSynchResp resp = parms as BaseServerSynchResp;
            if (log.IsDebugEnabled)
                log.Debug("Got news response ToDebugString: " + resp.ToDebugString());
            switch (resp.Rqst.Service)
            {
                case 21:
                    {

                        ProcessNewsIndexResponse((GetNewsIndexResp)resp);
                        break;
                    }
                case 24:
                    {

                        ProcessNewsStoryResponse((GetNewsStoryResp)resp);
                        break;
                    }
                case 25:
                    {

                        ProcessNumberedStoryResponse((GetNumberedStoryResp)resp);
                        break;
                    }
                case 22:
                case 23:
                    {

                        ProcessStoryInfoResponse((GetStoryInfoResp)resp);
                        break;
                    }
                default:
                    log.Error("Unhandled news response: " + resp);
                    break;
            }



        }

        /// <summary>
        /// Requests story information from historicalCurrentResponseIndex up to the new final
        /// index, clamped to the end of the list. Example on a new handler with 4 IDs and
        /// maxBatchSize 10: the final index becomes 9, is clamped to 3, and one request for entries
        /// 0 to 3 is sent.
        /// </summary>
        private void RequestNextHistorical()
        {
            historicalFinalBatchIndex += maxBatchSize - 1;
            if (historicalFinalBatchIndex >= historicalStoryIDs.Length)
                historicalFinalBatchIndex = historicalStoryIDs.Length - 1;
            // If nothing is left, the fetch ends. On a new handler with an empty list, the final
            // index is clamped to -1, below 0, so no request and no batch callback is made.
            if (historicalFinalBatchIndex < historicalCurrentResponseIndex)
            {
                historicalStoryIDs = null;
                return;
            }
            // Only the StoryID of each entry is sent. The attributes stay in historicalStoryIDs.
            int[] idSubSet = new int[historicalFinalBatchIndex - historicalCurrentResponseIndex + 1];
            for (int i = historicalCurrentResponseIndex; i <= historicalFinalBatchIndex; i++)
                idSubSet[i - historicalCurrentResponseIndex] = historicalStoryIDs[i].StoryID;
            GetStoryInfoRqst s = new GetStoryInfoRqst(idSubSet, this);
            coreMain.CMSendMsgToServer(s);

        }

        /// <summary>
        /// Hands the collected batch to the batch callback and clears it. It does nothing when no
        /// story was collected.
        /// </summary>
        private void SendNextHistorical()
        {
            if (storyInfoBatchSet != null)
            {
                NewsBatchArgs a = new NewsBatchArgs(storyInfoBatchSet);
                InvokeControlDelegate(newsBatchEventHandler, new Object[] { this, a });
                storyInfoBatchSet = null;
            }
            return;
        }

        /// <summary>
        /// An index reply may span several messages. Each message goes to indexBuilder until
        /// AddNextMessage reports the set complete, and then the batched story-info fetch starts.
        /// </summary>
        private void ProcessNewsIndexResponse(GetNewsIndexResp resp)
        {
            try
            {
                // Set before the success check, so live notices are processed even after a failed
                // index request.
                receivedIndexResponse = true;
                if (!resp.wasSuccessful())
                {
                    // A failed index is reported as an empty batch, so the caller still gets a
                    // batch callback.
                    NewsBatchArgs emptyArgs = new NewsBatchArgs();
                    InvokeControlDelegate(newsBatchEventHandler, new Object[] { this, emptyArgs });
                    indexBuilder = null;
                    return;
                }
                if (indexBuilder == null || !indexBuilder.RequestMatches(resp.Rqst))
                    indexBuilder = new IndexBuilder(resp.Rqst);
                if (indexBuilder.AddNextMessage(resp))
                {//we have a complete set of data
                    historicalStoryIDs = indexBuilder.StoryIDSet;
                    RequestNextHistorical();
                    indexBuilder = null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
                indexBuilder = null;
                historicalStoryIDs = null;
            }
        }

        /// <summary>
        /// Pairs each reply with the next ID in historicalStoryIDs by order of arrival, not by an
        /// ID in the reply, so it assumes one reply per requested ID in request order. The StoryID
        /// comes from the list, and feed, time, title and character set come from the reply.
        /// </summary>
        private void ProcessStoryInfoResponse(GetStoryInfoResp resp)
        {
            try
            {
                if (historicalStoryIDs == null)
                    return;
                IndexBuilder.StoryIDWithAttribute story = historicalStoryIDs[historicalCurrentResponseIndex++];
                if (resp.wasSuccessful())
                {
                    StoryInformation storyInfo = new StoryInformation(story.StoryID,
                        resp.FeedID, resp.StoryTime, resp.Title, resp.CharacterSet);
                    if (storyInfoBatchSet == null)
                        storyInfoBatchSet = new List<StoryInformation>();
                    storyInfoBatchSet.Add(storyInfo);//add the current story
                }
                else//send what we have, not even sure its possible to get a failure here
                {
                    // A failed reply ends the whole fetch. The stories gathered so far in this
                    // batch are sent, and clearing historicalStoryIDs makes later replies return
                    // early.
                    SendNextHistorical();
                    historicalStoryIDs = null;
                    return;
                }

                // The finished batch is delivered before the next batch is requested.
                if (historicalCurrentResponseIndex > historicalFinalBatchIndex)
                {//done with this batch
                    SendNextHistorical();
                    RequestNextHistorical();
                }

            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
                historicalStoryIDs = null;
            }
        }


        /// <summary>
        /// Builds a possibly multi-message story body through storyBuilder and reports it once
        /// complete. A failed reply raises a story callback built from -1 alone and discards any
        /// partial body.
        /// </summary>
        private void ProcessNewsStoryResponse(GetNewsStoryResp resp)
        {
            try
            {
                if (!resp.wasSuccessful())
                {
                    NewsStoryEventArgs args = new NewsStoryEventArgs(-1); //fire off an error event
                    InvokeControlDelegate(newsStoryEventHandler, new Object[] { this, args });
                    storyBuilder = null;
                    return;
                }
                if (storyBuilder == null || !storyBuilder.RequestMatches(resp.Rqst))
                    storyBuilder = new StoryBuilder(resp.Rqst);
                if (storyBuilder.AddNextMessage(resp))
                {
                    int storyID = ((GetNewsStoryRqst)resp.Rqst).StoryID;
                    NewsStoryEventArgs args = new NewsStoryEventArgs(storyID,
                        storyBuilder.UncompressedStory);
                    InvokeControlDelegate(newsStoryEventHandler, new Object[] { this, args });

                    //ugly kludge
                    if (storyBuilder.UncompressedStory.IndexOf(PENDING_STORY_KLUDGE_STRING) >= 0)
                        RequestStoryID(storyID);

                    // Cleared so the next reply starts a fresh builder. Any re-request above goes
                    // through the queue, so it runs after this method returns.
                    storyBuilder = null;
                }

            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
                storyBuilder = null;
            }
        }

        /// <summary>
        /// Works like ProcessNewsStoryResponse for numbered-story replies. The differences: the ID
        /// reported, and used for a re-request, is the request's FeedID, and a failure is reported
        /// with that FeedID rather than -1.
        /// </summary>
        private void ProcessNumberedStoryResponse(GetNumberedStoryResp resp)
        {
            try
            {
                if (!resp.wasSuccessful())
                {
                    GetNumberedStoryRqst req = (GetNumberedStoryRqst)resp.Rqst;
                    NewsStoryEventArgs args = new NewsStoryEventArgs(req.FeedID); //fire off an error event
                    InvokeControlDelegate(newsStoryEventHandler, new Object[] { this, args });
                    storyBuilder = null;
                    return;
                }
                if (storyBuilder == null || !storyBuilder.RequestMatches(resp.Rqst))
                    storyBuilder = new StoryBuilder(resp.Rqst);
                if (storyBuilder.AddNextMessage(resp))
                {
                    int storyID = ((GetNumberedStoryRqst)resp.Rqst).FeedID;
                    NewsStoryEventArgs args = new NewsStoryEventArgs(storyID,
                        storyBuilder.UncompressedStory);
                    InvokeControlDelegate(newsStoryEventHandler, new Object[] { this, args });

                    //ugly kludge
                    if (storyBuilder.UncompressedStory.IndexOf(PENDING_STORY_KLUDGE_STRING) >= 0)
                        RequestFeedID(storyID);

                    storyBuilder = null;
                }

            }
            catch (Exception ex)
            {
                log.Error(ex, ex);
                storyBuilder = null;
            }
        }

        #region IAspenDisposable methods

        /// <summary>
        /// A second call does nothing. After the first call, queued request handlers and message
        /// callbacks return early.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            coreMain.MyCacheMsgHandler.DeregisterNewsHandler(this);
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        #endregion

        /// <summary>
        /// Gathers streamed chunks for one story ID at a time. ResetStoryID picks the ID and
        /// empties the body, and the constructor starts at -1.
        /// </summary>
        internal class NewsNotifyBuilder
        {
            int storyID;//pending story or -1
            char[] storyBody;

            internal NewsNotifyBuilder()
            {
                ResetStoryID(-1);
            }

            /// <summary>
            /// Example: after ResetStoryID(7), AppendData(7, "ab") returns "ab" and AppendData(7,
            /// "cd") returns "abcd". AppendData(8, "x") returns null and leaves the body unchanged.
            /// </summary>
            internal string AppendData(int storyID, char[] newData)
            {
                if (storyID != this.storyID || newData == null || newData.Length == 0)
                    return null;
                char[] oldData = storyBody;
                storyBody = new char[oldData.Length + newData.Length];
                for (int i = 0; i < oldData.Length; i++)
                    storyBody[i] = oldData[i];
                for (int i = 0; i < newData.Length; i++)
                    storyBody[oldData.Length + i] = newData[i];
                return new string(storyBody);
            }

            internal void ResetStoryID(int storyID)
            {
                this.storyID = storyID;
                this.storyBody = "".ToCharArray();
            }

        }//end class NewsNotifyBuilder

    }//end class BatchNewsHandler


}
