/*
 * Holds the core services of the client. The constructor builds the global config, time keeper,
 * global events, client data handler and server file system, and sets up the delegate queue whose
 * thread runs core work. Start-up happens in stages: the constructor runs first, then Init sets up
 * directories, the message sender and the time keeper, and UberMgr sets InitComplete last. The
 * connection and send methods check initializationComplete and do nothing before that flag is set.
 * Server traffic goes through the MsgSender, while cache commands, audits, table dumps and
 * time-series requests go to a CacheMsgHandler created on first use.
 */
using System;
using System.IO;
using System.Threading;
using SelreVel.Core.API;
using SelreVel.Core.API.Util;
using SelreVel.IO;
using SelreVel.Core.API.Config;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.BaseCache.BarCacheHandler;
using SelreVel.Core.ServerConnection;
using SelreVel.Core.API.TimeServices;
using SelreVel.Logging;
using System.Reflection;
using SelreVel.Core.API.ClientData;
using SelreVel.Core.API.Price;
using SelreVel.Core.Msg;
using System.Resources;
using SystemIO = System.IO;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.ServerConnection;

namespace SelreVel.Core.API.Main
{
    // General Note of Core Containers:
    // As a rule, all the master containers should be symbol based,
    // and all the symbol related containers should have lifecycles 
    // linked to the LifecycleMgr (LCMgr) for the symbols...

    public sealed class CoreMain : IAspenDisposable
    {
        /// <summary>
        /// Logger named after CoreMain's own type, shared by static and instance members.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// File extensions for formula, control and worksheet files, public so other modules can
        /// match file names against them.
        /// </summary>
        public const string FORMULA_FILE_EXTENSION    = ".agf";
        public const string CONTROL_FILE_EXTENSION    = ".agc";
        public const string WORKSHEET_FILE_EXTENSION  = ".ags";
        /// <summary>
        /// OnCoreThread accepts this name and also the queue's own thread name, because a queue
        /// passed into the constructor may run on a thread with another name.
        /// </summary>
        private const string CoreThreadName = "Core"; // note this is the unqualified string
        private const string ASPEN_DOC_DIR = "Contoso Charting";
        private const string SUPPORT_DIR_NAME = "Support";
        private const string ALARM_SOUNDS_DIR = "AlarmSounds";
        private const string WORKSHEET_DIR = "Worksheets";
        private const string CONTROL_DIR = "Controls";
        private const string SYNTHETIC_DIR = "Synthetics";
        private const string INDICATOR_DIR = "Indicators";
        private const string COLORRULE_DIR = "Color Rules";
        private const string IMPORT_DIR = "Import";
        private const string INSTALL_FILENAME = "selrevel.InstallState";

        /// <summary>
        /// Set by SetupHelpFile from the localized "HelpFileName" resource and read through
        /// HelpFileName; null until SetupHelpFile runs.
        /// </summary>
        private static string helpFileFullName;

        // member vars
        //....installation directory related
        private string installSupportDir;
        //... shared user directory related
        private string userPersonalDir;
        /// <summary>
        /// These directory fields are filled by SetupCommonDirectories during Init and hold null
        /// before it.
        /// </summary>
        private string alarmSoundsDir;
        private string worksheetDir;
        private string controlDir;
        private string syntheticDir;
        private string indicatorDir;
        private string colorruleDir;
        private string importDir;
        private bool flexMtab;
        private bool flexLargeVol;

        //....global information
        private GlobalConfig globalConfig;
        private TimeKeeper timeKeeper;
        private GlobalEvents globalEvents;

        //...file systems
        private IAspenFileSystem fileSystem;

        // ...client data handler
        private ClientDataHandler clientDataHandler;

        /// <summary>
        /// The worker thread of this queue is the core thread; UberMgr's start-up, audits and table
        /// dumps all run on it.
        /// </summary>
        private DelegateQueue coreDQ;

        // ... msg sender
        private MsgSender msgSender;

        // ... msg handler
        private CacheMsgHandler cacheMsgHandler;
        /// <summary>
        /// Built once in the constructor, so Audit and DumpTables enqueue the same delegate
        /// instance each time.
        /// </summary>
        private DQDelegate AuditDelegate;
        private DQDelegate DumpTablesDelegate;

        /// <summary>
        /// Created on the first read of the ResourceManager property and reused after that.
        /// </summary>
        static private ResourceManager resourceMgr;

        /// <summary>
        /// Written through InitComplete and read by callers on any thread; volatile makes each read
        /// see the latest write.
        /// </summary>
        private volatile bool initializationComplete = false; // indicate the initialization has been done or not

