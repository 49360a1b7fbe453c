/*
 * Keeps one shared table of bar requests keyed by chart ID, layer index, symbol, width type and
 * bar width, each with a flag saying whether its data is complete. The dictionary and the set
 * share the one lock on _requests, so a request and its flag change together. Removing a chart
 * drops every key with that chart's prefix.
 */
using System;
using System.Collections.Generic;
using SQLiteEntity;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// The database bars of the charts' layers, by RT key (chart, layer, symbol and bar width): the request
    /// they were asked with and whether all of them have come.
    /// </summary>
    public class AMStudyCacheState
    {
        private static readonly AMStudyCacheState _instance = new AMStudyCacheState();

        private Dictionary<string, TSSRequestMessage> _requests = new Dictionary<string, TSSRequestMessage>();
        private HashSet<string> _complete = new HashSet<string>();

        public static AMStudyCacheState Instance
        {
            get { return _instance; }
        }

        public string RTKey(string chartID, int layerIndex, string symbol, int widthType, int barWidth)
        {
            // For example ("c1", 0, "IBM", 2, 5) gives "c1|0|IBM|2|5"; RemoveChart relies on the
            // chart ID coming first.
            return chartID + "|" + layerIndex + "|" + symbol + "|" + widthType + "|" + barWidth;
        }

        public void SetRequestMsg(string rtKey, TSSRequestMessage request, bool complete)
        {
            lock (_requests)
            {
                _requests[rtKey] = request;
                // Storing again replaces the request and sets the flag anew.
                if (complete)
                    _complete.Add(rtKey);
                else
                    _complete.Remove(rtKey);
            }
        }

        public TSSRequestMessage GetRequestMsgFromRTKey(string rtKey)
        {
            lock (_requests)
            {
                TSSRequestMessage request;
                // An unknown key gives null rather than throwing.
                return _requests.TryGetValue(rtKey, out request) ? request : null;
            }
        }

        public bool IsDataComplete(string rtKey)
        {
            lock (_requests) return _complete.Contains(rtKey);
        }

        /// <summary>forgets the bars of a chart</summary>
        public void RemoveChart(string chartID)
        {
            lock (_requests)
            {
                // The keys are copied first, because removing entries while enumerating the
                // dictionary would throw.
                foreach (string rtKey in new List<string>(_requests.Keys))
                {
                    if (rtKey.StartsWith(chartID + "|"))
                    {
                        _requests.Remove(rtKey);
                        _complete.Remove(rtKey);
                    }
                }
            }
        }
    }
}
