using SelreVel.Core.Msg.asapClientRqst;

namespace mellaRex
{
    /// <summary>
    /// The gateway's answer to the web admin (a blackbox notice of service 0 asking for the log or the
    /// device's information): a blackbox message of the same service carrying the text.
    /// </summary>
    internal class WebAdminAspenMsg : BlackboxRqst
    {
        public const int WEB_ADMIN_SERVICE = 0;

        public WebAdminAspenMsg(string data)
            : base(data, WEB_ADMIN_SERVICE)
        {
        }
    }
}
