/*
 * Fetches debug keys from a web endpoint and shows them read-only in a text view. AwakeFromNib
 * queues ProcessDebugKey on the thread pool. ProcessDebugKey calls WebGetDebugKey for the raw JSON
 * body, reads the enabled and disabled comma-separated key fields, and builds a sorted,
 * de-duplicated listing of the enabled keys with a total. Every UI change, including error alerts,
 * is posted back to the main thread. A failed request shows an alert and dismisses the controller,
 * while a parse failure shows an alert but leaves the view untouched.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using AppKit;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Foundation;

namespace VellaLia
{
    [Register("DebugKeyViewController")]
    public class DebugKeyViewController : NSViewController
    {
        
        [Outlet]
        AppKit.NSTextView txtDebugKeyList { get; set; }

        /// <summary>
        /// Relative paths that are combined with the base URL; POST_URL is not used in this class.
        /// </summary>
        public const string GET_URL = "api/AppSetting/GetDebugKey";
        public const string POST_URL = "api/AppSetting/UpdateDebugKey";
        public const string DEBUG_KEY_ENABLE_FIELDNAME = "DebugKey";
        public const string DEBUG_KEY_DISABLE_FIELDNAME = "DebugKeyDisabled";

        #region Constructors

        // Called when created from unmanaged code
        public DebugKeyViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The blocking HTTP call runs off the main thread so the UI stays responsive while it
            // waits.
            System.Threading.ThreadPool.QueueUserWorkItem(ProcessDebugKey);
        }
        public override void ViewDidAppear()
        {
            
        }
        
        private void ProcessDebugKey(object state)
        {
            var strDynamicList = new StringBuilder();
            string strErrorMessage = "";
            // A null result means the request failed, and strErrorMessage then holds the exception
            // text.
            var strResult = WebGetDebugKey(System.IO.Path.Combine(iqinvest.VellaLia_ViewController._DefaultURL, DebugKeyViewController.GET_URL), ref strErrorMessage);
           
            if (strResult != null)
            {
                var strEnbaleDebugKey = "";
                var strDisableDebugKey = "";
                Console.WriteLine(strResult);
                try
                {
                    JObject joResult = JObject.Parse(strResult);

                    // A missing property yields a null token, which casts to a null string, so the
                    // ?? keeps the later Split from seeing null.
                    strEnbaleDebugKey = (string)joResult[DebugKeyViewController.DEBUG_KEY_ENABLE_FIELDNAME] ?? "";
                    strDisableDebugKey = (string)joResult[DebugKeyViewController.DEBUG_KEY_DISABLE_FIELDNAME] ?? "";
                }
                catch (Exception ex)
                {
                   
                    // AppKit objects must be created and shown on the main thread, so the alert is
                    // dispatched there from the worker thread.
                    this.BeginInvokeOnMainThread(delegate () {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            MessageText = "Error",
                            InformativeText = string.Format("Parse result failed: {0}", ex.ToString()),
                        };
                        alert.RunModal();
                    });
                    // Returning here leaves the text view unchanged after a parse failure.
                    return;
                }
                var listEnableString = new List<string>();
                // Empty entries are dropped, so "b,a,,b" becomes [b, a, b], then Distinct gives
                // [b, a] and Sort gives [a, b].
                listEnableString.AddRange(strEnbaleDebugKey.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                listEnableString = listEnableString.Distinct().ToList();
                listEnableString.Sort();

                var listDisableString = new List<string>();
                listDisableString.AddRange(strDisableDebugKey.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                listDisableString = listDisableString.Distinct().ToList();
                listDisableString.Sort();

                // Removes from the disabled list any key that also appears in the enabled list.
                foreach (var itemDebugKeyEnableString in listEnableString)
                {
                    if (listDisableString.Contains(itemDebugKeyEnableString))
                    {
                        listDisableString.Remove(itemDebugKeyEnableString);
                    }
                }
                foreach (var itemEnableDebugKeyString in listEnableString)
                {
                    strDynamicList.AppendFormat("{0}", itemEnableDebugKeyString);
                    strDynamicList.AppendLine();
                }
                // With enabled keys [a, b] the text becomes "a", "b", a blank line, then "Total
                // debug keys = 2".
                strDynamicList.AppendLine();
                strDynamicList.AppendFormat("Total debug keys = {0}", listEnableString.Count);
                strDynamicList.AppendLine();

                this.BeginInvokeOnMainThread(delegate () {
                    // Both outlet updates happen together on the main thread, and the text is
                    // shown read-only.
                    this.txtDebugKeyList.Editable = false;
                    this.txtDebugKeyList.Value = strDynamicList.ToString();
                });
            }
            else
            {
                this.BeginInvokeOnMainThread(delegate () {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        MessageText = "Error",
                        InformativeText = string.Format("Get debug failed: {0}", strErrorMessage),
                    };
                    alert.RunModal();
                    // The controller dismisses itself only after the modal alert has been closed.
                    this.DismissViewController(this);
                });
            }
        }
       
        public string WebGetDebugKey(string url, ref string strErrorMessage)
        {
            string strResult = string.Empty;
            try
            {
                // Any exception in this block, including the WebException that GetResponse throws
                // for a non-success status, ends up in strErrorMessage with a null return.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentLength = 0;
                if (url.ToLower().StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The callback is set on ServicePointManager and therefore applies
                    // process-wide, and it accepts a certificate only when there are no SSL policy
                    // errors.
                    ServicePointManager.ServerCertificateValidationCallback = delegate
                       (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                }
                Uri pwdProxyURL = null;
                string strUsername = "";
                string strPassword = "";
                // The proxy, with credentials, is used only when both NetworkUtils calls return
                // true; otherwise the request keeps its default proxy.
                if (NetworkUtils.GetProxySettings(ref pwdProxyURL) && NetworkUtils.GetNetworkCredential(pwdProxyURL, ref strUsername, ref strPassword))
                {
                    httpWebRequest.Proxy = new WebProxy(pwdProxyURL, true, null, new System.Net.NetworkCredential(strUsername, strPassword));
                }

                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // The body is decoded as UTF-8 regardless of any charset the response
                    // declares.
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        strResult = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMessage = ex.ToString();
                return null;
            }
            return strResult;
        }

        /// <summary>
        /// Disposes the text view outlet and clears the reference so it is not used after release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (txtDebugKeyList != null)
            {
                txtDebugKeyList.Dispose();
                txtDebugKeyList = null;
            }
        }
    }
}
