using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ELNODOR.ChartAdapter.Message;
using ELNODOR.MatrixAdapter;
using SelreVel.Charts.Models;
using SelreVel.Charts.ViewModels;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Studies;
using SelreVel.WebServer;
using SQLiteEntity;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// A session's chart client: its core (AMClient), its local cache of bars (SQLiteManager, fed with
    /// the time-series answers of the core) and the charts it computes; what it has for the client
    /// goes out through MsgToClient.
    /// </summary>
    public class AMChartClient : ChartClient, IDisposable
    {
        private const int CON_STATE_READY_TIMEOUT_MS = 10000;

        public delegate void MsgToClientDelegate(object msg);
        public event MsgToClientDelegate MsgToClient;

        private string _sessionID;
        private AMClient _client;
        private SQLiteManager _sqliteMgr;
        private bool _isDeviceOptimized;
        private Dictionary<string, ChartTableRequest> _tables = new Dictionary<string, ChartTableRequest>();

        /// <summary>the chart tables' data, for the matrices that asked for them (else it goes to the client)</summary>
        internal event Action<ChartTableResponse> ChartTableResp;

        /// <summary>
        /// the core's time-series answers feed this client's SQLiteManager from construction on;
        /// the client takes the core over, and Dispose disposes it.
        /// </summary>
        public AMChartClient(string sessionID, AMClient client)
        {
            _sessionID = sessionID;
            _client = client;
            _sqliteMgr = new SQLiteManager();
            _client.CoreMain.RegisterTimeSeriesDataResp(_sqliteMgr.HandleTSSResponse);
        }

        public string SessionID
        {
            get { return _sessionID; }
        }

        public AMClient Client
        {
            get { return _client; }
        }

        public SQLiteManager SQLiteMgr
        {
            get { return _sqliteMgr; }
        }

        public bool IsDeviceOptimized
        {
            get { return _isDeviceOptimized; }
            set { _isDeviceOptimized = value; }
        }

        /// <summary>waits until the core is logged in and has the server's information; false if it did not come</summary>
        public bool WaitForConStateReady()
        {
            // a deadline on the wall clock, polled every 20 ms, blocks the calling thread for up
            // to 10 seconds.
            DateTime until = DateTime.Now.AddMilliseconds(CON_STATE_READY_TIMEOUT_MS);
            while (!_client.CoreMain.ConInfo.Ready)
            {
                if (DateTime.Now > until)
                {
                    AGChartUtils.LogConsole("AMChartClient", "WaitForConStateReady => timeout, state:", _client.CoreMain.ConInfo.ConnectState);
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void SetBarConflation(bool flag)
        {
            _client.CoreMain.SetBarConflation(flag);
        }

        public void SendMsgToClient(object msg)
        {
            // copied first, so a handler removed between the test and the call is not invoked as
            // null.
            MsgToClientDelegate handler = MsgToClient;
            if (handler != null)
            {
                handler(msg);
            }
        }

        /// <summary>the session's matrices: their chart tables' data come back to them</summary>
        public AMMatrixHub CreateMatrixHub(object caller)
        {
            AMMatrixHub hub = new AMMatrixHub(_sessionID, caller, _client, this);
            // from now on table responses go to the matrices and no longer to the client directly.
            ChartTableResp += hub.MatrixManager.ChartTableCallback;
            return hub;
        }

        internal void SendChartTableResponse(ChartTableResponse resp)
        {
            Action<ChartTableResponse> handler = ChartTableResp;
            if (handler != null)
                handler(resp);
            else
                SendMsgToClient(resp);
        }

        /// <summary>a chart request of the client: a chart table made (or remade) for its symbols, a study added to a chart, a chart removed</summary>
        public void ProcessBravilioChartRequest(BravilioChartRequest rqst)
        {
            // in turn on the core's thread, where the server's answers are handled: none comes before the chart that asks it is made
            _client.CoreMain.CoreDQ.Enqueue(delegate (IAspenDisposable sender, object parms) { ProcessChartRequest(rqst); }, null, null);
        }

        private void ProcessChartRequest(BravilioChartRequest rqst)
        {
            // other request types are ignored; a study request for a missing chart, layer or panel
            // is dropped without an answer.
            if (rqst is ChartTableRequest)
            {
                ProcessChartTableRequest((ChartTableRequest)rqst);
            }
            else if (rqst is AddStudyRequest)
            {
                AddStudyRequest studyRqst = (AddStudyRequest)rqst;
                ChartManager manager = GetChart(studyRqst.ChartID);
                if (manager == null)
                    return;
                ChartLayerViewModel layer = manager.Chart.Layer(studyRqst.LayerIndex);
                if (layer == null || studyRqst.PanelIndex < 0 || studyRqst.PanelIndex >= layer.Panels.Count)
                    return;
                AddStudy(layer.Panels[studyRqst.PanelIndex], studyRqst.StudyID);
                manager.PushData();
            }
            else if (rqst is RemoveChartRequest)
            {
                // the stored settings go first, so a later table request for this ID without a
                // study list starts afresh.
                lock (_tables) _tables.Remove(rqst.ChartID);
                AMStudyCacheState.Instance.RemoveChart(rqst.ChartID);
                RemoveChart(rqst.ChartID);
            }
        }

        private void ProcessChartTableRequest(ChartTableRequest rqst)
        {
            ChartTableRequest settings = rqst;
            lock (_tables)
            {
                ChartTableRequest last;
                // a request without a study list remakes the chart with the settings stored for
                // its ID (width, window, studies, template). AllData and Symbols still come from
                // this request, and its own Template, when given, wins over the stored one.
                if (rqst.StudyList == null && _tables.TryGetValue(rqst.ChartID, out last))
                {
                    settings = last;
                }
                _tables[rqst.ChartID] = settings;
            }

            Chart chart = new Chart();
            ChartLayerViewModel layer = chart.AddLayer();
            layer.BarWidth = settings.BarWidth ?? BarWidthVal.DailyBarWidth;
            layer.BarWindow = settings.BarWindow ?? new BarWindowState(DateTime.MaxValue, 100, 0);
            // all the data: the bars of the local cache with the live ones, the studies computed by the TSE engine
            layer.EnableTSE = rqst.AllData;
            // with fields to show it is a table, else a chart
            List<FieldTemplate> template = rqst.Template ?? settings.Template;
            AMChartManager manager = new AMChartManager(this, rqst.ChartID, chart, template != null && template.Count > 0);
            // the chart is registered before its symbols, studies and fields are set up; Start
            // runs last.
            AddChart(rqst.ChartID, manager);

            // one bar queue per chart ID, taken from a shared pool.
            DelegateQueue barQueue = DelegateQueuePool.Instance.GetBarQueue(rqst.ChartID);
            foreach (string symbol in rqst.Symbols ?? new List<string>())
            {
                layer.SetSymbol(_client.CoreMain, symbol, barQueue);
            }
            if (layer.EnableTSE)
            {
                RequestDatabaseBars(rqst.ChartID, layer);
            }
            for (int panelIndex = 0; panelIndex < layer.Panels.Count; panelIndex++)
            {
                ChartPanelViewModel panel = layer.Panels[panelIndex];
                // each study of the list is added to every panel of the layer and computed at
                // once.
                foreach (AddStudyRequest studyRqst in settings.StudyList ?? new List<AddStudyRequest>())
                {
                    AddStudy(panel, studyRqst.StudyID);
                }
                // a field of the table is the line of a study that has its name
                for (int studyIndex = 0; studyIndex < panel.MasterStudyGroup.Studies.Count; studyIndex++)
                {
                    Study study = panel.MasterStudyGroup.Studies[studyIndex];
                    foreach (FieldTemplate field in template ?? new List<FieldTemplate>())
                    {
                        if (study.Lines.Any(line => line.Label == field.FieldName))
                            chart.Template.AddField(field.FieldName, panelIndex, studyIndex, (int)ChartTableFieldTemplate.FieldType.SourceType, field.FieldName);
                    }
                }
            }
            layer.Start();
        }

        /// <summary>the bars of the layer's symbols that the local cache has (none is no data): the TSE engine merges them with the live ones</summary>
        private void RequestDatabaseBars(string chartID, ChartLayerViewModel layer)
        {
            foreach (ChartExpression expr in layer.Expressions)
            {
                GetBarsRequestMessage request = new GetBarsRequestMessage();
                request.Symbol = expr.Symbol;
                request.BarType = (int)DbBarTypeOf(layer.BarWidth);
                request.BarWidth = layer.BarWidth.BarWidth;
                request.RequestType = RequestTypeEnum.BackFwd;
                request.NumBack = request.ActualNumBack = layer.BarWindow.BarsBack;
                request.NumFwd = request.ActualNumFwd = layer.BarWindow.BarsForward;
                // DateTime.MaxValue as reference time stands for now, in UTC.
                request.RefDate = request.ActualRefDate = layer.BarWindow.RefBarTime == DateTime.MaxValue ? DateTime.UtcNow : layer.BarWindow.RefBarTime;
                // the request is stored even when the local cache has nothing, marked NoDataError.
                if (_sqliteMgr.QueryLocalDBStudyCache(request, false, true) == null)
                    request.ResponseTSSErrCode = SQLiteEntity.api.v1_2.TSSErrorCodes.NoDataError;
                string rtKey = AMStudyCacheState.Instance.RTKey(chartID, layer.LayerIndex, expr.Symbol, (int)layer.BarWidth.WidthType, layer.BarWidth.BarWidth);
                AMStudyCacheState.Instance.SetRequestMsg(rtKey, request, true);
            }
        }

        private static DbBarType DbBarTypeOf(BarWidthVal barWidth)
        {
            switch (barWidth.WidthType)
            {
                case BarWidthVal.BarWidthType.MINUTE:
                // X_MINUTE widths use minute bars in the database, and any type not listed is
                // stored as daily.
                case BarWidthVal.BarWidthType.X_MINUTE: return DbBarType.MINUTE;
                case BarWidthVal.BarWidthType.WEEKLY: return DbBarType.WEEKLY;
                case BarWidthVal.BarWidthType.MONTHLY: return DbBarType.MONTHLY;
                case BarWidthVal.BarWidthType.QUARTERLY: return DbBarType.QUARTERLY;
                case BarWidthVal.BarWidthType.YEARLY: return DbBarType.YEARLY;
                default: return DbBarType.DAILY;
            }
        }

        private static void AddStudy(ChartPanelViewModel panel, string studyID)
        {
            // an unknown study ID adds nothing.
            Study study = StudyCommands.CreateStudy(studyID);
            if (study == null)
                return;
            panel.MasterStudyGroup.Studies.Add(study);
            panel.MasterStudyGroup.Calculate(study);
        }

        public void Dispose()
        {
            // charts go first, then the cache, then the core; fields are set to null so a second
            // Dispose skips them.
            RemoveCharts();
            if (_sqliteMgr != null)
            {
                _sqliteMgr.Dispose();
                _sqliteMgr = null;
            }
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}
