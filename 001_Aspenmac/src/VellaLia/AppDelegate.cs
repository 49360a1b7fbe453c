/*
 * Sets up launch-time services and handles data that arrives from outside. At launch it installs
 * the notification delegate and asks for alert, sound and badge permission; when permission is
 * granted, it registers for remote notifications. It also points the Sparkle updater at a feed URL
 * and checks for updates in the background. An opened custom-scheme URL is parsed into a sign-on
 * URL that is handed to iqinvest.VellaLia_ViewController, which also receives the device token as
 * hex. Each received push payload is turned into JSON and queued on
 * ServerHandler._qOfNotification.
 */
using System;
using Foundation;
using AppKit;
using Sparkle;
using System.Text;
using mellaRex;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using UserNotifications;

namespace VellaLia
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// The settings screens share this instance and read and write URL, WSA, JACC and
        /// SERVERLIST through it.
        /// </summary>
        static public AppPreferences Preferences { get; set; } = new AppPreferences();
        public static string strURL = "https://update.example/AspenUpdate/appcast.xml";
        public static string strWebID = "YOUR_WEB_ID";
        public static SUUpdater updater = Sparkle.SUUpdater.SharedUpdater;

        public UserNotificationCenterDelegate unNotificationDelegate = new UserNotificationCenterDelegate();

        public AppDelegate()
        {
            // The handler is registered in the constructor, so it is in place before
            // DidFinishLaunching runs.
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this,
                       new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:"),
                       (AEEventClass)1196773964,
                       (AEEventID)1196773964);
        }
        public override void DidFinishLaunching(NSNotification notification)
        {
            UNUserNotificationCenter.Current.Delegate = unNotificationDelegate;

            this.BeginInvokeOnMainThread(() => {
                UNUserNotificationCenter.Current.RequestAuthorization(
                    UNAuthorizationOptions.Alert |
                    UNAuthorizationOptions.Sound |
                    UNAuthorizationOptions.Badge, bs);
            });

            // A fresh GUID in "N" format (32 hex digits, no dashes) is added as rand, so each
            // launch requests a different feed URL.
            updater.FeedURL = new NSUrl(String.Format("{0}?WEBID={1}&rand={2}", strURL, strWebID, Guid.NewGuid().ToString("N")));
            updater.CheckForUpdatesInBackground();
        }

        [Export("handleGetURLEvent:withReplyEvent:")]
        void HandleGetURLEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
        }


        public override void OpenUrls(NSApplication application, NSUrl[] urls)
        {
            try
            {
                if (urls != null)
                {
                    string url = urls[0].ToString();
                    string[] parameter = url.Substring(url.IndexOf("://", StringComparison.OrdinalIgnoreCase)).Trim(new char[] { ':', '/', '\\', '\r', '\n', ' ' }).Split(new char[] { '=', '&', ' ' });
                    string token = "";
                    string bkn = "";
                    StringBuilder strAdditional = new StringBuilder();
                    if (parameter != null && parameter.Length != 0)
                    {
                        // Items are consumed in pairs. The SSO and BKN keys match
                        // case-insensitively, and any other key that has a following value is
                        // added back as "&key=value". In the example this gives token abc, bkn 12
                        // and "&x=y"; a final key with no value is dropped.
                        for (int i = 0; i < parameter.Length; i++)
                        {
                            if (string.Compare(parameter[i], "SSO", true) == 0 && parameter.Length - 1 > i)
                            {
                                token = parameter[i + 1].Trim(new char[] { ':', '/', '\\', '\r', '\n' });
                                i++;
                            }
                            else if (string.Compare(parameter[i], "BKN", true) == 0 && parameter.Length - 1 > i)
                            {
                                bkn = parameter[i + 1].Trim(new char[] { ':', '/', '\\', '\r', '\n' });
                                i++;
                            }
                            else if (parameter.Length - 1 > i)
                            {
                                strAdditional.AppendFormat("&{0}={1}", EncodeQueryValue(parameter[i].Trim()), EncodeQueryValue(parameter[i + 1].Trim(new char[] { ':', '/', '\\', '\r', '\n' })));
                                i++;
                            }
                        }

                    }

                    

                    // The default URL is URL-encoded and passed as refurl, and the scheme flag is
                    // set before LoadNewURL is called with the built address.
                    iqinvest.VellaLia_ViewController.URLFromScheme = String.Format("https://mobile.example/signon.aspx?auth={0}&bkn={1}&refurl={2}{3}", EncodeQueryValue(token), EncodeQueryValue(bkn), HttpUtility.UrlEncode(iqinvest.VellaLia_ViewController._DefaultURL), strAdditional.ToString());
                    iqinvest.VellaLia_ViewController._isURLScheme = true;
                    iqinvest.VellaLia_ViewController.LoadNewURL(iqinvest.VellaLia_ViewController.URLFromScheme);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static string EncodeQueryValue(string value)
        {
            // Decoding before encoding keeps a value that arrives already encoded from being
            // encoded twice: "a%20b" decodes to "a b" and then encodes to "a+b". A null value
            // becomes an empty string.
            return HttpUtility.UrlEncode(HttpUtility.UrlDecode(value ?? ""));
        }

        [Export("application:didFailToRegisterForRemoteNotificationsWithError:")]
        [ObjCRuntime.Introduced(ObjCRuntime.PlatformName.MacOSX, 10, 7)]
        public override void FailedToRegisterForRemoteNotifications(
        NSApplication application, NSError error)
        {
            Console.WriteLine("FailedToRegisterForRemoteNotifications: " + error.ToString());

        }

        [Export("application:didRegisterForRemoteNotificationsWithDeviceToken:")]
        [ObjCRuntime.Introduced(ObjCRuntime.PlatformName.MacOSX, 10, 7)]
        public override void RegisteredForRemoteNotifications(
        NSApplication application, NSData deviceToken)
        {
            var strTokenID = deviceToken.ToArray();
            string token = ""; ;
            // Each byte becomes two uppercase hex digits, so the bytes 0x0A and 0xFF give "0AFF".
            for (nuint i = 0; i < deviceToken.Length; i++)
            {
                token += strTokenID[(ulong)i].ToString("X2");
            }

            Console.WriteLine("TokenID :D {0}", token);

            iqinvest.VellaLia_ViewController._tokenID = token;
        }

        [Export("application:didReceiveRemoteNotification:")]
        public override void ReceivedRemoteNotification(
        NSApplication application, NSDictionary userInfo)
        {
            NSError error = null;
            // The userInfo dictionary is written as pretty-printed JSON, parsed with Newtonsoft
            // and serialized again, which leaves strAPS as compact JSON.
            string strAPS = NSJsonSerialization.Serialize(userInfo, NSJsonWritingOptions.PrettyPrinted, out error).ToString(NSStringEncoding.UTF8);
            string resultJSON;
            Newtonsoft.Json.Linq.JObject APS = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(strAPS);
            strAPS = JsonConvert.SerializeObject(APS);

            try
            {
                int badge = 0;

                // The dock badge changes only when aps.badge is present and parses as an integer.
                // Any exception while reading it is ignored, and the payload is still queued.
                if (APS["aps"]["badge"] != null && Int32.TryParse(APS["aps"]["badge"].ToString(), out badge))
                {
                    NSApplication.SharedApplication.DockTile.BadgeLabel = badge.ToString();
            }
        }
            catch (Exception)
            {

    }

            // The queued item is a JSON object that holds the payload under "APS" and an empty
            // "Action".
            Dictionary<string, string> resultProduct = new Dictionary<string, string>();
            resultProduct.Add("APS", strAPS);
            resultProduct.Add("Action", "");

            resultJSON = JsonConvert.SerializeObject(resultProduct);
            if (resultJSON == null)
            return;

            ServerHandler._qOfNotification.Enqueue(resultJSON);

        
        }

        void bs(bool approve, NSError error)
        {
        // Registration is posted to the main thread because this authorization callback is not
        // guaranteed to run there.
        if (approve)
        {
            BeginInvokeOnMainThread(() => NSApplication.SharedApplication.RegisterForRemoteNotifications());
        }
        }
        public override void WillTerminate(NSNotification notification)
        {
        }
    }
}
