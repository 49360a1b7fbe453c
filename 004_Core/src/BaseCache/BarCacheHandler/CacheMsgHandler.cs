/*
 * Connects the core's instruments to the server. Bar requests come in through RequestHistorical,
 * and SendBarsRqst stores a BarBatch keyed by the request object before sending it. HandleResponse
 * routes each answer to AddBarsResp or AddTicksResp, which fill that batch, and then BatchRead
 * splices the bars into the instrument and either asks for the rest or marks the request
 * fulfilled. Instruments are found in steps: FindOrLookUpInstrument and LookUp send a
 * GetSymbolRqst, OnSymbolResp switches the inum and sends a GetContractRqst, and OnContractResp
 * applies the data. Handler lists are copied under their lock before anyone is notified, and the
 * delegate queue skips handlers that have been disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Exchange;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.News;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.XTicker;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Logging;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    /// <summary>
    /// Between the instruments and the server: keeps the instruments of the core, turns their bar requests into
    /// GetBarsRqst messages (GetTicksRqst for the time-and-sales and zero-minute widths) and the answers back into bar
    /// caches spliced into the instruments, and hands the other responses and notices to the handlers registered for them.
    /// </summary>
    internal partial class CacheMsgHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>What is being read of the answer of one bar request, field after field.</summary>
        private class BarBatch
        {
            internal RequestBarArgs Args;
            /// <summary>
            /// Index of the next GetBarsResp segment to read: 0 is the header, 1 to 7 are the
            /// arrays and times, and 8 means everything has been read.
            /// </summary>
            internal int Field;
            /// <summary>
            /// Number of bars the header announces. Bars are built for the first Count entries, but
            /// never past the end of the times array.
            /// </summary>
            internal uint Count;
            /// <summary>
            /// DateTime.MinValue (the default) means the server has nothing more. BatchRead asks
            /// for the rest from this time only when it is set and not after the end time.
            /// </summary>
            internal DateTime NextStartTime;
            internal int[] Open, Close, High, Low, OpenInt, TicksOrVol;
            internal DateTime[] Times;
            internal BarCache Cache;
            /// <summary>
            /// Set only for time-and-sales and zero-minute requests. For those, Cache is this tick
            /// batch's own cache.
            /// </summary>
            internal GetTickRespBatch Ticks;
        }

        /// <summary>How the bar updates of the instruments are paced.</summary>
        internal class BarMonitor
        {
            /// <summary>When on, several updates of one bar that come close together reach the watchers as one.</summary>
            internal bool EnableConflate { get; set; }
        }

        private readonly CoreMain coreMain;
        /// <summary>
        /// FindOrLookUpInstrument finds and adds under this lock, so concurrent lookups of one
        /// symbol share one instrument.
        /// </summary>
        private readonly InstrumentCollection instruments = new InstrumentCollection();
        // by request: the sender gives a request its sequence number only when it goes out
        private readonly ConcurrentDictionary<BaseClientSynchRqst, BarBatch> barBatches =
            new ConcurrentDictionary<BaseClientSynchRqst, BarBatch>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// HandleNotice casts every entry to NewsMessageHandler while iterating, so each registered
        /// object must be one.
        /// </summary>
        private readonly List<object> newsHandlers = new List<object>();
        /// <summary>
        /// HandleNotice casts every entry to XTickerHandler while iterating, so each registered
        /// object must be one.
        /// </summary>
        private readonly List<object> xtickerHandlers = new List<object>();
        private readonly BarMonitor barMon = new BarMonitor();

        internal CacheMsgHandler(CoreMain coreMain)
        {
            this.coreMain = coreMain;
        }

        internal BarMonitor BarMon
        {
            get { return barMon; }
        }

        internal InstrumentCollection Instruments
        {
            get { return instruments; }
        }

        #region bars

        /// <summary>The server's bar width for a primitive bar width (minutes; 1440 for days).</summary>
        internal uint ServerBarWidth(BaseInst.PrimitiveBarWidth barWidth)
        {
            // TIME_AND_SALES, ZERO_MINUTE and any other width give 0. SendBarsRqst sends those two
            // widths as tick requests, so they don't reach this method from there.
            switch (barWidth)
            {
                case BaseInst.PrimitiveBarWidth.DAILY:
                    return GetBarsRqst.SERVER_DAILY_BAR;
                case BaseInst.PrimitiveBarWidth.INTRADAY:
                    return (uint)coreMain.ServerIntradayBarWidth;
                case BaseInst.PrimitiveBarWidth.ONE_MINUTE:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>Asks the server for the bars of the request; the answer is spliced into the instrument's cache.</summary>
        internal void RequestHistorical(RequestBarArgs args)
        {
            // With no connection or no inum yet, the request is reported fulfilled at once with no
            // bars, so the instrument's pending request ends instead of waiting for an answer.
            if (!coreMain.Connected || args.Inst.LookupInum == 0)
            {
                if (log.IsDebugEnabled) log.Debug("Not asking the server for " + args);
                args.Inst.BarRequestFulfilled(args.MessageID);
                return;
            }
            DateTime start = args.StartTime, end = args.EndTime;
            uint maxBars = 0;
            // BarsBack opens the start to MinValue and caps the count. For example, NumBars 100
            // with end 15:00 sends MinValue, 15:00 and 100. BarsFwd opens the end instead.
            // StartEnd keeps both times and sends a count of 0.
            if (args.Type == RequestBarArgs.RqstType.BarsBack)
            {
                start = DateTime.MinValue;
                maxBars = (uint)args.NumBars;
            }
            else if (args.Type == RequestBarArgs.RqstType.BarsFwd)
            {
                end = DateTime.MaxValue;
                maxBars = (uint)args.NumBars;
            }
            SendBarsRqst(args, start, end, maxBars);
        }

        private void SendBarsRqst(RequestBarArgs args, DateTime start, DateTime end, uint maxBars)
        {
            BarBatch batch = new BarBatch();
            batch.Args = args;
            BaseClientSynchRqst rqst;
            if (args.BarWidth == BaseInst.PrimitiveBarWidth.TIME_AND_SALES || args.BarWidth == BaseInst.PrimitiveBarWidth.ZERO_MINUTE)
            {
                // no bars of these widths on the server: its ticks, asked as the gateway asks them (bars back: back from the reference time)
                bool sales = args.BarWidth == BaseInst.PrimitiveBarWidth.TIME_AND_SALES, back = args.Type == RequestBarArgs.RqstType.BarsBack;
                // A back request passes the end time first and MinValue second. A forward request
                // passes start and end. The message id travels as text.
                GetTicksRqst ticks = new GetTicksRqst(args.Inst.LookupInum, back ? end : start, back ? DateTime.MinValue : end, maxBars, sales ? (byte)30 : (byte)14, sales ? 22u : 32768u, args.Inst.Id, args.MessageID.ToString());
                // A count of 0 uses the constructor without count and direction; otherwise the
                // count and the back flag go to the tick batch.
                batch.Ticks = maxBars == 0 ? new GetTickRespBatch(coreMain, ticks, BarCache.BarWidthValOf(args.BarWidth))
                    : new GetTickRespBatch(coreMain, ticks, BarCache.BarWidthValOf(args.BarWidth), maxBars, back);
                // UpdateBarCache fills this cache in AddTicksResp before BatchRead reads it.
                batch.Cache = batch.Ticks.BatchBarCache;
                rqst = ticks;
            }
            else
            {
                rqst = new GetBarsRqst(args.Inst.LookupInum, maxBars, start, end, ServerBarWidth(args.BarWidth), args.Inst.Id, args.MessageID.ToString());
                // An empty cache, filled by AddBarsResp when the times segment arrives.
                batch.Cache = new BarCache(coreMain, BarCache.BarWidthValOf(args.BarWidth));
            }
            // Stored before sending, so an answer that comes back quickly still finds its batch.
            barBatches[rqst] = batch;
            coreMain.MsgSender.SendMsgToServer(rqst);
        }

        /// <summary>Reads one GetBarsResp of a batch: the header, then opens, closes, highs, lows, open interests, ticks or volumes and times.</summary>
        private void AddBarsResp(GetBarsResp resp)
        {
            BarBatch batch;
            // Answers to unknown requests, or to requests already finished or cleared by
            // ResetInsts, are dropped.
            if (resp.Rqst == null || !barBatches.TryGetValue(resp.Rqst, out batch))
                return;
            bool useDays = batch.Args.BarWidth == BaseInst.PrimitiveBarWidth.DAILY;
            // Reads the current step, then advances Field, so each segment moves one step.
            // Example: a header with Count 50 sets Field to 1, six segments fill the arrays, and
            // the times segment builds 50 bars. With Count 0, Field jumps from 1 to 8 and the
            // arrays are never read.
            switch (batch.Field++)
            {
                case 0:
                    batch.Count = resp.Count;
                    batch.NextStartTime = resp.NextStartTime;
                    if (batch.Count == 0)
                        batch.Field = 8;
                    break;
                case 1: batch.Open = resp.getDataInt(); break;
                case 2: batch.Close = resp.getDataInt(); break;
                case 3: batch.High = resp.getDataInt(); break;
                case 4: batch.Low = resp.getDataInt(); break;
                case 5: batch.OpenInt = resp.getDataInt(); break;
                case 6: batch.TicksOrVol = resp.getDataInt(); break;
                case 7:
                    batch.Times = resp.getTimes(useDays);
                    // Open, close, high, low and volume are indexed as if they hold at least as
                    // many entries as the loop runs. Open interest is checked, so when it is
                    // missing the bar keeps its default.
                    for (int i = 0; i < batch.Count && i < batch.Times.Length; i++)
                    {
                        PlainBar bar = new PlainBar(batch.Times[i]);
                        bar.Open = batch.Open[i];
                        bar.High = batch.High[i];
                        bar.Low = batch.Low[i];
                        bar.Close = batch.Close[i];
                        bar.TicksOrVol = batch.TicksOrVol[i];
                        if (batch.OpenInt != null && batch.OpenInt.Length > i)
                            bar.OpenInterest = batch.OpenInt[i];
                        batch.Cache.AddBar(bar);
                    }
                    break;
            }
            // The batch finishes only once Field has reached 8 and the segment's SignalBit is
            // clear. Later segments fall past the switch untouched and repeat this test.
            if (batch.Field < 8 || resp.SignalBit)
                return;
            BatchRead(resp.Rqst, batch);
        }

        /// <summary>Reads one GetTicksResp of a batch: the header, then the selected items; a failure ends the request without ticks.</summary>
        private void AddTicksResp(GetTicksResp resp)
        {
            BarBatch batch;
            if (resp.Rqst == null || !barBatches.TryGetValue(resp.Rqst, out batch))
                return;
            // On a failure nothing is added, and NextStartTime keeps its MinValue default, so
            // BatchRead fulfils the request with whatever the cache holds.
            if (resp.wasSuccessful())
            {
                batch.Ticks.Add(resp, coreMain.FlexLargeVol);
                // An incomplete tick batch waits for more responses.
                if (!batch.Ticks.IsCompletedBatch())
                    return;
                batch.Ticks.UpdateBarCache();
                // MoreDataOnServer decides whether BatchRead asks for the rest; MinValue tells it
                // that nothing is left.
                batch.NextStartTime = batch.Ticks.MoreDataOnServer() ? batch.Ticks.GetNextStartTime() : DateTime.MinValue;
            }
            BatchRead(resp.Rqst, batch);
        }

        /// <summary>A batch read whole: its bars go into the instrument's cache (none when it has none), the rest is asked for or the request fulfilled.</summary>
        private void BatchRead(BaseClientSynchRqst rqst, BarBatch batch)
        {
            BarBatch done;
            // Removed first, so any late segment of this request is ignored.
            barBatches.TryRemove(rqst, out done);
            RequestBarArgs args = batch.Args;
            // Only StartEnd requests are continued; BarsBack and BarsFwd end with what came.
            if (batch.NextStartTime != DateTime.MinValue && batch.NextStartTime <= args.EndTime
                && args.Type == RequestBarArgs.RqstType.StartEnd)
            {
                // more on the server: splice what came and ask for the rest
                if (batch.Cache.Count > 0)
                    args.Inst.SpliceBarCache(batch.Cache, args.StartTime, batch.NextStartTime, -1);
                // Example: asking for 09:00 to 17:00 when the server stops at a NextStartTime of
                // 13:00. The bars from 09:00 are spliced with message id -1, and a new request for
                // 13:00 to 17:00 keeps the original MessageID with a count of 0. Only the final
                // splice and BarRequestFulfilled carry the real id.
                SendBarsRqst(new RequestBarArgs(args.Inst, batch.NextStartTime, args.EndTime, args.BarWidth, args.MessageID, args.Type),
                    batch.NextStartTime, args.EndTime, 0);
                return;
            }
            DateTime start = args.StartTime, end = args.EndTime;
            // The splice covers only the bars that came. For BarsBack it starts at the oldest bar
            // received, and for BarsFwd it ends at the newest. An empty cache splices nothing.
            if (batch.Cache.Count > 0)
            {
                if (args.Type == RequestBarArgs.RqstType.BarsBack)
                    start = batch.Cache.OldestBar.Time;
                if (args.Type == RequestBarArgs.RqstType.BarsFwd)
                    end = batch.Cache.NewestBar.Time;
                args.Inst.SpliceBarCache(batch.Cache, start, end, args.MessageID);
            }
            // Reached for every finished request, with or without bars.
            args.Inst.BarRequestFulfilled(args.MessageID);
        }

        #endregion

        #region responses and notices

        internal void HandleResponse(BaseServerSynchResp resp)
        {
            try
            {
                // Typed responses are tested first, then by the request's type. A response that
                // arrived only as its base type is rebuilt from its bytes (the "as X ?? new
                // X(resp.Bytes)" pattern).
                if (resp is GetBarsResp)
                    AddBarsResp((GetBarsResp)resp);
                else if (resp is GetTicksResp)
                    AddTicksResp((GetTicksResp)resp);
                else if (resp is GetHolidaysResp)
                    HolidayCollection.Instance.Parse((GetHolidaysResp)resp);
                else if (resp.Rqst is GetExchangeInfoRqst)
                    ExchangeCollection.Instance.Parse(resp as GetExchangeInfoResp ?? new GetExchangeInfoResp(resp.Bytes));
                else if (resp.Rqst is GetSymbolRqst)
                    OnSymbolResp((GetSymbolRqst)resp.Rqst, resp);
                else if (resp.Rqst is GetContractRqst)
                    OnContractResp((GetContractRqst)resp.Rqst, resp);
                else if (resp.Rqst is QMacrosRqst)
                    OnQMacroResp((QMacrosRqst)resp.Rqst, resp as QMacroResp ?? new QMacroResp(resp.Bytes));
                else if (NewsHandlerOf(resp.Rqst) != null)
                {
                    // NewsHandlerOf is evaluated again here because the branch test did not keep
                    // its result.
                    NewsMessageHandler handler = NewsHandlerOf(resp.Rqst);
                    // Run on the core's delegate queue, which skips the delegate if the handler is
                    // disposed by then.
                    coreMain.CoreDQ.Enqueue(handler.NewsResponseDelegate, (IAspenDisposable)handler, resp);
                }
                else if (resp.Rqst is GetXTickerRqst && ((GetXTickerRqst)resp.Rqst).Handler != null)
                {
                    XTickerHandler handler = ((GetXTickerRqst)resp.Rqst).Handler;
                    coreMain.CoreDQ.Enqueue(handler.XTickerResponseDelegate, handler, resp);
                }
                else if (resp.Rqst is GetPredefXTicker && ((GetPredefXTicker)resp.Rqst).Handler != null)
                {
                    XTickerHandler handler = ((GetPredefXTicker)resp.Rqst).Handler;
                    // A rebuilt predefined answer gets the request set on it, as a typed answer
                    // would have.
                    GetPredefXTickerResp predefs = resp as GetPredefXTickerResp ?? new GetPredefXTickerResp(resp.Bytes) { Rqst = resp.Rqst };
                    coreMain.CoreDQ.Enqueue(handler.PredefXTickerResponseDelegate, handler, predefs);
                }
            }
            catch (Exception e)
            {
                // Only this response is lost; the caller keeps handling the others.
                log.Error("Can't handle " + resp + ": " + e, e);
            }
        }

        internal void HandleNotice(BaseServerNotice notice)
        {
            if (notice is XTickerNotice)
            {
                List<object> handlers;
                // A copy is taken under the lock, so handlers can register or deregister while
                // their delegates are being queued.
                lock (xtickerHandlers) handlers = new List<object>(xtickerHandlers);
                foreach (XTickerHandler handler in handlers)
                    coreMain.CoreDQ.Enqueue(handler.XTickerNoticeDelegate, handler, notice);
                return;
            }
            if (notice is NewsNotice || notice is NewsNotifyNotice || notice is NewsDeleteNotice)
            {
                List<object> handlers;
                lock (newsHandlers) handlers = new List<object>(newsHandlers);
                foreach (NewsMessageHandler handler in handlers)
                    coreMain.CoreDQ.Enqueue(handler.NewsNoticeDelegate, (IAspenDisposable)handler, notice);
                return;
            }
            if (notice is FlexContractUpdateNotice)
            {
                // Flex updates are applied right away on the calling thread, not through the
                // queue.
                ApplyFlexNotices((FlexContractUpdateNotice)notice);
                return;
            }
            if (notice is ClosureNotice)
            {
                log.Info("Server closes the connection: " + notice);
                // The only effect is storing the notice's text as the connection string.
                coreMain.ConInfo.SetConnectionStr(((ClosureNotice)notice).Text);
            }
        }

        /// <summary>The news handler that asked for a news index, story information or a story.</summary>
        private static NewsMessageHandler NewsHandlerOf(BaseClientSynchRqst rqst)
        {
            // Returns null for other request kinds, for a null handler, or for a handler that
            // isn't a NewsMessageHandler.
            IAspenDisposable handler = null;
            if (rqst is GetNewsIndexRqst)
                handler = ((GetNewsIndexRqst)rqst).Handler;
            else if (rqst is GetStoryInfoRqst)
                handler = ((GetStoryInfoRqst)rqst).Handler;
            else if (rqst is GetNewsStoryRqst)
                handler = ((GetNewsStoryRqst)rqst).Handler;
            else if (rqst is GetNumberedStoryRqst)
                handler = ((GetNumberedStoryRqst)rqst).Handler;
            return handler as NewsMessageHandler;
        }

        internal void RegisterNewsHandler(object handler)
        {
            lock (newsHandlers) newsHandlers.Add(handler);
        }

        internal void DeregisterNewsHandler(object handler)
        {
            lock (newsHandlers) newsHandlers.Remove(handler);
        }

        internal void RegisterXTickerHandler(object handler)
        {
            lock (xtickerHandlers) xtickerHandlers.Add(handler);
        }

        internal void DeregisterXTickerHandler(object handler)
        {
            lock (xtickerHandlers) xtickerHandlers.Remove(handler);
        }

        /// <summary>The time-series service: no such service on this server; the answer says so.</summary>
        internal void SendTimeSeriesSvcRqst(string jsonData)
        {
            // Nothing is sent: the callback gets the caller's data, an empty string and true at
            // once.
            if (coreMain.TimeSeriesRespCB != null)
                coreMain.TimeSeriesRespCB(jsonData, "", true);
        }

        #endregion

        #region instruments

        private readonly List<InstrumentHandler> instHandlers = new List<InstrumentHandler>();
        // the real-time updates asked for an instrument not found yet: original, flex
        private readonly ConcurrentDictionary<int, bool[]> pendingWatches = new ConcurrentDictionary<int, bool[]>();

        internal void RegisterInstrumentHandler(InstrumentHandler handler)
        {
            lock (instHandlers) instHandlers.Add(handler);
        }

        internal void DeregisterInstrumentHandler(InstrumentHandler handler)
        {
            lock (instHandlers) instHandlers.Remove(handler);
        }

        /// <summary>
        /// The core's instrument of a symbol; a new one is kept and looked up on the server (its symbol, then its
        /// contract), its handlers told when it is found or not and when its data comes.
        /// </summary>
        internal Instrument FindOrLookUpInstrument(string symbol)
        {
            Instrument inst;
            lock (instruments)
            {
                // Find and insert share one lock; the server lookup runs outside it.
                inst = instruments.FindSymbol(symbol);
                if (inst != null)
                    return inst;
                inst = new Instrument(coreMain, symbol);
                instruments.Update(inst);
            }
            LookUp(inst);
            return inst;
        }

        /// <summary>Asks the server for the instrument's number (when connected and not asked already).</summary>
        internal void LookUp(Instrument inst)
        {
            // A non-zero inum means the instrument is already found. The outstanding flag stops a
            // second GetSymbolRqst until OnSymbolResp clears it.
            if (!coreMain.Connected || inst.FindInstRqstOutstanding || inst.LookupInum != 0)
                return;
            inst.FindInstRqstOutstanding = true;
            coreMain.MsgSender.SendMsgToServer(new GetSymbolRqst(inst.LookupSymbol, inst.Id, false, null));
        }

        /// <summary>Asks for the instrument's real-time updates: now when it is found, else once it is.</summary>
        internal void WatchInstrument(BaseInst baseInst, bool originalRealTime, bool flexRealTime)
        {
            Instrument inst = baseInst as Instrument;
            if (inst == null)
                return;
            // The flags are kept by instrument id, and a later call overwrites earlier ones.
            // OnSymbolResp takes them when the symbol is found.
            if (inst.LookupInum == 0)
            {
                pendingWatches[inst.Id] = new[] { originalRealTime, flexRealTime };
                LookUp(inst);
                return;
            }
            SendContractRqst(inst, originalRealTime, flexRealTime);
        }

        private void SendContractRqst(Instrument inst, bool originalRealTime, bool flexRealTime)
        {
            // Without a connection nothing is sent and the outstanding flag is left as it was.
            if (!coreMain.Connected)
                return;
            inst.GetConRqstOutstanding = true;
            coreMain.MsgSender.SendMsgToServer(new GetContractRqst(inst.LookupInum, originalRealTime, flexRealTime, inst.Id, false, null));
        }

        private void OnSymbolResp(GetSymbolRqst rqst, BaseServerSynchResp resp)
        {
            // Found by the id the request carries, because the instrument may have had no inum
            // when the request was sent.
            Instrument inst = instruments.Find(rqst.InstId);
            if (inst == null)
                return;
            inst.FindInstRqstOutstanding = false;
            GetSymbolResp symbolResp = resp as GetSymbolResp ?? new GetSymbolResp(resp.Bytes);
            // A successful answer with inum 0 also counts as not found.
            if (!resp.wasSuccessful() || symbolResp.Inum == 0)
            {
                string reason = "Symbol " + rqst.Symbol + " not found (" + resp.ServiceRetCode + ")";
                inst.SetNotFound(inst.LookupSymbol, reason);
                NotifyInstChanged(inst, InstEventArgs.ChangedVals.INST_STATE, reason);
                return;
            }
            // The switch, the found state and the update happen under one lock, so lookups by inum
            // see the new number together with the found state.
            lock (instruments)
            {
                instruments.SwitchInums(inst, symbolResp.Inum);
                inst.SetFound(symbolResp.Inum);
                instruments.Update(inst);
            }
            NotifyInstChanged(inst, InstEventArgs.ChangedVals.INST_STATE, null);
            bool[] watch;
            pendingWatches.TryRemove(inst.Id, out watch);
            // The contract is asked for even without a pending watch, with both flags false, so
            // the instrument gets its data.
            SendContractRqst(inst, watch != null && watch[0], watch != null && watch[1]);
        }

        private void OnContractResp(GetContractRqst rqst, BaseServerSynchResp resp)
        {
            Instrument inst = instruments.Find(rqst.InstId);
            if (inst == null)
                return;
            inst.GetConRqstOutstanding = false;
            // A failure is only logged; the instrument keeps its state and any data it had.
            if (!resp.wasSuccessful())
            {
                log.Warn("No contract of " + inst.LookupSymbol + " (" + resp.ServiceRetCode + ")");
                return;
            }
            GetContractResp contract = resp as GetContractResp ?? new GetContractResp(resp.Bytes);
            InstrumentData data = contract.BuildInstrument();
            if (data == null)
                return;
            // The second argument is true only when the instrument had no data yet.
            inst.ApplyInstrumentData(data, inst.InstData == null, 0);
            NotifyInstChanged(inst, InstEventArgs.ChangedVals.INST_DATA, null);
            if (inst.StillWatching && inst.State != InstState.WATCHING)
            {
                // watched before it was found: watched now that its contract came (as the gateway's contract answer does)
                inst.SetWatching();
                NotifyInstChanged(inst, InstEventArgs.ChangedVals.INST_STATE, null);
            }
        }

        private void NotifyInstChanged(BaseInst inst, InstEventArgs.ChangedVals what, string message)
        {
            List<InstrumentHandler> handlers;
            // A copy is taken under the lock, so handlers can change the list while being
            // notified.
            lock (instHandlers) handlers = new List<InstrumentHandler>(instHandlers);
            foreach (InstrumentHandler handler in handlers)
                handler.OnInstChanged(inst, what, message);
        }

        /// <summary>Stops the server's updates of the instruments nobody watches any more.</summary>
        internal void FlushStopUnwatchedSymbols()
        {
            List<int> inums = new List<int>();
            foreach (Instrument inst in instruments.GetAllInsts())
            {
                // Collected into a single StopUpdatesRqst. Nothing is sent when the list is empty
                // or there is no connection.
                if (!inst.StillWatching && inst.LookupInum != 0)
                    inums.Add(inst.LookupInum);
            }
            if (inums.Count > 0 && coreMain.Connected)
                coreMain.MsgSender.SendMsgToServer(new StopUpdatesRqst(inums.ToArray()));
        }

        internal void SendStopUpdatesAll()
        {
            List<int> inums = new List<int>();
            foreach (Instrument inst in instruments.GetAllInsts())
            {
                // Every instrument that has an inum, whether or not it is watched.
                if (inst.LookupInum != 0)
                    inums.Add(inst.LookupInum);
            }
            if (inums.Count > 0 && coreMain.Connected)
                coreMain.MsgSender.SendMsgToServer(new StopUpdatesRqst(inums.ToArray()));
        }

        /// <summary>After the connection was lost: the instruments wait to be found again.</summary>
        internal void ResetInsts()
        {
            // Dropping the batches makes answers to earlier requests ignored. Each instrument then
            // waits under its symbol to be found again.
            barBatches.Clear();
            foreach (Instrument inst in instruments.GetAllInsts())
                inst.SetPending(inst.LookupSymbol);
        }

        internal bool doAudit()
        {
            return instruments.auditSymbolsAndInums();
        }

        internal void dumpTables()
        {
            instruments.dumpTables();
        }

        #endregion
    }
}
