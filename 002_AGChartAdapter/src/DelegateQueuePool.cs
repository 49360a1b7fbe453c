/*
 * Hands out one DelegateQueue per name from a single static pool. The queue is created on the
 * first request for a name, and the same queue is returned afterwards. EmptyBarQueues clears every
 * queue the pool holds. Each access to the dictionary is under a lock on it, so threads asking for
 * one name share one queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SelreVel.Core.API.Util;

namespace ELNODOR.ChartAdapter
{
    /// <summary>the queues on which the charts' bar updates wait their turn, one for each name</summary>
    public class DelegateQueuePool
    {
        private static readonly DelegateQueuePool _instance = new DelegateQueuePool();

        private Dictionary<string, DelegateQueue> _barQueues = new Dictionary<string, DelegateQueue>();

        public static DelegateQueuePool Instance
        {
            get { return _instance; }
        }

        public DelegateQueue GetBarQueue(string name)
        {
            lock (_barQueues)
            {
                DelegateQueue queue;
                if (!_barQueues.TryGetValue(name, out queue))
                {
                    // The queue's own name is the pool key prefixed, so "IBM" becomes "Bar-IBM".
                    queue = new DelegateQueue("Bar-" + name, ThreadPriority.Normal);
                    _barQueues.Add(name, queue);
                }
                return queue;
            }
        }

        /// <summary>drops the bar updates still waiting</summary>
        public void EmptyBarQueues()
        {
            lock (_barQueues)
            {
                foreach (DelegateQueue queue in _barQueues.Values)
                {
                    queue.Clear();
                }
            }
        }
    }
}