        // note - constructors and initializers region
        internal CoreMain(bool runningAnApplication, DelegateQueue DQ = null)
        {
            // These services exist as soon as the constructor returns, but the message sender does
            // not; it is created later by Init or SetConnectionPlugin.
            globalConfig = new GlobalConfig(this);
            timeKeeper = new TimeKeeper(this);
            globalEvents = new GlobalEvents(this);

            clientDataHandler = new ClientDataHandler(this);
            // The server file system is built from the client data handler, so the handler has to
            // be created first.
            fileSystem = FileSystemManager.CreateServerFileSystem(clientDataHandler);

            // Initialize directories
            string SystemUserDir = "";
            userPersonalDir = SystemUserDir + Path.DirectorySeparatorChar + ASPEN_DOC_DIR;

            // With no queue given, a new one is created on a thread named by CoreThreadName at
            // above-normal priority; otherwise the caller's queue is used as given.
            if (DQ == null)
            {
                coreDQ = new DelegateQueue(CoreThreadName, ThreadPriority.AboveNormal);
            }
            else
            {
                coreDQ = DQ;
            }
            AuditDelegate = new DQDelegate(DoAudit);
            DumpTablesDelegate = new DQDelegate(DoDumpTables);
        }

        internal static void InitStatic()
        {
        }

        internal void Init()
        {
            // Skips the set-up once UberMgr has marked start-up complete; before that flag is set,
            // a second call runs the set-up again and creates a new MsgSender.
            if (!initializationComplete)
            {
                try
                {
                    // Directory set-up and sender creation share one try block, so an exception in
                    // the directory step leaves msgSender unset and is only logged.
                    SetupCommonDirectories();
                    msgSender = new MsgSender(this);
                }
                catch (Exception e)
                {
                    log.Error("Error in InitCore:" + e, e);
                }

                // Runs even when the steps above threw.
                timeKeeper.Init();
            }
        }

        public void ClearOnMsgSender()
        {
             // Needs msgSender, which exists only after Init or SetConnectionPlugin has run.
             msgSender.clearSeqNumHandler();
        }

        // note - properties region
        static private ResourceManager ResourceManager
        {
            get
            {
                if (resourceMgr == null)
                {
                    // Looks up the resources named after CoreMain's full type name in CoreMain's
                    // assembly.
                    resourceMgr = new ResourceManager(typeof(CoreMain));
                }
                return resourceMgr;
            }
        }

        public bool FlexMtab
        {
            get
            {
                return flexMtab;
            }
            set
            {
                flexMtab = value;
            }
        }
        public bool FlexLargeVol
        {
            get
            {
                return flexLargeVol;
            }
            set
            {
                flexLargeVol = value;
            }
        }
        
        public GlobalConfig GlobalConfig
        {
            get
            {
                return globalConfig;
            }
        }

        public TimeKeeper TimeKeeper
        {
            get
            {
                return timeKeeper;
            }
        }

        public GlobalEvents GlobalEvents
        {
            get
            {
                return globalEvents;
            }
        }

        public ClientDataHandler ClientDataHandler
        {
            get
            {
                return clientDataHandler;
            }
        }

        public IAspenFileSystem FileSystem
        {
            get
            {
                return fileSystem;
            }
        }

        public string InstallSupportDir
        {
            get
            {
                return installSupportDir;
            }
        }

        public string UserPersonalDir
        {
            get
            {
                return userPersonalDir;
            }
        }

        public string AlarmSoundsDir
        {
            get
            {
                return alarmSoundsDir;
            }
        }

        public string WorksheetDir
        {
            get
            {
                return worksheetDir;
            }
        }

        public string ControlDir
        {
            get
            {
                return controlDir;
            }
        }

        public string SyntheticDir
        {
            get
            {
                return syntheticDir;
            }
        }

        public string IndicatorDir
        {
            get
            {
                return indicatorDir;
            }
        }

        public string ColorRuleDir
        {
            get
            {
                return colorruleDir;
            }
        }
        public string ImportDir
        {
            get
            {
                return importDir;
            }
        }

  
        public bool Initialized
        {
            get
            {
                return initializationComplete;
            }
        }
        // methods region
        internal bool InitComplete
        {
            set
            {
                initializationComplete = value;
            }
        }

        public bool OnCoreThread()
        {
            // For example, with a queue supplied on a thread named "Worker", both "Core" and
            // "Worker" count as the core thread.
            return Thread.CurrentThread.Name == CoreThreadName || Thread.CurrentThread.Name == coreDQ.ThreadName;
        }

