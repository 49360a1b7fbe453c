/*
 * Carries the data passed with global events: an alert message, connection details, console text
 * and feature entitlements. The alert type does the real work. It builds one display string from
 * the localized text of an error code plus the caller's text. It maps the requested timeout into a
 * fixed range and writes the message to the log unless the code is SYM_NOT_FOUND. The other three
 * classes each wrap one value supplied at construction.
 */
namespace SelreVel.Core.API.GlobalEvent
{
    using SelreVel.Core.API.Main;
    using SelreVel.Logging;
    using System.Reflection;
    using System.Text;
    #region Alert MsgEvent

    public class AlertMsgEventArgs
    {
        /// <summary>
        /// Timeout used when a caller passes 0; the shorter constructors also pass it explicitly.
        /// </summary>
        internal const int CORE_TIMEOUT_SECS = 30;
        /// <summary>
        /// Upper bound for the timeout; any negative value or any value above it becomes exactly
        /// this many seconds.
        /// </summary>
        internal const int MAX_TIMEOUT_SECS = 90; 

        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
 
        int handle;
        AGError error;
        string msgStr;
        int timeout;
        bool erase;
        bool showOnStatusBar;

        /// <summary>
        /// The colors stay -1 unless the constructor that takes brush values is used, so -1 marks
        /// "no color supplied".
        /// </summary>
        int msgForeground = -1;
        int msgBackground = -1;

        /// <summary>
        /// The message is the error's localized string, then ": ", then the trimmed caller text.
        /// With error text "E" and text "  disk full ", Message is "E: disk full". If the error
        /// object is null, only the trimmed text is used. If text is null, only the error string is
        /// used. If both are missing, Message is empty.
        /// </summary>
        public AlertMsgEventArgs(
            int handle, AGError.AGErrorCode errorCode, string text, int timeout, bool erase, bool showOnStatusBar
        )
        {
            this.handle = handle;
            this.error = AGError.GetErrorObj(errorCode);

            StringBuilder sb = new StringBuilder();
            if (error != null)
            {
                sb.Append(error.LocalizedString);
            }

            if (text != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append(": ");
                }
                sb.Append(text.Trim());
            }

            msgStr = sb.ToString();

            // Timeout mapping: 0 gives 30, 45 stays 45, -5 gives 90 and 120 gives 90. Only values
            // from 1 to 90 pass through unchanged.
            if (timeout == 0)
            {
                this.timeout = CORE_TIMEOUT_SECS;
            }
            else if (timeout < 0 || timeout > MAX_TIMEOUT_SECS)
            {
                this.timeout = MAX_TIMEOUT_SECS;
            }
            else
            {
                this.timeout = timeout;
            }

            this.erase = erase;

            this.showOnStatusBar = showOnStatusBar;

            if (errorCode != AGError.AGErrorCode.SYM_NOT_FOUND)
            {
                // The Info call is bracketed by SetLogLevel and RestoreLogLevel, both keyed on
                // this instance. Keep the pair together so the level change is undone after the
                // one log line. Alerts with SYM_NOT_FOUND are not logged.
                LogManager.SetLogLevel(this, LogLevel.ERROR);
                log.Info("AlertMsg: " + Message);              


                LogManager.RestoreLogLevel(this);
            }
        }

        /// <summary>
        /// Same composition and timeout mapping as the constructor above. The foreground and
        /// background values are stored exactly as given, with no range check.
        /// </summary>
        public AlertMsgEventArgs(
            int handle, AGError.AGErrorCode errorCode, string text, int brushforeground, int brushbackground, int timeout, bool erase, bool showOnStatusBar
        )
        {
            this.handle = handle;
            this.error = AGError.GetErrorObj(errorCode);

            StringBuilder sb = new StringBuilder();
            if (error != null)
            {
                sb.Append(error.LocalizedString);
            }

            if (text != null)
            {
                if (sb.Length > 0)
                {
                    sb.Append(": ");
                }
                sb.Append(text.Trim());
            }

            msgStr = sb.ToString();

            msgForeground = brushforeground; 
            msgBackground = brushbackground;


            if (timeout == 0)
            {
                this.timeout = CORE_TIMEOUT_SECS;
            }
            else if (timeout < 0 || timeout > MAX_TIMEOUT_SECS)
            {
                this.timeout = MAX_TIMEOUT_SECS;
            }
            else
            {
                this.timeout = timeout;
            }

            this.erase = erase;

            this.showOnStatusBar = showOnStatusBar;

            if (errorCode != AGError.AGErrorCode.SYM_NOT_FOUND)
            {
                LogManager.SetLogLevel(this, LogLevel.ERROR);
                log.Info("AlertMsg: " + Message);              
                LogManager.RestoreLogLevel(this);
            }
        }

