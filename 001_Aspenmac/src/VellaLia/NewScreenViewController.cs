/*
 * Hosts a custom web view in a secondary window. The caller sets _wc and _wkWebviewNavi before
 * calling LoadURL, which creates a web view that fills the view and resizes with it, links it back
 * to this controller and starts the request. WindowState carries the form ID that the window
 * delegate reports. ViewDidDisappear schedules disposal of the web view and the controller on the
 * main thread three seconds later.
 */
using System;
using WebKit;
using AppKit;
using CoreGraphics;
using Foundation;
using iqinvest;
using Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using static VellaLia.NewScreenWindowDelegate;

namespace VellaLia
{
    [Register("NewScreenViewController")]
    public class NewScreenViewController : NSViewController
    {
        #region Public Property
        public iqinvest.WKWebviewCustom _webView;
        public WKWebViewConfiguration _wc;
        public CustomWKNavigationDelegate _wkWebviewNavi;
        /// <summary>
        /// Returns the form ID from WindowState, or "" when WindowState is null.
        /// </summary>
        public string FormId
        {
            get
            {
                if (WindowState != null)
                    return WindowState.FormID;
                return "";
            }
        }
        public NSViewController mainViewController;
        /// <summary>
        /// Initialized here, so FormId has a state to read unless the field is replaced with null.
        /// </summary>
        public WindowsState WindowState = new WindowsState();
        public bool isShouldCloseForm = false;
        public bool isDragSource = false;
        public bool isDragOver = false;
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public NewScreenViewController(IntPtr handle) : base(handle)
        {

        }
        #endregion
        public override void ViewDidAppear()
        {

        }
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // A scheduled timer created without the repeat flag fires once, three seconds after
            // the view disappears.
            Foundation.NSTimer.CreateScheduledTimer(3, (t) =>
            {
                this.BeginInvokeOnMainThread(delegate ()
                {
                    _webView.Dispose();
                    base.Dispose();
                    GC.Collect();
                });
            });
        }
        public void LoadURL(string strURL)
        {
            _webView = new iqinvest.WKWebviewCustom(View.Bounds, _wc);
            _webView.NavigationDelegate = _wkWebviewNavi;
            _webView.parentViewController = this;
            _webView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            View.AddSubview(_webView);
            // NSUrlRequest's timeout is in seconds, so 100000 allows about 27.8 hours.
            _webView.LoadRequest(new NSUrlRequest(new NSUrl(strURL), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 100000));
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
