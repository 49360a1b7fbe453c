/*
 * Process-wide singleton that starts the core. Its constructor sets the thread culture, creates
 * the CoreMain, points the file-system defaults at the CoreMain's file system, and queues Init on
 * the core delegate queue. Init reads the setup file, sets logging and culture, builds localized
 * strings and the help file name, and runs CoreMain.Init. It then calls a non-public UberInit on
 * each object that CreateObject has loaded by reflection, and last marks CoreMain initialized.
 * Because Init runs later on the core thread, callers check CoreMain.Initialized before relying on
 * connection or send methods.
 */
using System;
using System.Threading;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Config;
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.ClientData;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.ServerConnection;
using SelreVel.Core.API.Util;
using SelreVel.IO;
using SelreVel.Logging;
using SelreVel.Core.API.Price;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using SystemIO = System.IO;

namespace SelreVel.Core.API.Main
{
    public class UberMgr : IAspenDisposable
    {
        private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly string ControlThreadName = "Control";
        /// <summary>
        /// Name of the method that Init looks up by reflection on each manager.
        /// </summary>
        public const string InitMethod = "UberInit";
        private CultureInfo uiCultureInfo;
        private CoreMain coreMain;
        private ProductType productType;
        private bool batsLookup;
        /// <summary>
        /// Objects built by CreateObject; Init walks this list to call UberInit on each one.
        /// </summary>
        private List<object> initManagerList;
        private object alarmManager;
        private object chartTextManager;
        private object formulaMgr;
        private object worksheetMgr;

        /// <summary>
        /// Once this many messages are held, the oldest one is dropped for each new one added.
        /// </summary>
        public const int MAX_CONSOLE_LINES = 200;
        private List<string> consoleMsgs = new List<string>();


        /// <summary>
        /// Created the first time the UberMgr type is touched; static readonly initialization gives
        /// a single instance.
        /// </summary>
        public static readonly UberMgr Instance = new UberMgr();
        private UberMgr()
        {
            bool runningAnApplication = true;
            
  
            // Starts from the creating thread's culture; the setup file may replace it later in
            // InitCoreManagers.
            SetCulture(Thread.CurrentThread.CurrentCulture.Name);

            SetupExceptionHandling();
            // No queue is passed, so CoreMain creates its own core thread.
            coreMain = new CoreMain(runningAnApplication);

            // Points the file-system defaults at the CoreMain's handler and file system so other
            // modules share them.
            FileSystemManager.Instance.ClientDataHandler = coreMain.ClientDataHandler;
            FileSystemManager.Instance.RemoteFileSystem = coreMain.FileSystem;
            SelreVel.ApplicationModel.Defaults.FileSystem = coreMain.FileSystem;
            
            initManagerList = new List<object>();

            productType = ProductType.OfficeAddin;
            batsLookup = false;
            
            if (runningAnApplication)
            {
                // Init runs asynchronously on the core thread, so the constructor returns before
                // start-up is done.
                coreMain.CoreDQ.Enqueue(Init, this, null);
            }
        }

        private void Init(IAspenDisposable sender, object parms)
        {
            try
            {
                InitCoreManagers();

                foreach (Object initManager in initManagerList)
                {
                    Type t = null;
                    try
                    {
                        t = initManager.GetType();
                        // The flags leave out Public, so only a non-public instance UberInit is
                        // found; a manager without one is skipped.
                        MethodInfo methodInfo = t.GetMethod(InitMethod, BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);
                        if (methodInfo != null)
                        {
                            // An exception thrown inside UberInit arrives wrapped in a
                            // TargetInvocationException and is logged for that manager alone, so
                            // the remaining managers still run.
                            methodInfo.Invoke(initManager, null);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Can't init:" + t, e);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Can't init:", e);
            }
            finally
            {
                // Set in finally, so Initialized becomes true even when start-up threw.
                coreMain.InitComplete = true;
            }
        }

        private void SetupLogging()
        {
            try
            {
                // The default log level is taken from the global config, so the setup file must
                // already be read.
                LogManager.DefaultLogLevel = GlobalConfig.LogLevel;
                AddConsoleAppenders();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting up logging:" + e);
            }
        }

        private void AddConsoleAppenders()
        {
        }
        public string[] ConsoleMessages
        {
            get
            {
                // Returns a copy taken under the lock, so callers can use it while new messages
                // are being added.
                lock (consoleMsgs)
                {
                    string[] sa = new string[consoleMsgs.Count];
                    consoleMsgs.CopyTo(sa, 0);
                    return sa;
                }
            }
        }

        internal void AddConsoleMessage(string s)
        {
            lock (consoleMsgs)
            {
                // With 200 messages held, adding another removes index 0 first, and the count
                // stays at 200.
                if (consoleMsgs.Count >= MAX_CONSOLE_LINES)
                {
                    consoleMsgs.RemoveAt(0);
                }
                consoleMsgs.Add(s);
            }
            // The event is raised after the lock is released.
            GlobalEvents.RaiseEvent(GlobalEvent.GlobalEvents.EventVals.CONSOLE_MSG, new ConsoleMsgEventArgs(s));
        }
        private void SetupExceptionHandling()
        {
        }

        private void SystemExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Assumes the unhandled exception object is an Exception.
            Exception e = (Exception)args.ExceptionObject;
            log.Error("Unhandled exception:", e);
        }

        private void SetCulture(string cultureName)
        {
            try
            {
                // An unknown name throws a CultureNotFoundException, which is caught below and
                // leaves uiCultureInfo as it was.
                if (CultureInfo.CreateSpecificCulture(cultureName) == null)
                {
                    log.Warn("Can't set culture to: " + cultureName);
                    return;
                }
                // Clone gives a writable copy so the number format can be replaced; a neutral name
                // such as "en" gives en-US.
                uiCultureInfo = CultureInfo.CreateSpecificCulture(cultureName).Clone() as CultureInfo;
                uiCultureInfo.NumberFormat = AspenPrice.AspenPriceNumberFormat;
                // Only the calling thread's cultures change; other threads call
                // SetThreadCultureToCoreCulture for themselves.
                SetThreadCultureToCoreCulture();

            }
            catch (Exception e)
            {
                log.Warn("Error setting culture: " + e.Message);
            }
        }

        public void SetThreadCultureToCoreCulture()
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = uiCultureInfo;
                Thread.CurrentThread.CurrentCulture = uiCultureInfo;
            }
            catch (Exception e)
            {
                log.Warn("Error setting to core culture: " + e.Message);
            }
        }

