using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SelreVel.Logging;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// A delegate run by a <see cref="DelegateQueue"/> on behalf of its sender.
    /// </summary>
    public delegate void DQDelegate(IAspenDisposable sender, Object parms);

    /// <summary>
    /// Runs the delegates it is given one after the other, in the order they were queued,
    /// on its own thread. A delegate whose sender is disposed by the time it is due is skipped.
    /// </summary>
    public class DelegateQueue
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private class Entry
        {
            internal DQDelegate Delegate;
            internal IAspenDisposable Sender;
            internal Object Parms;
            internal bool EvenIfDisposed;
        }

        private readonly Queue<Entry> queue = new Queue<Entry>();
        private readonly Thread thread;
        private readonly string name;

        public DelegateQueue(string name, ThreadPriority priority)
        {
            this.name = name;
            thread = new Thread(Run);
            thread.Name = name;
            thread.Priority = priority;
            thread.IsBackground = true;
            thread.Start();
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>The name of the queue's thread.</summary>
        public string ThreadName
        {
            get { return thread.Name; }
        }

        /// <summary>
        /// True when called from the queue's own thread.
        /// </summary>
        public bool IsQueueThread
        {
            get { return Thread.CurrentThread == thread; }
        }

        public void Enqueue(DQDelegate dqDelegate, IAspenDisposable sender, Object parms)
        {
            Add(new Entry { Delegate = dqDelegate, Sender = sender, Parms = parms });
        }

        public void EnqueueEvenIfDisposed(DQDelegate dqDelegate, IAspenDisposable sender, Object parms)
        {
            Add(new Entry { Delegate = dqDelegate, Sender = sender, Parms = parms, EvenIfDisposed = true });
        }

        public int Count
        {
            get { lock (queue) { return queue.Count; } }
        }

        /// <summary>Nothing waits in the queue.</summary>
        public bool Empty
        {
            get { return Count == 0; }
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        private void Add(Entry entry)
        {
            if (entry.Delegate == null)
                return;
            lock (queue)
            {
                queue.Enqueue(entry);
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Entry entry;
                lock (queue)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(queue);
                    entry = queue.Dequeue();
                }

                if (!entry.EvenIfDisposed && entry.Sender != null && entry.Sender.IsDisposed)
                    continue;

                try
                {
                    entry.Delegate(entry.Sender, entry.Parms);
                }
                catch (Exception exc)
                {
                    log.Error(name + ": " + exc, exc);
                }
            }
        }
    }
}
