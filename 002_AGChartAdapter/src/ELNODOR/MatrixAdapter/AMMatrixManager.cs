/*
 * Turns a matrix request into a set of table charts, then folds their streamed bar tables into one
 * latest value per symbol and field, and pushes those values to the client. On start, symbols are
 * grouped by exchange and each is hashed into one of five buckets; each bucket owns one chart per
 * study group, and every bucket with symbols gets a ChartTableRequest. Chart responses come back
 * through ChartTableCallback and are routed by chart ID to their matrix. Each is then merged into
 * that chart's CacheData before the latest value is chosen. Start adds a chart ID to both the
 * matrix cache and _chartId2Data; end removes it from _chartId2Data and sends a
 * RemoveChartRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELNODOR.ChartAdapter.Message;
using ELNODOR.ChartAdapter;
using System.Threading;
using System.Collections.Concurrent;

using SelreVel.Utilities;

using SelreVel.Charts.DataModels;


namespace ELNODOR.MatrixAdapter
{
    public class AMMatrixManager
    {
        /// <summary>
        /// Filler for double series: it pads bars that have no value, and both the backward search
        /// and the change test treat it as no value.
        /// </summary>
        private const double GAP = 1.09e+24;
        private AMMatrixHub _matrixHub;
		private AMChartClient _chartClient;

        /// <summary>
        /// Matrix ID to its state.
        /// </summary>
        private Dictionary<string, MatrixData> _id2Data;
        /// <summary>
        /// Chart ID to the owning matrix, used to route chart responses. An entry is added only
        /// when a chart is first registered.
        /// </summary>
        private Dictionary<string, MatrixData> _chartId2Data;

        public AMMatrixManager(AMMatrixHub matrixHub, AMChartClient chartClient)
        {
            this._matrixHub = matrixHub;
            this._chartClient = chartClient;
            this._id2Data = new Dictionary<string, MatrixData>();
            this._chartId2Data = new Dictionary<string, MatrixData>();
        }

        /// <summary>
        /// Conflation follows the chart client's device setting on every start and is turned off
        /// again on end. An existing matrix keeps the StudyGroups it was created with; only the new
        /// symbol list is applied.
        /// </summary>
        internal void StartWatchingSymbols(BravilioMatrixGhostRequest rqst)
        {
            if (rqst.ResetQueue)
            {
                // Empties the shared pool's bar queues first when the request asks for it.
                DelegateQueuePool.Instance.EmptyBarQueues();
            }

            if (_chartClient.IsDeviceOptimized)
            {
                _chartClient.SetBarConflation(true);
            }
            else
            {
                _chartClient.SetBarConflation(false);
            }

            // Created only on the first request for this ID. MapChartIDs, Data and CData start
            // empty and are filled in StartWatchingSymbol.
            MatrixData matrix;
            if (!this._id2Data.TryGetValue(rqst.MatrixID, out matrix))
            {
                matrix = new MatrixData();
                matrix.MatrixID = rqst.MatrixID;
                matrix.MapChartIDs = new Dictionary<int, List<HashChartItem>>();
                matrix.Data = new System.Collections.Concurrent.ConcurrentDictionary<string,System.Collections.Concurrent.ConcurrentDictionary<string,Object>>();
                matrix.CData = new System.Collections.Concurrent.ConcurrentDictionary<string,CacheData>();
                matrix.StudyGroups = (List<MatrixStudyGroup>)rqst.StudyGroups;
                this._id2Data.Add(rqst.MatrixID, matrix);
            }
            StartWatchingSymbol(rqst, matrix);
		}

        /// <summary>
        /// Rebuilds the matrix from scratch. An existing matrix with this ID is ended, and the
        /// thread waits one second before the new matrix is started.
        /// </summary>
        internal void StartWatchingSymbols(BravilioMatrixStudyTemplateRequest rqst)
        {
            if (this._id2Data.ContainsKey(rqst.MatrixID))
            {
                EndWatchingSymbols(rqst);
                Thread.Sleep(1000);
            }
            List<MatrixStudyGroup> studyGroups = new List<MatrixStudyGroup>();
            // Each template group becomes one study group whose study list starts with a CANDLE
            // study on layer 0, panel 0, followed by the template's own studies in order.
            foreach (String tmpID in rqst.StudyTemplateGroups.Keys)
            {
                StudyTemplateGroup tmpGroup = rqst.StudyTemplateGroups[tmpID];
                MatrixStudyGroup newGroup = new MatrixStudyGroup();
                newGroup.BarWidth = tmpGroup.BarWidth;
                newGroup.BarWindow = tmpGroup.BarWindow;
                newGroup.StudyList = new List<AddStudyRequest>();
                newGroup.TrendList = null;
                newGroup.Template = tmpGroup.FieldTemplates;
                // A 1000 ms base delay after each group's charts are requested, used by the sleep
                // at the end of StartWatchingSymbol.
                newGroup.DelayNextGroup = 1000;

                AddStudyRequest candleReq = new AddStudyRequest();
                candleReq.LayerIndex = 0;
                candleReq.PanelIndex = 0;
                candleReq.StudyID = "CANDLE";
                newGroup.StudyList.Add(candleReq);
                foreach (StudyTemplate tmpl in tmpGroup.StudyTemplates)
                {
                    newGroup.StudyList.Add(tmpl.Study);
                }

                studyGroups.Add(newGroup);
            }

            // Re-enters the ghost path with ResetQueue forced on, so the bar queues are emptied on
            // every template start.
            BravilioMatrixGhostRequest req = new BravilioMatrixGhostRequest();
            req.ClientSessionID = rqst.ClientSessionID;
            req.MatrixID = rqst.MatrixID;
            req.StudyGroups = studyGroups;
            req.Symbols = rqst.SymbolItems;
            req.ResetQueue = true;
            StartWatchingSymbols(req);
        }

        /// <summary>
        /// Accepts any request type. The matrix is dropped from _id2Data only after each of its
        /// charts has been sent a remove, and conflation is turned off even when no matrix with
        /// this ID exists.
        /// </summary>
        internal void EndWatchingSymbols(BravilioMatrixRequest rqst)
        {
            if (rqst.ResetQueue)
            {
                DelegateQueuePool.Instance.EmptyBarQueues();
            }

            MatrixData matrix;
            if (this._id2Data.TryGetValue(rqst.MatrixID, out matrix))
            {
                this.EndWatchingSymbols(matrix.MapChartIDs);
                this._id2Data.Remove(rqst.MatrixID);
            }
            _chartClient.SetBarConflation(false);
        }

        /// <summary>
        /// Applies a symbol list to a matrix in three passes: clear the old bucket symbols, place
        /// each new symbol in its exchange bucket, then request one table chart per bucket and
        /// study group.
        /// </summary>
        private void StartWatchingSymbol(BravilioMatrixGhostRequest rqst, MatrixData data)
        {
            // Buckets are reused across calls, so their old symbols are dropped first and the new
            // list replaces the old one rather than extending it. Chart IDs and caches stay in
            // place.
            foreach (KeyValuePair<int, List<HashChartItem>> tmpMap in data.MapChartIDs)
            {
                foreach (HashChartItem chtItem in tmpMap.Value)
                {
                    if (chtItem.Symbols.Count > 0)
                    {
                        chtItem.Symbols.Clear();
                        chtItem.Symbols = new List<string>();
                    }
                }
            }

            int MAX_NO_OF_CHARTS = 5;   // seperate chart objects into this number
            foreach (SymbolItem item in rqst.Symbols)
            {
                int exchID = item.Exchange;
                List<HashChartItem> chtItemList;
                // The first symbol seen for an exchange creates all five buckets at once, each
                // with a fresh MATRIX_ chart ID per study group.
                if (!data.MapChartIDs.TryGetValue(exchID, out chtItemList))
                {
                    /* A exchange group has multi charts, it depends on MAX_NO_OF_CHARTS const, default 5.
                     * HashChartItem is the smallest unit for receiving data from server
                     */
                    chtItemList = new List<HashChartItem>(MAX_NO_OF_CHARTS);
                    for (int i=0; i<MAX_NO_OF_CHARTS; i++)
                    {
                        HashChartItem chtItem = new HashChartItem();
                        chtItem.ChartIDs = new List<ChartItem>();
                        chtItem.Symbols = new List<string>();
                        foreach (MatrixStudyGroup grp in data.StudyGroups)
                        {
                            string chartId = "MATRIX_" + Guid.NewGuid().ToString();
                            chtItem.ChartIDs.Add(new ChartItem(chartId, grp));
                        }
                        chtItemList.Add(chtItem);
                    }

                    data.MapChartIDs.Add(exchID, chtItemList);
                }
                // GetHashCode can be negative, so the remainder is made positive. A hash of -7
                // gives -7 % 5 = -2, which selects bucket 2. The same symbol string lands in the
                // same bucket for the life of the process.
                int index = Math.Abs(item.Symbol.GetHashCode() % MAX_NO_OF_CHARTS);
                // A symbol listed twice is placed once. Its Data row is created the first time the
                // symbol is seen and is kept across later calls.
                if (!chtItemList[index].Symbols.Contains(item.Symbol))
                {
                    chtItemList[index].Symbols.Add(item.Symbol);
                    System.Collections.Concurrent.ConcurrentDictionary<string, Object> snapTable;
                    if (!data.Data.TryGetValue(item.Symbol, out snapTable))
                    {
                        snapTable = new System.Collections.Concurrent.ConcurrentDictionary<string, Object>();
                        data.Data.TryAdd(item.Symbol, snapTable);
                    }
                }
            }

            // Study groups are handled one at a time with a pause after each, and each group
            // reaches every bucket of every exchange.
            foreach (MatrixStudyGroup grp in data.StudyGroups)
            {
                foreach (KeyValuePair<int, List<HashChartItem>> item in data.MapChartIDs)
                {
                    foreach (HashChartItem chtItem in item.Value)
                    {
                        foreach (ChartItem child in chtItem.ChartIDs)
                        {
                            // Reference comparison picks the chart built for this group. Buckets
                            // left with no symbols by this request are skipped, so their charts
                            // get no new table request.
                            if ((Object)grp == (Object)child.StudyGroup && chtItem.Symbols.Count > 0)
                            {
                                bool wasInitialized = false;
                                // A fresh cache replaces any earlier one for the chart, so history
                                // from before this call is discarded.
                                CacheData cData = new CacheData();
                                cData.ConstructField2BackwardMax(child.StudyGroup.Template);
                                // The first time a chart is seen, it is registered in both the
                                // matrix cache and _chartId2Data; later calls only swap the cache.
                                if (!data.CData.ContainsKey(child.ChartID))
                                {
                                    wasInitialized = true;
                                    data.CData.TryAdd(child.ChartID, cData);
                                    this._chartId2Data.Add(child.ChartID, data);
                                }
                                else
                                {
                                    data.CData[child.ChartID] = cData;
                                }

                                foreach (string sym in chtItem.Symbols)
                                {
                                    System.Collections.Concurrent.ConcurrentDictionary<string, List<Object>> fld2Data = new System.Collections.Concurrent.ConcurrentDictionary<string, List<Object>>();
                                    cData.SymbolList.TryAdd(sym, fld2Data);
                                    foreach (FieldTemplate fld in child.StudyGroup.Template)
                                    {
                                        // Every field gets a slot in the symbol's latest-value
                                        // row, starting as null; TryAdd keeps any value already
                                        // there.
                                        data.Data[sym].TryAdd(fld.FieldName, null);
                                        // Only FIELD_QUOTE fields get a history list, so only
                                        // those can be merged bar by bar from responses.
                                        if (fld.FieldType == FieldType.FIELD_QUOTE)
                                        {
                                            fld2Data.TryAdd(fld.FieldName, new List<Object>());
                                        }
                                    }
                                }

                                ChartTableRequest tblReq = new ChartTableRequest();
                                tblReq.ChartID = child.ChartID;
                                tblReq.Symbols = chtItem.Symbols;
                                tblReq.Template = child.StudyGroup.Template;
                                tblReq.ClearChart = rqst.ClearChart;
                                tblReq.IsFlexRealTime = rqst.IsFlexRealTime;
                                tblReq.AllData = rqst.AllData;
                                // Studies, trends and bar settings go only with a chart's first
                                // request; later requests resend just the symbols and template for
                                // the existing chart.
                                if (wasInitialized)
                                {
                                    tblReq.StudyList = child.StudyGroup.StudyList;
                                    tblReq.TrendList = child.StudyGroup.TrendList;
                                    tblReq.BarWidth = child.StudyGroup.BarWidth;
                                    tblReq.BarWindow = child.StudyGroup.BarWindow;
                                }
                                _chartClient.ProcessBravilioChartRequest(tblReq);
                            }
                        }
                    }
                }

                if (grp.DelayNextGroup > 0)
                {
                    // Waits longer for larger symbol lists: with DelayNextGroup 1000 and 10
                    // symbols it sleeps 1000 + 10 × 20 = 1200 ms. This blocks the calling thread.
                    Thread.Sleep(grp.DelayNextGroup + (rqst.Symbols.Count * 20));
                }
            }
        }

        /// <summary>
        /// Sends a remove for every chart of every bucket, whether or not it had symbols, and
        /// unregisters each chart from _chartId2Data. The matrix's CData is left as it is.
        /// </summary>
        private void EndWatchingSymbols(Dictionary<int, List<HashChartItem>> mapChartIds)
        {
            foreach (KeyValuePair<int, List<HashChartItem>> item in mapChartIds)
            {
                foreach (HashChartItem chtItem in item.Value)
                {
                    foreach (ChartItem child in chtItem.ChartIDs)
                    {
                        this._chartId2Data.Remove(child.ChartID);

                        RemoveChartRequest removeRqst = new RemoveChartRequest();
                        removeRqst.ChartID = child.ChartID;
                        _chartClient.ProcessBravilioChartRequest(removeRqst);
                    }
                }
            }
        }
        
        /// <summary>
        /// Only updateChartTable responses that carry data for a chart this manager registered are
        /// processed; everything else is ignored.
        /// </summary>
        internal void ChartTableCallback(ChartTableResponse resp)
        {
            if (resp == null ||
                resp.RespCallback == null)
            {
                return;
            }
            {
                if (resp.RespCallback == "updateChartTable")
                {
                    if (resp.Data == null)
                    {
                        return;
                    }
                    string chartID = resp.ChartID;
                    MatrixData data;
                    // Responses for charts that have already been ended are dropped here, because
                    // ending removes them from _chartId2Data.
                    if (this._chartId2Data.TryGetValue(chartID, out data))
                    {
                        ProcessChartTableResponse(chartID, resp.Data, data);
                    }
                }
            }
        }

        /// <summary>
        /// Merges one chart table into the chart's cache and sends the client the resulting value
        /// per symbol and field. Type 2 is handled as a full table: the cache is rebuilt and every
        /// resolved value is sent. Any other type is an update starting at ChgBar, and only values
        /// that differ from the last one sent are reported. CurBar is the bar whose value is
        /// reported.
        /// </summary>
        private void ProcessChartTableResponse(string chartId, ChartTableData cDataResp, MatrixData mData)
        {
            Dictionary<string, IDictionary<string, Object>> returnData = new Dictionary<string, IDictionary<string, object>>();
            int chgBar = cDataResp.ChgBar;
            int curBar = cDataResp.CurBar;
            int respType = (int)cDataResp.Type;
            Dictionary<string, Dictionary<string, Object>> symData = cDataResp.SymbolList;
            List<double> timestamps = cDataResp.TimeSeries;

            DateTime now = DateTime.UtcNow;
            // Start of the current UTC day as a timestamp comparable with TimeSeries, used to stop
            // a backward search at bars from before today.
            double theDawnOfTodayStamp = now.Date.ToTimestamp();
            bool isNetWork = cDataResp.BarWidth.WidthType == SelreVel.Core.API.TSC.BarWidthVal.BarWidthType.Network;

            // Every chart in _chartId2Data was given a cache when it was registered, so this
            // lookup finds one.
            CacheData cData = mData.CData[chartId];
            if (respType == 2)
            {
                // Full table: values are appended to emptied lists, so each list ends up holding
                // only this response's bars.
                cData.ClearData();
                if (symData != null)
                {
                    foreach (var sym2Data in symData)
                    {
                        // Symbols the chart is not caching are ignored.
                        if (!cData.SymbolList.ContainsKey(sym2Data.Key))
                        {
                            continue;
                        }
                        if (sym2Data.Value != null)
                        {
                            foreach (KeyValuePair<string, object> values in sym2Data.Value)
                            {
                                try
                                {
                                    // Null field values are skipped entirely: they are neither
                                    // stored nor reported.
                                    if (values.Value != null)
                                    {
                                        object valueObj = null;
                                        if (values.Value is List<object>)
                                        {
                                            List<object> values2 = null;
                                            if (values.Value.GetType() == typeof(Int32))
                                            {
                                                values2 = new List<object>() { values.Value };
                                            }
                                            else
                                            {
                                                values2 = (List<object>)values.Value;
                                            }
                                            // Throws for a field without a history list, and the
                                            // catch drops that field.
                                            List<object> toValues = cData.SymbolList[sym2Data.Key][values.Key];
                                            if (values2 != null && values2.Count > 0)
                                            {
                                                for (int i = 0; i < values2.Count; i++)
                                                {
                                                    toValues.Add(values2[i]);
                                                }
                                                // Pads the list until it covers CurBar, using GAP
                                                // when the first entry is a double and null
                                                // otherwise. Example: 3 values with CurBar 4 add two
                                                // pads, giving 5 entries, so index 4 is a pad.
                                                while (curBar >= toValues.Count)
                                                {
                                                    if (toValues[0] is double)
                                                    {
                                                        toValues.Add(GAP);
                                                    }
                                                    else
                                                    {
                                                        toValues.Add(null);
                                                    }
                                                }
                                                valueObj = toValues[curBar];
                                                // Backward search: while the value at CurBar is
                                                // empty, step back one bar at a time, up to the
                                                // field's limit (0 when the field is unknown).
                                                // Example: with limit 2 and bars 4 and 3 both empty,
                                                // the search stops after checking bar 3 even though
                                                // it is still empty.
                                                int fieldBwdLimit = cData.Field2BackwardMax.ContainsKey(values.Key) ? cData.Field2BackwardMax[values.Key] : 0;
                                                int num = 0;
                                                if (valueObj is double)
                                                {
                                                    while ((double)valueObj == GAP && num < fieldBwdLimit)
                                                    {
                                                        num++;
                                                        // With a Network bar width and a limit of 999, the
                                                        // search also stops without taking a bar stamped
                                                        // earlier than the start of today.
                                                        if (curBar - num < 0 || (isNetWork && fieldBwdLimit == 999 && timestamps[curBar - num] < theDawnOfTodayStamp))
                                                        {
                                                            break;
                                                        }
                                                        valueObj = toValues[curBar - num];
                                                    }
                                                }
                                                else
                                                {
                                                    while (valueObj == null && num < fieldBwdLimit)
                                                    {
                                                        num++;
                                                        if (curBar - num < 0)
                                                        {
                                                            break;
                                                        }
                                                        valueObj = toValues[curBar - num];
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A value that is not a list is taken as it is.
                                            valueObj = values.Value;
                                        }
                                        // On a full table, every non-null field is stored and
                                        // reported, even when it equals what was sent before.
                                        mData.Data[sym2Data.Key][values.Key] = valueObj;

                                        IDictionary<string, Object> returnValue;
                                        if (!returnData.TryGetValue(sym2Data.Key, out returnValue))
                                        {
                                            returnValue = new Dictionary<string, Object>();
                                            returnData.Add(sym2Data.Key, returnValue);
                                        }
                                        returnValue.Add(values.Key, valueObj);
                                    }
                                }
                                catch (Exception)
                                {
                                    // An exception on one field, such as a missing key or a failed
                                    // cast, skips only that field.
                                    continue;
                                }
                            }
                        }
                    }
                    // Size is set only when the table has symbol data.
                    cData.Size = curBar + 1;
                }
            }
            else if(symData != null)
            {
                // Update: each incoming value list starts at ChgBar and overwrites or extends the
                // cached history.
                foreach (var sym2Data in symData)
                {
                    if (!cData.SymbolList.ContainsKey(sym2Data.Key))
                    {
                        continue;
                    }
                    if (sym2Data.Value != null)
                    {
                        foreach (KeyValuePair<string, object> values in sym2Data.Value)
                        {
                            try
                            {
                                List<Object> values2 = null;
                                // Throws when the value is null or is not a list, and the catch
                                // then skips the field.
                                if (values.Value.GetType() == typeof(Int32))
                                {
                                    values2 = new List<Object>() { values.Value };
                                }
                                else
                                {
                                    values2 = (List<Object>)values.Value;
                                }
                                // Fields without a history list are skipped here instead of
                                // throwing.
                                if (cData.SymbolList[sym2Data.Key].ContainsKey(values.Key))
                                {
                                    List<Object> toValues = cData.SymbolList[sym2Data.Key][values.Key];
                                    if (values2 != null && values2.Count > 0)
                                    {
                                        for (int i = 0; i < values2.Count; ++i)
                                        {
                                            // Bars before the write position are padded, and the
                                            // pad type follows the incoming value. Example: with 3
                                            // cached entries, ChgBar 4 and i 0, loopLimit is 4 - 3
                                            // + 1 = 2, so the list grows to 5 before index 4 is
                                            // written.
                                            if (chgBar + i >= toValues.Count)
                                            {
                                                int loopLimit = (chgBar + i) - toValues.Count + 1;
                                                for (int ii = 0; ii < loopLimit; ii++)
                                                {
                                                    if (values2[i] is double)
                                                    {
                                                        toValues.Add(GAP);
                                                    }
                                                    else
                                                    {
                                                        toValues.Add(null);
                                                    }
                                                }
                                            }
                                            toValues[chgBar + i] = values2[i];
                                        }

                                        // CurBar is clamped to the last cached bar in case the
                                        // list is shorter.
                                        int bIndex = Math.Min(curBar, toValues.Count - 1);
                                        // The last value sent to the client for this symbol and
                                        // field is the baseline for change detection.
                                        object RtValue = mData.Data[sym2Data.Key][values.Key];
                                        object valueObj = toValues[bIndex];
                                        int orgIdx = bIndex;

                                        int fieldBwdLimit = cData.Field2BackwardMax.ContainsKey(values.Key) ? cData.Field2BackwardMax[values.Key] : 0;
                                        int num = 0;
                                        // Same backward search as on the full-table path, but
                                        // starting from the clamped index.
                                        if (valueObj is double)
                                        {
                                            while ((double)valueObj == GAP && num < fieldBwdLimit)
                                            {
                                                num++;
                                                if (orgIdx - num < 0 || (isNetWork && fieldBwdLimit == 999 && timestamps[curBar - num] < theDawnOfTodayStamp))
                                                {
                                                    break;
                                                }
                                                valueObj = toValues[orgIdx - num];
                                            }
                                        }
                                        else
                                        {
                                            while (valueObj == null && num < fieldBwdLimit)
                                            {
                                                num++;
                                                if (orgIdx - num < 0)
                                                {
                                                    break;
                                                }
                                                valueObj = toValues[orgIdx - num];
                                            }
                                        }

                                        // For doubles, if the last sent value was a real number, a
                                        // change is a move to GAP or to a different number; if it
                                        // was null or GAP, only a real number counts. Study text
                                        // is compared with Equals, and a null on one side against
                                        // a value counts as a change. Values of other types are
                                        // neither stored nor reported here.
                                        bool isChanged = false;
                                        if (RtValue is double || (RtValue == null && valueObj is double))
                                        {
                                            if (RtValue != null && (double)RtValue != GAP)
                                            {
                                                if ((double)valueObj == GAP || (double)RtValue != (double)valueObj)
                                                {
                                                    isChanged = true;
                                                    mData.Data[sym2Data.Key][values.Key] = valueObj;
                                                }
                                            }
                                            else
                                            {
                                                if ((double)valueObj != GAP)
                                                {
                                                    isChanged = true;
                                                    mData.Data[sym2Data.Key][values.Key] = valueObj;
                                                }
                                            }
                                        }
                                        else if (RtValue is StudyTextData || (RtValue == null && valueObj is StudyTextData))
                                        {
                                            if (RtValue != null)
                                            {
                                                if (valueObj != null)
                                                {
                                                    StudyTextData textData1 = (StudyTextData)RtValue;
                                                    StudyTextData textData2 = (StudyTextData)valueObj;
                                                    if (textData1.Equals(textData2) == false)
                                                    {
                                                        isChanged = true;
                                                    }
                                                }
                                                else
                                                {
                                                    isChanged = true;
                                                }
                                            }
                                            else
                                            {
                                                if (valueObj != null)
                                                {
                                                    isChanged = true;
                                                }
                                            }
                                            if (isChanged == true)
                                            {
                                                mData.Data[sym2Data.Key][values.Key] = valueObj;
                                            }
                                        }
                                        if (isChanged == true)
                                        {
                                            IDictionary<string, Object> returnValue;
                                            if (!returnData.TryGetValue(sym2Data.Key, out returnValue))
                                            {
                                                returnValue = new Dictionary<string, Object>();
                                                returnData.Add(sym2Data.Key, returnValue);
                                            }
                                            returnValue.Add(values.Key, valueObj);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }
                // Size follows CurBar even when no value changed.
                cData.Size = curBar + 1;
            }
            // Nothing is sent when no field produced a value to report.
            if (returnData.Count > 0)
            {
                BravilioMatrixDataResponse newResp = new BravilioMatrixDataResponse();
                newResp.MatrixID = mData.MatrixID;
                newResp.MatrixData = returnData;
                _chartClient.SendMsgToClient(newResp);
            }

            // The response's data is cleared once processing is done.
            cDataResp.Clear();
        }
    }
}
