 /*
  * Dialog for entering proxy credentials. Saving requires both fields to be non-empty and stores
  * the trimmed username in preferences. If the system would use a proxy for the default server
  * URL, it also saves the password in the keychain under both HTTP and HTTPS for the proxy's host
  * and port. The success event is raised on a pool thread only when both saves succeed and a
  * handler is subscribed. The dialog dismisses itself either way.
  */
 using System;
using AppKit;
using Foundation;
using iqinvest;
using Security;
using System.Net;
using System.Text;
using System.Threading;

namespace VellaLia
{
    [Register("ProxyAuthentication")]
    public class ProxyAuthentication : NSViewController
    {
        public delegate void SaveProxySettingSuccess(object state);
        public event SaveProxySettingSuccess _eOnSaveProxySettingSuccess;

        #region Constructors
        public ProxyAuthentication(IntPtr handle) : base(handle)
        {
        }
        #endregion
        public override void ViewDidAppear()
        {
            // Keeping only the titled and closable flags drops every other style flag, so the
            // window cannot be resized.
            View.Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
        }
        [Action("saveProxyAuthentication:")]
        public void SaveProxyAuthentication(NSObject sender)
        {
            // The username is checked before trimming, while the trimmed value is what gets
            // stored.
            if(string.IsNullOrEmpty(ProxyUsername.StringValue))
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Critical,
                    MessageText = "",
                    InformativeText = string.Format("Please input username")
                };
                alert.RunModal();
                return;
            }
            if (string.IsNullOrEmpty(ProxyPassword.StringValue))
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Critical,
                    MessageText = "",
                    InformativeText = string.Format("Please input password")
                };
                alert.RunModal();
                return;
            }
            AppDelegate.Preferences.PROXYUSERNAME = ProxyUsername.StringValue.Trim();

            var defaultProxy = WebRequest.DefaultWebProxy;
            var proxy = defaultProxy.GetProxy(new Uri(VellaLia_ViewController._DefaultURL));
            // GetProxy returns the destination itself when no proxy applies. A result that starts
            // with the server URL therefore means a direct connection, and nothing goes into the
            // keychain.
            if (proxy != null && !proxy.ToString().ToLower().StartsWith(VellaLia_ViewController._DefaultURL.ToString().ToLower(), StringComparison.OrdinalIgnoreCase))
            {
                var proxyHost = proxy.Host;
                var port = proxy.Port;
                var protocol = (string.Compare(proxy.Scheme, "http", StringComparison.OrdinalIgnoreCase) == 0) ? SecProtocol.Http : SecProtocol.Https;
                // The password is not trimmed and is stored exactly as typed, encoded as UTF-8.
                var passwordData = Encoding.UTF8.GetBytes(ProxyPassword.StringValue);
                var httpStatus = NetworkUtils.AddOrReplaceInternetPassword(proxyHost, ProxyUsername.StringValue.Trim(), passwordData, SecProtocol.Http, (short)port);
                var httpsStatus = NetworkUtils.AddOrReplaceInternetPassword(proxyHost, ProxyUsername.StringValue.Trim(), passwordData, SecProtocol.Https, (short)port);
                if(_eOnSaveProxySettingSuccess != null && httpStatus == SecStatusCode.Success && httpsStatus == SecStatusCode.Success)
                {
                    // QueueUserWorkItem invokes the handler with a null state on a pool thread, so
                    // a subscriber that touches UI must switch back to the main thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(_eOnSaveProxySettingSuccess.Invoke);
                }
            }
            
            // The dialog closes even when no proxy applies or a keychain save fails.
            DismissController(this);
        }

        #region Outlet
        [Outlet]
        AppKit.NSButton ProxyCancelButton { get; set; }
        [Outlet]
        AppKit.NSButton ProxyOKButton { get; set; }
        [Outlet]
        AppKit.NSSecureTextField ProxyPassword { get; set; }
        [Outlet]
        AppKit.NSTextField ProxyUsername { get; set; }
        #endregion

        void ReleaseDesignerOutlets()
        {
            if (ProxyCancelButton != null)
            {
                ProxyCancelButton.Dispose();
                ProxyCancelButton = null;
            }
            if (ProxyOKButton != null)
            {
                ProxyOKButton.Dispose();
                ProxyOKButton = null;
            }
            if (ProxyPassword != null)
            {
                ProxyPassword.Dispose();
                ProxyPassword = null;
            }
            if (ProxyUsername != null)
            {
                ProxyUsername.Dispose();
                ProxyUsername = null;
            }
        }
    }
}
