/*
 * Receives matrix requests for one client session and routes them to an AMMatrixManager, which
 * sets up and tears down the charts behind a matrix. AMMatrixHub builds its CoreMainGateway and
 * manager in its constructor and hands each a reference to itself, so both can reach the client
 * and call back into the hub. Requests reach ProcessBravilioMatrixRequestCallback either directly
 * from ProcessBravilioMatrixRequest or from the gateway's core-thread queue. There the request's
 * concrete type and command choose a start or an end call on the manager. The remaining classes
 * hold per-matrix state: chart buckets per exchange, the latest field values per symbol, and a bar
 * cache per chart.
 */
using System;
using System.Collections.Generic;
using ELNODOR.ChartAdapter.Message;
using ELNODOR.ChartAdapter;
using System.Threading;

using SelreVel.Utilities;

using SelreVel.Core.API.Util;
using SelreVel.Core.ServerConnection;

namespace ELNODOR.MatrixAdapter
{
	/// <summary>
	/// Bundles a request with the server manager so both can pass as one object through the untyped
	/// work-item callback.
	/// </summary>
	class MatrixWorkItem
	{
		public BravilioMatrixRequest RqstInfo;
		public bool ExternalFlag;
		public ExtConGateway ServerMgr;
	}

	public class AMMatrixHub
    {
		protected readonly AMClient _client;
        private AMMatrixManager _matrixMgr;
        private object _caller;
        private CoreMainGateway _coreGateway;

		/// <summary>
		/// The gateway and the manager both receive this hub; the manager also gets the chart
		/// client it sends every chart request through.
		/// </summary>
		public AMMatrixHub(string sessID,object caller,AMClient client,AMChartClient chartClient)
		{
			this._client = client;
            this._caller = caller;
            this._coreGateway = new CoreMainGateway(this);
            this._matrixMgr = new AMMatrixManager(this, chartClient);
		}

		/// <summary>
		/// Disposing the gateway marks it, so work it queued no longer reaches the hub.
		/// </summary>
		~AMMatrixHub()
        {
            Cleanup();
        }

