/*
 * Shows a text list that the caller supplies, as read-only text. AwakeFromNib queues work on the
 * thread pool, and that work posts back to the main thread to fill the text view.
 * WatchingSymbolList is read when the main-thread block runs, so a value assigned after that point
 * is not shown.
 */
using System;
using System.Net.Http;
using AppKit;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Security;
using iqinvest;
using System.Threading;
using Foundation;

namespace VellaLia
{
    [Register("WatchingSymbolViewController")]
    public class WatchingSymbolViewController : NSViewController
    {
        #region Computed Properties
        [Outlet]
        AppKit.NSTextView txtWatchingSymbol { get; set; }
        #endregion
        /// <summary>
        /// Plain text that is shown as is; the default "" leaves the view empty.
        /// </summary>
        public string WatchingSymbolList = "";

        #region Constructors

        // Called when created from unmanaged code
        public WatchingSymbolViewController (IntPtr handle) : base (handle)
        {
        }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            System.Threading.ThreadPool.QueueUserWorkItem(ProcessWatchingSymbol);
        }
        public override void ViewDidAppear()
        {

        }
        
        private void ProcessWatchingSymbol(object state)
        {
            this.BeginInvokeOnMainThread(delegate () {
                this.txtWatchingSymbol.Editable = false;
                this.txtWatchingSymbol.Value = WatchingSymbolList;
            });
        }

        void ReleaseDesignerOutlets()
        {
            if (txtWatchingSymbol != null)
            {
                txtWatchingSymbol.Dispose();
                txtWatchingSymbol = null;
            }
        }
    }
}
