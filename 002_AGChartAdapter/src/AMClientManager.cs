using System;

using SelreVel.Core.Util;
using SelreVel.WebServer;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// The chart clients of the sessions, by session ID. InitSeqNum is the first sequence number of
    /// the chart cores' requests: the numbers below it are the gateway's own.
    /// </summary>
    public class AMClientManager
    {
        /// <summary>
        /// one manager for the process, reached through Instance.
        /// </summary>
        private static readonly AMClientManager _instance = new AMClientManager();

        private ObjectMapping<AMChartClient> _clients = new ObjectMapping<AMChartClient>();
        /// <summary>
        /// each client takes the value when it is created; a later set applies to new clients only.
        /// </summary>
        private int _initSeqNum = SeqNumHandler.ForChartCore().MaxSeqNo;

        public static AMClientManager Instance
        {
            get { return _instance; }
        }

        public int InitSeqNum
        {
            get { return _initSeqNum; }
            set { _initSeqNum = value; }
        }

        public AMChartClient CreateChartClient(string sessionID)
        {
            // a session's old client is disposed first, so a session never holds two.
            RemoveChartClient(sessionID);

            AMChartClient chartClient = new AMChartClient(sessionID, new AMClient(_initSeqNum));
            _clients.Add(sessionID, chartClient);
            return chartClient;
        }

        public AMChartClient GetChartClient(string sessionID)
        {
            return _clients.GetObject(sessionID);
        }

        public void RemoveChartClient(string sessionID)
        {
            AMChartClient chartClient = _clients.GetObject(sessionID);
            if (chartClient != null)
            {
                // taken out of the map before Dispose, so lookups stop returning it before it is
                // disposed.
                _clients.Remove(sessionID);
                chartClient.Dispose();
            }
        }
    }
}