        public void SetConnectionPlugin(ExtConGateway extCon)
        {
            // Creates the sender on demand, so a gateway can be attached before Init has run.
            if (msgSender == null)
            {
                msgSender = new MsgSender(this);
            }
            MsgSender.ConGateway = extCon;
        }

        public void CommandToCache(string cmd)
        {
            if (MyCacheMsgHandler != null)
            {
                // Only three command strings are acted on and any other string is ignored, though
                // reading MyCacheMsgHandler still creates the handler.
                if (cmd == "FlushStopUnwatchedSymbols")
                {
                    MyCacheMsgHandler.FlushStopUnwatchedSymbols();
                }
                else if (cmd == "OnConnectionLost")
                {
                    // The connection is marked as failed before the cached instruments are reset.
                    ConInfo.SetConnectionState(ConnectionInfo.ConState.TCP_FAIL);
                    MyCacheMsgHandler.ResetInsts();
                }
                else if (cmd == "StopUpdateAll")
                {
                    MyCacheMsgHandler.SendStopUpdatesAll();
                }
            }
        }

        private void SetupCommonDirectories()
        {
            // Setup install directories
            installSupportDir = System.IO.Path.Combine(AppContext.BaseDirectory, SUPPORT_DIR_NAME);

            // Setup User directories
            alarmSoundsDir = ALARM_SOUNDS_DIR;
            worksheetDir = WORKSHEET_DIR;
            controlDir = CONTROL_DIR;
            syntheticDir = SYNTHETIC_DIR;
            indicatorDir = INDICATOR_DIR;
            colorruleDir = COLORRULE_DIR;
            importDir = IMPORT_DIR;
        }

        public DelegateQueue CoreDQ
        {
            get
            {
                return coreDQ;
            }
        }

        public static string AGCoreVersion
        {
            get
            {
                return AGAssemblyVersion(Assembly.GetExecutingAssembly(), false);
            }
        }

        /// <summary>
        /// Cache for AGCoreAbbreviatedVersion; it is computed on the first read and returned on
        /// every read after that.
        /// </summary>
        private static string _shortVersion;
        /// <summary>
        /// Total length that the name part and the version part are trimmed toward; the version
        /// part gets whatever room the name part leaves.
        /// </summary>
        private const int __max_short_version_str = 18;

        /// <summary>
        /// Builds "APP=&lt;name part&gt;,V=&lt;version part&gt;" from the entry assembly's full
        /// name.
        /// </summary>
        internal static string AGCoreAbbreviatedVersion
        {
            get
            {
                if (_shortVersion == null)
                {
                    try
                    {
                        //Get the assembly version
                        Assembly appAsm = Assembly.GetEntryAssembly();
                        // GetEntryAssembly can return null, and in that case the core assembly's
                        // name is used instead.
                        if (appAsm == null)
                        {
                            appAsm = Assembly.GetExecutingAssembly();
                        }

                        // Element 0 is the simple name and element 1 is " Version=a.b.c.d".
                        string[] vNameAndsVer = appAsm.FullName.Split(',');

                        _shortVersion = "APP=";
                        if (vNameAndsVer[0].Length > 5)
                        {
                            // A name that does not start with a capital letter loses its first
                            // five characters, so "abcdefg" gives "APP=fg".
                            if (vNameAndsVer[0][0] < 'A' || vNameAndsVer[0][0] > 'Z')
                            {
                                _shortVersion += vNameAndsVer[0].Substring(5);
                            }
                            else
                            {
                                // Collects capital letters until five are held, at which point the
                                // length reaches 9; "AbcDefGhi" gives "APP=ADG".
                                foreach (char ch in vNameAndsVer[0])
                                {
                                    if (ch >= 'A' && ch <= 'Z')
                                    {
                                        _shortVersion += ch.ToString();
                                        if (_shortVersion.Length == 9)
                                            break;
                                    }
                                }
                                // Only one capital letter was found, so the next four characters
                                // are added instead: "Abcdefg" gives "APP=Abcde".
                                if (_shortVersion.Length == 5)
                                    _shortVersion += vNameAndsVer[0].Substring(1, 4);
                            }
                        }
                        else
                        {
                            // A name of five characters or fewer is kept whole.
                            _shortVersion += vNameAndsVer[0];
                        }

                        _shortVersion += ",V=";
                        // reserve space + right-size the ",V=..." portion
                        int _max_version_len = __max_short_version_str - _shortVersion.Length;
                        string _tmpStr = vNameAndsVer[1].Split('=')[1];
                        // For example, "10.20.300.4000" is longer than 8, so its dots are removed
                        // to give "10203004000", and the last 8 characters, "03004000", are kept.
                        if (_tmpStr.Length > _max_version_len)
                        {
                            string _stripped = string.Empty;

                            // chop the '.' out
                            foreach (char ch in _tmpStr)
                            {
                                if (ch != '.')
                                    _stripped += ch.ToString();
                            }

                            _shortVersion +=
                                _stripped.Length <= _max_version_len ?
                                _stripped :
                                _stripped.Substring(_stripped.Length - _max_version_len, _max_version_len);

                        }
                        else
                            _shortVersion += _tmpStr;
                    }
                    catch (Exception exp)
                    {
                        log.Error(exp);

                        // If an error comes after building has started, the partial string is
                        // kept; either way the result is cached and is not rebuilt on later reads.
                        if (_shortVersion == null)
                        {
                            _shortVersion = string.Empty;
                        }
                    }
                }

                return _shortVersion;
            }
        }

