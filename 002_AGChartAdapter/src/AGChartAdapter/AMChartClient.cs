using System;
using System.Threading;

using SQLiteEntity;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// A session's chart client: its core (AMClient), its local cache of bars (SQLiteManager, fed with
    /// the time-series answers of the core) and the charts it computes; what it has for the client
    /// goes out through MsgToClient.
    /// </summary>
    public class AMChartClient : IDisposable
    {
        private const int CON_STATE_READY_TIMEOUT_MS = 10000;

        public delegate void MsgToClientDelegate(object msg);
        public event MsgToClientDelegate MsgToClient;

        private string _sessionID;
        private AMClient _client;
        private SQLiteManager _sqliteMgr;
        private bool _isDeviceOptimized;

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
            MsgToClientDelegate handler = MsgToClient;
            if (handler != null)
            {
                handler(msg);
            }
        }

        public void Dispose()
        {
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
