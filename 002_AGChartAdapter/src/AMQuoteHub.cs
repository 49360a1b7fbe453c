using System;
using System.Collections.Generic;

using ELNODOR.ChartAdapter;

namespace ELNODOR.QuoteAdapter
{
    /// <summary>
    /// A session's quotes: the requests of the client go to its quote manager (a QuotePage on the
    /// session's core), whose answers go back to the client through the chart client.
    /// </summary>
    public class AMQuoteHub
    {
        private readonly AMClient _client;
        private AMChartClient _chartClient;
        private AMQuoteManager _quoteMgr;

        public AMQuoteHub(string sessID, AMClient client, AMChartClient chartClient)
        {
            this._client = client;
            this._chartClient = chartClient;
            this._quoteMgr = new AMQuoteManager(this);
        }

        internal AMClient Client
        {
            get { return this._client; }
        }

        internal void SendDataResponseToClient(object response)
        {
            this._chartClient.SendMsgToClient(response);
        }

        public void WatchSymbols(IList<string> symbols, IList<int> fields, bool isSnapshot, bool isFlexRealTime)
        {
            this._quoteMgr.StartWatchingSymbols(symbols, fields, isSnapshot, isFlexRealTime);
        }

        public void AddWatchingSymbols(IList<string> symbols, IList<int> fields, bool isSnapshot, bool isFlexRealTime)
        {
            this._quoteMgr.AddWatchingSymbols(symbols, fields, isSnapshot, isFlexRealTime);
        }

        public void EndSnapshotSymbols(IList<string> symbols, IList<int> fields)
        {
            this._quoteMgr.EndSnapshotSymbols(symbols, fields, true);
        }

        public void EndWatchingSymbols(IList<string> symbols, IList<int> fields)
        {
            this._quoteMgr.EndWatchingSymbols(symbols, fields);
        }

        public void EndWatchingSymbols()
        {
            this._quoteMgr.EndWatchingSymbols();
        }
    }
}
