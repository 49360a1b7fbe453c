/*
 * Tracks one client session's symbol subscriptions and processes the server traffic that fills
 * them in: unregistering, clearing and listing symbols, symbol-lookup, contract, fundamental and
 * batched find responses, contract, flex and fundamental notices, and native bar requests. A
 * lookup response re-indexes the instrument under the server inum and sends a GetContractRqst.
 * That request carries the instrument id and reply flags, so the contract response can find the
 * instrument, set it watching, attach the field-change handler and optionally answer the client in
 * JSON. State is shared through instCollection, _symbolStaleColletion, multiFindMap and
 * _lstgetBarsNativeRqsts. Where both locks are taken, instCollection is locked before
 * _symbolStaleColletion.
 */
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.FlexNetNotice;
using SelreVel.Core.Util;
using SelreVel.IO;
using IIQInvestService;
using System;
using System.Collections.Generic;

namespace mellaRex
{
    public partial class ServerHandler
    {
        #region Register/Unregister symbol.
        /// <summary>
        /// Returns 0 on every path. A null entry ends the loop at once, so the symbols after it are
        /// not processed. _symbolStaleColletion works as a bounded queue of recently unregistered
        /// symbols. For example, with _numberOfSymbolStale of 3 and the list [A,B,C], unregistering
        /// D evicts A, sends a stop-updates request for A's server inum and leaves [B,C,D].
        /// </summary>
        public int UnRegisterSymbol(UnRegisterSymbol unRegisReq)
        {
            int[] listInum = new int[unRegisReq.Symbol.Count];
            for (int i = 0; i < unRegisReq.Symbol.Count; i++)
            {
                if (unRegisReq.Symbol[i] == null)
                    return 0;
                List<InstField> lstFieldInstToUnregister = new List<InstField>();
                Dictionary<char, char> fieldPositionIDPair = new Dictionary<char, char>();
                lock (this.instCollection)
                {
                    lock (this._symbolStaleColletion)
                    {
                        // Count > N-1 is the same as Count >= N, so eviction happens only when the
                        // list is full.
                        if (this._symbolStaleColletion.Count > (this._numberOfSymbolStale - 1))
                        {
                            // If the oldest entry is the symbol being unregistered, it is only
                            // dequeued and then re-added below, which moves it to the back. For
                            // example, [B,C,D] with B becomes [C,D,B] and no stop request is sent.
                            if (this._symbolStaleColletion[0] == unRegisReq.Symbol[i])
                                this._symbolStaleColletion.RemoveAt(0);
                            else
                            {
                                string symbol = this._symbolStaleColletion[0];
                                Instrument matchInst = this.instCollection.FindSymbol(symbol);

                                // When the oldest symbol is not in instCollection, nothing is
                                // evicted and no stop request goes out.
                                if (matchInst != null)
                                {
                                    this._symbolStaleColletion.RemoveAt(0);
                                    StopUpdatesRqst stopUpdateRqst = new StopUpdatesRqst(new int[] { matchInst.InstData.ServerInum });
                                    this.SendDataToServer(stopUpdateRqst);
                                }
                            }
                        }

                        // The Contains check keeps each symbol at most once, so unregistering a
                        // symbol that is already queued leaves its position unchanged.
                        if (!this._symbolStaleColletion.Contains(unRegisReq.Symbol[i]))
                            this._symbolStaleColletion.Add(unRegisReq.Symbol[i]);
                        Instrument unWatchInst = this.instCollection.FindSymbol(unRegisReq.Symbol[i]);

                        // Only WATCHING instruments have their watches changed. Symbols in any
                        // other state are just recorded in the stale list.
                        if (unWatchInst != null && unWatchInst.State == InstState.WATCHING)
                        {
                            listInum[i] = unWatchInst.LookupInum;
                            // With field pairs, only the listed fields are dropped and the
                            // instrument keeps its state. Without them, all watches are cleared
                            // and the instrument is marked stale, which is the state
                            // GetSymbolCollection reports as STALE.
                            if (unRegisReq.FieldPositionIDPair != null)
                            {
                                // The field string fills the char map, which is then turned into
                                // the InstField list that RemoveCurrentWatch receives. Both are
                                // passed by ref and start empty on each iteration.
                                string fieldStr = unRegisReq.FieldPositionIDPair.ToString();
                                AddTempField(fieldStr, ref fieldPositionIDPair);

                                ConvertAsciiToInstFieldList(ref lstFieldInstToUnregister, ref fieldPositionIDPair);
                                unWatchInst.RemoveCurrentWatch(lstFieldInstToUnregister);
                            }
                            else
                            {
                                unWatchInst.ClearCurrentWatch();
                                unWatchInst.SetStaleData("Stale");
                            }
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Takes a snapshot of all instruments and clears the collection under the lock, then
        /// builds and sends the stop request outside it. An empty collection returns 0 without
        /// sending anything.
        /// </summary>
        public int ClearAllRegisterSymbol(ClearAllRegisterQuoteSymbol clearRegisReq)
        {
            List<Instrument> lstNeedClear;
            lock(instCollection)
            {
                lstNeedClear = this.instCollection.GetAllInsts();
                if (lstNeedClear.Count == 0) return 0;
                instCollection.ClearSymbol();
            }
            int[] listInum = new int[lstNeedClear.Count];
            for (int i = 0; i < lstNeedClear.Count; i++)
            {
                // Only WATCHING or STALE_DATA instruments contribute a LookupInum. Instruments in
                // any other state leave their slot at the default 0, and the array keeps the full
                // snapshot length.
                if (lstNeedClear[i].State == InstState.WATCHING || lstNeedClear[i].State == InstState.STALE_DATA)
                    listInum[i] = lstNeedClear[i].LookupInum;
            }
            StopUpdatesRqst stopUpdateRqst = new StopUpdatesRqst(listInum);
            SendDataToServer(stopUpdateRqst);
            return 0;
        }
        /// <summary>
        /// Builds a map keyed by LookupSymbol. WATCHING instruments report their state, last access
        /// time and watched field names. STALE_DATA instruments appear only if they are also in the
        /// stale list, and they carry no field names. Instruments in other states are omitted.
        /// Dictionary.Add throws if two instruments share a LookupSymbol.
        /// </summary>
        public Dictionary<string, StateAndLastTimeSymbol> GetSymbolCollection()
        {
            lock(instCollection)
            {
                List<Instrument> allInst = instCollection.GetAllInsts();
                Dictionary<string, StateAndLastTimeSymbol> collectionSymbols = new Dictionary<string, StateAndLastTimeSymbol>();
                foreach (Instrument inst in allInst)
                {
                    // The stale-list lock is taken inside the instCollection lock, in the same
                    // order as UnRegisterSymbol uses.
                    lock (this._symbolStaleColletion)
                    {
                        if (inst.State == InstState.WATCHING)
                        {
                            StateAndLastTimeSymbol symbols = new StateAndLastTimeSymbol();
                            symbols.State = "WATCHING";
                            // The time is formatted as day/month/year with a 24-hour clock, using
                            // the _enUS culture so the separators do not follow the server's
                            // locale.
                            symbols.LastTime = inst.LastAccessTime.ToString("dd/MM/yyyy HH:mm:ss", _enUS);
                            symbols.WatchFieldNames = GetMapName(inst.GetCurrentlyWatch());
                            collectionSymbols.Add(inst.LookupSymbol, symbols);
                        }
                        else if (inst.State == InstState.STALE_DATA && this._symbolStaleColletion.Contains(inst.LookupSymbol))
                        {
                            StateAndLastTimeSymbol symbols = new StateAndLastTimeSymbol();
                            symbols.State = "STALE";
                            symbols.LastTime = inst.LastAccessTime.ToString("dd/MM/yyyy HH:mm:ss", _enUS);
                            collectionSymbols.Add(inst.LookupSymbol, symbols);
                        }
                    }
                }
                return collectionSymbols;
            }

        }

        /// <summary>
        /// Returns the mapping names in the order of watchField. A null input gives an empty array
        /// rather than null.
        /// </summary>
        public string[] GetMapName(InstField[] watchField)
        {
            List<string> mapName = new List<string>();
            if (watchField != null)
            {
                foreach (InstField field in watchField)
                {
                    mapName.Add(field.MappingName);
                }
            }

            return mapName.ToArray();
        }

        #endregion

        #region Handle fundamental response.
        /// <summary>
        /// The response data is parsed into LegacyFundamentalData and the instrument is matched by
        /// the server inum inside that data, not by the request. A response for an unknown inum is
        /// dropped without logging, and a failed response is only logged.
        /// </summary>
        internal void HandleGetFundResponse(GetFundResp resp)
        {
            GetFund rqst = (GetFund)resp.Rqst;
            if (resp.wasSuccessful())
            {
                var fund = new LegacyFundamentalData(resp.Data);
                LogDebug("Get Fund Response for client [{0}] ..., fund data [{1}]", this.m_strLoginName, fund);

                Instrument inst = instCollection.FindServerInum(fund.Inum);

                if (inst == null)
                    return;

                FundamentalUpdate(fund, inst, "response");
            }
            else
            {
                var failmsg = "unsuccessful fund response";
                LogError(failmsg);
            }
        }
        #endregion

        #region Handle bad contract response.
        /// <summary>
        /// Marks the instrument stale with a null reason. The response argument is not read, which
        /// is why callers can pass null.
        /// </summary>
        private void HandleBadGetConResponse(BaseServerSynchResp resp, Instrument baseInst)
        {
            baseInst.SetStaleData(null);
        }
        #endregion

        /// <summary>
        /// Applies a type-2 entry of a multi-find batch. Unlike HandleGetContractResponse, it does
        /// not call SetWatching. It also always sends the JSON confirmation, and that confirmation
        /// carries no RequestID.
        /// </summary>
        private void ContractUpdate(Instrument baseInst, FindMultipleResp findMultipleResp)
        {
            baseInst.GetConRqstOutstanding = false;

            InstrumentData data = findMultipleResp.BuildInstrument();

            //Remove unused watch field.
            List<InstField> removeList = new List<InstField>();
            List<InstField> removeStockList = new List<InstField>();
            // Futures and stocks each drop a fixed set of FieldDic entries from the current watch
            // before the data is applied. Other instrument types keep all their watched fields.
            // The Count check guards only against an empty dictionary; a missing key still throws
            // KeyNotFoundException.
            if (data.InstType == InstrumentType.FUTURE)//remove FUTURE list
            {
                if (removeList.Count == 0 && InstField.FieldDic.Count != 0)
                {
                    removeList.Add(InstField.FieldDic[11]);
                    removeList.Add(InstField.FieldDic[18]);
                    removeList.Add(InstField.FieldDic[106]);
                    removeList.Add(InstField.FieldDic[113]);
                }
                baseInst.RemoveCurrentWatch(removeList);
            }
            else if (data.InstType == InstrumentType.STOCK)//remove STOCK list
            {
                if (removeStockList.Count == 0 && InstField.FieldDic.Count != 0)
                {
                    removeStockList.Add(InstField.FieldDic[1]);
                    removeStockList.Add(InstField.FieldDic[2]);
                    removeStockList.Add(InstField.FieldDic[3]);
                    removeStockList.Add(InstField.FieldDic[4]);
                }
                baseInst.RemoveCurrentWatch(removeStockList);
            }
            // Removing the handler before adding it keeps exactly one subscription even when the
            // same instrument receives several contract updates.
            baseInst._eOnNotifyFieldChange -= baseInst__eOnNotifyFieldChange;
            baseInst._eOnNotifyFieldChange += baseInst__eOnNotifyFieldChange;
            // The handler is attached before the new data is set on the instrument.
            baseInst.SetInstrumentData(data);

            //Add instrument part
            GetSymbolResponse jsonResponse = new GetSymbolResponse();
            jsonResponse.ErrorCode = 0;
            jsonResponse.LookupSymbol = baseInst.LookupSymbol;
            jsonResponse.Symbols.Add(baseInst.InstData.Symbol);
            jsonResponse.ErrorMessage = "Instrument is valid.";
            SendDataJsonToNative(ClientSession, jsonResponse);
        }

        /** Handle a find multiple response. Return true if the batch was terminated. */
        #region HandleFindMultipleResponse
        internal bool HandleFindMultipleResponse(FindMultipleResp findMultipleResp)
        {
            // A return of true means the batch is finished and no longer in multiFindMap. An
            // unknown FindID, a failed response, an empty slot at Index and the last response all
            // end the batch. A locally failed entry only marks that instrument stale and lets the
            // batch continue.
            FindMultipleRqst findMultipleRqst = (FindMultipleRqst)findMultipleResp.Rqst;

            // let this request die
            if (!multiFindMap.ContainsKey(findMultipleRqst.FindID))
            {
                return true;
            }
            if (!findMultipleResp.wasSuccessful())
            {
                var failmsg = findMultipleResp.errorString();
                multiFindMap.Remove(findMultipleRqst.FindID);

                return true;
            }
            // Index selects which instrument of the batch this response answers.
            Instrument baseInst = multiFindMap[findMultipleRqst.FindID].InstrumentSet[findMultipleResp.Index];

            // can't find it, the batch has been terminated already
            if (baseInst == null)
            {
                multiFindMap.Remove(findMultipleRqst.FindID);
                return true;
            }

            if (!findMultipleResp.wasLocalSuccessful())
            {
                HandleBadGetConResponse(null, baseInst);
            }
            else
            {
                // Type 1 is a symbol lookup, type 2 is contract data and type 3 is fundamentals.
                // Any other type changes nothing but still counts toward IsLast.
                switch (findMultipleResp.Type)
                {
                    case 1:
                        baseInst.FindInstRqstOutstanding = false;
                        // The instrument is re-indexed under the returned inum before it is marked
                        // found, mirroring HandleFindInstrumentResponse.
                        instCollection.SwitchInums(baseInst, findMultipleResp.Inum);
                        baseInst.SetFound(findMultipleResp.Inum);
                        LogDebug("GetSymbolResp = [{0}] for client [{1}]", baseInst.LookupSymbol, this.m_strLoginName);
                        break;
                    case 2:
                        LogDebug("GetConResp  = [{0}] for client [{1}]", baseInst.LookupSymbol, this.m_strLoginName);
                        this.ContractUpdate(baseInst, findMultipleResp);
                        break;
                    case 3:
                        LogDebug("GetFundResp  = [{0}] for client [{1}]", baseInst.LookupSymbol, this.m_strLoginName);
                        var fund = new LegacyFundamentalData(findMultipleResp.getFundData());
                        FundamentalUpdate(fund, baseInst, "response");
                        break;
                }
            }
            if (findMultipleResp.IsLast)
            {
                this.multiFindMap.Remove(findMultipleRqst.FindID);
                return true;
            }
            return false;
        }
        #endregion
        #region Handle find instrument response.
        /// <summary>
        /// The instrument is matched through the InstId stored in the original request. Any
        /// exception in this handler is swallowed, so a failure here sends no reply to the client.
        /// </summary>
        internal void HandleFindInstrumentResponse(GetSymbolResp resp)
        {
            GetSymbolResponse jsonResponse = new GetSymbolResponse();

            try
            {
                GetSymbolRqst rqst = (GetSymbolRqst)resp.Rqst;
                int id = rqst.InstId;
                Instrument inst = instCollection.Find(id);

                LogDebug("GetSymbolResp = [{0}] for client [{1}]", inst.LookupSymbol, this.m_strLoginName);

                if (inst == null)
                    return;

                inst.FindInstRqstOutstanding = false;
                // Failures are mapped to a JSON error that carries the request's RequestID. Code
                // 101 flags the instrument as unauthorized and marks it stale, code 107 marks it
                // not found, and any other code is reported by number. For example, 205 gives
                // "Unknown error code: 205" and marks the instrument stale.
                if (!resp.wasSuccessful())
                {
                    {
                        jsonResponse.ErrorCode = resp.ServiceRetCode;
                        if (resp.ServiceRetCode == 101)
                        {
                            jsonResponse.ErrorMessage = "Instrument is not authorized.";
                            inst.unauthorizeSymbol = true;
                            HandleBadGetConResponse(resp, inst);
                        }
                        else if (resp.ServiceRetCode == 107)
                        {
                            jsonResponse.ErrorMessage = "Instrument is not defined.";
                            inst.SetNotFound(inst.LookupSymbol, null);
                        }
                        else
                        {
                            jsonResponse.ErrorMessage = string.Format("Unknown error code: {0}", jsonResponse.ErrorCode);
                            HandleBadGetConResponse(resp, inst);
                        }
                        jsonResponse.RequestID = rqst.RequestID;
                        SendDataJsonToNative(ClientSession, jsonResponse);
                        return;
                    }
                }

                // On success, the instrument is re-indexed and marked found, and then a contract
                // request is sent. The request carries inst.Id, IsSendResponseToClient and
                // RequestID so HandleGetContractResponse can find the instrument and decide
                // whether to answer the client.
                instCollection.SwitchInums(inst, resp.Inum);
                inst.SetFound(resp.Inum);
                GetContractRqst conRqst = new GetContractRqst(resp.Inum, false, true, inst.Id,
                        rqst.IsSendResponseToClient, rqst.RequestID);
                SendDataToServer(conRqst);

                // Fundamentals are requested only for instruments whose getFundamental flag is
                // set. Their reply arrives in HandleGetFundResponse.
                if (inst.getFundamental)
                {
                    GetFund fundRqst = new GetFund(resp.Inum, SelreVel.Core.API.Util.BTSearchType.Equal, true);
                    SendDataToServer(fundRqst);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Handle Contract response.
        /// <summary>
        /// Continues the lookup chain started in HandleFindInstrumentResponse and also handles
        /// contract refreshes requested from the notice handlers. A failed response marks the
        /// instrument stale. A successful one trims fields, sets the instrument watching, attaches
        /// the handler, stores the data, optionally replies to the client and then pushes the
        /// current watched values.
        /// </summary>
        internal void HandleGetContractResponse(GetContractResp resp)
        {
            try
            {
                GetContractRqst rqst = (GetContractRqst)resp.Rqst;
                int id = rqst.InstId;
                GetSymbolResponse jsonResponse = new GetSymbolResponse();

                Instrument inst = instCollection.Find(id);

                if (inst == null)
                {
                    LogWarn("Internal error: Can't match response [{0}] with outstanding request [{1}]", resp, rqst);
                    return;
                }

                LogDebug("GetConResp = [{0}] for client [{1}]", inst.LookupSymbol, this.m_strLoginName);

                // The outstanding flag is cleared before the success check, so a failed response
                // also ends the pending request.
                inst.GetConRqstOutstanding = false;
                if (!resp.wasSuccessful())
                {
                    HandleBadGetConResponse(resp, inst);
                    return;
                }

                InstrumentData data = resp.BuildInstrument();

                //Remove unused watch field.
                List<InstField> removeList = new List<InstField>();
                List<InstField> removeStockList = new List<InstField>();
                if (data.InstType == InstrumentType.FUTURE)//remove FUTURE list
                {
                    if (removeList.Count == 0 && InstField.FieldDic.Count != 0)
                    {
                        removeList.Add(InstField.FieldDic[11]);
                        removeList.Add(InstField.FieldDic[18]);
                        removeList.Add(InstField.FieldDic[106]);
                        removeList.Add(InstField.FieldDic[113]);
                    }

                    inst.RemoveCurrentWatch(removeList);
                }
                else if (data.InstType == InstrumentType.STOCK)//remove STOCK list
                {
                    if (removeStockList.Count == 0 && InstField.FieldDic.Count != 0)
                    {
                        removeStockList.Add(InstField.FieldDic[1]);
                        removeStockList.Add(InstField.FieldDic[2]);
                        removeStockList.Add(InstField.FieldDic[3]);
                        removeStockList.Add(InstField.FieldDic[4]);
                    }
                    inst.RemoveCurrentWatch(removeStockList);
                }
                // SetWatching is called before the handler is attached and the data is stored.
                inst.SetWatching();

                inst._eOnNotifyFieldChange -= baseInst__eOnNotifyFieldChange;
                inst._eOnNotifyFieldChange += baseInst__eOnNotifyFieldChange;
                inst.SetInstrumentData(data);

                //Add instrument part
                if (rqst.IsSendResponseToClient)
                {
                    jsonResponse.ErrorCode = 0;
                    jsonResponse.LookupSymbol = inst.LookupSymbol;
                    jsonResponse.Symbols.Add(inst.InstData.Symbol);
                    jsonResponse.ErrorMessage = "Instrument is valid.";
                    jsonResponse.RequestID = rqst.RequestID;
                    SendDataJsonToNative(ClientSession, jsonResponse);
                }

                //Check available in watch if yes map data in instrumentdata.
                InstField[] watchFields = inst.GetCurrentlyWatch();
                // Sends the current values of watched fields once, so a client that is already
                // watching sees the new contract data immediately.
                if (watchFields != null && watchFields.Length != 0)
                {
                    // The array is sized for all watched fields, but only IsInstDataField fields
                    // are filled, and arrayIndex advances only on a fill. For example, 5 watched
                    // fields with 3 data fields fill slots 0 to 2 and leave slots 3 and 4 null.
                    InstFieldUpdate[] ifu = new InstFieldUpdate[watchFields.Length];
                    int arrayIndex = 0;
                    foreach (InstField field in watchFields)
                    {
                        if (field.IsInstDataField)
                        {
                            BaseFieldUpdate bfu = inst.GetUpdateField(field);
                            ifu[arrayIndex] = new InstFieldUpdate(field, bfu);
                            ifu[arrayIndex++].Symbol = inst.Symbol;
                        }
                    }
                    baseInst__eOnNotifyFieldChange(ifu);
                }
            }
            catch (Exception ex)
            {
                // The exception itself is not logged; the response is logged at debug level only.
                LogError("Failed to proceed contract response for client [{0}]", m_strLoginName);
                LogDebug("HandleGetContractResponse [{0}]", resp);
            }
        }
        #endregion
        /// <summary>
        /// Shared by the fund response, the batch type-3 entry and the fund notice path. It applies
        /// the data and turns any exception into an error log labelled with the source, so callers
        /// never see the exception.
        /// </summary>
        private void FundamentalUpdate(SelreVel.Core.BaseCache.Instruments.FundamentalData fund, Instrument inst, string updateOrResponse)
        {
            try
            {
                inst.ApplyFundamentalUpdate(fund);
            }
            catch (Exception ex)
            {
                var failmsg = "Can't update " + inst.LookupSymbol + " from " + updateOrResponse + " :" + ex;
                LogError(failmsg);
            }
        }
        #region Handle Fundamental Notice
        /// <summary>
        /// Handles fundamentals that arrive without a request. The instrument is matched by the
        /// server inum in the parsed data, and an unknown inum is warned about and dropped.
        /// </summary>
        internal void HandleFundNotice(FundNotice notice)
        {
            var fund = new LegacyFundamentalData(notice.DataBytes);
            Instrument inst = instCollection.FindServerInum(fund.Inum);

            if (inst == null)
            {
                LogWarn("Fund notice to unknown contract " + fund + " notice " + notice);
                return;
            }
            FundamentalUpdate(fund, inst, "update notice");
        }
        #endregion

        #region Handle FLEX Notice
        /// <summary>
        /// Each contract in the notice is handled separately. An exception is swallowed per entry,
        /// so one bad entry does not stop the rest.
        /// </summary>
        internal void HandleFlexContractUpdateNotice(FlexContractUpdateNotice notice)
        {
            foreach (FlexSingleContractNotice instNotice in notice.getNotices())
            {
                try
                {
                    Instrument inst = instCollection.FindServerInum(instNotice.getInum());

                    if (inst == null)
                    {
                        LogWarn("Got HandleFlexContractUpdateNotice, can't find Instrument!");
                        continue;
                    }

                    UpdateInstrumentFromFlexNotice(inst, instNotice);
                }
                catch (Exception ex)
                {

                }
            }
        }
        #endregion
        #region Handle Contract Notice
        /// <summary>
        /// Matches by the notice's server inum and hands the work to UpdateInstrumentFromNotice.
        /// Exceptions are swallowed.
        /// </summary>
        internal void HandleContractUpdateNotice(ContractUpdateNotice notice)
        {
            try
            {
                Instrument inst = instCollection.FindServerInum(notice.Inum);

                if (inst == null)
                {
                    LogError("Got ContractUpdateNotice, can't find Instrument!");
                    return;
                }
                UpdateInstrumentFromNotice(inst, notice);
            }
            catch (Exception ex)
            {

            }

        }
        #endregion
        /// <summary>
        /// Returns true when the update was applied or the instrument was retired. First, a stale
        /// instrument whose last access is older than _timeUntilStopUpdate is retired instead of
        /// updated. For example, with a 10-minute limit and a last access 12 minutes ago, it leaves
        /// the stale list, gets a stop-updates request and is removed from instCollection.
        /// </summary>
        private bool UpdateInstrumentFromFlexNotice(Instrument baseInst, FlexSingleContractNotice notice)
        {
            if (baseInst.IsStale && DateTime.UtcNow - baseInst.LastAccessTime > this._timeUntilStopUpdate)
            {
                lock (_symbolStaleColletion)
                {
                    _symbolStaleColletion.Remove(baseInst.LookupSymbol);
                    StopUpdatesRqst stopUpdateRqst = new StopUpdatesRqst(new int[] { baseInst.InstData.ServerInum });
                    this.SendDataToServer(stopUpdateRqst);
                    this.instCollection.RemoveSymbol(baseInst);
                    return true;
                }
            }

            try
            {
                InstrumentData bInst = baseInst.InstData;
                InstrumentData updateData = null;
                if (notice is FlexPriceNotice)
                {
                    // The instrument data must be a LegacyInstrument. A failed cast is caught
                    // below and returns false.
                    updateData = ((LegacyInstrument)bInst).UpdateFromFlexPriceNotice((FlexPriceNotice)notice);
                }
                else if (notice is FlexExtendedNotice)
                {
                    updateData = ((LegacyInstrument)bInst).UpdateFromFlexExtendedNotice((FlexExtendedNotice)notice);
                }
                else
                {
                    LogWarn("Got unknown contract update type: " + notice);
                    return false;
                }

                // A null result means the notice could not be applied, so a full contract is
                // requested again. That request has no client reply and no RequestID.
                if (updateData == null)
                {
                    GetContractRqst conRqst = new GetContractRqst(baseInst.LookupInum, false, true, baseInst.Id, false, null);
                    this.SendDataToServer(conRqst);
                    return false;
                }

                // An update built for a different server inum is ignored.
                if (baseInst.InstData.ServerInum != updateData.ServerInum)
                {
                    return false;
                }

                // If the update is rejected, the instrument is marked stale and a contract refresh
                // is requested. An instrument that is already stale gets no new request, so
                // repeated rejected notices do not send repeated refreshes.
                if (!baseInst.ApplyInstUpdate(updateData, false, false))
                {
                    if (baseInst.State != InstState.STALE_DATA)
                    {
                        baseInst.SetStaleData("Stale");
                        GetContractRqst conRqst = new GetContractRqst(baseInst.LookupInum, false, true, baseInst.Id, false, null);
                        this.SendDataToServer(conRqst);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogError("UpdateInstrumentFromFlexNotice: Can't update {0} [{1}] ", baseInst.LookupSymbol, e);
                return false;
            }
        }
        /// <summary>
        /// Follows the same retire, apply and refresh rules as UpdateInstrumentFromFlexNotice, but
        /// rebuilds the data from a packed contract with its length and checksum. Exceptions return
        /// false without logging.
        /// </summary>
        private bool UpdateInstrumentFromNotice(Instrument baseInst, ContractUpdateNotice notice)
        {
            if (baseInst.IsStale && DateTime.UtcNow - baseInst.LastAccessTime > this._timeUntilStopUpdate)
            {
                lock (_symbolStaleColletion)
                {
                    _symbolStaleColletion.Remove(baseInst.LookupSymbol);
                    StopUpdatesRqst stopUpdateRqst = new StopUpdatesRqst(new int[] { baseInst.InstData.ServerInum });
                    this.SendDataToServer(stopUpdateRqst);
                    this.instCollection.RemoveSymbol(baseInst);
                    return true;
                }
            }
            try
            {
                InstrumentData bInst = baseInst.InstData;
                // Instruments with no contract data yet, or a server inum of 0, cannot take a
                // packed update and return false.
                if (bInst == null || bInst.ServerInum == 0)
                {
                    LogWarn("Got contract update notice with no instFields: " + baseInst);
                    return false;
                }
                InstrumentData updateData = ((LegacyInstrument)bInst).UpdateFromNotice(notice.PackedCon, notice.PackedLen, notice.Checksum);
                // An update whose inum differs from the notice's inum is rejected with false.
                if (updateData.ServerInum != notice.Inum)
                {
                    ((LegacyInstrument)bInst).UpdateFromNotice(notice.PackedCon, notice.PackedLen, notice.Checksum);
                    return false;
                }

                if (baseInst.InstData.ServerInum != updateData.ServerInum)
                {
                    return false;
                }

                if (!baseInst.ApplyInstUpdate(updateData, false, false))
                {
                    if (baseInst.State != InstState.STALE_DATA)
                    {
                        baseInst.SetStaleData("Stale");
                        GetContractRqst conRqst = new GetContractRqst(baseInst.LookupInum, false, true, baseInst.Id, false, null);
                        this.SendDataToServer(conRqst);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 on every path. An unknown symbol sends nothing. startTime is
        /// DateTime.MinValue, and the time-and-sale flag becomes 1 when IsTimeAndSale is set and 0
        /// otherwise.
        /// </summary>
        public int GetBarsNative(GetBarsRequest barRqst)
        {
            DateTime endTime = barRqst.RequestTime;
            DateTime startTime = DateTime.MinValue;
            Instrument inst = instCollection.FindSymbol(barRqst.Symbol);
            int tnsFlag = 0;
            if (barRqst.IsTimeAndSale)
                tnsFlag = 1;
            if (inst == null) { return 0; }
            GetBarsNativeRqst baseRqst = new GetBarsNativeRqst(inst.LookupInum, barRqst.BarBack, barRqst.RequestTime, startTime, (uint)barRqst.BarWidth, 0,
                    barRqst.RequestID, tnsFlag, barRqst.Symbol);

            // The batch keeps the client's original request parameters next to the server request.
            GetBarsRespBatch barBatch = new GetBarsRespBatch(baseRqst);
            barBatch._barRequestParams = barRqst;

            // The batch is registered under the request object before the request is sent, so it
            // is already in the map when replies arrive. Adding the same request object twice
            // would throw.
            this._lstgetBarsNativeRqsts.Add(baseRqst, barBatch);
            this.SendDataToServer(baseRqst);
            return 0;
        }

    }
}
