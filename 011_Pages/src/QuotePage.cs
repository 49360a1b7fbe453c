/*
 * Keeps a quote page's list of instrument and macro symbols, parsed from a comma-separated string,
 * and has the instrument handler watch the matching instruments. Each parsed batch is queued as a
 * SymbolCollection. ProcessSymbols moves one batch at a time into pendingSymbols, resolves it and
 * starts watching it, and commits its found symbols into symbols, instruments and watchList only
 * once nothing in it is still pending. The handler's instrument and macro callbacks, wired in the
 * constructor, call ProcessSymbols again as states change, and that is what moves a batch from
 * pending to committed. A batch without a leading comma replaces the committed symbols, while one
 * with a leading comma adds to them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.Main;

namespace SelreVel.Quotes
{
    public class QuotePage
    {
        /// <summary>
        /// Passed to the instrument handler and used to raise global alert events.
        /// </summary>
        protected CoreMain coreMain;
        protected InstrumentHandler instHandler;
        /// <summary>
        /// The batch currently being resolved, or null when nothing is in flight; it stays here
        /// until it is no longer pending, and then its found symbols are committed.
        /// </summary>
        protected SymbolCollection pendingSymbols;
        /// <summary>
        /// Parsed batches waiting behind pendingSymbols, in input order; it is also the lock object
        /// for ProcessSymbols.
        /// </summary>
        protected Queue<SymbolCollection> symbolQueue = new Queue<SymbolCollection>();
        /// <summary>
        /// Committed symbols, keyed by text, so each text appears at most once.
        /// </summary>
        protected SymbolCollection symbols = new SymbolCollection();
        /// <summary>
        /// Filled together with watchList by AddSymbols and emptied together with it; neither list
        /// holds duplicates.
        /// </summary>
        protected List<IInstrument> instruments = new List<IInstrument>();
        protected List<IInstrument> watchList = new List<IInstrument>();
        /// <summary>
        /// Requested fields per symbol text; a symbol with no entry here is resolved but not passed
        /// to StartWatching.
        /// </summary>
        protected Dictionary<string, List<IQuoteField>> instFiedsOfSymbol = new Dictionary<string, List<IQuoteField>>();
        /// <summary>
        /// Per symbol text, the field ids that IsSnapshotField reports as snapshot fields.
        /// </summary>
        protected Dictionary<string, Dictionary<int, IQuoteField>> snapshotInstFieldsOfSymbol = new Dictionary<string, Dictionary<int, IQuoteField>>();

        public QuotePage(CoreMain coreMain)
        {
            this.coreMain = coreMain;
            // The handler calls back into OnInstChanged and OnQMacroChanged, and those callbacks
            // drive ProcessSymbols forward.
            instHandler = new InstrumentHandler(coreMain, new InstEventHandler(this.OnInstChanged), new QMacroEventHandler(this.OnQMacroChanged), this.Dispatcher);
        }

        /// <summary>
        /// Always null, so the handler is built without a dispatcher.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return null; }
        }

        /// <summary>
        /// The getter joins the committed texts with ", ", for example "A, B"; the setter parses a
        /// new list in SetSymbols.
        /// </summary>
        public string Symbols
        {
            get
            {
                StringBuilder s = new StringBuilder();
                foreach (var item in symbols)
                {
                    if (s.Length > 0)
                    {
                        s.Append(", ");
                    }
                    s.Append(item.Text);
                }
                return s.ToString();
            }
            set
            {
                this.SetSymbols(value);
            }
        }

        // This method will return all the symbols in watch list
        public List<string> GetWatchedSymbol()
        {
            // Returns the texts in committed order, or an empty list when nothing is committed.
            List<string> symbolsList = new List<string>();
            if (symbols != null)
            {
                foreach (var item in symbols)
                {
                    symbolsList.Add(item.Text);
                }
            }
            return symbolsList;
        }

        public string ExpandedSymbols
        {
            get
            {
                StringBuilder s = new StringBuilder();

                return s.ToString();
            }
        }


        /// <summary>
        /// Splits buf on commas that are outside round or square brackets. Example: ",A,B(1,2),C"
        /// is additive and leaves "A,B(1,2),C". The comma at index 1 yields A, the comma inside the
        /// brackets is skipped, the comma at index 8 yields B(1,2), and the tail adds C. Empty
        /// items from doubled commas are skipped, and spaces are kept as part of the text.
        /// </summary>
        private void SetSymbols(string buf)
        {
            // Null or empty input leaves the page unchanged.
            if (buf == null || buf.Length == 0)
            {
                return;
            }

            // SplitString
            List<string> newSymStrs = new List<string>();
            Int32 brCount = 0;
            Int32 start = 0;

            // A leading comma marks the batch as additive, so it is merged into the committed
            // symbols instead of replacing them.
            bool isAdditive = (buf[0] == ',');
            if (isAdditive)
                buf = buf.Substring(1);

            Int32 len = buf.Length;
            for (Int32 i = 0; i < len; i++)
            {
                char c = buf[i];
                if (c == '(' || c == '[')
                {
                    brCount++;
                    continue;
                }

                if (c == ')' || c == ']')
                {
                    brCount--;
                    continue;
                }

                if (c == ',' && brCount == 0)
                {
                    if (i > start)
                        newSymStrs.Add(buf.Substring(start, i - start));

                    start = i + 1;
                }
            }

            // Add
            if (start < len)
                newSymStrs.Add(buf.Substring(start));

            // If opening and closing brackets don't balance, the whole input is dropped and
            // nothing is queued.
            if (brCount == 0)
            {
                // Current symbol string is valid, go on converting symbol strings into symbols

                SymbolCollection syms = new SymbolCollection();
                syms.IsAdditive = isAdditive;
                foreach (string symStr in newSymStrs)
                {
                    // Keeps the first of any repeated text; adding a second Symbol with the same
                    // key would throw in the KeyedCollection.
                    if (!syms.Contains(symStr))
                        syms.Add(new Symbol(symStr, instHandler));
                }

                // A replacing batch makes earlier queued and in-flight batches irrelevant.
                // Clearing pendingSymbols lets ProcessSymbols start this batch at once instead of
                // waiting for the old one to stop pending.
                if (!isAdditive)
                {
                    // Clear quoted queue when the gotten symbols are not additive
                    symbolQueue.Clear();
                    pendingSymbols = null;
                }

                symbolQueue.Enqueue(syms);
                ProcessSymbols();
            }
        }

        /// <summary>
        /// Commits each symbol whose text isn't already committed. A macro contributes every
        /// instrument in its InstrumentList, and any other symbol contributes its single
        /// Instrument.
        /// </summary>
        protected void AddSymbols(SymbolCollection newSymbols)
        {
            foreach (var item in newSymbols)
            {
                if (!symbols.Contains(item.Text))
                {
                    symbols.Add(item);
                    if (item.IsQMacro)
                    {
                        foreach (IInstrument inst in item.InstrumentList)
                        {
                            AddInstrument(inst);
                            AddToWatchList(inst);
                        }
                    }
                    else
                    {
                        AddInstrument(item.Instrument);
                        AddToWatchList(item.Instrument);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes and drops every committed symbol, then stops watching and clears all
        /// instruments.
        /// </summary>
        protected void RemoveSymbols()
        {
            foreach (var item in symbols)
            {
                item.Dispose();
            }
            symbols.Clear();
            RemoveInstruments();
        }

        /// <summary>
        /// Stops watching the symbol's instruments and disposes it before removing it by key; an
        /// unknown text changes nothing.
        /// </summary>
        protected void RemoveSymbol(string symbolStr)
        {
            //Remove symbol from Symbols collection
            foreach (var item in symbols)
            {
                if (item.Text == symbolStr)
                {
                    RemoveInstrument(item);
                    item.Dispose();
                }
            }
            symbols.Remove(symbolStr);
        }

        /// <summary>
        /// Returns a copy of the field list for the symbol text, or null when none was registered.
        /// </summary>
        protected IQuoteField[] GetFields(string symbol)
        {
            if (instFiedsOfSymbol.ContainsKey(symbol))
            {
                return instFiedsOfSymbol[symbol].ToArray();
            }
            return null;
        }

        /// <summary>
        /// True only when the symbol has a snapshot map that contains the field's id.
        /// </summary>
        protected bool IsSnapshotField(string symbol, InstField field)
        {
            if (snapshotInstFieldsOfSymbol.ContainsKey(symbol) && snapshotInstFieldsOfSymbol[symbol].ContainsKey(field.Id))
            {
                return true;
            }
            return false;
        }

        // This Method will start to process the symbol
        protected void ProcessSymbols()
        {
            // the instruments' events come on the core's thread here (no dispatcher): one at a time
            lock (symbolQueue)
            {
            // Goes on only when no batch is in flight or the in-flight batch has finished
            // resolving; otherwise the call does nothing and a later event retries.
            if (pendingSymbols == null || !pendingSymbols.IsPending)
            {
                // Process existing queue
                if (pendingSymbols != null)
                {
                    // Not-found symbols are filtered out while the batch keeps its additive flag;
                    // if none were found, the batch is discarded and nothing is committed.
                    if (pendingSymbols.HasNotFound)
                    {
                        // Remove symbols not found
                        SymbolCollection syms = new SymbolCollection();
                        syms.IsAdditive = pendingSymbols.IsAdditive;
                        foreach (var item in pendingSymbols)
                        {
                            if (item.IsFound)
                            {
                                syms.Add(item);
                            }
                        }
                        pendingSymbols = syms.Count > 0 ? syms : null;
                    }

                    if (pendingSymbols != null)
                    {
                        // Remove symbols and add new ones
                        if (!pendingSymbols.IsAdditive)
                        {
                            // A replacing batch clears all committed symbols and their watches
                            // before its own are added.
                            RemoveSymbols();
                        }
                        AddSymbols(pendingSymbols);
                    }
                }

                // The next batch becomes pending and is resolved; it is committed on a later call,
                // once its IsPending is false.
                if (symbolQueue.Count > 0)
                {
                    // Setup a new queue
                    pendingSymbols = symbolQueue.Dequeue();
                    pendingSymbols.Evaluate();
                    Dictionary<IInstrument, IQuoteField[]> watchInstruments = new Dictionary<IInstrument, IQuoteField[]>();
                    foreach (var item in pendingSymbols)
                    {
                        // Retrieve user's selection (fields) by item's symbol                       
                        IQuoteField[] fields = GetFields(item.Text);
                        // Only symbols with a resolved single instrument and registered fields are
                        // watched here, and macro symbols have no single Instrument.
                        if (item.Instrument != null && fields != null)
                        {
                            instHandler.SetFlexRealTime(item.Instrument, pendingSymbols.IsFlexRealTime);
                            watchInstruments.Add(item.Instrument, fields);
                            NotifyAllWatchedFieldsInMTABAndFund(item, fields);
                        }
                    }

                    if (watchInstruments.Count > 0)
                    {
                        // The handler receives the batch's flex-real-time flag negated as its
                        // second argument.
                        instHandler.StartWatching(watchInstruments, !pendingSymbols.IsFlexRealTime);
                    }

                }
                else
                {
                    // With the queue empty, the committed batch is released and pendingSymbols
                    // returns to null.
                    pendingSymbols = null;
                }
            }
            }
        }

        // Property of Watch List
        public IInstrument[] Instruments
        {
            // Returns a copy, so callers can't change watchList through it.
            get { return watchList.ToArray(); }
        }

        private void AddInstrument(IInstrument inst)
        {
            if (!instruments.Contains(inst))
            {
                instruments.Add(inst);
            }
        }


        private void AddToWatchList(IInstrument inst)
        {
            // With no handler, the watch list is left unchanged.
            if (instHandler == null)
            {
                // QuotePage has been closed
                return;
            }

            if (!watchList.Contains(inst))
            {
                watchList.Add(inst);
            }
        }

        /// <summary>
        /// Ends watching and removes every instrument of the symbol; does nothing when instHandler
        /// is null.
        /// </summary>
        private void RemoveInstrument(Symbol symbol)
        {
            if (instHandler != null)
            {
                if (symbol.IsQMacro)
                {
                    foreach (IInstrument inst in symbol.InstrumentList)
                    {
                        instHandler.EndWatching(inst);
                        watchList.Remove(inst);
                        instruments.Remove(inst);
                    }
                }
                else
                {
                    instHandler.EndWatching(symbol.Instrument);
                    watchList.Remove(symbol.Instrument);
                    instruments.Remove(symbol.Instrument);
                }
            }
        }

        private void RemoveInstruments()
        {
            if (instHandler != null)
            {
                // The copy is a separate list, so the Clear below doesn't change what EndWatching
                // was given.
                instHandler.EndWatching(new List<IInstrument>(watchList));
            }

            watchList.Clear();
            instruments.Clear();
        }

        /// <summary>
        /// Empty hook, called for each watched symbol and its fields as a batch starts; subclasses
        /// can override it.
        /// </summary>
        protected virtual void NotifyAllWatchedFieldsInMTABAndFund(Symbol symInst, IQuoteField[] instFields)
        {
        }

        // This Method will be directed to InstrumentState Change Event
        protected virtual void OnInstChanged(object sender, InstEventArgs e)
        {
            IInstrument inst = e.BaseInst;
            var changedVals = e.WhatChanged;
            // Events that changed nothing are ignored.
            if (changedVals == InstEventArgs.ChangedVals.NONE)
                return;

            // Any settled state may finish the pending batch, so each one retries ProcessSymbols;
            // other states, such as pending, are ignored.
            switch (e.State)
            {
                case InstState.STATE_READY:     // Instrument State Ready (InstState = 2)
                case InstState.STATE_UPDATED:   // Instrument State Updated (InstState = 3)
                case InstState.STATE_DEAD:      // Instrument State Dead (InstState = 4)
                    ProcessSymbols();
                    break;

                case InstState.STATE_NOT_FOUND:
                    ProcessSymbols();
                    // The alert follows ProcessSymbols, where not-found symbols are filtered out
                    // of a finished batch; the timeout is 0.
                    ShowAlertMsg(inst.NotFoundReason, 0);
                    break;
            }
        }

        public bool IsQMacro(string str)
        {
            return InstrumentHandler.IsQMacroSymbol(str);
        }

        protected virtual void OnQMacroChanged(object sender, QMacroEventArgs e)
        {
            QMacro qMacro = e.MyQMacro;
            var changedVals = e.WhatChanged;
            if (changedVals == QMacroEventArgs.ChangedVals.NONE)
                return;
            if (e.State == QMacro.QMacroState.STATE_READY)
            {
                // Only a macro in the in-flight batch is handled, and events for other macros are
                // ignored.
                if (pendingSymbols != null && pendingSymbols.Contains(qMacro.Symbol))
                {
                    Symbol sym = pendingSymbols[qMacro.Symbol];
                    // List<IInstrument>(ICollection<IInstrument>)
                    List<IInstrument> listInst = new List<IInstrument>(e.SortedInstruments.Count);
                    foreach (IInstrument inst in e.SortedInstruments)
                    {
                        listInst.Add(inst);
                    }
                    // List<IInstrument>(ICollection<IInstrument>)
                    sym.InstrumentList = listInst;
                    ProcessSymbols();
                }
            }
            else if (e.State == QMacro.QMacroState.STATE_NOT_FOUND)
            {
                // A missing macro also retries the batch, and then its message is shown with
                // timeout 0.
                ProcessSymbols();
                ShowAlertMsg(e.Message, 0);
            }
        }

        // This Method will send up date action to QuotePageManager
        public Action UpdateHandler { get; set; }

        internal void Update()
        {
            // Calls the handler the owner set, if any; with none set, this does nothing.
            if (UpdateHandler != null)
            {
                UpdateHandler();
            }
        }

        internal void ShowAlertMsg(string msg, int timeout)
        {
            // Raises the global alert event with the message, the timeout and false.
            coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.SHOW_ALERT_MSG, new AlertMsgEventArgs(msg, timeout, false));
        }
    }
}
