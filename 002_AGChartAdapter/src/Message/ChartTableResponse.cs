using System;

using SelreVel.Charts.DataModels;

namespace ELNODOR.ChartAdapter.Message
{
    /// <summary>a chart table's data for the client, to be handed to its RespCallback</summary>
    public class ChartTableResponse
    {
        /// <summary>
        /// Identifies the chart whose table Data holds, and RespCallback names where the client
        /// routes it.
        /// </summary>
        public string ChartID { get; set; }
        public string RespCallback { get; set; }
        public ChartTableData Data { get; set; }
    }
}