        /// <summary>
        /// Nulls the gateway after disposing it, so a second call does nothing. Any exception is
        /// swallowed, which matters because this also runs from the finalizer, where an unhandled
        /// exception ends the process.
        /// </summary>
        internal void Cleanup()
        {
            try
            {
                if (this._coreGateway != null)
                {
                    this._coreGateway.Dispose();
                    this._coreGateway = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read through to the client on each access, not cached in the hub.
        /// </summary>
        internal ExtConGateway ServMgr
        {
            get
            {
                return this._client.ServMgr;
            }
        }

        internal AMClient Client
        {
            get
            {
                return this._client;
            }
        }

        internal AMMatrixManager MatrixManager
        {
            get
            {
                return this._matrixMgr;
            }
        }
		
		/// <summary>
		/// Handles the request on the calling thread, then blocks that thread for two seconds
		/// before returning. ExternalFlag is always false on this path.
		/// </summary>
		public void ProcessBravilioMatrixRequest(BravilioMatrixRequest rqst)
		{
			MatrixWorkItem workItem = new MatrixWorkItem();
            workItem.RqstInfo = rqst;
            workItem.ExternalFlag = false;
            workItem.ServerMgr = ServMgr;

            ProcessBravilioMatrixRequestCallback(workItem);
            Thread.Sleep(2000);
		}

        /// <summary>
        /// Takes object so it can also serve as the gateway's queued callback, and it returns null
        /// in every case. Ghost and study template requests both map INIT_SYMBOL_REQUEST to a start
        /// and CLEAR_ALL_SYMBOL to an end; other commands and other request types are ignored.
        /// </summary>
        internal object ProcessBravilioMatrixRequestCallback(object workitem)
        {
            MatrixWorkItem wi = (MatrixWorkItem)workitem;
            if (wi == null || wi.RqstInfo == null)
            {
                return null;
            }

            if (wi.RqstInfo is BravilioMatrixGhostRequest)
            {
                BravilioMatrixGhostRequest rqst = wi.RqstInfo as BravilioMatrixGhostRequest;
                switch (rqst.CmdType)
                {
                    case MatrixCmd.INIT_SYMBOL_REQUEST:
                        this._matrixMgr.StartWatchingSymbols(rqst);
                        break;
                    case MatrixCmd.CLEAR_ALL_SYMBOL:
                        this._matrixMgr.EndWatchingSymbols(rqst);
                        break;
                }
            }
            else if (wi.RqstInfo is BravilioMatrixStudyTemplateRequest)
            {
                BravilioMatrixStudyTemplateRequest rqst = wi.RqstInfo as BravilioMatrixStudyTemplateRequest;
                switch (rqst.CmdType)
                {
                    // For a template, the manager's overload first rebuilds study groups from the
                    // template and then re-enters the ghost path.
                    case MatrixCmd.INIT_SYMBOL_REQUEST:
                        this._matrixMgr.StartWatchingSymbols(rqst);
                        break;
                    case MatrixCmd.CLEAR_ALL_SYMBOL:
                        this._matrixMgr.EndWatchingSymbols(rqst);
                        break;
                }
            }

            return null;
        }
    }

	/// <summary>
	/// Moves matrix requests onto the client core thread. ProcessBravilioMatrixRequest enqueues a
	/// work item on CoreDQ, and the queue later calls ProcessMatrixRequestOnCoreThreadCallback with
	/// this gateway as sender.
	/// </summary>
	class CoreMainGateway : IAspenDisposable
    {
        private DQDelegate coreMatrixRequestDelegate;
        private AMMatrixHub _matrixHub;
        private bool isDisposed = false;

        public CoreMainGateway(AMMatrixHub matrixHub)
        {
            this._matrixHub = matrixHub;
            // One delegate instance is built up front and reused for every enqueue.
            this.coreMatrixRequestDelegate = new DQDelegate(ProcessMatrixRequestOnCoreThreadCallback);
        }

        public void ProcessBravilioMatrixRequest(object rqst)
        {
            // After Dispose, new requests are dropped instead of queued.
            if (this._matrixHub != null && !this.isDisposed)
            {
                this._matrixHub.Client.CoreMain.CoreDQ.Enqueue(this.coreMatrixRequestDelegate, this, rqst);
            }
        }

        public void ProcessMatrixRequestOnCoreThreadCallback(IAspenDisposable sender, object workitem)
        {
            // The sender is this gateway, as passed at enqueue, so items already queued when
            // Dispose runs are dropped when they come off the queue.
            if (this._matrixHub != null && !sender.IsDisposed)
            {
                this._matrixHub.ProcessBravilioMatrixRequestCallback(workitem);
            }
        }

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// Only sets the flag; the hub reference is kept.
        /// </summary>
        public void Dispose()
        {
            this.isDisposed = true;
        }
    }

	/// <summary>
	/// Per-chart bar history. SymbolList maps symbol to field name to one value per bar,
	/// Field2BackwardMax holds how many bars back an empty value may be looked up, and Size is the
	/// current bar index plus one.
	/// </summary>
	public class CacheData : IDisposable
    {
        public int Size = 0;
        public System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, List<object>>> SymbolList = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, List<object>>>();
        public Dictionary<string, int> Field2BackwardMax = new Dictionary<string, int>();

        /// <summary>
        /// Drops the references rather than clearing the collections, so anything still holding
        /// them keeps its contents.
        /// </summary>
        public void Dispose()
        {
            if (SymbolList != null)
            {
                SymbolList = null;
            }
            if (Field2BackwardMax != null)
            {
                Field2BackwardMax = null;
            }
        }

        /// <summary>
        /// Empties every value list but keeps the symbol and field keys, so a full refresh refills
        /// the same lists without registering fields again.
        /// </summary>
        public void ClearData()
        {
            Size = 0;
            foreach (KeyValuePair<string, System.Collections.Concurrent.ConcurrentDictionary<string, List<object>>> sym2Data in SymbolList)
            {
                if (sym2Data.Value != null)
                {
                    foreach (KeyValuePair<string, List<object>> field2Values in sym2Data.Value)
                    {
                        field2Values.Value.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// When a field name appears more than once in the template, the first entry's
        /// MaxBackwardCount is kept.
        /// </summary>
        public void ConstructField2BackwardMax(List<FieldTemplate> tmplt)
        {
            foreach (var tmp in tmplt)
            {
                if (!Field2BackwardMax.ContainsKey(tmp.FieldName))
                {
                    Field2BackwardMax.Add(tmp.FieldName, tmp.MaxBackwardCount);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a generated chart ID with the study group that chart renders.
    /// </summary>
    public class ChartItem : IDisposable
    {
        public string ChartID;
        public MatrixStudyGroup StudyGroup;

        public ChartItem(string chartId, MatrixStudyGroup studyGroup)
        {
            ChartID = chartId;
            StudyGroup = studyGroup;
        }

        public void Dispose()
        {
            if (StudyGroup != null)
            {
                StudyGroup = null;
            }
        }
    }

    /// <summary>
    /// One bucket of an exchange: it holds one chart per study group, and all of them are fed the
    /// same Symbols list.
    /// </summary>
    public class HashChartItem : IDisposable
    {
        public List<ChartItem> ChartIDs;
        public List<string> Symbols;

        public void Dispose()
        {
            if (ChartIDs != null)
            {
                ChartIDs = null;
            }
            if (Symbols != null)
            {
                Symbols = null;
            }
        }
    }

	/// <summary>
	/// State for one matrix ID. MapChartIDs holds each exchange's chart buckets, Data holds the
	/// last value sent per symbol and field, and CData holds each chart's bar cache keyed by chart
	/// ID.
	/// </summary>
	public class MatrixData : IDisposable
    {
        public string MatrixID;
        public Dictionary<int, List<HashChartItem>> MapChartIDs;
        public List<MatrixStudyGroup> StudyGroups;
        public System.Collections.Concurrent.ConcurrentDictionary<string,System.Collections.Concurrent.ConcurrentDictionary<string,Object>> Data;
        public System.Collections.Concurrent.ConcurrentDictionary<string,CacheData> CData;
        public void Dispose()
        {
            if (MapChartIDs != null)
            {
                MapChartIDs = null;
            }
            if (StudyGroups != null)
            {
                StudyGroups = null;
            }
            if (Data != null)
            {
                Data = null;
            }
            if (CData != null)
            {
                CData = null;
            }
        }
    }
}
