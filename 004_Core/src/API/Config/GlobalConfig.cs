/*
 * Holds the program's global settings in memory, each with a compile-time default, and persists
 * them as a "key = value" text file in the user's personal directory. Construction fills in the
 * defaults; readSetupFile then parses the file on a background thread, sending each key through
 * setValue and typeParse, and raises the GLOBAL_VARIABLES event when the read completes normally.
 * Commit writes on another background thread, first the saved comment lines and then only the
 * settings that differ from their defaults, to either the server file system or the local disk as
 * FileSystemManager.ServerFileStorage selects. The comment lines captured by a read are kept in
 * instance state and reused by the next write, so a commit without a prior read writes no header.
 */
using SelreVel.Core.API.GlobalEvent;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;
using SelreVel.IO;
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SelreVel.Core.API.Config
{
    /// <summary>
    /// Access and configuration for miscellaneous program settings.
    /// </summary>
	[TypeConverter(typeof(LocalizableTypeConverter))]
    public sealed class GlobalConfig
    {
        /// <summary>
        /// One logger per class, keyed by the declaring type found through reflection; every
        /// warning and error from parsing, reading and writing goes through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        // NOTE ALSO: Constructor for defaults.

        private CoreMain coreMain;
        /// <summary>
        /// Used only when FileSystemManager.ServerFileStorage is true, for both reading and
        /// writing; the copy constructor shares the source's instance instead of fetching a new
        /// one.
        /// </summary>
        private IAspenFileSystem fileSystem;

        /// <summary>File is in personal directory</summary>
        public const string SETUP_FILE_NAME = "Setup.txt";

        // Header (doc), ignoring unexpected/unwanted lines
        private string[] configFileHeader = new string[200];
        /// <summary>
        /// Number of valid entries in configFileHeader, set by parseSetupStream and read by
        /// doWrite. Only lines beginning with "!" or "#" are stored, up to the array's 200 slots;
        /// later comment lines are dropped and not written back.
        /// </summary>
        private int numHeaderLines = 0;

        /// <summary>
        /// Initialize object with defaults.
        /// </summary>
        internal GlobalConfig(CoreMain coreMain)
        {
            // The CoreMain supplies both the personal directory used to build the setup file path
            // and the GlobalEvents object that the read and write threads raise events on, so it
            // must be set before either runs.
            this.coreMain = coreMain;
            // Taken from the FileSystemManager singleton at construction, so later changes to that
            // singleton do not reach this object.
            this.fileSystem = FileSystemManager.Instance.AspenFileSystem;
            // Only the defaults are applied here; the file is not read until readSetupFile is
            // called.
            initDefaults();
        }

        /// <summary>
        /// Another way to initialize, by copying another object.
        /// </summary>
        /// 
        /// <param name="that">Object to be copied.</param>
        /// 
        public GlobalConfig(GlobalConfig that)
        {
            // The file system is copied here rather than in SetFromGlobalConfig, so
            // SetFromGlobalConfig changes only settings and the CoreMain reference.
            this.fileSystem = that.fileSystem;
            // The copy gets no header lines (numHeaderLines stays 0), so Commit on a copy writes
            // only the non-default settings.
            SetFromGlobalConfig(that);
        }

        /// <summary>
        /// Set from the values of another GlobalConfig object.
        /// The two GlobalConfig objects do not share a resource, this copies the values only.
        /// </summary>
        /// 
        /// <param name="that">Object to be copied.</param>
        /// 
        public void SetFromGlobalConfig(GlobalConfig that)
        {
            // Both objects refer to the same CoreMain afterwards, so a Commit on either one writes
            // the same Setup.txt and raises events on the same GlobalEvents.
            this.coreMain = that.coreMain;

            // Each value goes through its public setter, so setter rules still apply to the copy;
            // only TimeZone's setter has any, and a value already in range or -1 passes through
            // unchanged.
            ServerRequestTimeoutMillis = that.ServerRequestTimeoutMillis;
            TimeUntilComplain = that.TimeUntilComplain;
            TimeUntilStopUpdateMins = that.TimeUntilStopUpdateMins;
            TimeUntilStopUpdateSecs = that.TimeUntilStopUpdateSecs;
            SecondaryServer = that.SecondaryServer;
            MaxConnectionAttemptsPerServer = that.MaxConnectionAttemptsPerServer;
            MaxConnectionAttempts = that.MaxConnectionAttempts;
            AllData = that.AllData;
            AllTimes = that.AllTimes;
            NoGap = that.NoGap;
            GapFill = that.GapFill;
            GapSpan = that.GapSpan;
            LiveCalc = that.LiveCalc;
            ContinuationStartDate = that.ContinuationStartDate;
            TimeZone = that.TimeZone;
            CultureName = that.CultureName;
            LogLevel = that.LogLevel;
            MaxNewsStoriesPerWindow = that.MaxNewsStoriesPerWindow;
            NotFoundLookupIntervalMinutes = that.NotFoundLookupIntervalMinutes;
            PseudoLookupIntervalMinutes = that.PseudoLookupIntervalMinutes;
            QmacroLookupIntervalMinutes = that.QmacroLookupIntervalMinutes;
            PseudoOptLookupIntervalMinutes = that.PseudoOptLookupIntervalMinutes;
            QmacroOptLookupIntervalMinutes = that.QmacroOptLookupIntervalMinutes;
            XstatsLookupIntervalMinutes = that.XstatsLookupIntervalMinutes;
            MultiFindIntervalMillis = that.MultiFindIntervalMillis;
            BEQDefaultPrefix = that.BEQDefaultPrefix;
            BEQDefaultOptionPrefix = that.BEQDefaultOptionPrefix;
            BEQMinimumBondNumber = that.BEQMinimumBondNumber;
        }

        /// <summary>
        /// Initialize with default values.
        /// </summary>
        public void initDefaults()
        {
            // Restores every setting listed in SetFromGlobalConfig to its _default constant. Saved
            // header lines and numHeaderLines are not cleared, so a later write still emits the
            // comment lines from the last read.
            ServerRequestTimeoutMillis = serverRequestTimeoutMillis_default;
            TimeUntilComplain = timeUntilComplain_default;
            TimeUntilStopUpdateMins = timeUntilStopUpdateMins_default;
            TimeUntilStopUpdateSecs = timeUntilStopUpdateSecs_default;
            SecondaryServer = secondaryServer_default;
            MaxConnectionAttemptsPerServer = maxConnectionAttemptsPerServer_default;
            MaxConnectionAttempts = maxConnectionAttempts_default;
            AllData = allData_default;
            AllTimes = allTimes_default;
            NoGap = noGap_default;
            GapFill = gapFill_default;
            GapSpan = gapSpan_default;
            LiveCalc = liveCalc_default;
            ContinuationStartDate = continuationStartDate_default;
            CultureName = culture_default;
            TimeZone = timeZone_default;
            LogLevel = logLevel_default;
            MaxNewsStoriesPerWindow = maxNewsStoriesPerWindow_default;
            NotFoundLookupIntervalMinutes = notFoundLookupIntervalMinutes_default;
            PseudoLookupIntervalMinutes = pseudoLookupIntervalMinutes_default;
            QmacroLookupIntervalMinutes = qmacroLookupIntervalMinutes_default;
            PseudoOptLookupIntervalMinutes = pseudoOptLookupIntervalMinutes_default;
            QmacroOptLookupIntervalMinutes = qmacroOptLookupIntervalMinutes_default;
            XstatsLookupIntervalMinutes = xstatsLookupIntervalMinutes_default;
            MultiFindIntervalMillis = multiFindIntervalMillis_default;
            BEQDefaultPrefix = beqDefaultPrefix_default;
            BEQDefaultOptionPrefix = beqDefaultOptionPrefix_default;
            BEQMinimumBondNumber = beqMinimumBondNumber_default;
        }

        /// <summary>
        /// Plain concatenation: personal directory, the platform's separator character, then
        /// "Setup.txt". A personal directory that already ends in a separator yields a doubled
        /// separator.
        /// </summary>
        private string FullPathSetupFileName { get { return coreMain.UserPersonalDir + Path.DirectorySeparatorChar + SETUP_FILE_NAME; } }

        /// <summary>
        /// Parse a value from a string.
        /// </summary>
        /// 
        /// <param name="type">Type of value.</param>
        /// <param name="valueString">Unparsed value.</param>
        /// 
        /// <returns>Parsed value.</returns>
        /// 
        private object typeParse(Type type, string valueString)
        {
            // Stays null when the type is not one of the handled types, or when a LogLevel string
            // matches no known prefix; parse failures for the other types throw instead of
            // returning null.
            object v = null;

            // Types are matched exactly, so callers pass the runtime type of the target property,
            // for example typeof(long) for ServerRequestTimeoutMillis.
            if (type == typeof(string))
            {
                v = valueString;
            }
            else if (type == typeof(int))
            {
                // int.Parse, long.Parse, bool.Parse and DateTime.Parse throw on bad input;
                // setValue catches the exception and logs it, so the setting keeps its previous
                // value.
                v = int.Parse(valueString);
            }
            else if (type == typeof(long))
            {
                v = long.Parse(valueString);
            }
            else if (type == typeof(bool))
            {
                // bool.Parse accepts "true" or "false" in any letter case, which matches the
                // "True"/"False" text doWrite produces for boolean settings.
                v = bool.Parse(valueString);
            }
            else if (type == typeof(DateTime))
            {
                // DateTime.Parse uses the current culture, the same culture used when doWrite
                // formats ContinuationStartDate, so a file written and read under one culture
                // round-trips.
                v = DateTime.Parse(valueString);
            }
            else if (type == typeof(LogLevel))
            {
                // Level names are matched by upper-cased prefix, so "warning", "Warn" and "WARN"
                // all give WARN, and "err" gives ERROR.
                string vsvsUpper = valueString.ToUpper();
                if (vsvsUpper.StartsWith("ERR"))
                {
                    v = LogLevel.ERROR;
                }
                else if (vsvsUpper.StartsWith("WARN"))
                {
                    v = LogLevel.WARN;
                }
                else if (vsvsUpper.StartsWith("INFO"))
                {
                    v = LogLevel.INFO;
                }
                else if (vsvsUpper.StartsWith("DEBUG"))
                {
                    v = LogLevel.DEBUG;
                }
            }
            
            // On a null result the caller's unboxing cast, such as (LogLevel)null, throws;
            // setValue's catch then logs the exception, and the setting is left unchanged.
            if (v == null)
            {
                log.Warn("Unrecognized type " + type + "  value " + valueString);
            }

            // Returned boxed; setValue unboxes it with a cast that must match the exact type
            // requested.
            return v;
        }

        #region key names

        /// <summary>Key name</summary>
        private const string SERVER_REQUEST_TIMEOUT_MILLIS       = "ServerRequestTimeoutMillis";
        /// <summary>Key name</summary>
        private const string TIME_UNTIL_STOP_UPDATE_MINS         = "TimeUntilStopUpdateMins";
        /// <summary>Key name</summary>
        private const string TIME_UNTIL_STOP_UPDATE_SECS         = "TimeUntilStopUpdateSecs";
        /// <summary>Key name</summary>
        private const string TIME_UNTIL_COMPLAIN                 = "TimeUntilComplain";
        /// <summary>Key name</summary>
        private const string SECONDARY_SERVER                    = "SecondaryServer";
        /// <summary>Key name</summary>
        private const string MAX_CONNECTION_ATTEMPTS_PER_SERVER  = "ConnectionAttemptsPerServer";
        /// <summary>Key name</summary>
        private const string MAX_CONNECTION_ATTEMPTS             = "MaxConnectionAttempts";
        /// <summary>Key name</summary>
        private const string ALL_DATA                            = "AllData";
        /// <summary>Key name</summary>
        private const string ALL_TIMES                           = "AllTimes";
        /// <summary>Key name</summary>
        private const string NO_GAP                              = "NoGap";
        /// <summary>Key name</summary>
        private const string GAP_FILL                            = "GapFill";
        /// <summary>Key name</summary>
        private const string GAP_SPAN                            = "GapSpan";
        /// <summary>Key name</summary>
        private const string LIVE_CALC                           = "LiveCalc";
        /// <summary>Key name</summary>
        private const string CONTINUATION_DATE_START             = "ContinuationDateStart";
        /// <summary>Key name</summary>
        private const string TIMEZONE                            = "TZ";
        /// <summary>Key name</summary>
        private const string CULTURE                             = "Culture";
        /// <summary>Key name</summary>
        private const string LOG_LEVEL                           = "LogLevel";
        /// <summary>Key name</summary>
        private const string MAX_NEWS_STORIES_PER_WINDOW         = "MaxNewsStoriesPerWindow";
        /// <summary>Key name</summary>
        private const string NOT_FOUND_LOOKUP_INTERVAL_MINUTES   = "NotFoundLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string PSEUDO_LOOKUP_INTERVAL_MINUTES      = "PseudoLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string QMACRO_LOOKUP_INTERVAL_MINUTES      = "QMacroLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string PSEUDO_OPT_LOOKUP_INTERVAL_MINUTES  = "PseudoOptLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string QMACRO_OPT_LOOKUP_INTERVAL_MINUTES  = "QMacroOptLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string XSTATS_LOOKUP_INTERVAL_MINUTES      = "XStatsLookupIntervalMinutes";
        /// <summary>Key name</summary>
        private const string MULTI_FIND_INTERVAL_MILLIS          = "MultiFindIntervalMillis";
        /// <summary>Key name</summary>
        private const string BEQ_DEFAULT_PREFIX                  = "BEQDefaultPrefix";
        /// <summary>Key name</summary>
        private const string BEQ_DEFAULT_OPTION_PREFIX           = "BEQDefaultOptionPrefix";
        /// <summary>Key name</summary>
        private const string BEQ_MINIMUM_BOND_NUMBER             = "BEQMinimumBondNumber";

        #endregion key names

		#region data members

        #region server settings

        /// <summary>
        /// Defaults: a 20000 ms request timeout (20 seconds) and a TimeUntilComplain of 1. doWrite
        /// compares each setting with its _default, so a value equal to its default is never
        /// written to the file.
        /// </summary>
        private long serverRequestTimeoutMillis;           private const long serverRequestTimeoutMillis_default = 20000;
        private int  timeUntilComplain;                    private const int  timeUntilComplain_default = 1;

        /// <summary>
        /// With defaults of 0 minutes and 5 seconds, the two fields together give a stop-update
        /// time of 5 seconds if a consumer adds them.
        /// </summary>
        private int  timeUntilStopUpdateMins;              private const int  timeUntilStopUpdateMins_default = 0;
        private int  timeUntilStopUpdateSecs;              private const int  timeUntilStopUpdateSecs_default = 5;

        /// <summary>
        /// Empty string by default; doWrite skips the key while the value stays empty.
        /// </summary>
        private string secondaryServer;                    private const string secondaryServer_default = "";
        private int maxConnectionAttemptsPerServer;        private const int maxConnectionAttemptsPerServer_default = 3;
        private int maxConnectionAttempts;                 private const int maxConnectionAttempts_default = 20;

        /// <summary>
        /// All six flags default to false, so only flags switched to true appear in a written file.
        /// </summary>
        private bool allData;                              private const bool allData_default = false;
        private bool allTimes;                             private const bool allTimes_default = false;
        private bool noGap;                                private const bool noGap_default = false;
        private bool gapFill;                              private const bool gapFill_default = false;
        private bool gapSpan;                              private const bool gapSpan_default = false;
        private bool liveCalc;                             private const bool liveCalc_default = false;

        /// <summary>
        /// Declared non-const because DateTime cannot be a const; the default is 1 January 1960.
        /// </summary>
        private DateTime continuationStartDate;            private DateTime continuationStartDate_default = new DateTime(1960,1,1);

        /// <summary>
        /// The -1 default is also the value the TimeZone setter stores for anything outside 0..40,
        /// so an out-of-range input writes no TZ line.
        /// </summary>
        private int timeZone;                              private const int timeZone_default = -1;

        /// <summary>
        /// Internal rather than private, so other code in the assembly can read the empty-string
        /// default.
        /// </summary>
        private string cultureName;                        internal const string culture_default = "";

        /// <summary>
        /// Amount of log display
        /// </summary>
        private LogLevel logLevel;                         private LogLevel logLevel_default = LogLevel.WARN;

        /// <summary>
        /// Maximum Number of news stories for any window
        /// </summary>
        private int maxNewsStoriesPerWindow;               private int maxNewsStoriesPerWindow_default = 10_000;

        #endregion server settings

        #region Server contract lookup

        /// <summary>
        /// 7*60 = 420 minutes, i.e. seven hours.
        /// </summary>
        private int notFoundLookupIntervalMinutes;         private const int notFoundLookupIntervalMinutes_default = 7*60;
        
        private int pseudoLookupIntervalMinutes;           private const int pseudoLookupIntervalMinutes_default = 90;
        private int qmacroLookupIntervalMinutes;           private const int qmacroLookupIntervalMinutes_default = 90; 
        
        /// <summary>
        /// Five minutes for the two option intervals, against 90 minutes for their non-option
        /// counterparts.
        /// </summary>
        private int pseudoOptLookupIntervalMinutes;        private const int pseudoOptLookupIntervalMinutes_default = 5;
        private int qmacroOptLookupIntervalMinutes;        private const int qmacroOptLookupIntervalMinutes_default = 5;
        
        private int xstatsLookupIntervalMinutes;           private const int xstatsLookupIntervalMinutes_default = 1;
        
        #endregion server contract lookup

        /// <summary>
        /// Default 100 ms; written to the file only when changed.
        /// </summary>
        private int multiFindIntervalMillis;               private const int multiFindIntervalMillis_default = 100;

        #region Bridge feed configuration

        /// <summary>
        /// Verbatim strings, so both defaults are the three characters U, S and a backslash; the
        /// backslash is stored and written literally.
        /// </summary>
        private string beqDefaultPrefix;                   private const string beqDefaultPrefix_default = @"US\";
        private string beqDefaultOptionPrefix;             private const string beqDefaultOptionPrefix_default = @"US\";
        /// <summary>
        /// Default 120; like the other settings, it is written only when it differs from this
        /// default.
        /// </summary>
        private int    beqMinimumBondNumber;               private const int beqMinimumBondNumber_default = 120;

        #endregion Bridge feed configuration

        #endregion data members
        
        #region get/set

        #region server settings

        /// <summary>
        /// Grid server find request timeout
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("ServerRequestTimeoutMillis.Description", typeof(GlobalConfig))]
        public long ServerRequestTimeoutMillis
        {
            get { return serverRequestTimeoutMillis; }
            set { serverRequestTimeoutMillis = value; }
        }

        /// <summary>
        /// Grid server work time until complaint
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("TimeUntilComplain.Description", typeof(GlobalConfig))]
        public int TimeUntilComplain
        {
            get { return timeUntilComplain; }
            set { timeUntilComplain = value; }
        }

        /// <summary>
        /// Grid server work time until stop updates for current ticker (minutes)
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("TimeUntilStopUpdateMins.Description", typeof(GlobalConfig))]
        public int TimeUntilStopUpdateMins
        {
            get { return timeUntilStopUpdateMins; }
            set { timeUntilStopUpdateMins = value; }
        }

        /// <summary>
        /// Grid server work time until stop updates for current ticker (seconds)
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("TimeUntilStopUpdateSecs.Description", typeof(GlobalConfig))]
        public int TimeUntilStopUpdateSecs
        {
            get { return timeUntilStopUpdateSecs; }
            set { timeUntilStopUpdateSecs = value; }
        }

        /// <summary>
        /// Grid server name, secondary
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("SecondaryServer.Description", typeof(GlobalConfig))]
        public string SecondaryServer
        {
            get { return secondaryServer; }
            set { secondaryServer = value; }
        }
        
        /// <summary>
        /// Grid server connection attempts between reinitialize wait
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("MaxConnectionAttemptsPerServer.Description", typeof(GlobalConfig))]
        public int MaxConnectionAttemptsPerServer
        {
            get { return maxConnectionAttemptsPerServer; }
            set { maxConnectionAttemptsPerServer = value; }
        }

        /// <summary>
        /// Grid server connection attempts and 60 second wait between retry chance
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("MaxConnectionAttempts.Description", typeof(GlobalConfig))]
        public int MaxConnectionAttempts
        {
            get { return maxConnectionAttempts; }
            set { maxConnectionAttempts = value; }
        }

        /// <summary>
        /// Grid server find request as all the data for what ever period is asked
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("AllData.Description", typeof(GlobalConfig))]
        public bool AllData
        {
            get { return allData; }
            set { allData = value; }
        }

        /// <summary>
        /// Grid server find request for each interval until all the data
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("AllTimes.Description", typeof(GlobalConfig))]
        public bool AllTimes
        {
            get { return allTimes; }
            set { allTimes = value; }
        }

        /// <summary>
        /// Grid server find request between intervals, no gaps
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("NoGap.Description", typeof(GlobalConfig))]
        public bool NoGap
        {
            get { return noGap; }
            set { noGap = value; }
        }

        /// <summary>
        /// Grid server return data between intervals, no gaps
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("GapFill.Description", typeof(GlobalConfig))]
        public bool GapFill
        {
            get { return gapFill; }
            set { gapFill = value; }
        }

        /// <summary>
        /// Grid server return data between intervals, extra data
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("GapSpan.Description", typeof(GlobalConfig))]
        public bool GapSpan
        {
            get { return gapSpan; }
            set { gapSpan = value; }
        }

        /// <summary>
        /// Live Calc allows calculation data to be returned to the client
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("LiveCalc.Description", typeof(GlobalConfig))]
        public bool LiveCalc
        {
            get { return liveCalc; }
            set { liveCalc = value; }
        }

        /// <summary>
        /// Start Date No Continuations allowed before
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("ContinuationStartDate.Description", typeof(GlobalConfig))]
        public DateTime ContinuationStartDate
        {
            get { return continuationStartDate; }
            set { continuationStartDate = value; }
        }

        /// <summary>
        /// Time Zone to be used
        /// 
        ///     GMT    0
        ///     EST    5
        ///     CST    6
        ///     MST    7
        ///     PST    8 
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("TimeZone.Description", typeof(GlobalConfig))]
        public int TimeZone
        {
            get { return timeZone; }
            set
            {
                // Accepts 0 through 40 inclusive. For example, "TZ = 5" stores 5, while 50 or -3
                // is stored as -1, which doWrite then treats as the default and leaves out.
                if ((value >= 0) && (value <= 40))
                {
                    timeZone = value;
                }
                else
                {
                    timeZone = -1;
                }
            }
        }

        /// <summary>
        /// Use a specific Culture 
        ///         
        /// Examples: en-US fr-FR it-IT
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("CultureName.Description", typeof(GlobalConfig))]
        public string CultureName
        {
            get { return cultureName; }
            set { cultureName = value; }
        }

        /// <summary>
        /// Log Event
        /// </summary>
        [Browsable(false)]
        public LogLevel LogLevel
        {
            get { return logLevel; }
            set { logLevel = value; }
        }

        /// <summary>
        /// Maximum Number of news stories for any window
        /// </summary>
        [LocalizableCategory("General", typeof(GlobalConfig)), LocalizableDescription("MaxNewsStoriesPerWindow.Description", typeof(GlobalConfig))]
        public int MaxNewsStoriesPerWindow
        {
            get { return maxNewsStoriesPerWindow; }
            set { this.maxNewsStoriesPerWindow = value; }
        }

        #endregion server settings

        #region Server contract lookup

        /// <summary>
        /// Server may have not found contract - time (minutes) after which we look again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("NotFoundLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int NotFoundLookupIntervalMinutes
        {
            get { return notFoundLookupIntervalMinutes; }
            set { notFoundLookupIntervalMinutes = value; }
        }

        /// <summary>
        /// If a contract found, at what time interval (minutes) does look-up again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("PseudoLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int PseudoLookupIntervalMinutes
        {
            get { return pseudoLookupIntervalMinutes; }
            set { pseudoLookupIntervalMinutes = value; }
        }

        /// <summary>
        /// If a contract found, at what time interval (minutes) does look-up again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("QmacroLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int QmacroLookupIntervalMinutes
        {
            get { return qmacroLookupIntervalMinutes; }
            set { qmacroLookupIntervalMinutes = value; }
        }

        /// <summary>
        /// If a contract found, at what time interval (minutes) does look-up again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("PseudoOptLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int PseudoOptLookupIntervalMinutes
        {
            get { return pseudoOptLookupIntervalMinutes; }
            set { pseudoOptLookupIntervalMinutes = value; }
        }

        /// <summary>
        /// If a contract found, at what time interval (minutes) does look-up again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("QmacroOptLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int QmacroOptLookupIntervalMinutes
        {
            get { return qmacroOptLookupIntervalMinutes; }
            set { qmacroOptLookupIntervalMinutes = value; }
        }

        /// <summary>
        /// If a contract found, at what time interval (minutes) does look-up again
        /// </summary>
        [LocalizableCategory("Server contract lookup", typeof(GlobalConfig)), LocalizableDescription("XstatsLookupIntervalMinutes.Description", typeof(GlobalConfig))]
        public int XstatsLookupIntervalMinutes
        {
            get { return xstatsLookupIntervalMinutes; }
            set { xstatsLookupIntervalMinutes = value; }
        }

        #endregion server contract lookup

        /// <summary>
        /// MultiFind interval (milliseconds)
        /// </summary>
        [LocalizableCategory("MultiFind Interval", typeof(GlobalConfig)), LocalizableDescription("MultiFindIntervalMillis.Description", typeof(GlobalConfig))]
        public int MultiFindIntervalMillis
        {
            get { return multiFindIntervalMillis; }
            set { multiFindIntervalMillis = value; }
        }

        #region Bridge feed config

        /// <summary>
        /// BEQ prefix
        /// 
        /// BEQ = Bridge Equity Quotes (pre-market, Israel, London, New York, Paris, Tel Aviv)  "\" indicates exchange of interest.
        /// </summary>
        [LocalizableCategory("Bridge feed configuration", typeof(GlobalConfig)), LocalizableDescription("BEQDefaultPrefix.Description", typeof(GlobalConfig))]
        public string BEQDefaultPrefix
        {
            get { return beqDefaultPrefix; }
            set { beqDefaultPrefix = value; }
        }

        /// <summary>
        /// BEQO prefix
        /// 
        /// BEQO = Bridge Equity Quotes/Options (pre-market, Israel, London, New York, Paris, Tel Aviv, & Options)  "\" indicates exchange of interest.
        /// </summary>
        [LocalizableCategory("Bridge feed configuration", typeof(GlobalConfig)), LocalizableDescription("BEQDefaultOptionPrefix.Description", typeof(GlobalConfig))]
        public string BEQDefaultOptionPrefix
        {
            get { return beqDefaultOptionPrefix; }
            set { beqDefaultOptionPrefix = value; }
        }

        /// <summary>
        /// Minimum Bond Number eg: [10 Year Government] US10YL1:IND  indicates 10.  [15 Year Government] US15YL1:IND indicates 15.
        /// </summary>
        [LocalizableCategory("Bridge feed configuration", typeof(GlobalConfig)), LocalizableDescription("BEQMinimumBondNumber.Description", typeof(GlobalConfig))]
        public int BEQMinimumBondNumber
        {
            get { return beqMinimumBondNumber; }
            set { beqMinimumBondNumber = value; }
        }

        #endregion Bridge feed config

        #endregion get/set

        #region write

        /// <summary>
        /// Access and parse a setup file.
        /// </summary>
        #region setup private methods

        private void setValue(string key, string valueString)
        {
            // A failed parse or a null cast leaves the setting at its previous value (its default,
            // or the value from an earlier line). The exception is logged and parsing continues
            // with the next line.
            try
            {
                    // Keys are matched with case-sensitive string.Equals. Several file keys differ
                    // from the property names: "ConnectionAttemptsPerServer",
                    // "ContinuationDateStart", "TZ", "Culture", "QMacroLookupIntervalMinutes",
                    // "QMacroOptLookupIntervalMinutes" and "XStatsLookupIntervalMinutes". The file
                    // must use these exact spellings.
                    if (SERVER_REQUEST_TIMEOUT_MILLIS.Equals(key))      { ServerRequestTimeoutMillis= (long)typeParse(ServerRequestTimeoutMillis.GetType(), valueString); }
                    else if (TIME_UNTIL_STOP_UPDATE_MINS.Equals(key))   { TimeUntilStopUpdateMins   = (int)typeParse(TimeUntilStopUpdateMins.GetType(), valueString); }
                    else if (TIME_UNTIL_STOP_UPDATE_SECS.Equals(key))   { TimeUntilStopUpdateSecs   = (int)typeParse(TimeUntilStopUpdateSecs.GetType(), valueString); }
                    else if (TIME_UNTIL_COMPLAIN.Equals(key))           { TimeUntilComplain         = (int)typeParse(TimeUntilComplain.GetType(), valueString); }

                    else if (SECONDARY_SERVER.Equals(key))              { SecondaryServer           = (string)typeParse(SecondaryServer.GetType(), valueString); }
                    else if (MAX_CONNECTION_ATTEMPTS_PER_SERVER.Equals(key)) { MaxConnectionAttemptsPerServer = (int)typeParse(MaxConnectionAttemptsPerServer.GetType(), valueString); }
                    else if (MAX_CONNECTION_ATTEMPTS.Equals(key))       { MaxConnectionAttempts     = (int)typeParse(MaxConnectionAttempts.GetType(), valueString); }

                    else if (ALL_DATA.Equals(key))                      { AllData                   = (bool)typeParse(AllData.GetType(), valueString); }
                    else if (ALL_TIMES.Equals(key))                     { AllTimes                  = (bool)typeParse(AllTimes.GetType(), valueString); }
                    else if (NO_GAP.Equals(key))                        { NoGap                     = (bool)typeParse(NoGap.GetType(), valueString); }
                    else if (GAP_FILL.Equals(key))                      { GapFill                   = (bool)typeParse(GapFill.GetType(), valueString); }
                    else if (GAP_SPAN.Equals(key))                      { GapSpan                   = (bool)typeParse(GapSpan.GetType(), valueString); }
                    else if (LIVE_CALC.Equals(key))                     { LiveCalc                  = (bool)typeParse(LiveCalc.GetType(), valueString); }

                    else if (CONTINUATION_DATE_START.Equals(key))       { ContinuationStartDate     = (DateTime)typeParse(ContinuationStartDate.GetType(), valueString); }
                    else if (TIMEZONE.Equals(key))                      { TimeZone                  = (int)typeParse(TimeZone.GetType(), valueString); }
                    else if (CULTURE.Equals(key))                       { CultureName               = (string)typeParse(CultureName.GetType(), valueString); }

                    else if (LOG_LEVEL.Equals(key))                     { LogLevel                  = (LogLevel)typeParse(LogLevel.GetType(), valueString); }
                    else if (MAX_NEWS_STORIES_PER_WINDOW.Equals(key))   { MaxNewsStoriesPerWindow   = (int)typeParse(MaxNewsStoriesPerWindow.GetType(), valueString); }

                    else if (NOT_FOUND_LOOKUP_INTERVAL_MINUTES.Equals(key)) { NotFoundLookupIntervalMinutes = (int)typeParse(NotFoundLookupIntervalMinutes.GetType(), valueString); }
                    else if (PSEUDO_LOOKUP_INTERVAL_MINUTES.Equals(key))    { PseudoLookupIntervalMinutes    = (int)typeParse(PseudoLookupIntervalMinutes.GetType(), valueString); }
                    else if (QMACRO_LOOKUP_INTERVAL_MINUTES.Equals(key))    { QmacroLookupIntervalMinutes    = (int)typeParse(QmacroLookupIntervalMinutes.GetType(), valueString); }
                    else if (PSEUDO_OPT_LOOKUP_INTERVAL_MINUTES.Equals(key)){ PseudoOptLookupIntervalMinutes = (int)typeParse(PseudoOptLookupIntervalMinutes.GetType(), valueString); }
                    else if (QMACRO_OPT_LOOKUP_INTERVAL_MINUTES.Equals(key)){ QmacroOptLookupIntervalMinutes = (int)typeParse(QmacroOptLookupIntervalMinutes.GetType(), valueString); }
                    else if (XSTATS_LOOKUP_INTERVAL_MINUTES.Equals(key))    { XstatsLookupIntervalMinutes    = (int)typeParse(XstatsLookupIntervalMinutes.GetType(), valueString); }

                    else if (MULTI_FIND_INTERVAL_MILLIS.Equals(key))  { MultiFindIntervalMillis   = (int)typeParse(MultiFindIntervalMillis.GetType(), valueString); }

                    else if (BEQ_DEFAULT_PREFIX.Equals(key)) { BEQDefaultPrefix = (string)typeParse(BEQDefaultPrefix.GetType(), valueString); }
                    else if (BEQ_DEFAULT_OPTION_PREFIX.Equals(key)) { BEQDefaultOptionPrefix = (string)typeParse(BEQDefaultOptionPrefix.GetType(), valueString); }
                    else if (BEQ_MINIMUM_BOND_NUMBER.Equals(key)) { BEQMinimumBondNumber = (int)typeParse(BEQMinimumBondNumber.GetType(), valueString); }

                    else
                    {
                        // Unknown keys are logged and ignored; they are not kept, so the next
                        // write drops them from the file.
                        log.Warn("Unexpected key " + key + ", value " + valueString);
                    }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns at once; settings change later on the new thread, and the GLOBAL_VARIABLES event
        /// raised at the end of a completed read tells listeners the values are in place.
        /// </summary>
        internal void readSetupFile()
        {
            new Thread(threadedReadSetupFile).Start();
        }

        /// <summary>
        /// Read and take the contents of the setup file.
        /// </summary>
        private void threadedReadSetupFile()
        {
            // The path is taken once, at the start of the thread, from CoreMain's personal
            // directory.
            string fileName = FullPathSetupFileName;

            // attempt to read setup file

            if (FileSystemManager.ServerFileStorage)
            {
                // Server storage path: a file handle is created first, and only then is existence
                // checked; each early return below also skips the GLOBAL_VARIABLES event at the
                // end of this method.
                string err;
                IAspenFile fileHandler = fileSystem.CreateFile(fileName, out err);
                if (err != null)
                {
                    log.Error("Failed to create <" + fileName + "> : " + err);
                    return;
                }

                // A missing file is not an error; the defaults set in the constructor stay in
                // effect.
                if (!fileSystem.FileExists(fileName))
                {
                    log.Info("Setup file <" + fileName + "> doesn't exist, using default setup parameters");
                    return;
                }

                // A null byte array is treated as an empty file, and the defaults stay in effect.
                byte[] bytes = fileHandler.ReadBytes();
                if (bytes == null)
                {
                    log.Info("Setup file <" + fileName + "> is empty, using default setup parameters");
                    return;
                }

                try
                {
                    // The bytes are wrapped in a MemoryStream so that parseSetupStream reads
                    // server and local files the same way, as text lines.
                    using (StreamReader inputStream = new StreamReader(new MemoryStream(bytes)))
                    {
                        parseSetupStream(inputStream);
                    }

                    log.Info("Using setup file: " + fileName);
                }
                catch (Exception e)
                {
                    // A failure part-way through keeps the settings applied by earlier lines;
                    // execution still reaches the event raise below.
                    log.Error("Cannot open config file <" + fileName + "> : " + e.Message);
                }
            }
            else
            {
                // Local path: File.Exists returns false for a missing file, and the defaults
                // remain.
                if (File.Exists(fileName))
                {
                    try
                    {
                        // File.OpenText reads UTF-8; the using block closes the file even when
                        // parsing throws.
                        using (StreamReader inputStream = File.OpenText(fileName))
                        {
                            parseSetupStream(inputStream);
                        }

                        log.Info("Using setup file: " + fileName);
                    }
                    catch (Exception e)
                    {
                        log.Error("Cannot open config file <" + fileName + "> : " + e.Message);
                    }
                }
                else
                {
                    log.Info("Setup file <" + fileName + "> doesn't exist, using default setup parameters");
                }
            }

            // Raised after local reads whether or not the file existed, and after server reads
            // that reached the parse step. Listeners should re-read the settings from this object
            // at that point.
            this.coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.GLOBAL_VARIABLES, null);
        }

        /// <summary>
        /// Each line is one of three kinds: blank (skipped), comment beginning with "!" or "#"
        /// (kept for rewriting), or "key = value" (applied). Lines are applied in file order, so a
        /// repeated key ends with its last value.
        /// </summary>
        private void parseSetupStream(StreamReader inputStream)
        {
            string line;
            // Counts stored comment lines only, not file lines; it becomes numHeaderLines. Because
            // it starts at 0 on every parse, a second read overwrites the earlier header.
            int lineNo = 0;

            while ((line = inputStream.ReadLine()) != null)
            {
                // A line with leading spaces before "#" is not treated as a comment, because
                // StartsWith checks the first character.
                if (line.Length != 0 && !line.StartsWith("!") && !line.StartsWith("#"))
                {
                    // Splits on the first '=', so a value may itself contain '='. Lines without
                    // '=' are skipped silently and are not kept for rewriting.
                    int equ = line.IndexOf("=");
                    if (equ < 0)
                    {
                        continue;
                    }
                    string key = line.Substring(0, equ).Trim();
                    int p1 = equ + 1;
                    // The length of everything after the '='. For "TZ = 5": equ = 3, the key is
                    // "TZ", p1 = 4, p2 = 6 - 3 - 1 = 2, and the substring " 5" trims to "5".
                    int p2 = line.Length - equ - 1;
                    string valueString = line.Substring(p1, p2).Trim();
                    setValue(key, valueString);
                }
                else if (line.StartsWith("!") || line.StartsWith("#"))
                {
                    // Comment lines found after the first 200 are ignored. Comments placed between
                    // settings are still gathered here, and doWrite writes them all at the top.
                    if (lineNo < configFileHeader.Length)
                    {
                        configFileHeader[lineNo++] = line;
                    }
                }
            }

            // A file with no comment lines sets this to 0, which clears any header from an earlier
            // read.
            numHeaderLines = lineNo;
        }
        #endregion setup private methods


        /// <summary>
        /// Write the contents of the setup file.
        /// </summary>
        #region write private methods

        private void doWrite(StreamWriter setupOutputStream)
        {
            // Header comments come first, in the order they were read, before any setting.
            for (int i = 0; i < numHeaderLines; i++)
            {
                setupOutputStream.WriteLine(configFileHeader[i]);
            }

            // Only non-default settings are written, one "key = value" line each, using the same
            // key constants setValue expects. The fixed order below does not depend on the order
            // in the original file.
            if (Comparer<long>  .Default.Compare(ServerRequestTimeoutMillis, serverRequestTimeoutMillis_default       ) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", SERVER_REQUEST_TIMEOUT_MILLIS      , ServerRequestTimeoutMillis); }
            if (Comparer<int>   .Default.Compare(TimeUntilComplain              ,               timeUntilComplain_default ) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", TIME_UNTIL_COMPLAIN                , TimeUntilComplain); }
            if (Comparer<int>   .Default.Compare(TimeUntilStopUpdateMins        ,         timeUntilStopUpdateMins_default ) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", TIME_UNTIL_STOP_UPDATE_MINS        , TimeUntilStopUpdateMins); }
            if (Comparer<int>   .Default.Compare(TimeUntilStopUpdateSecs        ,         timeUntilStopUpdateSecs_default ) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", TIME_UNTIL_STOP_UPDATE_SECS        , TimeUntilStopUpdateSecs); }

            // Comparer<string>.Default is culture-aware, but any nonzero result only means the
            // strings differ, so the value is written.
            if (Comparer<string>.Default.Compare(SecondaryServer                ,              secondaryServer_default    ) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", SECONDARY_SERVER                   , SecondaryServer); }
            if (Comparer<int>   .Default.Compare(MaxConnectionAttemptsPerServer ,  maxConnectionAttemptsPerServer_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", MAX_CONNECTION_ATTEMPTS_PER_SERVER , MaxConnectionAttemptsPerServer); }
            if (Comparer<int>   .Default.Compare(MaxConnectionAttempts          ,               maxConnectionAttempts_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", MAX_CONNECTION_ATTEMPTS            , MaxConnectionAttempts); }

            // Booleans are written as "True"/"False", which bool.Parse reads back.
            if (Comparer<bool>  .Default.Compare(AllData                        ,                      allData_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", ALL_DATA                           , AllData); }
            if (Comparer<bool>  .Default.Compare(AllTimes                       ,                     allTimes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", ALL_TIMES                          , AllTimes); }
            if (Comparer<bool>  .Default.Compare(NoGap                          ,                        noGap_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", NO_GAP                             , NoGap); }
            if (Comparer<bool>  .Default.Compare(GapFill                        ,                      gapFill_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", GAP_FILL                           , GapFill); }
            if (Comparer<bool>  .Default.Compare(GapSpan                        ,                      gapSpan_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", GAP_SPAN                           , GapSpan); }
            if (Comparer<bool>  .Default.Compare(LiveCalc                       ,                     liveCalc_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", LIVE_CALC                          , LiveCalc); }

            // Formatted with the writer's format provider, which is the current culture, to match
            // DateTime.Parse in typeParse.
            if (Comparer<DateTime>.Default.Compare(ContinuationStartDate       , continuationStartDate_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", CONTINUATION_DATE_START            , ContinuationStartDate); }
            if (Comparer<int>   .Default.Compare(TimeZone                       ,                    timeZone_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", TIMEZONE                           , TimeZone); }
            // An empty CultureName equals the default and is not written.
            if (Comparer<string>.Default.Compare(CultureName                    ,                     culture_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", CULTURE                            , CultureName); }

            // Compared with Equals instead of Comparer; the text written is whatever LogLevel's
            // ToString yields, and on reading it must start with ERR, WARN, INFO or DEBUG in any
            // case for typeParse to recognize it.
            if (!(LogLevel.Equals(logLevel_default)))                                                                              { setupOutputStream.WriteLine("{0} = {1}", LOG_LEVEL                          , LogLevel); }
            if (Comparer<int>   .Default.Compare(MaxNewsStoriesPerWindow        , maxNewsStoriesPerWindow_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", MAX_NEWS_STORIES_PER_WINDOW        , MaxNewsStoriesPerWindow); }

            if (Comparer<int>   .Default.Compare(NotFoundLookupIntervalMinutes  , notFoundLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", NOT_FOUND_LOOKUP_INTERVAL_MINUTES  , NotFoundLookupIntervalMinutes); }
            if (Comparer<int>   .Default.Compare(PseudoLookupIntervalMinutes    ,    pseudoLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", PSEUDO_LOOKUP_INTERVAL_MINUTES     , PseudoLookupIntervalMinutes); }
            if (Comparer<int>   .Default.Compare(QmacroLookupIntervalMinutes   ,    qmacroLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", QMACRO_LOOKUP_INTERVAL_MINUTES     , QmacroLookupIntervalMinutes); }
            if (Comparer<int>   .Default.Compare(PseudoOptLookupIntervalMinutes , pseudoOptLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", PSEUDO_OPT_LOOKUP_INTERVAL_MINUTES , PseudoOptLookupIntervalMinutes); }
            if (Comparer<int>   .Default.Compare(QmacroOptLookupIntervalMinutes , qmacroOptLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", QMACRO_OPT_LOOKUP_INTERVAL_MINUTES , QmacroOptLookupIntervalMinutes); }
            if (Comparer<int>   .Default.Compare(XstatsLookupIntervalMinutes    ,    xstatsLookupIntervalMinutes_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", XSTATS_LOOKUP_INTERVAL_MINUTES     , XstatsLookupIntervalMinutes); }

            if (Comparer<int>   .Default.Compare(MultiFindIntervalMillis        ,    multiFindIntervalMillis_default) != 0 ) { setupOutputStream.WriteLine("{0} = {1}", MULTI_FIND_INTERVAL_MILLIS , MultiFindIntervalMillis); }

            if (Comparer<string>.Default.Compare(BEQDefaultPrefix                ,                 beqDefaultPrefix_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", BEQ_DEFAULT_PREFIX                 , BEQDefaultPrefix); }
            if (Comparer<string>.Default.Compare(BEQDefaultOptionPrefix          ,           beqDefaultOptionPrefix_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", BEQ_DEFAULT_OPTION_PREFIX          , BEQDefaultOptionPrefix); }
            if (Comparer<int>   .Default.Compare(BEQMinimumBondNumber            ,            beqMinimumBondNumber_default) != 0       ) { setupOutputStream.WriteLine("{0} = {1}", BEQ_MINIMUM_BOND_NUMBER            , BEQMinimumBondNumber); }
        }

        /// <summary>
        /// Private; only Commit reaches it. Returns before the write is done.
        /// </summary>
        private void writeSetupFile()
        {
            new Thread(threadedWriteSetupFile).Start();
        }

        /// <summary>
        /// Write the contents of the setup file.
        /// </summary>
        private void threadedWriteSetupFile()
        {
            string fileName = FullPathSetupFileName;

            // FileSystemManager.ServerFileStorage is checked on every write, so reads and writes
            // follow the storage mode in effect at the time of each call.
            if (FileSystemManager.ServerFileStorage)
            {
                try
                {
                    // The text is built in a fixed 20480-byte array. The MemoryStream over it
                    // cannot grow, so output larger than that makes the writer throw, and the
                    // catch below logs it without writing the file.
                    byte[] bytes = new byte[20480];
                    MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length, true, true);

                    using (StreamWriter setupOutputStream = new StreamWriter(ms))
                    {
                        doWrite(setupOutputStream);
                        // Flush pushes the StreamWriter's buffered characters into the
                        // MemoryStream, so ms.Position equals the number of bytes produced.
                        setupOutputStream.Flush();

                        // Nothing to write (no header and all defaults), so the existing server
                        // file is left untouched and no GLOBAL_VARIABLES event is raised.
                        if (ms.Position == 0)
                        {
                            return;
                        }

                        string err;
                        // The file handle is created only after there is content to write; a
                        // creation error ends the write, and no event is raised.
                        IAspenFile fileHandler = fileSystem.CreateFile(fileName, out err);
                        if (err != null)
                        {
                            log.Error("Failed to create <" + fileName + "> : " + err);
                            return;
                        }

                        // Copies just the used prefix of the fixed array; the rest of the 20480
                        // bytes is never sent.
                        byte[] buff = new byte[ms.Position];
                        Array.Copy(bytes, 0, buff, 0, buff.Length);
                        // WriteBytes reports failure through its return value and err rather than
                        // by throwing, so the result is checked explicitly.
                        if (!fileHandler.WriteBytes(buff, out err))
                        {
                            log.Error("Failed to write <" + fileName + "> : " + err);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error writing config file <" + fileName + "> : " + e.Message, e);
                }
            }
            else
            {
                try
                {
                    // Local path: the file is overwritten, or created, even when doWrite produces
                    // no lines, leaving an empty file when everything is at its default.
                    using (StreamWriter setupOutputStream = new StreamWriter(fileName))
                    {
                        doWrite(setupOutputStream);
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error writing config file <" + fileName + "> : " + e.Message, e);
                }
            }

            // Reached after every local write, including failed ones, and after a server write
            // that completed or threw. Listeners re-read this object's values here.
            this.coreMain.GlobalEvents.RaiseEvent(GlobalEvents.EventVals.GLOBAL_VARIABLES, null);
        }

        #endregion write private methods

        /// <summary>
        /// Write the properties to the setup file.
        /// </summary>
        public void Commit()
        {
            // Writes on a background thread and returns at once; the GLOBAL_VARIABLES event marks
            // the point where the file has been written.
            writeSetupFile();
        }
        #endregion write

        #region Object overrides

        /// <summary>
        /// Test for equivalence.
        /// </summary>
        /// 
        /// <param name="obj">Object to be tested against.</param>
        /// 
        /// <returns>True if objects are equivalent.</returns>
        /// 
        public override bool Equals(object obj)
        {
            // Compares settings only; the CoreMain, file system and header lines do not affect
            // equality.
            GlobalConfig that = obj as GlobalConfig;
            if (that == null)
            {
                return false;
            }

            if (!this.ServerRequestTimeoutMillis.Equals(that.ServerRequestTimeoutMillis)) return false;
            if (!this.TimeUntilComplain.Equals(that.TimeUntilComplain)) return false;

            if (!this.TimeUntilStopUpdateMins.Equals(that.TimeUntilStopUpdateMins)) return false;
            if (!this.TimeUntilStopUpdateSecs.Equals(that.TimeUntilStopUpdateSecs)) return false;
            // Calls Equals on this object's strings, so SecondaryServer, CultureName and both BEQ
            // prefixes must be non-null on this side.
            if (!this.SecondaryServer.Equals(that.SecondaryServer)) return false;
            if (!this.MaxConnectionAttemptsPerServer.Equals(that.MaxConnectionAttemptsPerServer)) return false;
            if (!this.MaxConnectionAttempts.Equals(that.MaxConnectionAttempts)) return false;
            if (!this.AllData.Equals(that.AllData)) return false;
            if (!this.AllTimes.Equals(that.AllTimes)) return false;
            if (!this.NoGap.Equals(that.NoGap)) return false;
            if (!this.GapFill.Equals(that.GapFill)) return false;
            if (!this.GapSpan.Equals(that.GapSpan)) return false;
            if (!this.LiveCalc.Equals(that.LiveCalc)) return false;
            if (!this.ContinuationStartDate.Equals(that.ContinuationStartDate)) return false;
            if (!this.TimeZone.Equals(that.TimeZone)) return false;
            if (!this.CultureName.Equals(that.CultureName)) return false;
            
            if (!this.LogLevel.Equals(that.LogLevel)) return false;
            // Reads the field directly; it holds the same value the MaxNewsStoriesPerWindow
            // property returns.
            if (!this.maxNewsStoriesPerWindow.Equals(that.maxNewsStoriesPerWindow)) return false;

            if (!this.NotFoundLookupIntervalMinutes.Equals(that.NotFoundLookupIntervalMinutes)) return false;
            if (!this.PseudoLookupIntervalMinutes.Equals(that.PseudoLookupIntervalMinutes)) return false;
            if (!this.QmacroLookupIntervalMinutes.Equals(that.QmacroLookupIntervalMinutes)) return false;

            if (!this.PseudoOptLookupIntervalMinutes.Equals(that.PseudoOptLookupIntervalMinutes)) return false;
            if (!this.QmacroOptLookupIntervalMinutes.Equals(that.QmacroOptLookupIntervalMinutes)) return false;
            if (!this.XstatsLookupIntervalMinutes.Equals(that.XstatsLookupIntervalMinutes)) return false;

            if (!this.MultiFindIntervalMillis.Equals(that.MultiFindIntervalMillis)) return false;

            if (!this.BEQDefaultPrefix.Equals(that.BEQDefaultPrefix)) return false;
            if (!this.BEQDefaultOptionPrefix.Equals(that.BEQDefaultOptionPrefix)) return false;
            if (!this.BEQMinimumBondNumber.Equals(that.BEQMinimumBondNumber)) return false;

            // All listed settings match, including TimeZone after its setter has mapped
            // out-of-range values to -1.
            return true;
        }

        /// <summary>
        /// Get the hash code of this object
        /// </summary>
        /// 
        /// <returns>Hash code.</returns>
        /// 
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Object overrides

        #region nested classes

        // NONE

        #endregion nested classes
    }
}