        // called from code to find the localized string
        public static string GetLocalizedString(string key)
        {
            string returnedString = null;
            try
            {
                ResourceManager tempResourceMgr = ResourceManager;
                if (tempResourceMgr != null)
                {
                    // Calls on the shared manager are serialized by locking on it.
                    lock (tempResourceMgr)
                    {
                        // The culture comes from UberMgr, so this call touches the UberMgr
                        // singleton and creates it if it does not exist yet.
                        returnedString = tempResourceMgr.GetString(key, UberMgr.Instance.UICultureInfo); // this will return the string in country culture that we set
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Error in GetLocalizedString for key:" + key, e);
            }
            // A missing resource or an error returns the key itself, so "X" with no entry gives
            // "X".
            return returnedString ?? key;
        }

        internal static void BuildLocalizedStrings()
        {
            // initialize errors with localizedDescriptors

            try
            {
                // A failure here is only logged, and start-up continues.
                AGError.BuildLocalizedDescriptors();
            }
            catch (Exception e)
            {
                log.Error("Can't build localized strings:" + e.Message, e);
            }
        }

        /// <summary>
        /// Returns the assembly's full display name, or an empty string when the assembly is null
        /// or reading the name throws.
        /// </summary>
        public static string AGAssemblyVersion(Assembly assembly, bool includeAssemblyName)
        {
            try
            {
                string versionString = string.Empty;

                if (assembly == null)
                {
                    return versionString;
                }

                // get full name of Execting Assembly
                versionString = assembly.FullName;
               

                return versionString;
            }
            catch (Exception exc)
            {
                log.Error(exc);
                return "";
            }
        }

        public void DisplayTime(DateTime dt)
        {
            // Before start-up completes, the time is dropped.
            if (initializationComplete)
            {
                msgSender.ConInfo.SetServerTime(dt);
            }
        }

        // note - the name of the Help-File is localized in the CoreMain resource.  So we need to determine the current
        // country culture and lookup the file name via the Resourcemanager also in CoreMain.
        internal static void SetupHelpFile()
        {
            try
            {
                // If the resource is missing, GetLocalizedString returns the key, so HelpFileName
                // becomes "HelpFileName".
                helpFileFullName = GetLocalizedString("HelpFileName");
            }
            catch (Exception e)
            {
                log.Error("Error finding help file: " + e, e);
            }
        }

        public static string HelpFileName
        {
            get
            {
                return helpFileFullName;
            }
        }

        internal CacheMsgHandler MyCacheMsgHandler
        {
            get
            {
                // Locking on this instance makes concurrent first callers share a single handler.
                lock (this)
                {
                    if (cacheMsgHandler == null)
                    { //race handling
                        cacheMsgHandler = new CacheMsgHandler(this);
                    }
                }
                return cacheMsgHandler;
            }
        }

        
        public void SetBarConflation(bool flag)
        {
            // Creates the cache handler if it does not exist yet.
            MyCacheMsgHandler.BarMon.EnableConflate = flag;
        }

        internal MsgSender MsgSender
        {
            get
            {
                return msgSender;
            }
        }

        public bool Connected
        {
            get
            {
                // The && skips reading msgSender until start-up has completed.
                return initializationComplete && msgSender.Connected;
            }
        }

        public ConnectionInfo ConInfo
        {
            get
            {
                // Needs msgSender; see Init and SetConnectionPlugin.
                return msgSender.ConInfo;
            }
        }

        public int ServerIntradayBarWidth
        {
            get
            {
                // The bar width reported by the connected server's info.
                return msgSender.ConInfo.ConnectedServerInfo.IDayBarWidth;
            }
        }


        public void OpenConnection(string hostAddr, string login, string password, string newPassword, bool useWebServiceConnection)
        {
            try
            {
                int port = 0;
                string[] hostArr = hostAddr.Split(':');
                // "host:8080" gives host "host" and port 8080, while "host", "a:b:c" or "host:abc"
                // keep the whole string as the host name with port 0.
                string hostName = (hostArr.Length == 2) && Int32.TryParse(hostArr[1], out port) ? hostArr[0] : hostAddr;

                log.Debug("Check open connection");
                // Before start-up completes, nothing happens and the caller gets no error.
                if (initializationComplete)
                {
                    log.Debug("Check open connection, init complete");
                    if (password == null)
                    {
                        password = string.Empty;
                    }
                    // The login details are stored on the connection's LoginInfo before the sender
                    // opens the connection.
                    LoginInfo loginInfo = ConInfo.MyLoginInfo;
                    loginInfo.Login = login;
                    loginInfo.Password = password;
                    loginInfo.HostName = hostName;
                    loginInfo.NewPassword = newPassword;
                    msgSender.OpenConnection(login, password, hostName, useWebServiceConnection, port);
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        // Call from Core thread's DQ
        internal void AspenWSPoll()
        {
            // Only acts on the web-service connection path.
            if (msgSender.UseAspenWebService)
            {
                if (msgSender.Connected)
                {
                    // When connected, the poll is a call to AspenWSMessage with null and 0.
                    msgSender.AspenWSMessage(null, 0);
                }
                else if (msgSender.ForceAttemptPoll)
                {
                    // When disconnected, a reconnect is queued only if ForceAttemptPoll is set.
                    msgSender.QueueReConnect();
                }
            }
        }

        public void closeConnection()
        {
            try
            {
                // Before start-up completes, the close request is ignored.
                if (initializationComplete)
                {
                    msgSender.CloseConnection();
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

       
        // note - console exec methods region
        public void Audit()
        {
            try
            {
                // This only queues the audit; the audit runs later on the core thread, and its
                // result appears in the log, not as a return value.
                UberMgr.Instance.CoreMain.CoreDQ.Enqueue(AuditDelegate, this, null);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        private void DoAudit(IAspenDisposable sender, Object parms)
        {
            // The audit log level is set first and restored in finally, so an exception does not
            // leave the level changed.
            LogManager.SetLogLevel(this, LogLevel.AuditLevel);
            try
            {
                // The bool returned by doAudit chooses between the success line and the error
                // line.
                if (MyCacheMsgHandler.doAudit())
                {
                    log.Info("AUDIT Successful");
                }
                else
                {
                    log.Error("AUDIT Complete with errors");
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            finally
            {
                LogManager.RestoreLogLevel(this);
            }
        }
        public void DumpTables()
        {
            try
            {
                // Queues the dump to run later on the core thread.
                UberMgr.Instance.CoreMain.CoreDQ.Enqueue(DumpTablesDelegate, this, null);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        private void DoDumpTables(IAspenDisposable sender, Object parms)
        {
            try
            {
                // Exceptions are logged so the queue's thread carries on.
                MyCacheMsgHandler.dumpTables();
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        // note - internal methods region
        internal void CMQueueAndSendMsgToServer(BaseAspenMsg msg)
        {
            // This method and CMSendMsgToServer both drop the message when start-up has not
            // completed.
            if (initializationComplete)
            {
                msgSender.SendMsgToServer(msg);
            }
        }

        internal void CMSendMsgToServer(BaseAspenMsg msg)
        {
            if (initializationComplete)
            {
                msgSender.SendMsgToServer(msg);
            }
        }

        public void CMSendTimeSeriesSvcRqst(object sender, String jsonData)
        {
            if (initializationComplete)
            {
                // Before start-up completes, the request is dropped.
                MyCacheMsgHandler.SendTimeSeriesSvcRqst(jsonData);
            }
        }

        public delegate void TimeSeriesSvcDelegate(string rqstData, string respData, bool isLast);
        /// <summary>
        /// A single callback slot, filled by RegisterTimeSeriesDataResp.
        /// </summary>
        internal TimeSeriesSvcDelegate TimeSeriesRespCB;

        public void RegisterTimeSeriesDataResp(TimeSeriesSvcDelegate cb)
        {
            // Replaces any earlier callback, so only the one registered last is held.
            TimeSeriesRespCB = cb;
        }

        //Note that if multiple CoreMain instances are created, each one of them must be disposed
        private volatile bool isDisposed = false;

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            // Set first, so IsDisposed reads true while the sender is being torn down.
            isDisposed = true;

            if (msgSender != null)
            {
                msgSender.Dispose();
                // Cleared so that a second Dispose skips the sender.
                msgSender = null;
            }
        }
    }
}