        /// <summary>
        /// The shorter constructors all use handle 0 and erase false. Because the handle is 0,
        /// StatusBarOnly is true for them whenever showOnStatusBar is true.
        /// </summary>
        public AlertMsgEventArgs(
            AGError.AGErrorCode errCode, string text, bool showOnStatusBar
        )
            : this(0, errCode, text, CORE_TIMEOUT_SECS, false, showOnStatusBar)
        { 
        }

        public AlertMsgEventArgs(AGError.AGErrorCode errCode, string text)
            : this(0, errCode, text, CORE_TIMEOUT_SECS, false, true)
        {   
        }
        /// <summary>
        /// Text-only alert: the NO_ERROR_CODE lookup decides whether any error prefix comes before
        /// the text.
        /// </summary>
        public AlertMsgEventArgs(string text, int timeout, bool showOnStatusBar)
            : this(0, AGError.AGErrorCode.NO_ERROR_CODE, text, timeout, false, showOnStatusBar)
        {
        }


        public string Message
        {
            get { return msgStr; }
        }

        public int Foreground
        {
            get { return msgForeground; }
        }
        public int Background
        {
            get { return msgBackground; }
        }



        public int Handle
        {
            get { return handle; }
        }

        public int Timeout
        {
            get { return timeout; }
        }
        public bool Erase
        {
            get { return erase; }
        }

        public bool ShowOnStatusBar
        {
            get { return showOnStatusBar; }
        }

        /// <summary>
        /// True only for alerts meant for the status bar that carry no handle, that is, handle 0.
        /// </summary>
        public bool StatusBarOnly
        {
            get { return showOnStatusBar && handle == 0; }
        }

        /// <summary>
        /// A null error object adds nothing to the concatenated text.
        /// </summary>
        public override string ToString()
        {
            return "AlertMsgEventArgs: " + error + ", msg:" + msgStr +
                ", TO: " + timeout + ", erase: " + erase + ", OnStatusBar: " + showOnStatusBar;
        }

    }
    #endregion

    #region Connection Engaged MsgEvent

    public class ConnectionInfoEventArgs : System.EventArgs
    {
        SelreVel.Core.API.ServerConnection.ConnectionInfo conInfo;

        /// <summary>
        /// The connection object is held by reference and returned as is.
        /// </summary>
        public ConnectionInfoEventArgs(SelreVel.Core.API.ServerConnection.ConnectionInfo conInfo)
        {
            this.conInfo = conInfo;
        }
        public SelreVel.Core.API.ServerConnection.ConnectionInfo ConnectionInfo { get { return conInfo; } }
    }
    #endregion

    #region Console MsgEvent

    public class ConsoleMsgEventArgs
    {
        string msg;
        /// <summary>
        /// The string is stored unchanged, including null.
        /// </summary>
        public ConsoleMsgEventArgs(string str)
        {
            msg = str;
        }

        public string Message { get { return msg; } }
    }
    #endregion

    #region Feature Entitlements MsgEvent

    public class FeatureEntitlementsEventArgs
    {
        SelreVel.Core.API.ServerConnection.FeatureEntitlements featureEntitlements;

        /// <summary>
        /// The entitlements object is held by reference and returned as is.
        /// </summary>
        public FeatureEntitlementsEventArgs(SelreVel.Core.API.ServerConnection.FeatureEntitlements featureEntitlements)
        {
            this.featureEntitlements = featureEntitlements;
        }

        public SelreVel.Core.API.ServerConnection.FeatureEntitlements FeatureEntitlements { get { return featureEntitlements; } }
    }

    #endregion
}
