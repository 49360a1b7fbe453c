using System;
using System.Threading;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// The callback of a time-series cache: the cache as sender and a DataEventArgs as parameter.
    /// </summary>
    public delegate void DQDelegateOld(object sender, Object parms);

    /// <summary>
    /// Runs the calls it is given, one after the other, on the thread of its owner (the UI): what the handlers
    /// of the core (time series, time and sales, news, XTicker) hand their events to when a client gave one.
    /// Without a UI thread the calls run on a thread of its own.
    /// </summary>
    public class Dispatcher : IAspenDisposable
    {
        private readonly DelegateQueue queue;
        private bool disposed;

        public Dispatcher(string name)
        {
            queue = new DelegateQueue(name, ThreadPriority.Normal);
        }

        /// <summary>Runs the delegate with the arguments later, after the calls given before it.</summary>
        public void BeginInvoke(Delegate method, params object[] args)
        {
            queue.Enqueue((sender, parms) => method.DynamicInvoke((object[])parms), this, args);
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
