using System;

using ELNODOR.ChartAdapter.Message;
using SelreVel.Charts.DataModels;
using SelreVel.Charts.Models;
using SelreVel.Charts.ViewModels;
using SelreVel.WebServer;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// A chart of the chart client: sends the chart's updates to the client, as the chart's data (ChartData,
    /// ChartLayerUpdate) or, for a chart table, as the table of its fields by symbol (ChartTableResponse).
    /// </summary>
    public class AMChartManager : ChartManager
    {
        /// <summary>
        /// the callback every table response carries; all tables of the client share this one name.
        /// </summary>
        public const string TABLE_CALLBACK = "updateChartTable";

        private AMChartClient amClient;
        private string chartID;
        private bool isTable;
        private AMStudyCalcEngineBase engine;

        public AMChartManager(AMChartClient client, string chartID, Chart chart, bool isTable)
            : base(client, chartID, chart)
        {
            this.amClient = client;
            this.chartID = chartID;
            this.isTable = isTable;
            // only a chart whose first layer has TSE enabled gets an engine; without one its
            // updates are never held back or prepared.
            if (chart.Layer(0).EnableTSE)
                this.engine = new AMStudyCalcEngineTSE(this, client, chart);
        }

        public string ChartID
        {
            get { return this.chartID; }
        }

        /// <summary>The layers take the studies' changed bars from the delayed (database) bars: a compared layer keeps its own changed bar.</summary>
        public bool TSEDelay { get; set; }

        public override void SendUpdate(UpdateFlag flag)
        {
            // a TSE chart's studies are computed on the database and live bars first; not before these are ready
            if (this.engine != null && !this.engine.PrepareLayerCacheNoNaN(flag))
                return;
            // a table chart sends its table only, never ChartData.
            if (this.isTable)
            {
                SendTable(flag);
                return;
            }
            ChartData data = PrepareUpdate(flag);
            // the ID is set on what PrepareUpdate returns so the message names this chart.
            data.ID = this.chartID;
            this.amClient.SendMsgToClient(data);
        }

        public override void SendLayerUpdate(int layer, UpdateFlag flag)
        {
            if (this.engine != null)
            {
                // a layer still waiting for its first image is prepared with the whole chart; any
                // other layer only for itself.
                bool ready = Chart.Layer(layer).IsNewLayer ? this.engine.PrepareLayerCacheNoNaN(flag) : this.engine.PrepareLayerCacheNoNaN(layer, flag);
                // when the caches are not ready nothing is sent for this update.
                if (!ready)
                    return;
            }
            if (this.isTable)
            {
                SendTable(flag);
                return;
            }
            this.amClient.SendMsgToClient(PrepareLayerUpdate(layer, flag));
        }

        /// <summary>The layer's symbols, with their state (an unknown one's reason), once an instrument of it changed.</summary>
        public override void InstrumentChanged(int layer)
        {
            foreach (ChartExpression expr in Chart.Layer(layer).Expressions)
                this.amClient.SendMsgToClient(PrepareSymbolUpdate(expr));
        }

        public override void SendPriceUpdate(ChartExpression expr, int layer, int panel)
        {
            this.amClient.SendMsgToClient(PreparePriceUpdate(expr));
        }

        /// <summary>The whole chart to the client.</summary>
        public override void PushData()
        {
            SendUpdate(UpdateFlag.FULL);
        }

        /// <summary>a table's new image (an instrument's first data, a full update) replaces its data; the rest updates it</summary>
        private void SendTable(UpdateFlag flag)
        {
            // FULL and INSTRUMENT give DataReplace; every other flag, SwitchInterval included,
            // gives DataUpd.
            UpdateFlag tableFlag = (flag == UpdateFlag.FULL || flag == UpdateFlag.INSTRUMENT) ? UpdateFlag.DataReplace : UpdateFlag.DataUpd;
            ChartTableResponse resp = new ChartTableResponse();
            resp.ChartID = this.chartID;
            resp.RespCallback = TABLE_CALLBACK;
            resp.Data = PrepareChartTableUpdate(tableFlag);
            this.amClient.SendChartTableResponse(resp);
        }
    }
}
