/*
 * Holds the live state of one server connection: an ordered connection state, status strings, the
 * SSL flag, keep-alive times, server info, version, feature entitlements, server time and the
 * login details. Other connection code reports changes through the internal Set methods. Each
 * setter stores its value and then raises events on coreMain.GlobalEvents, so listeners read the
 * new values back through the public properties. Several setters also call LogConnectionEvent,
 * which shares cur/prevConnectionEvent to write one summary line only when it changes. State tests
 * compare enum values, so they depend on the order of ConState members.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Exchange;
using SelreVel.Core.API.Holiday;
using SelreVel.Core.API.Util;
using SelreVel.Logging;

namespace SelreVel.Core.API.ServerConnection
{
    [TypeConverter(typeof(LocalizableTypeConverter))]
    public class ConnectionInfo
    {
        private static readonly ILog log = LogManager.GetLogger
			(MethodBase.GetCurrentMethod().DeclaringType);

	    //////////////////Constructors ///////////////////
        public ConnectionInfo(CoreMain coreMain)
        {
			// The sub-objects are created here so HostName, Login and the info properties work
			// before any server message arrives, until a setter replaces them.
			this.coreMain = coreMain;
            myServerInfo = new ServerInfo();
            myServerVersionInfo = new ServerVersionInfo();
            myFeatureEntitlements = new FeatureEntitlements();
            loginInfo = new LoginInfo();
        }

	    public enum ConState
	    {
		    /// <summary>
		    /// Declaration order is significant: ConnectionStateClosed and the server-time reset
		    /// test &lt;= TCP_FAIL, and Validated tests &gt;= VALIDATED. Inserting or reordering
		    /// members changes all three.
		    /// </summary>
		    CLOSED, TCP_FAIL, OPENING, OPEN, VALIDATED, READY
	    }

		private CoreMain coreMain;  //used for event registration
	    private LoginInfo loginInfo;
		private ServerInfo myServerInfo;
		private ServerVersionInfo myServerVersionInfo;
		private FeatureEntitlements myFeatureEntitlements;
        private string connectionStr = "";
        private ConState conState = ConState.CLOSED;
        private string validatedStr = "";
        private bool sslOpened = false;
		/// <summary>
		/// MaxValue stands for "no server time known"; SetConnectionState passes it again when the
		/// connection drops.
		/// </summary>
		private DateTime myServerTime = DateTime.MaxValue;
        private DateTime lastKeepAliveSent = AspenDate.NO_DATE;
        private DateTime lastKeepAliveRcvd = AspenDate.NO_DATE;
        /// <summary>
        /// Last composed summary line and the one last written to the log; LogConnectionEvent
        /// compares them so unchanged states are logged once.
        /// </summary>
        private string curConnectionEvent = "";
        private string prevConnectionEvent = "";
	    /// <summary>
	    /// Written only when the state moves to CLOSED, from stopAutoReconnect at that moment.
	    /// </summary>
	    private bool isStageClosedWithReconnect;

	    /// <summary>
	    /// Read only inside SetConnectionState on a move to CLOSED; changing it later has no effect
	    /// on IsStageClosedWithReconnect until the next CLOSED.
	    /// </summary>
	    public bool stopAutoReconnect = false;

	    ////////////  Public Properties /////////////

	    [LocalizableCategory("Login Info", typeof (ConnectionInfo))]
	    [Browsable(false)]
	    public LoginInfo MyLoginInfo
	    {
	    get
	    {
		    return loginInfo;
	    }
	    }

	    [LocalizableCategory("Login Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("HostName.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public string HostName
	    {
		    get { return loginInfo.HostName; }
	    }

	    [LocalizableCategory("Login Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("Login.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public string Login
	    {
		    get { return loginInfo.Login; }
	    }

	    [LocalizableCategory("Login Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("Password.Description", typeof (ConnectionInfo))]
	    [Browsable(false)]
	    public string Password
	    {
		    get { return loginInfo.Password; }
	    }

	    [LocalizableCategory("Login Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("NewPassword.Description", typeof (ConnectionInfo))]
	    [Browsable(false)]
	    public string NewPassword
	    {
		    get { return loginInfo.NewPassword; }
	    }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [Browsable(false)]
	    public ConState ConnectionState
	    {
		    get { return conState; }
	    }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("ConnectState.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public string ConnectState
	    {
		    // The resource key is built from the enum member name, e.g. OPEN gives
		    // "ConnectionInfo_OPEN", so renaming a member needs a matching localized string.
		    get { return CoreMain.GetLocalizedString("ConnectionInfo_" + conState.ToString()); }
	    }

	    internal void SetConnectionState(ConState conState)
	    {
			// Snapshot of whether this close should be followed by a reconnect, taken before
			// listeners are told about the close.
			if (conState == ConState.CLOSED)
			    isStageClosedWithReconnect = !stopAutoReconnect;
			// Assigned before the events so handlers reading ConnectionState, Validated or Ready
			// see the new state. For CLOSED and TCP_FAIL, the server time is reset after events
			// and logging, so CONNECTION handlers still see the old ServerTime.
			this.conState = conState;
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION, this.conState);
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));
			LogConnectionEvent();
			//clear server time when terminated connection
			if (conState <= ConState.TCP_FAIL)
				SetServerTime(DateTime.MaxValue);
	    }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("ConnectionStr.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public string ConnectionStr
	    {
		    get { return connectionStr; }
	    }

	    internal void SetConnectionStr(string str)
	    {
			// Logs only when the text differs and info logging is on; the CONNECTION_INFO event
			// and LogConnectionEvent still run for an unchanged string.
			if (connectionStr != (str) && log.IsInfoEnabled)
			    log.Info("Connection:" + str);
		    connectionStr = str;
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));			
            LogConnectionEvent();
	    }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("Validated.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public bool Validated
	    {
		    get
		    {
			    return conState >= ConState.VALIDATED;
		    }
	    }

	    public bool Ready
	    {
		    get
		    {
			    return conState == ConState.READY;
		    }
	    }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("ValidatedStr.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public string ValidatedStr
	    {
		    get { return validatedStr; }
	    }

	    internal void SetValidatedStr(string str)
	    {
		    // The message includes Validated, which is derived from conState, so it reflects
		    // whatever state was set before this call.
		    if (validatedStr != str && log.IsInfoEnabled)
			    log.Info("Validated:" + Validated + " as " + Login + ", " + str);
		    validatedStr = str;
			// Only the status-window event is raised and LogConnectionEvent is not called, so a
			// new ValidatedStr reaches the summary log at the next setter that calls it.
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_STATUS_WINDOW,null);
	    }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("SslOpened.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public bool SslOpened
        {
            get { return sslOpened; }
        }
        internal void SetSslOpened(bool val)
        {
            // The log line is written only on a real change, but the event and summary log run on
            // every call.
            if (sslOpened != val)
            {
                sslOpened = val;
                log.Info("SslOpen:" + sslOpened + " to:" + HostName);
            }
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));			
            LogConnectionEvent();
        }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("SocketConnected.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public bool SocketConnected
        {
            // Read live from coreMain rather than stored here, so none of this class's events fire
            // when it changes.
            get { return coreMain.Connected; }
        }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("KeepAliveSentTime.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public DateTime KeepAliveSentTime
        {
            get { return lastKeepAliveSent; }
        }
        internal void SetKeepAliveSentTime(DateTime val)
        {
            // No change check: every call raises the status-window event, even with the same time.
            lastKeepAliveSent = val;
            coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_STATUS_WINDOW,null); 
        }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("KeepAliveRcvdTime.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public DateTime KeepAliveRcvdTime
        {
            get { return lastKeepAliveRcvd; }
        }
        internal void SetKeepAliveRcvdTime(DateTime val)
        {
            lastKeepAliveRcvd = val;
            coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_STATUS_WINDOW,null); 
        }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("ConnectedServerInfo.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public ServerInfo ConnectedServerInfo
        {
            get
            {
                return myServerInfo;
            }
        }
        internal void SetConnectedServerInfo(ServerInfo val)
		{
			// A null value is stored as is, so ConnectedServerInfo can return null and ServerTime
			// keeps its previous value. The CONNECTION_INFO event fires before the time is
			// updated.
			myServerInfo = val;
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));
			LogConnectionEvent();
			//set time from serverinfo msg
			if (val != null)
				SetServerTime(val.Time);
        }

		[LocalizableCategory("ServerTime Info", typeof(ConnectionInfo))]
		[ReadOnly(true)]
		public DateTime ServerTime
		{
			get
			{
				return myServerTime;
			}
		}
        internal void SetServerTime(DateTime time)
        {
            // The stored value is converted for display, while the SERVER_TIME event carries the
            // time as passed in: val.Time from server info, or MaxValue on disconnect.
            myServerTime = AspenTimeZoneInfo.ConvertFromUTCToDisplay(time);
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.SERVER_TIME, new ServerTimeEventArgs(time));
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_STATUS_WINDOW, null); //Login Window
        }

	    [LocalizableCategory("Connection Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("ConnectedServerVersion.Description", typeof (ConnectionInfo))]
	    [ReadOnly(true)]
	    public ServerVersionInfo ConnectedServerVersion
	    {
		    get { return myServerVersionInfo; }
	    }

	    internal void SetConnectedServerVersion(ServerVersionInfo val)
	    {
			myServerVersionInfo = val;
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));
			LogConnectionEvent();
	    }

        [LocalizableCategory("Connection Info", typeof(ConnectionInfo))]
        [LocalizableDescription("Features.Description", typeof(ConnectionInfo))]
        [ReadOnly(true)]
        public FeatureEntitlements Features
        {
            get { return myFeatureEntitlements; }
        }

        internal void SetFeatureEntitlements(FeatureEntitlements features)
        {
            // Replaced as a whole; no summary log line, because the composed line does not include
            // entitlements.
            myFeatureEntitlements = features;
			coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.CONNECTION_INFO, new ConnectionInfoEventArgs(this));
        }

	    [LocalizableCategory("Holiday Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("Holidays.Description", typeof (ConnectionInfo))]
	    [TypeConverter(typeof (ArrayConverter))]
	    [ReadOnly(true)]
	    public HolidayInfo[] Holidays
	    {
		    get
		    {
			    // Fetched from the shared singleton on each read; nothing is cached in this
			    // object.
			    return HolidayCollection.Instance.HolidayIDSet;
		    }
	    }

	    [LocalizableCategory("Exchange Info", typeof (ConnectionInfo))]
	    [LocalizableDescription("Exchanges.Description", typeof (ConnectionInfo))]
	    [TypeConverter(typeof (ArrayConverter))]
	    [ReadOnly(true)]
	    public ExchangeInfo[] Exchanges
	    {
		    get
		    {
			    return ExchangeCollection.Instance.ExchangeInfoSet;
		    }
	    }

	    public bool ConnectionStateClosed
	    {
		    get
		    {
			    // True for both CLOSED and TCP_FAIL, the same test SetConnectionState uses to
			    // reset the server time.
			    return conState <= ConState.TCP_FAIL; //note that this is not == ConState.CLOSED;
		    }
	    }

	    ////////////////////////////////////////////////
	    ///Implementation

	    private void LogConnectionEvent()
		{
			// The line joins localized state, ValidatedStr and ConnectionStr; a setter that
			// changes none of these, e.g. a repeated SetSslOpened, produces no new line.
			curConnectionEvent = ConnectState + " " + ValidatedStr + " " + ConnectionStr;
            if (curConnectionEvent != prevConnectionEvent)
            {
                // The forced level applies only between this call and RestoreLogLevel; keep the
                // single Info call as the only thing between them.
                LogManager.SetLogLevel(this, LogLevel.INFO);  
                //this is a single line info that we'd like every info level get - but we didn't want to let info print all the messages
                //the lowercase info is very verbose
                log.Info(curConnectionEvent);
                LogManager.RestoreLogLevel(this);
                prevConnectionEvent = curConnectionEvent;
            }
		}

	    public bool IsStageClosedWithReconnect
	    {
		    // Keeps the value from the last move to CLOSED; later OPENING, OPEN or READY states do
		    // not clear it.
		    get { return isStageClosedWithReconnect; }
	    }

	    /////////////////////////////////////////////////
	    ///Overridden

	    public override string ToString()
	    {
		    // Password and NewPassword are left out; Validated prints the derived flag followed by
		    // the server's text.
		    return "Host: " + HostName
				+ "\nLogin: " + Login
				+ "\nSslOpen:" + SslOpened
				+ "\nValidated: " + Validated + " - " + ValidatedStr 
				+ "\nReady: " + Ready
				+ "\nConnection: " + ConnectionStr;
	    }
    }
}
