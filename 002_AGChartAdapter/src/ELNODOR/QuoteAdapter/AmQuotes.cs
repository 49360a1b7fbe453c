/*
 * Turns instrument and ranking events into text responses for a client, sent through AMQuoteHub.
 * Watch requests come in through StartWatchingSymbols, AddWatchingSymbols or
 * AddWatchingSymbolsWithDifferentFields. Each records the fields wanted per symbol in the
 * inherited instFiedsOfSymbol, and snapshot fields in snapshotInstFieldsOfSymbol, then enqueues a
 * SymbolCollection, calls ProcessSymbols and pushes the current values at once. Later,
 * OnInstChanged sends state messages and changed fields, and OnQMacroChanged turns a sorted
 * ranking into its member list and watches those members. Quote responses render values with
 * ConvertAMFieldValue and translate the lookup symbol through AMExtSymbolController; a null result
 * means nothing is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelreVel.Quotes;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.BaseCache.Instruments;

using SelreVel.Core;

namespace ELNODOR.QuoteAdapter
{
    public class AMQuoteManager : QuotePage
    {
        #region Constructor

        /// <summary>
        /// Destination for every response; each send below checks it for null.
        /// </summary>
        private AMQuoteHub _quoteHub = null;
        /// <summary>
        /// Owns the extension symbol map used to translate symbols in outgoing quote and ranking
        /// responses.
        /// </summary>
        private AMExtSymbolController _extensionController = null;

        /// <summary>
        /// quoteHub must be non-null here, since its Client.CoreMain is read for the base
        /// constructor.
        /// </summary>
        public AMQuoteManager(AMQuoteHub quoteHub) : base(quoteHub.Client.CoreMain)
        {

            _quoteHub = quoteHub;
            _extensionController = new AMExtSymbolController(this);

        }

        /// <summary>
        /// Renders one field update as the string sent to the client. InstrumentField is cast to
        /// InstField without a check, so both callers pass only updates whose field is an
        /// InstField.
        /// </summary>
        private string ConvertAMFieldValue(InstFieldUpdate update)
        {
            // This stays the result only for a time field that is a gap; every other branch
            // overwrites it.
            String value = "Gap";

            InstField field = (InstField)update.InstrumentField;

            if (update.FieldUpdate is TimeField)
            {
                TimeField timeField = update.FieldUpdate as TimeField;

                // A fixed en-US culture keeps the output the same on any machine, since the / in
                // the format takes the culture's date separator.
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");

                if (!timeField.IsGap)
                {

                    value = timeField.TimeValue.ToString("dd/MM/yyyy HH:mm:ss", cultureInfo);

                    // The leading t or f marks whether the time field is a date field.
                    if (timeField.IsDateField)
                    {
                        value = "t" + value;
                    }
                    else
                    {
                        value = "f" + value;
                    }
                }
            }
            else if (update.FieldUpdate is AspenPrice)
            {
                value = update.FieldUpdate.ToString();

                // A price that prints as N/A is sent as 0.0 rather than as text.
                if (value == "N/A")
                {
                    value = "0.0";
                }

            }
            else if (update.FieldUpdate is AspenScale)
            {
                // The scale enum is sent as its integer value.
                value = ((int)((AspenScale)update.FieldUpdate).Scale).ToString();
            }
            else if(field.Id == 420 || field.Id == 490)
            {
                // Ids 420 and 490 are read as an IntField; the value is narrowed to UInt16 and
                // decoded into trade flags using the connected server's build id and number, then
                // the flags' short names are joined with commas and no spaces.
                IntField intField = update.FieldUpdate as IntField;
                ServerVersionInfo versionInfo = coreMain.ConInfo.ConnectedServerVersion;
                InstEnums.TradeFlags[] tradeFlags = ((UInt16)intField.IntValue).ToTradeFlags(versionInfo.BuildID, versionInfo.BuildNumber);

                value = String.Join(",", Array.ConvertAll(tradeFlags, f => f.ToShortString()));
            }
            else
            {
                value = update.FieldUpdate.ToString();
            }

            return value;
        }

#endregion


        #region Watch Symbols
        /// <summary>
        /// Sends the current values of the given fields for one symbol; it runs right after a watch
        /// is set up and when full data arrives. It returns without sending when the symbol has no
        /// instrument, no instrument data or an unknown type, or when the handler reports no
        /// updates.
        /// </summary>
        protected override void NotifyAllWatchedFieldsInMTABAndFund(Symbol symInst, IQuoteField[] instFields)
        {
            IInstrument baseInst = symInst.Instrument;

            //the symbol may have been assigned a new instrument, so use the one currently held for it.
            if (symbols.Contains(symInst.Text))
            {
                baseInst = symbols[symInst.Text].Instrument;
            }

            if (baseInst == null || baseInst.InstData == null || baseInst.InstData.InstType == InstrumentType.UNKNOWN)
            {
                return;
            }

            Dictionary<int, String> dataChanges = new Dictionary<int, String>();

            // instHandler selects the updates for the requested fields from the instrument; null
            // entries and non-InstField entries in the result are skipped below.
            InstFieldUpdate[] actualUpdates = this.instHandler.GetRequiredFieldUpdate(baseInst, instFields);
            if (actualUpdates == null)
            {
                return;
            }

            foreach (InstFieldUpdate update in actualUpdates)
            {
                if (update != null && update.InstrumentField is InstField)
                {
                    InstField instField = (InstField)update.InstrumentField;
                    string value = ConvertAMFieldValue(update);

                    // Ids must be unique within the updates, since Dictionary.Add throws on a
                    // repeated key.
                    dataChanges.Add(instField.Id, value);
                }
            }

            if (dataChanges.Count > 0)
            {
                AspenQuoteDataResponse response = new AspenQuoteDataResponse();

                response.Symbol = GetActualSymbol(baseInst);
                response.UpdatedFieldValuePairs = dataChanges;

                // The response is sent only when there is a hub and a non-null translated symbol,
                // and it is disposed only after it has been sent.
                if (_quoteHub != null && response.Symbol != null)
                {
                    _quoteHub.SendDataResponseToClient(response);
                    response.Dispose();
                }

            }
        }

        private void NotifyAllWatchedFieldsInMTABAndFund(SymbolCollection newSymbols, IQuoteField[] instFields)
        {
            foreach (Symbol symInst in newSymbols)
            {
                NotifyAllWatchedFieldsInMTABAndFund(symInst, instFields);
            }
        }

        /// <summary>
        /// Records the fields a symbol is watched for. A new symbol takes the given list. For a
        /// known symbol, isAddField false clears the old list and swaps in the new one, while true
        /// appends only the fields not yet present, so repeated adds never duplicate a field.
        /// </summary>
        private void AddSymbolFieldsToWatchedList(String symbol, List<IQuoteField> instFields, bool isAddField)
        {
            if (!instFiedsOfSymbol.ContainsKey(symbol))
            {
                instFiedsOfSymbol.Add(symbol, instFields);
            }
            else
            {
                //不需要增加新的Fields,直接替换旧的field集合
                if (isAddField == false)
                {
                    instFiedsOfSymbol[symbol].Clear();
                    instFiedsOfSymbol[symbol] = instFields;
                }
                else //需要增加新的Fields,合并新旧Field集合
                {
                    // Each element is cast to InstField, so the list must hold only InstField
                    // items; lists from ConvertToInstFields do.
                    foreach (InstField field in instFields)
                    {
                        if (!instFiedsOfSymbol[symbol].Contains(field))
                        {
                            instFiedsOfSymbol[symbol].Add(field);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same replace-or-merge rule as the watched list, but keyed by field id. On a new or
        /// replaced entry instFields must not repeat an id, since Dictionary.Add throws; the merge
        /// branch skips ids already present instead.
        /// </summary>
        private void AddSymbolFieldsToSnapshotList(String symbol, List<IQuoteField> instFields, bool isAddField)
        {
            if (!snapshotInstFieldsOfSymbol.ContainsKey(symbol))
            {
                Dictionary<int, IQuoteField> fieldDict = new Dictionary<int, IQuoteField>();

                foreach (InstField field in instFields)
                {
                    fieldDict.Add(field.Id, field);
                }

                snapshotInstFieldsOfSymbol.Add(symbol, fieldDict);
            }
            else
            {
                //不需要增加新的Fields,直接替换旧的field集合
                if (isAddField == false)
                {
                    Dictionary<int, IQuoteField> fieldDict = new Dictionary<int, IQuoteField>();
                    foreach (InstField field in instFields)
                    {
                        fieldDict.Add(field.Id, field);
                    }

                    snapshotInstFieldsOfSymbol[symbol].Clear();
                    snapshotInstFieldsOfSymbol[symbol] = fieldDict;
                }
                else //需要增加新的Fields,合并新旧Field集合
                {
                    foreach (InstField field in instFields)
                    {
                        if (!snapshotInstFieldsOfSymbol[symbol].ContainsKey(field.Id))
                        {
                            snapshotInstFieldsOfSymbol[symbol].Add(field.Id, field);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps ids to fields and drops ids that InstField.GetInstField does not return. A null
        /// list yields the default pair SYMBOL and INST_DESCRIPTION, while an empty list yields an
        /// empty result.
        /// </summary>
        private List<IQuoteField> ConvertToInstFields(IList<int> watchedFields)
        {
            List<IQuoteField> newFieldList = new List<IQuoteField>();

            if (watchedFields != null)
            {
                foreach (int fieldId in watchedFields)
                {
                    InstField newField = InstField.GetInstField(fieldId);
                    if (newField != null)
                    {
                        newFieldList.Add(newField);
                    }
                }
            }
            else
            {
                newFieldList.Add(InstField.SYMBOL);
                newFieldList.Add(InstField.INST_DESCRIPTION);
            }

            return newFieldList;
        }

        /// <summary>
        /// Shared body of the two public watch calls. When isAddSymbol is true the collection is
        /// additive; when false, queued and pending work is discarded first. isAddField chooses
        /// merge or replace for the field lists, and isSnapshot also records the fields as snapshot
        /// fields. Field lists are filled before ProcessSymbols runs, and current values are pushed
        /// after it, reading those lists back.
        /// </summary>
        private void StartWatchingSymbols(IList<string> watchedSymbols, IList<int> watchedFields, bool isAddSymbol, bool isAddField, bool isSnapshot, bool isFlexRealTime)
        {
            // A null symbol list does nothing, leaving the queue and pending state untouched.
            if (watchedSymbols == null) return;

            SymbolCollection newSymbols = new SymbolCollection();
            newSymbols.IsAdditive = isAddSymbol;
            newSymbols.IsSnapshot = isSnapshot;
            newSymbols.IsFlexRealTime = isFlexRealTime;


            foreach (String symbol in watchedSymbols)
            {
                // Each symbol gets a fresh list because the stored list is later cleared or
                // extended for that symbol alone; one shared list would carry changes across
                // symbols.
                List<IQuoteField> newFieldList = ConvertToInstFields(watchedFields);
                //将symbol和Field 添加到symbols 和 instFiedsOfSymbol, 用于更新fields
                if (!newSymbols.Contains(symbol))
                {
                    // A symbol repeated in watchedSymbols is queued once, though its fields are
                    // recorded again on each repeat.
                    newSymbols.Add(new Symbol(symbol, this.instHandler));
                }

                AddSymbolFieldsToWatchedList(symbol, newFieldList, isAddField);

                if (isSnapshot)
                {
                    AddSymbolFieldsToSnapshotList(symbol, newFieldList, isAddField);
                }
            }

            // A non-additive request replaces the whole watch set, so work still queued or pending
            // from an earlier request is dropped before the new collection is enqueued.
            if (!isAddSymbol)
            {
                symbolQueue.Clear();
                pendingSymbols = null;
            }

            symbolQueue.Enqueue(newSymbols);
            ProcessSymbols();

            //update tthe field values to newly added symbols.
            foreach (Symbol symInst in newSymbols)
            {
                // Values are pushed at once instead of waiting for the next change; a symbol whose
                // instrument is not ready is skipped inside the notify call.
                if (instFiedsOfSymbol.ContainsKey(symInst.Text))
                {
                    List<IQuoteField> fieldList = instFiedsOfSymbol[symInst.Text];

                    NotifyAllWatchedFieldsInMTABAndFund(symInst, fieldList.ToArray());
                }
            }

        }

        /// <summary>
        /// Replaces both the symbol set and each symbol's field list. FilterExtensionFields may
        /// return fields as a new list without ids 200 to 380, or as [0]; a null fields stays null
        /// and so gets the default fields.
        /// </summary>
        internal void StartWatchingSymbols(IList<string> symbols, IList<int> fields, bool isSnapshot, bool isFlexRealTime)
        {
            _extensionController.FilterExtensionFields(symbols, ref fields);

            StartWatchingSymbols(symbols, fields, false, false, isSnapshot, isFlexRealTime);
        }

        /// <summary>
        /// Adds to the watch set and merges fields into any existing lists; the same extension
        /// field filtering applies.
        /// </summary>
        internal void AddWatchingSymbols(IList<string> symbols, IList<int> fields, bool isSnapshot, bool isFlexRealTime)
        {
            _extensionController.FilterExtensionFields(symbols, ref fields);

            StartWatchingSymbols(symbols, fields, true, true, isSnapshot, isFlexRealTime);
        }

        /// <summary>
        /// Adds symbols, each with its own field list, always additive and merging. Unlike the
        /// calls above, fields are not filtered, snapshot lists are not touched, the snapshot and
        /// flex real-time flags are not set, and nothing queued is cleared.
        /// </summary>
        internal void AddWatchingSymbolsWithDifferentFields(IDictionary<string, IList<int>> symbolFields)
        {
            SymbolCollection newSymbols = new SymbolCollection();
            newSymbols.IsAdditive = true;

            foreach (string symbol in  symbolFields.Keys)
            {
                if (!newSymbols.Contains(symbol))
                {
                    newSymbols.Add(new Symbol(symbol, this.instHandler));
                }

                List<IQuoteField> newFieldList = ConvertToInstFields(symbolFields[symbol]);
                AddSymbolFieldsToWatchedList(symbol, newFieldList, true);
            }

            symbolQueue.Enqueue(newSymbols);
            ProcessSymbols();

            //update tthe field values to newly added symbols.
            foreach (Symbol symInst in newSymbols)
            {
                if (instFiedsOfSymbol.ContainsKey(symInst.Text))
                {
                    List<IQuoteField> fieldList = instFiedsOfSymbol[symInst.Text];

                    NotifyAllWatchedFieldsInMTABAndFund(symInst, fieldList.ToArray());
                }
            }
        }

        /// <summary>
        /// Stops snapshot handling for the given symbols: with no removeFields the whole snapshot
        /// entry goes, otherwise only those ids. Symbols without a snapshot entry are ignored.
        /// </summary>
        public void EndSnapshotSymbols(IList<string> removeSymbols, IList<int> removeFields, bool isNotifyLastValue)
        {
            //Remove snapshot symbol from cache
            foreach (String symbol in removeSymbols)
            {
                if (snapshotInstFieldsOfSymbol.ContainsKey(symbol))
                {
                    if (removeFields == null || removeFields.Count == 0)
                    {
                        snapshotInstFieldsOfSymbol[symbol].Clear();
                        snapshotInstFieldsOfSymbol.Remove(symbol);
                    }
                    else
                    {
                        foreach (int field in removeFields)
                        {
                            if (snapshotInstFieldsOfSymbol[symbol].ContainsKey(field))
                            {
                                snapshotInstFieldsOfSymbol[symbol].Remove(field);
                            }
                        }
                    }
                }
            }

            // Re-sends the still watched fields of each symbol; symbols[symbol] is read only for
            // symbols that have a watched entry.
            if (isNotifyLastValue)
            {
                //media client need a notify to update the snapshot rest of snapshot symbol .
                foreach (String symbol in removeSymbols)
                {
                    if (instFiedsOfSymbol.ContainsKey(symbol))
                    {
                        List<IQuoteField> fieldList = instFiedsOfSymbol[symbol];
                        NotifyAllWatchedFieldsInMTABAndFund(symbols[symbol], fieldList.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Removes watches in two modes. With no removeFields, each listed symbol loses its field
        /// list, its subscription through RemoveSymbol and its extension mappings. With
        /// removeFields, the ids are taken out of the field list of every watched symbol, and the
        /// whole watched set is requeued as one non-additive collection.
        /// </summary>
        public void EndWatchingSymbols(IList<string> removeSymbols, IList<int> removeFields)
        {
            // Snapshot state is cleared first with notification off, so no last values are sent
            // from here.
            EndSnapshotSymbols(removeSymbols, removeFields, false);

            if (removeFields == null || removeFields.Count == 0)
            {
                foreach (String symbol in removeSymbols)
                {
                    if (instFiedsOfSymbol.ContainsKey(symbol))
                    {
                        instFiedsOfSymbol[symbol].Clear();
                        instFiedsOfSymbol.Remove(symbol);
                    }

                    RemoveSymbol(symbol);
                    _extensionController.UnsubscribeExtension(symbol);
                }
            }
            else
            {
                if (instFiedsOfSymbol.Count > 0)
                {
                    SymbolCollection tempSymbols = new SymbolCollection();
                    tempSymbols.IsAdditive = false;

                    foreach (string symbol in instFiedsOfSymbol.Keys)
                    {
                        List<IQuoteField> fieldList = instFiedsOfSymbol[symbol];
                        if (fieldList != null)
                        {
                            foreach (int fieldId in removeFields)
                            {
                                InstField removeField = InstField.GetInstField(fieldId);
                                if (removeField != null)
                                {
                                    instFiedsOfSymbol[symbol].Remove(removeField);
                                }
                            }

                            // Count is never negative, so every symbol with a non-null field list
                            // is requeued, including one whose list is now empty.
                            if (instFiedsOfSymbol[symbol].Count >= 0)
                            {
                                tempSymbols.Add(new Symbol(symbol, this.instHandler));
                            }
                        }

                    }

                    // The requeued collection replaces whatever was still queued or pending.
                    symbolQueue.Clear();
                    pendingSymbols = null;

                    symbolQueue.Enqueue(tempSymbols);
                    ProcessSymbols();

                }
            }
        }

        /// <summary>
        /// Drops every watch. Extension mappings of watched symbols are set to null rather than
        /// removed, so those extension symbols later translate to null and quotes for them are not
        /// sent.
        /// </summary>
        public void EndWatchingSymbols()
        {
            foreach (String symbol in instFiedsOfSymbol.Keys)
            {
                instFiedsOfSymbol[symbol].Clear();

                _extensionController.RemoveExtension(symbol);
            }

            foreach (String symbol in snapshotInstFieldsOfSymbol.Keys)
            {
                snapshotInstFieldsOfSymbol[symbol].Clear();
            }

            instFiedsOfSymbol.Clear();
            snapshotInstFieldsOfSymbol.Clear();
            symbolQueue.Clear();
            pendingSymbols = null;

            RemoveSymbols();

        }
        #endregion

        /// <summary>
        /// Uses the instrument's own ActualSymbol when it is non-empty; otherwise it resolves
        /// through the extension map, which returns mainRanking unless mainRanking is an extension
        /// of this instrument's lookup symbol.
        /// </summary>
        private string GetActualRankingSymbol(string mainRanking, IInstrument baseInst)
        {
            if (baseInst.InstData != null && baseInst.InstData.ActualSymbol != null && baseInst.InstData.ActualSymbol.Length > 0)
            {
                return baseInst.InstData.ActualSymbol;
            }
            else
            {
                return _extensionController.GetActualRankingSymbol(mainRanking, baseInst.LookupSymbol);
            }
        }

        /// <summary>
        /// Null for an instrument without a lookup symbol, and null for an extension symbol blanked
        /// by RemoveExtension; callers do not send in either case.
        /// </summary>
        private string GetActualSymbol(IInstrument baseInst)
        {
            if (baseInst.LookupSymbol == null || baseInst.LookupSymbol.Length == 0)
            {
                return null;
            }

            return _extensionController.GetMainSymbol(baseInst.LookupSymbol);
        }

        #region Event Process
        /// <summary>
        /// Reacts to instrument events. A state change sends a QUOTE response and then, depending
        /// on the state, calls ProcessSymbols again; a data change sends the changed fields that
        /// are not snapshot fields.
        /// </summary>
        protected override void OnInstChanged(Object sender, InstEventArgs e)
        {
            IInstrument baseInst = e.BaseInst;
            switch (e.WhatChanged)
            {
                // A CHART_UNAUTHORIZED message ends handling before any response is sent or
                // ProcessSymbols is called.
                case InstEventArgs.ChangedVals.INST_STATE:
                    //Security change about that Client do some operations when it don't have permission
                    if (e.Message == "CHART_UNAUTHORIZED")
                    {
                        return;
                    }

                    // INST_EMPTY sends nothing; any other state is reported by name, and
                    // INST_UNKNOWN also carries the instrument's NotFoundReason.
                    if (e.State != InstState.INST_EMPTY)
                    {
                        AspenSymbolResponse response = new AspenSymbolResponse();

                        response.MsgType = "QUOTE";
                        response.Symbol = GetActualSymbol(e.BaseInst);
                        response.State = e.State.ToString();
                        response.ErrorMessage = e.State == InstState.INST_UNKNOWN ? baseInst.NotFoundReason : "";

                        if (_quoteHub != null && response.Symbol != null)
                        {
                            _quoteHub.SendDataResponseToClient(response);
                        }
                    }

                    switch (e.State)
                    {
                        case InstState.INST_EMPTY:
                            break;
                        case InstState.INST_UNKNOWN:
                            ProcessSymbols();
                            break;
                        case InstState.INST_BASIC_DATA:
                        case InstState.INST_FULL_DATA:
                            // An instrument with extension symbols registers them first. Since
                            // SubscribeExtension returns false, ProcessSymbols still runs, but the
                            // immediate value push happens only on the other branch.
                            if (baseInst.InstData != null && baseInst.InstData.HasExtensionSymbol)    //this symbol has extension symbols.
                            {
                                if (!_extensionController.SubscribeExtension(baseInst.LookupSymbol, baseInst))
                                {
                                    ProcessSymbols();
                                }
                            }
                            else
                            {
                                ProcessSymbols();

                                //when all watching symbols are requested again with no field value, update the symbol fields immediately instead of waiting for the next value.
                                if (e.State == InstState.INST_FULL_DATA && instFiedsOfSymbol.ContainsKey(baseInst.Symbol) && symbols.Contains(baseInst.Symbol))
                                {
                                    List<IQuoteField> fieldIDs = instFiedsOfSymbol[baseInst.Symbol];
                                    NotifyAllWatchedFieldsInMTABAndFund(symbols[baseInst.Symbol], fieldIDs.ToArray());
                                }
                            }
                            break;

                        case InstState.INST_IN_PROGRESS:
                            //Notify the symbol has been processed.
                            ProcessSymbols();
                            break;
                    }
                    break;
                case InstEventArgs.ChangedVals.INST_DATA:
                    // Updates that arrive while the instrument is still in progress are dropped.
                    if (baseInst.State == InstState.INST_IN_PROGRESS)
                        break;
                    if (baseInst.InstData != null && baseInst.InstData.InstType != InstrumentType.UNKNOWN)
                    {
                        Dictionary<int, String> dataChanges = new Dictionary<int, String>();

                        string actualSymbol = GetActualSymbol(e.BaseInst);
                        foreach (InstFieldUpdate update in e.WhatDataChanged)
                        {
                            if (update.InstrumentField is InstField)
                            {
                                InstField instField = (InstField)update.InstrumentField;

                                // Fields for which IsSnapshotField is true for the translated
                                // symbol are left out of live updates; if every changed field is
                                // one of these, nothing is sent.
                                if (base.IsSnapshotField(actualSymbol, instField))
                                    continue;

                                string value = ConvertAMFieldValue(update);
                                dataChanges.Add(instField.Id, value);
                            }
                        }

                        if (dataChanges.Count > 0)
                        {
                            AspenQuoteDataResponse response = new AspenQuoteDataResponse();

                            response.Symbol = actualSymbol;
                            response.UpdatedFieldValuePairs = dataChanges;

                            if (_quoteHub != null && response.Symbol != null)
                            {
                                _quoteHub.SendDataResponseToClient(response);
                                response.Dispose();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts to ranking state changes: any non-empty state yields a RANKING response naming
        /// the ranking symbol, and QMACRO_UNKNOWN also carries the event message.
        /// </summary>
        protected override void OnQMacroChanged(object sender, QMacroEventArgs e)
        {
            QMacro qMacro = e.MyQMacro;
            switch (e.WhatChanged)
            {
                case QMacroEventArgs.ChangedVals.STATE:
                    AspenSymbolResponse response = null;

                    if (e.State != QMacro.QMacroState.QMACRO_EMPTY)
                    {
                        response = new AspenSymbolResponse();

                        response.MsgType = "RANKING";
                        response.Symbol = e.MyQMacro.Symbol;
                        response.State = e.State.ToString();
                        response.ErrorMessage = e.State == QMacro.QMacroState.QMACRO_UNKNOWN ? e.Message : "";
                    }

                    switch (e.State)
                    {
                        case QMacro.QMacroState.QMACRO_SORTED:
                            // Only a ranking that is still pending is expanded; response is
                            // non-null here because QMACRO_SORTED is not QMACRO_EMPTY.
                            if (pendingSymbols != null && pendingSymbols.Contains(qMacro.Symbol))
                            {
                                Symbol symInst = pendingSymbols[qMacro.Symbol];
                                // Every sorted instrument is kept on the pending Symbol, but only
                                // members with a non-null resolved symbol go into the list sent to
                                // the client.
                                response.QMacroSymbolList = new List<string>();

                                List<IInstrument> instList = new List<IInstrument>(e.SortedInstruments.Count);

                                foreach (IInstrument inst in e.SortedInstruments)
                                {
                                    instList.Add(inst);
                                    string symbol = GetActualRankingSymbol(qMacro.Symbol, inst);
                                    if (symbol != null)
                                    {
                                        response.QMacroSymbolList.Add(symbol);
                                    }
                                }

                                symInst.InstrumentList = instList;

                                if (response.QMacroSymbolList.Count > 0)
                                {
                                    // Members are watched additively with null fields, which pass
                                    // FilterExtensionFields unchanged and so get SYMBOL and
                                    // INST_DESCRIPTION. Their values are pushed inside this call,
                                    // before the RANKING response below is sent.
                                    AddWatchingSymbols(response.QMacroSymbolList, null, false, true);
                                }
                            }
                            break;
                        case QMacro.QMacroState.QMACRO_UNKNOWN:
                            ProcessSymbols();
                            break;
                    }

                    // The response is sent for every non-empty state, including a sorted ranking
                    // that was not pending, which then carries no member list.
                    if (response != null && _quoteHub != null)
                    {
                        _quoteHub.SendDataResponseToClient(response);
                    }
                    break;
            }
        }

        #endregion
    }



}
