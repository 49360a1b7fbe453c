/*
 * Stores proxy credentials: the username goes into app preferences and the password into the
 * keychain as an internet password. GetProxySettings asks the system default proxy what it would
 * use for the default server URL. GetNetworkCredential then reads the password for that proxy host
 * and the stored username, so callers such as WebGetDebugKey call the two in that order.
 * SetNetworkCredential writes the password for both HTTP and HTTPS through
 * AddOrReplaceInternetPassword.
 */
using System;
using System.Net;
using System.Text;
using iqinvest;
using Security;

namespace VellaLia
{
    public class NetworkUtils
    {
        /// <summary>
        /// Returns true only when a non-empty username is stored and the keychain lookup for this
        /// host succeeds. The password is decoded as UTF-8, and any exception gives false.
        /// </summary>
        public static bool GetNetworkCredential(System.Uri host, ref string strUsername, ref string strPassword)
        {
            try
            {
                strUsername = AppDelegate.Preferences.PROXYUSERNAME;
                strPassword = null;
                if (!string.IsNullOrEmpty(strUsername))
                {
                    Byte[] password;
                    // The lookup matches on the host name, the username and the Http protocol.
                    var status = SecKeyChain.FindInternetPassword(host.Host, strUsername, out password, SecProtocol.Http, 0, null, SecAuthenticationType.Default, null);
                    if (status == SecStatusCode.Success)
                    {
                        strPassword = Encoding.UTF8.GetString(password);
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static bool SetNetworkCredential(System.Uri host, ref string strUsername, ref string strPassword)
        {
            try
            {
                // The username is saved even when the password is empty. In that case the method
                // returns true without touching the keychain.
                AppDelegate.Preferences.PROXYUSERNAME = strUsername;
                if (!string.IsNullOrEmpty(strUsername) && !string.IsNullOrEmpty(strPassword))
                {

                    var defaultProxy = WebRequest.DefaultWebProxy;
                    var proxy = defaultProxy.GetProxy(new Uri(VellaLia_ViewController._DefaultURL));
                    // GetProxy returns the destination itself when no proxy applies. A result that
                    // starts with the server URL therefore means a direct connection, and nothing
                    // is stored.
                    if (proxy != null && !proxy.ToString().ToLower().StartsWith(VellaLia_ViewController._DefaultURL.ToString().ToLower(), StringComparison.OrdinalIgnoreCase))
                    {
                        var proxyHost = proxy.Host;
                        var port = proxy.Port;
                        var protocol = (string.Compare(proxy.Scheme, "http", StringComparison.OrdinalIgnoreCase) == 0) ? SecProtocol.Http : SecProtocol.Https;
                        var passwordData = Encoding.UTF8.GetBytes(strPassword);
                        // The same password is saved under both Http and Https for the proxy's
                        // host and port, so a lookup by either protocol finds it. The port is cast
                        // to short.
                        AddOrReplaceInternetPassword(proxyHost, strUsername, passwordData, SecProtocol.Http, (short)port);
                        AddOrReplaceInternetPassword(proxyHost, strUsername, passwordData, SecProtocol.Https, (short)port);
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds the password. On DuplicateItem it removes the record that matches server, account,
        /// protocol and port, adds it again and returns the second status. Any other error status
        /// is returned unchanged.
        /// </summary>
        internal static SecStatusCode AddOrReplaceInternetPassword(string server, string account, byte[] passwordData, SecProtocol protocol, short port)
        {
            var status = SecKeyChain.AddInternetPassword(server, account, passwordData, protocol, port, null, SecAuthenticationType.Default, null);
            if (status == SecStatusCode.DuplicateItem)
            {
                var query = new SecRecord(SecKind.InternetPassword) { Server = server, Account = account, Protocol = protocol, Port = port };
                SecKeyChain.Remove(query);
                status = SecKeyChain.AddInternetPassword(server, account, passwordData, protocol, port, null, SecAuthenticationType.Default, null);
            }
            return status;
        }

        public static bool GetProxySettings(ref System.Uri proxyURI)
        {
            System.Uri svrURI = new System.Uri(VellaLia_ViewController._DefaultURL);
            System.Net.IWebProxy pressProxy = WebRequest.DefaultWebProxy;
            var proxy = pressProxy.GetProxy(svrURI);
            // The comparison ignores case. Returning false leaves proxyURI unchanged.
            if(proxy.ToString().StartsWith(svrURI.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            proxyURI = proxy;
            return true;
        }
    }
}
