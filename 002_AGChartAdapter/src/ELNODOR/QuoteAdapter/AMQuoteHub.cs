/*
 * Routes a session's quote requests by command type to a quote manager that the hub creates and
 * owns, and sends that manager's answers back through the chart client. The manager is given this
 * hub, so it reaches the client through the internal Client property and the send path through
 * SendDataResponseToClient. The public methods are thin forwards, so callers can also bypass the
 * request switch.
 */
using System;
using System.Collections.Generic;

using ELNODOR.ChartAdapter;
using ELNODOR.ChartAdapter.Message;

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
            // Both fields are set before the manager is built, because the manager receives this
            // hub and may reach the client or the chart client through it.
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
            // Answers leave through the chart client, not through the AMClient held in _client.
            this._chartClient.SendMsgToClient(response);
        }

        /// <summary>a quote request of the client; the end of watching without symbols ends all</summary>
        public void ProcessBravilioQuoteRequest(BravilioQuoteRequest rqst)
        {
            // A CmdType value outside the four cases below does nothing.
            switch (rqst.CmdType)
            {
                case QuoteCmd.WATCH_SYMBOLS:
                    // IsSnapshot and IsFlexRealTime are passed on only for the two watch commands;
                    // the end commands carry just symbols and fields.
                    WatchSymbols(rqst.Symbols, rqst.Fields, rqst.IsSnapshot, rqst.IsFlexRealTime);
                    break;
                case QuoteCmd.ADD_WATCHING_SYMBOLS:
                    AddWatchingSymbols(rqst.Symbols, rqst.Fields, rqst.IsSnapshot, rqst.IsFlexRealTime);
                    break;
                case QuoteCmd.END_SNAPSHOT_SYMBOLS:
                    EndSnapshotSymbols(rqst.Symbols, rqst.Fields);
                    break;
                case QuoteCmd.END_WATCHING_SYMBOLS:
                    // Only null means "end all". An empty list still goes to the per-symbol
                    // overload with the given fields.
                    if (rqst.Symbols == null)
                        EndWatchingSymbols();
                    else
                        EndWatchingSymbols(rqst.Symbols, rqst.Fields);
                    break;
            }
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
            // From this hub, the manager's snapshot end is always called with its third argument
            // set to true.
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