        public static bool InDesigner()
        {
            return false;
        }
        private void InitCoreManagers()
        {
            // The setup file is read here only when server file storage is off.
            if (!FileSystemManager.ServerFileStorage)
                GlobalConfig.readSetupFile();

            SetupLogging();

            string cultureNameFromSetup = GlobalConfig.CultureName;
            // The culture from the setup file replaces the current one only when it is non-empty.
            if (cultureNameFromSetup != "")
                UICultureName = cultureNameFromSetup;

            // The log level is set only for the culture and version lines, then restored.
            LogManager.SetLogLevel(this, LogLevel.DefaultLevel);
            string nativeUICultureInfo = UICultureInfo.NativeName;
            // For example, a German culture logs "Deutsch (Deutschland), German (Germany)", while
            // an English one logs its name once.
            if (UICultureInfo.EnglishName != nativeUICultureInfo)
            {
                nativeUICultureInfo = nativeUICultureInfo + ", " + UICultureInfo.EnglishName;
            }
            log.Info("UICulture:" + nativeUICultureInfo);

            log.Info(CoreMain.AGCoreVersion + " " + CoreMain.GetLocalizedString("CoreMain.Description"));
            LogManager.RestoreLogLevel(this);

            CoreMain.BuildLocalizedStrings();
            CoreMain.SetupHelpFile();

            // Runs after logging and localized strings are ready, then news categories are set up.
            coreMain.Init();

            News.NewsMessageHandler.InitNewsCategories();
        }

        private void CreateManagersUsingReflection()
        {
            try
            {
                alarmManager = CreateObject("AGAlarmManager", "AGAlarmManager.AlarmManager");
                chartTextManager = CreateObject("AGChartText", "AGChartText.ChartTextManager");
                formulaMgr = CreateObject("AGFormula", "AGFormula.FormulaManager");
                worksheetMgr = CreateObject("AGWorkstation", "Workstation.WorksheetManager");
            }
            catch (Exception e)
            {
                log.Error("Can't create all instances", e);
            }
        }

        private object CreateObject(string assemblyName, string moduleName)
        {
            // example: AGAlarmManager.AlarmManager, AGAlarmManager

            string typeName = moduleName + ", " + assemblyName;
            Type type = null;
            try
            {
                // With throwOnError set to true, a missing type throws and is logged here, and
                // null is returned.
                type = Type.GetType(typeName, true);
            }
            catch (Exception e)
            {
                log.Error("Can't create type:" + typeName + ", " + e.Message);
                return null;
            }

            if (type == null)
            {
                log.Error("Can't create type:" + typeName);
                return null;
            }

            // Passing true allows a non-public parameterless constructor to be used.
            object instance = Activator.CreateInstance(type, true);
            if (instance == null)
            {
                log.Error("Can't create instance:" + typeName);
                return null;
            }

            // Listed so that Init will call this object's UberInit.
            initManagerList.Add(instance);
            return instance;
        }

        public CultureInfo UICultureInfo
        {
            get
            {
                return uiCultureInfo;
            }
            set
            {
                // Only the name is used: the culture is rebuilt, and AspenPrice's number format
                // replaces the one on the instance passed in.
                SetCulture(value.Name);
            }
        }

        public string UICultureName
        {
            get
            {
                return uiCultureInfo.Name;
            }
            set
            {
                SetCulture(value);
            }
        }

        public CoreMain CoreMain
        {
            get
            {
                return coreMain;
            }
            internal set
            {
                coreMain = value;
            }
        }

       
        // public methods & accessor methods region
        public GlobalConfig GlobalConfig
        {
            get
            {
                // These properties forward to the CoreMain built in the constructor.
                return coreMain.GlobalConfig;
            }
        }

        public TimeKeeper TimeKeeper
        {
            get
            {
                return coreMain.TimeKeeper;
            }
        }
        public GlobalEvents GlobalEvents
        {
            get
            {
                return coreMain.GlobalEvents;
            }
        }
        public ClientDataHandler ClientDataHandler
        {
            get
            {
                return coreMain.ClientDataHandler;
            }
        }
        public ProductType ProductType
        {
            get
            {
                return productType;
            }
            set
            {
                productType = value;
            }
        }

        public bool BATSLookup
        {
            get
            {
                return batsLookup;
            }
            set
            {
                batsLookup = value;
            }
        }

        public object AlarmManager
        {
            get
            {
                return alarmManager;
            }
        }

        public object FormulaMgr
        {
            get
            {
                return formulaMgr;
            }
        }

        public object WorksheetMgr
        {
            get
            {
                return worksheetMgr;
            }
        }

        public object ChartTextManager
        {
            get
            {
                return chartTextManager;
            }
        }

        #region IAspenDisposable

        public bool IsDisposed
        {
            get
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
        #endregion
    }

}
