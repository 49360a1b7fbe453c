/*
 * Keeps a local SQLite cache of chart bars, stored in numbered .db files that a DbMapBatch tracks
 * by symbol, and decides for each bar request whether cached bars can be served or the request
 * must still go to the TSS server. LookupLocalDB reads the cache through QueryLocalDBStudyCache
 * and Query, and rewrites NumBack, NumFwd and RefDate on the request when bars are missing or
 * stale. Server replies arrive in chunks through HandleTSSResponse, are joined per request id,
 * written back by StoreDB and reported through the delegate set by RegisterResponseCallback,
 * together with the WatcherDbInfo stored earlier by AddWatcher. All writes and deletes are queued
 * on per-file DbBatch objects, and ClearDBIfExceedMaxBars trims each symbol and bar width back to
 * a bar limit. The static setters change values that Initialize reads, so they only affect
 * managers built or reinitialized after the call.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteEntity.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SelreVel.Logging;
using SelreVel.SQLiteEntity.Message;


namespace SQLiteEntity
{
    /// <summary>
    /// Implements IDisposable, but ClearChartLocalCache also calls Dispose internally and then runs
    /// Initialize again, so one instance can pass through several dispose and initialize cycles.
    /// </summary>
    public class SQLiteManager : IDisposable
    {
        /// <summary>
        /// One logger shared by all instances, keyed to the declaring type. Only HandleTSSResponse
        /// and the cache-clearing methods write to it; the other failures go to the console.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed to DbMapBatch in Initialize, so changing it with SetMaxSymbolsInFile only affects
        /// DbMapBatch instances created after the change.
        /// </summary>
        static int MAX_SYMBOLS_IN_FILE = 20;
        /// <summary>
        /// Also passed to DbMapBatch in Initialize, so it follows the same timing as
        /// MAX_SYMBOLS_IN_FILE.
        /// </summary>
        static int MAX_SYMBOLS_IN_CACHE = 1000;
        /// <summary>
        /// Equals half of MAX_BARS_IN_CACHE's starting value, which matches the doubling done in
        /// SetMaxBarsInCache (1500 × 2 = 3000).
        /// </summary>
        const int DEFAULT_MAX_BARS_IN_CACHE = 1500;
        /// <summary>
        /// Bar limit per symbol and bar width. ClearDBIfExceedMaxBars reads it on every call, so a
        /// new value from SetMaxBarsInCache applies at once.
        /// </summary>
        static int MAX_BARS_IN_CACHE = 3000;
        /// <summary>
        /// Threshold in LookupLocalDB: a request for fewer bars than this re-fetches the whole
        /// range, and a larger one only fetches the missing older part.
        /// </summary>
        const int MIN_BARS_ON_PHONE = 600;
        /// <summary>
        /// Root folder for the cache. Initialize reads it each time it runs, so
        /// SetApplicationDataPath must be called before construction or before a reinitialization.
        /// </summary>
        static string APP_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VellaLia");

        /* Variables */
        IDictionary<string, DbAliasName> _dbAlias;
        /// <summary>
        /// This field and the next three are looked up once from _dbAlias by entity type name. They
        /// supply the table and column names used to build every SQL statement in this class.
        /// </summary>
        DbAliasName _aliasDateEntity;
        DbAliasName _aliasBarEntity;
        DbAliasName _aliasSymbolMapEntity;
        DbAliasName _aliasFileEntity;
        /// <summary>
        /// Holds the text received so far for each request id until the last chunk arrives. It is
        /// created as a ConcurrentDictionary but used through the IDictionary interface.
        /// </summary>
        IDictionary<string, string> _tssResponse;
        /// <summary>
        /// Request id to WatcherDbInfo. HandleTSSResponse reads, updates and removes each entry
        /// when the final chunk of a GetBars reply is handled.
        /// </summary>
        IDictionary<string, WatcherDbInfo> _watcher;
        /// <summary>
        /// Symbol to the local time it was last added or refreshed. It is handed to
        /// DbMapBatch.AddSymbolEntity when a new symbol is registered.
        /// </summary>
        ConcurrentDictionary<string, DateTime> _watchingSymbols;
        TSSDataResponseDelegate _responseDelegate;
        /// <summary>
        /// Owns symbol metadata and the per-file DbBatch objects. Every connection and write queue
        /// in this class comes from it.
        /// </summary>
        DbMapBatch _dbMapBatch;
        /// <summary>
        /// Set true only when Initialize finishes without an exception, and false by Dispose.
        /// HandleTSSResponse ignores input while it is false.
        /// </summary>
        bool _running;
        /// <summary>
        /// Full path of the cache folder. Each symbol's bars are in the file "&lt;FileId&gt;.db"
        /// inside this folder.
        /// </summary>
        string _dbFolder = "";

        /* Constant */
        const string DATABASE_FOLDER = "AspenDBSQLitePCL"; //Local cache database
        /// <summary>
        /// Each symbol's file name is built as FileId.ToString() plus this extension, for example
        /// FileId 7 gives "7.db".
        /// </summary>
        internal const string DATABASE_EXTENSION = ".db";

        /// <summary>
        /// Number of forward bars requested, and the upper bound kept on NumFwd when LookupLocalDB
        /// sends a request on to the server.
        /// </summary>
        const int TSE_REQ_BAR_FWD = 20;
        /// <summary>
        /// The other forward-bar count used by LookupLocalDB. AdjustDateTime also uses it as the
        /// largest minute width it aligns by simple clock arithmetic.
        /// </summary>
        const int TSE_REQ_BAR_FWD_DELAY = 60;

        /// <summary>
        /// Sets up the SQLite native provider and the threading mode before any connection exists,
        /// and then builds the working state.
        /// </summary>
        public SQLiteManager()
        {
            // Chooses the e_sqlite3 native library. This must happen before the first
            // SQLiteConnection is created, including the one inside Initialize.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
            // SQLite global options can only be changed before the library is first used, which is
            // why this call comes ahead of Initialize.
            SQLitePCL.raw.sqlite3_config(2); //SQLITE_CONFIG_MULTITHREAD;
            Initialize();
        }

        /// <summary>
        /// Creates the cache folder, a new DbMapBatch and empty dictionaries, and then resolves
        /// table names. Any exception is only written to the console and leaves _running false, so
        /// later calls may meet null fields.
        /// </summary>
        void Initialize()
        {
            try
            {
                _dbFolder = Path.Combine(APP_DATA_PATH, DATABASE_FOLDER);
                if (!Directory.Exists(_dbFolder))
                {
                    Directory.CreateDirectory(_dbFolder);
                }
                // Built after the folder exists, using the limits as they stand right now. A
                // changed limit only takes effect on the next Initialize.
                _dbMapBatch = new DbMapBatch(_dbFolder, MAX_SYMBOLS_IN_FILE, MAX_SYMBOLS_IN_CACHE);
                _tssResponse = new ConcurrentDictionary<string, string>();
                _watcher = new ConcurrentDictionary<string, WatcherDbInfo>();
                _watchingSymbols = new ConcurrentDictionary<string, DateTime>();
                // This connection is created only so GetMapping can produce TableMapping objects.
                // It is disposed as soon as the aliases are built and is never used for queries.
                using (SQLiteConnection connection = new SQLiteConnection(""))
                {
                    _dbAlias = new Dictionary<string, DbAliasName>();
                    List<TableMapping> tableMappings = new List<TableMapping>();
                    tableMappings.Add(connection.GetMapping(typeof(BarEntity)));
                    tableMappings.Add(connection.GetMapping(typeof(DateEntity)));
                    tableMappings.Add(connection.GetMapping(typeof(SymbolEntity)));
                    tableMappings.Add(connection.GetMapping(typeof(FileEntity)));

                    // Aliases are keyed by the mapped type's simple class name. A second type with
                    // the same name would make Add throw and stop Initialize.
                    foreach (TableMapping tableMap in tableMappings)
                    {
                        var value = new DbAliasName(tableMap);
                        _dbAlias.Add(tableMap.MappedType.Name, value);
                    }
                    // These four lookups need all four entity types to be mapped above; a missing
                    // key would throw KeyNotFoundException into the catch.
                    _aliasDateEntity = _dbAlias["DateEntity"];
                    _aliasBarEntity = _dbAlias["BarEntity"];
                    _aliasSymbolMapEntity = _dbAlias["SymbolEntity"];
                    _aliasFileEntity = _dbAlias["FileEntity"];
                }

                _running = true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(string.Format("[SQLiteManager] fail to initial sqlite, error:{0}", ex.Message));
            }
        }

        /// <summary>
        /// Releases the DbMapBatch, then clears and nulls the dictionaries and marks the manager as
        /// not running. _dbMapBatch keeps its reference, so later calls still reach the disposed
        /// object. Initialize can rebuild everything afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_dbMapBatch != null)
            {
                _dbMapBatch.Dispose();
            }
            if (_dbAlias != null)
            {
                _dbAlias.Clear();
                _dbAlias = null;
            }
            if (_tssResponse != null)
            {
                _tssResponse.Clear();
                _tssResponse = null;
            }
            if (_watcher != null)
            {
                _watcher.Clear();
                _watcher = null;
            }
            if (_watchingSymbols != null)
            {
                _watchingSymbols.Clear();
                _watchingSymbols = null;
            }
            _running = false;
        }

        /// <summary>
        /// Decides whether the local cache can answer a bar request. It returns the cache when it
        /// can. Otherwise it returns null and edits getBarsReq (NumBack, NumFwd, RefDate,
        /// UpdateType, LastEditTime) so that the caller sends the adjusted request to the server.
        /// The request is updated in place even when the cache is returned.
        /// </summary>
        public DbStudyCache LookupLocalDB(GetBarsRequestMessage getBarsReq)
        {
            // Asks for forward time slots too, without a full bar count and without stamping the
            // lookup time; the lookup time is stamped further down, only if the cache is actually
            // served.
            DbStudyCache dbCache = QueryLocalDBStudyCache(getBarsReq, true, false, false);
            // True only for delayed requests whose bar size DbUtilities.IsLessThanThirtyMinute
            // accepts. It picks between the 20 and 60 forward-bar counts below.
            bool isLValidForDelayMode = getBarsReq.Delay && DbUtilities.IsLessThanThirtyMinute(getBarsReq.BarType, getBarsReq.BarWidth);
            SymbolInfoEntity syInfoEntity = null;

            // A cache without close values counts as a miss. It falls straight through to the
            // NumFwd adjustment at the end.
            if (dbCache != null && dbCache.CloseSeries.Count > 0)
            {
                //1. Check if need to query from TSS
                SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntity(getBarsReq.Symbol);
                // The symbol and its bar-width entry are looked up again, because the cache alone
                // does not carry LastInserted or LastEdited.
                if (symbolEntity != null)
                {
                    // The same width key that QueryLocalDBStudyCache used, built from bar type,
                    // width and the outside-market flag. A cache for one combination never answers
                    // another.
                    ushort barWidthType = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);
                    syInfoEntity = _dbMapBatch.GetSymbolInfoEntity(symbolEntity.SymbolId, barWidthType);
                    if (syInfoEntity != null)
                    {
                        // Fewer cached bars than requested. Short requests fetch everything again,
                        // and long ones fetch only the older part that is missing.
                        if (dbCache.OpenSeries.Count < getBarsReq.ActualNumBack)
                        {
                            // Example: with 400 bars wanted and 300 cached, the request asks for
                            // all 400 again. With 1000 wanted and 700 cached, it asks for 301 bars
                            // ending at the earliest cached time.
                            if (getBarsReq.ActualNumBack < MIN_BARS_ON_PHONE)
                            {
                                //request full bars from TSS
                                getBarsReq.NumBack = getBarsReq.ActualNumBack;
                                // Sets NumFwd to 20 for delayed sub-thirty-minute requests and to
                                // 60 otherwise. The check at the end of the method may still lower
                                // it.
                                getBarsReq.NumFwd = isLValidForDelayMode ? TSE_REQ_BAR_FWD : TSE_REQ_BAR_FWD_DELAY;
                            }
                            else
                            {
                                //request more bars
                                getBarsReq.NumBack = getBarsReq.ActualNumBack - dbCache.OpenSeries.Count + 1;
                                // Anchors the extra request at the oldest cached bar, turned into
                                // UTC, so that the server returns history older than what is
                                // stored.
                                getBarsReq.RefDate = dbCache.TimeSeries.First().ToUniversalTime();
                                // No forward bars are wanted when only older history is being
                                // filled in.
                                getBarsReq.NumFwd = 0;
                            }

                            //2.1 Still need to query TSS
                            //The timeseries is from DB to satisfy partial bar response
                            dbCache = null;
                        }
                        else
                        {
                            // The cache holds enough bars; what remains is to check whether it is
                            // missing bars between the last insert and now.
                            DbBarType barType = (DbBarType) getBarsReq.BarType;

                            // Any follow-up request for recent bars is marked to replace the
                            // existing ones rather than append to them.
                            getBarsReq.UpdateType = GetBarsUpdateType.REPLACE;

                            //adjust refDate & lastInserted to current bar datetime
                            DateTime refDate = AdjustDateTime(barType, getBarsReq.BarWidth, getBarsReq.ActualRefDate);
                            // LastInserted is aligned to its bar boundary the same way as refDate,
                            // so both can be compared directly with the cached bar times.
                            DateTime lastInserted = AdjustDateTime(barType, getBarsReq.BarWidth, syInfoEntity.LastInserted);


                            // Sends the stored edit time as UTC so the server can compare it;
                            // StoreDB later checks the reply's LastEditTime against the same
                            // field.
                            getBarsReq.LastEditTime = DateTime.SpecifyKind(symbolEntity.LastEdited, DateTimeKind.Utc);
                            // The index comes from the open series, so lastDatetime is the time of
                            // the newest real bar, found in the time series at that index.
                            int lastIndex = dbCache.OpenSeries.Count - 1;
                            DateTime lastDatetime = dbCache.TimeSeries[lastIndex];
                            // Stays 0 when no refresh is needed. Any positive value turns the
                            // request into a fetch of that many recent bars and discards the
                            // cache.
                            int needQueryBars = 0;

                            //a. refDate is out of range or
                            if (dbCache.TimeSeries.Where(item => item >= refDate).Count() == 0)
                            {
                                //b. current time is over the lastInserted + 1 bar
                                if (dbCache.TimeSeries.Where(item => item >= lastInserted && item <= refDate).Count() != 0)
                                {
                                    // refDate is past every cached slot, yet some slot lies
                                    // between lastInserted and refDate. This bar width's rows for
                                    // the symbol are queued for removal and the full ActualNumBack
                                    // is fetched again.
                                    _dbMapBatch.GetDbBatch(Path.Combine(_dbFolder, symbolEntity.FileId.ToString() + DATABASE_EXTENSION), symbolEntity.FileId).EnqueueItem(symbolEntity.SymbolId, null, null, barWidthType, BatchState.Remove);
                                    // If no slot falls in that window, needQueryBars stays 0 and
                                    // the cache is served unchanged.
                                    needQueryBars = getBarsReq.ActualNumBack;
                                }
                            }
                            else
                            {
                                // Nothing needs fetching when the last insert is already at or
                                // after the requested bar.
                                if (lastInserted < refDate)
                                {
                                    // Example: with slots 10:10, 10:15 and 10:20, a last bar at
                                    // 10:10 and refDate 10:20, the count covers 10:10 to 10:20 and
                                    // gives NumBack 3, so the newest stored bar is fetched again
                                    // along with the two after it.
                                    if (dbCache.TimeSeries.Contains(refDate))
                                    {
                                        needQueryBars = dbCache.TimeSeries.Where(item => item >= lastDatetime && item <= refDate).Count();
                                    }
                                    else if (dbCache.TimeSeries.Contains(lastInserted))
                                    {
                                        // Gives the same count as the branch above, starting from
                                        // the newest real bar.
                                        needQueryBars = dbCache.TimeSeries.Where(item => item >= lastDatetime && item <= refDate).Count();
                                    }
                                    else
                                    {
                                        // Neither boundary is a cached slot, so the count starts
                                        // at the aligned LastInserted instead of the newest bar.
                                        needQueryBars = dbCache.TimeSeries.Where(item => item >= lastInserted && item <= refDate).Count();
                                    }
                                }
                            }

                            if (needQueryBars > 0)
                            {
                                // Only NumBack changes here. RefDate stays as sent, so the server
                                // returns the bars that end at the requested time.
                                getBarsReq.NumBack = needQueryBars;

                                //2.2 Still need to query TSS
                                //The timeseries is from DB to satisfy gap response
                                dbCache = null;
                            }
                        }
                    }
                }

                // Without both metadata rows there is nothing to check freshness against, so the
                // cache is never served.
                if (symbolEntity == null || syInfoEntity == null)
                {
                    dbCache = null;
                }
            }

            if (dbCache != null)
            {
                //3. Reset or add symbols_info barwidth for next time request
                syInfoEntity.LastLookUped = DateTime.UtcNow;
                // Stamping LastLookUped only when the cache is really returned.
                _dbMapBatch.UpdateSymbolInfoEntity(syInfoEntity);
            }

            if (dbCache == null)
            {
                // Applies to every miss. A forward count of 0, set above when older history is
                // fetched, or any value above 20 is replaced.
                if (getBarsReq.NumFwd == 0 || getBarsReq.NumFwd > TSE_REQ_BAR_FWD)
                {
                    // Sets 60 for delayed sub-thirty-minute requests and 20 for all others.
                    getBarsReq.NumFwd = isLValidForDelayMode ? TSE_REQ_BAR_FWD_DELAY : TSE_REQ_BAR_FWD;
                }
            }

            return dbCache;
        }

        /// <summary>
        /// Moves a time back to the start of the bar that contains it, for the given bar type and
        /// width. DateTime.MinValue is passed through unchanged, so "never inserted" stays
        /// recognizable.
        /// </summary>
        public DateTime AdjustDateTime(DbBarType barType, int barWidth, DateTime refDateTime)
        {
            if (refDateTime == DateTime.MinValue)
            {
                return refDateTime;
            }
            switch (barType)
            {
                case DbBarType.MINUTE:
                {
                    if (barWidth == 1)
                    {
                        // Drops seconds and smaller units, for example 10:37:45.5 becomes
                        // 10:37:00.
                        return refDateTime.AddTicks(-(refDateTime.Ticks % (60 * TimeSpan.TicksPerSecond)));
                    }
                    else if (barWidth <= TSE_REQ_BAR_FWD_DELAY)
                    {
                        // For widths up to 60 minutes, minutes are rounded down to a multiple of
                        // the width within the hour. With width 15, 10:37:45 gives residue 7, then
                        // 10:30:45, then 10:30:00 once the seconds are removed.
                        var residue = (refDateTime.Minute % barWidth);
                        var adjustDateTime = refDateTime.AddMinutes(-residue);
                        // The sub-minute part is taken from the original value; subtracting whole
                        // minutes does not change it, so it is still correct for adjustDateTime.
                        return adjustDateTime.AddTicks(-(refDateTime.Ticks % (60 * TimeSpan.TicksPerSecond)));
                    }
                    else
                    {
                        var date = refDateTime.Date;
                        // Wider minute bars are stepped from a start point ten hours before
                        // midnight of the given date.
                        var adjustDateTime = date.AddHours(-5-5);
                        DateTime nextTime = adjustDateTime;
                        // Steps forward by barWidth until the next step would pass refDateTime.
                        // Example: width 120 and 09:30 start at 14:00 the day before and end on
                        // 08:00, because 10:00 is later than 09:30.
                        while (nextTime <= refDateTime)
                        {
                            adjustDateTime = nextTime;
                            nextTime = adjustDateTime.AddMinutes(barWidth);
                        }

                        return adjustDateTime;
                    }
                }

                case DbBarType.DAILY:
                {
                    // Keeps the DateTimeKind. The monthly, quarterly and yearly cases below build
                    // new values whose Kind is Unspecified.
                    return refDateTime.Date;
                }

                case DbBarType.WEEKLY:
                {
                    // DayOfWeek numbers Sunday as 0. Mapping it to 7 makes weeks start on Monday:
                    // a Wednesday (3) moves back 2 days, a Sunday back 6.
                    var weekday = refDateTime.DayOfWeek == 0 ? 7 : (int)refDateTime.DayOfWeek;
                    var adjustDateTime = refDateTime.AddDays(-weekday+1);
                    return adjustDateTime.Date;
                }

                case DbBarType.MONTHLY:
                {
                    return new DateTime(refDateTime.Year, refDateTime.Month, 1);
                }

                case DbBarType.QUARTERLY:
                {
                    // Integer division gives the quarter: month 8 gives (7 / 3) + 1 = 3, and the
                    // quarter starts in month (3 − 1) × 3 + 1 = 7.
                    var quarter = ((refDateTime.Month - 1) / 3 + 1);
                    return new DateTime(refDateTime.Year, ((quarter-1) * 3 + 1), 1);
                }

                case DbBarType.YEARLY:
                {
                    return new DateTime(refDateTime.Year, 1, 1);
                }

                // Any other bar type is returned unchanged.
                default:
                return refDateTime;
            }
        }

        /// <summary>
        /// Reads the cached bars for a request, and registers unknown symbols or bar widths with
        /// DbMapBatch so that later replies can be stored. A first request for a new symbol or
        /// width always returns null. Exceptions are logged to the console and also give null.
        /// </summary>
        public DbStudyCache QueryLocalDBStudyCache(GetBarsRequestMessage getBarsReq, bool queryFwd, bool countAll, bool stampLastLookup = false)
        {
            DbStudyCache dbCache = null;
            ushort barWidthTypeByte = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);
            // Fetched outside the try, so an exception here reaches the caller rather than the
            // console log.
            SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntity(getBarsReq.Symbol);
            try
            {
                if (symbolEntity != null)
                {
                    SymbolInfoEntity syInfoEntity = _dbMapBatch.GetSymbolInfoEntity(symbolEntity.SymbolId, barWidthTypeByte);
                    if (syInfoEntity != null)
                    {
                        // The file is picked by the symbol's FileId; Query returns null if that
                        // file does not exist yet.
                        string dbName = symbolEntity.FileId.ToString() + DATABASE_EXTENSION;
                        string dbFilePath = Path.Combine(_dbFolder, dbName);

                        dbCache = Query(dbFilePath, getBarsReq, symbolEntity, queryFwd, countAll);
                        if (dbCache != null)
                        {
                            // Counts and lookup stamps are written back only for a complete
                            // result, or when the recorded server error code is zero or
                            // NOT_ENOUGH_DATA.
                            if (dbCache.TimeSeries.Count >= getBarsReq.ActualNumBack || (int)getBarsReq.ResponseTSSErrCode == 0 || getBarsReq.ResponseTSSErrCode == TSSErrCode.NOT_ENOUGH_DATA)
                            {
                                bool requiredUpdate = false;
                                // DbBarCount is only filled when countAll is set, so without it
                                // the stored count is left alone.
                                if (countAll && syInfoEntity.BarCount != dbCache.DbBarCount)
                                {
                                    syInfoEntity.BarCount = dbCache.DbBarCount;
                                    requiredUpdate = true;
                                }

                                if (stampLastLookup)
                                {
                                    syInfoEntity.LastLookUped = DateTime.UtcNow;
                                    requiredUpdate = true;
                                }

                                if (requiredUpdate)
                                {
                                    _dbMapBatch.UpdateSymbolInfoEntity(syInfoEntity);
                                }
                            }

                            // Copied on every hit, including incomplete ones.
                            dbCache.LastTimeUpdate = syInfoEntity.LastTimeUpdate;
                        }
                    }
                    else
                    {
                        // Creates the bar-width entry so that StoreDB, which needs both rows, can
                        // save the server's reply for this width.
                        _dbMapBatch.AddSymbolInfoEntity(symbolEntity, barWidthTypeByte);
                    }
                }
                else
                {
                    // Registers the symbol together with the watched-symbol map. No width entry is
                    // added here, so a second request for the same width reaches the branch above
                    // before data can be stored.
                    _dbMapBatch.AddSymbolEntity(getBarsReq.Symbol, barWidthTypeByte, _watchingSymbols);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] QueryLocalDBStudyCache {0}/{1}, error:{2}", getBarsReq.Symbol, barWidthTypeByte, ex.Message);
                dbCache = null;
            }
            return dbCache;
        }

        /// <summary>
        /// Returns up to actualNumFwd stored time slots at or after refDateTime for the request's
        /// symbol and width, converted back to DateTime. An unknown symbol or an empty result gives
        /// an empty list, never null.
        /// </summary>
        List<DateTime> QueryLocalDBForwardDateTime(int actualNumFwd, DateTime refDateTime, GetBarsRequestMessage getBarsReq)
        {
            List<DateTime> ret = new List<DateTime>();
            SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntity(getBarsReq.Symbol);
            if (symbolEntity != null)
            {
                string dbName = symbolEntity.FileId.ToString() + DATABASE_EXTENSION;
                string dbFilePath = Path.Combine(_dbFolder, dbName);
                ushort barWidthType = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);
                // Stored times are minute counts from DbUtilities.TotalMinutesFrom1900 on UTC
                // values, so every query bound is converted the same way.
                double refMinutes = DbUtilities.TotalMinutesFrom1900(refDateTime.ToUniversalTime());

                // Reads go through the connection owned by the file's DbBatch; the same batch also
                // runs the queued writes.
                SQLiteConnection connection = _dbMapBatch.GetDbBatch(dbFilePath, symbolEntity.FileId).DbConnection;
                // Table and column names come from the aliases, and the values are bound as
                // parameters in the order of the question marks.
                List<DateEntity> items = connection.Query<DateEntity>(string.Format(
                    "select * from {0} where {1} = ? and {2} = ? and {3} >= ? limit ?;"
                    , _aliasDateEntity.Table
                    , _aliasDateEntity.Columns["SymbolId"]
                    , _aliasDateEntity.Columns["BarWidthType"]
                    , _aliasDateEntity.Columns["BarDateTime"])
                    , symbolEntity.SymbolId, barWidthType, refMinutes, actualNumFwd);
                if (items != null && items.Count > 0)
                {
                    ret = items.Select(item => DbUtilities.ToDateTime(item.BarDateTime)).ToList();
                }
            }
            return ret;
        }

        ///////Client => DesktopServer => TSS Server
        ///////then respond
        ///////TSS Server => DesktopServer => Client
        public void RegisterResponseCallback(TSSDataResponseDelegate responseDelegate)
        {
            // HandleTSSResponse and ClearChartLocalCache call this delegate directly, so it must
            // be registered before either of them runs.
            _responseDelegate = responseDelegate;
        }

        public void AddWatcher(WatcherDbInfo watcher)
        {
            try
            {
                // Keyed by request id. When the id already exists the first watcher is kept and
                // the new one is ignored.
                if (!_watcher.ContainsKey(watcher.Request.RequestId))
                {
                    // The entry must exist before the last chunk of a GetBars reply with error
                    // code 0 to 2 arrives, because HandleTSSResponse then reads it by indexer.
                    _watcher.Add(watcher.Request.RequestId, watcher);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] RegisterWatching error:{0}", ex.Message);
            }
        }

        /// For TSS watching update db bar data
        public void AddWatchingSymbol(string symbol)
        {
            // The first call stores the current local time; later calls refresh it.
            if (!_watchingSymbols.TryAdd(symbol, DateTime.Now))
            {
                // Compares against the value just read, so if another thread changes the entry in
                // between, this update is skipped.
                _watchingSymbols.TryUpdate(symbol, DateTime.Now, _watchingSymbols[symbol]);
            }
        }

        public void RemoveWatchingSymbol(string symbol)
        {
            DateTime remValue;
            // Removing a symbol that is not present does nothing.
            _watchingSymbols.TryRemove(symbol, out remValue);
        }

        /// <summary>
        /// Converts a GetBars reply into bar and time-slot rows and queues them on the symbol's
        /// file. Returns the file path, or "" when the symbol or bar-width entry is not registered.
        /// HandleTSSResponse treats a non-empty path as success.
        /// </summary>
        public string StoreDB(GetBarsRequestMessage getBarsReq, GetBarsResponseMessage getBarsResp)
        {
            /* Update the local database */
            string symbol = getBarsReq.Symbol;
            // Despite its name, this holds the combined bar-width key, the same one used by the
            // lookups.
            ushort barWidth = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);

            SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntity(symbol);
            SymbolInfoEntity symbolInfoEntity = null;
            if (symbolEntity != null)
            {
                symbolInfoEntity = _dbMapBatch.GetSymbolInfoEntity(symbolEntity.SymbolId, barWidth);
            }

            string dbFilePath = "";
            // Nothing is written unless QueryLocalDBStudyCache has already registered both the
            // symbol and this bar width.
            if (symbolEntity != null && symbolInfoEntity != null)
            {
                int symbolId = symbolEntity.SymbolId;
                int dbFileId = symbolEntity.FileId;
                dbFilePath = Path.Combine(_dbFolder, dbFileId.ToString() + DATABASE_EXTENSION);
                List<BarEntity> bars = new List<BarEntity>();
                List<DateEntity> addGaps = new List<DateEntity>();
                if (getBarsResp.Bars != null)
                {
                    for (int i = 0; i < getBarsResp.Bars.Count; i++)
                    {
                        TSSBarResponse bar = getBarsResp.Bars[i];
                        // Bar times are converted to UTC minute counts, so they match the values
                        // Query compares against.
                        bars.Add(new BarEntity
                        {
                            SymbolId = symbolEntity.SymbolId,
                            BarWidthType = barWidth,
                            BarDateTime = DbUtilities.TotalMinutesFrom1900(bar.D.ToUniversalTime()),
                            Open = bar.O, High = bar.H, Low = bar.L, Close = bar.C,
                            Volume = bar.V, BuyVolume = bar.B, SellVolume = bar.S,
                            ATOVolume = bar.A, Value = bar.VA, OpenInterest = bar.OI
                        });
                    }
                }

                if (getBarsResp.TimeGap != null)
                {
                    for (int i = 0; i < getBarsResp.TimeGap.Count; i++)
                    {
                        DateEntity gap = new DateEntity();
                        gap.SymbolId = symbolEntity.SymbolId;
                        gap.BarWidthType = barWidth;
                        // Gap times come as strings and are parsed with DateTime.Parse, so the
                        // format depends on the current culture. A string that cannot be parsed
                        // throws to the caller.
                        gap.BarDateTime = DbUtilities.TotalMinutesFrom1900(DateTime.Parse(getBarsResp.TimeGap[i]).ToUniversalTime());
                        addGaps.Add(gap);
                    }
                }

                DbBatch dbBatch = _dbMapBatch.GetDbBatch(dbFilePath, dbFileId);

                bool needWait = true;
                // Edit times are only checked when RefDate was not moved. LookupLocalDB moves it
                // when it fetches older history, and such replies should not reset the symbol.
                if (getBarsReq.RefDate == getBarsReq.ActualRefDate)
                {
                    if (symbolEntity.LastEdited != getBarsResp.LastEditTime)
                    {
                        // A symbol with no recorded edit time only records the new one. Existing
                        // data is cleared only when a known edit time changes.
                        bool wasNull = (symbolEntity.LastEdited == DateTime.MinValue);
                        symbolEntity.LastEdited = DateTime.SpecifyKind(getBarsResp.LastEditTime, DateTimeKind.Utc);
                        _dbMapBatch.UpdateSymbolEntity(symbolEntity);
                        if (!wasNull)
                        {
                            if (getBarsResp.UpdateType == GetBarsUpdateType.REPLACE)
                            {
                                // Passing null for the width queues removal of the symbol's rows
                                // in all widths. The line below then queues the new bars after the
                                // removal.
                                dbBatch.EnqueueItem(symbolId, null, null, null, BatchState.Remove);
                            }
                            else
                            {
                                needWait = false;
                                // Other time frames of the symbol are cleared through DbMapBatch,
                                // and the caller does not wait for the batch to finish in this
                                // case.
                                _dbMapBatch.ClearSymbolsOtherTimeFrame(symbolEntity.EncryptSymbol, symbolInfoEntity.SymbolInfoKey, symbolId, dbFileId);
                            }
                        }
                    }
                }

                // Update LastInserted
                if (symbolInfoEntity.LastInserted == DateTime.MinValue)
                {
                    // Records the time of the write, not the time of the newest bar.
                    symbolInfoEntity.LastInserted = DateTime.UtcNow;
                }
                else
                {
                    TSSBarResponse tailBarResponse = getBarsResp.Bars?.LastOrDefault();
                    if (tailBarResponse != null)
                    {
                        DateTime lastInserted = tailBarResponse.D;
                        // Also set to now when the newest bar is later than the stored value or
                        // the request replaced data.
                        if (lastInserted > symbolInfoEntity.LastInserted || getBarsReq.UpdateType == GetBarsUpdateType.REPLACE)
                        {
                            symbolInfoEntity.LastInserted = DateTime.UtcNow;
                        }
                    }
                }

                // Update LastTimeUpdate
                if (getBarsResp.LastTimeUpdate != null)
                {
                    // LastTimeUpdate is nullable in the reply and only overwrites the stored value
                    // when present and different.
                    if (getBarsResp.LastTimeUpdate != symbolInfoEntity.LastTimeUpdate)
                    {
                        symbolInfoEntity.LastTimeUpdate = (DateTime)getBarsResp.LastTimeUpdate;
                    }
                }
                
                // Metadata is saved before the bars are queued.
                _dbMapBatch.UpdateSymbolInfoEntity(symbolInfoEntity);

                // The whole reply object is passed along with the bars and gaps.
                dbBatch.EnqueueItem(symbolId, bars, addGaps, getBarsResp, BatchState.Add);

                if (needWait)
                {
                    // Blocks the calling thread in a spin loop until dbBatch.IsComplete() returns
                    // true.
                    do { } while (!dbBatch.IsComplete());
                }
            }

            return dbFilePath;
        }

        /// <summary>
        /// Runs the SQL reads for one request against one file and builds a DbStudyCache from bars,
        /// earlier slots and later slots. It returns null when the file is missing, nothing is
        /// found or a query throws.
        /// </summary>
        DbStudyCache Query(string dbPath, GetBarsRequestMessage getBarsReq, SymbolEntity symbolEntity, bool queryForward, bool countAll)
        {
            DbStudyCache dbCache = null;
            try
            {
                if (File.Exists(dbPath))
                {
                    SQLiteConnection connection = _dbMapBatch.GetDbBatch(dbPath, symbolEntity.FileId).DbConnection;
                    
                    ushort barWidthType = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);
                    List<BarEntity> items = new List<BarEntity>();
                    List<DateEntity> backGaps = new List<DateEntity>();
                    List<DateEntity> fwdGaps = new List<DateEntity>();

                    if (getBarsReq.RequestType == RequestTypeEnum.BackFwd)
                    {
                        // Back/forward requests are read backwards from ActualRefDate; start/end
                        // requests use the date range below.
                        double refMinutes = DbUtilities.TotalMinutesFrom1900(getBarsReq.ActualRefDate.ToUniversalTime());
                        if (!getBarsReq.DataFillGap)
                        {
                            // Takes the newest ActualNumBack bars at or before the reference that
                            // have a Close value. They are read in descending order and reversed
                            // to ascending.
                            items = connection.Query<BarEntity>(
                            string.Format("select * from {0} where {1} = ? and {2} = ? and {3} <= ? and {4} order by {3} desc limit ?;"
                            , _aliasBarEntity.Table
                            , _aliasBarEntity.Columns["SymbolId"]
                            , _aliasBarEntity.Columns["BarWidthType"]
                            , _aliasBarEntity.Columns["BarDateTime"]
                            , _aliasBarEntity.Columns["Close"] + " is NOT null")
                            , symbolEntity.SymbolId, barWidthType, refMinutes, getBarsReq.ActualNumBack);
                            items.Reverse();
                        }
                        else
                        {
                            // In fill-gap mode, the stored time slots decide the range. Bars are
                            // read only if exactly ActualNumBack slots exist at or before the
                            // reference.
                            var dateGaps = connection.Query<DateEntity>(
                            string.Format("select * from {0} where {1} = ? and {2} = ? and {3} <= ? order by {3} desc limit ?;"
                            , _aliasDateEntity.Table
                            , _aliasDateEntity.Columns["SymbolId"]
                            , _aliasDateEntity.Columns["BarWidthType"]
                            , _aliasDateEntity.Columns["BarDateTime"])
                            , symbolEntity.SymbolId, barWidthType, refMinutes, getBarsReq.ActualNumBack);

                            if (dateGaps.Count == getBarsReq.ActualNumBack)
                            {
                                // Loads the bars with a Close between the oldest and newest of
                                // those slots.
                                items = connection.Query<BarEntity>(
                                string.Format("select * from {0} where {1} = ? and {2} = ? and {3} >= ? and {3} <= ? and {4} order by {3} desc;"
                                , _aliasBarEntity.Table
                                , _aliasBarEntity.Columns["SymbolId"]
                                , _aliasBarEntity.Columns["BarWidthType"]
                                , _aliasBarEntity.Columns["BarDateTime"]
                                , _aliasBarEntity.Columns["Close"] + " is NOT null")
                                , symbolEntity.SymbolId, barWidthType, dateGaps.Last().BarDateTime, dateGaps.First().BarDateTime);

                                // Each slot without a bar gets an empty BarEntity with no Close,
                                // so the result has one entry for every slot.
                                if (items.Count < getBarsReq.ActualNumBack)
                                {
                                    List<double> gaps = new List<double>();
                                    for (int i = 0; i < dateGaps.Count; i++)
                                    {
                                        var g = dateGaps[i];
                                        if (!items.Select(item => item.BarDateTime).Contains(g.BarDateTime))
                                        {
                                            gaps.Add(g.BarDateTime);
                                        }
                                    }

                                    foreach (var dt in gaps)
                                    {
                                        BarEntity b = new BarEntity();
                                        b.BarDateTime = dt;
                                        b.SymbolId = symbolEntity.SymbolId;
                                        b.BarWidthType = barWidthType;
                                        items.Add(b);
                                    }
                                }

                                // Placeholders were appended at the end, so sorting puts
                                // everything back in time order.
                                items = items.OrderBy(item => item.BarDateTime).ToList();
                                if (!countAll && getBarsReq.ActualNumBack > 1)
                                {
                                    // Example: with ActualNumBack 5 this checks items[3], the
                                    // entry before the newest. If it has no Close, the result is
                                    // emptied and the request becomes a miss.
                                    if (!items[getBarsReq.ActualNumBack - 2].Close.HasValue)
                                    {
                                        items.Clear();
                                    }
                                }
                            }
                        }
                    }
                    else if (getBarsReq.RequestType == RequestTypeEnum.StartEnd)
                    {
                        double startMinutes = DbUtilities.TotalMinutesFrom1900(getBarsReq.StartDate.ToUniversalTime());
                        double endMinutes = DbUtilities.TotalMinutesFrom1900(getBarsReq.EndDate.ToUniversalTime());
                        // Returns every stored bar in the range, including bars without a Close,
                        // in whatever order SQLite gives.
                        items = connection.Query<BarEntity>(
                        string.Format("select * from {0} where {1} = ? and {2} = ? and {3} >= ? and {3} <= ?;"
                        , _aliasBarEntity.Table
                        , _aliasBarEntity.Columns["SymbolId"]
                        , _aliasBarEntity.Columns["BarWidthType"]
                        , _aliasBarEntity.Columns["BarDateTime"])
                        , symbolEntity.SymbolId, barWidthType, startMinutes, endMinutes);
                    }

                    // When fill-gap mode is off and bars are short, earlier time slots make up the
                    // difference. Example: 100 wanted and 70 found asks for up to 30 slots before
                    // the first bar.
                    if (!getBarsReq.DataFillGap && items.Count < getBarsReq.ActualNumBack)
                    {
                        double startMinutes = items.Count > 0
                            ? items.First().BarDateTime
                            : DbUtilities.TotalMinutesFrom1900(DateTime.UtcNow);
                        int actualBack = getBarsReq.ActualNumBack - items.Count;
                        backGaps = connection.Query<DateEntity>(
                        string.Format("select * from {0} where {1} = ? and {2} = ? and {3} < ? order by {3} desc limit ?;"
                        , _aliasDateEntity.Table
                        , _aliasDateEntity.Columns["SymbolId"]
                        , _aliasDateEntity.Columns["BarWidthType"]
                        , _aliasDateEntity.Columns["BarDateTime"])
                        , symbolEntity.SymbolId, barWidthType, startMinutes, actualBack);
                        // Read newest first, then reversed so they run in ascending order before
                        // the bars.
                        backGaps.Reverse();
                    }

                    // If neither bars nor earlier slots were found, dbCache stays null and the
                    // caller sees a miss.
                    if (items.Count > 0 || backGaps.Count > 0)
                    {
                        if (queryForward && getBarsReq.ActualNumFwd > 0)
                        {
                            double refMinutes = 0;
                            if (items != null && items.Count > 0)
                            {
                                // Forward slots begin after the newest bar. If only earlier slots
                                // exist, they begin after the request's RefDate aligned to its
                                // bar.
                                refMinutes = items.Last().BarDateTime;
                            }
                            else
                            {
                                refMinutes = DbUtilities.TotalMinutesFrom1900(AdjustDateTime((DbBarType) getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.RefDate));
                            }

                            // The query has no ORDER BY, so which ActualNumFwd slots come back
                            // depends on SQLite's scan order.
                            fwdGaps = connection.Query<DateEntity>(
                                string.Format(
                                    "select * from {0} where {1} = ? and {2} = ? and {3} > ? limit ?;"
                                    , _aliasDateEntity.Table
                                    , _aliasDateEntity.Columns["SymbolId"]
                                    , _aliasDateEntity.Columns["BarWidthType"]
                                    , _aliasDateEntity.Columns["BarDateTime"])
                                    , symbolEntity.SymbolId, barWidthType, refMinutes, getBarsReq.ActualNumFwd);
                        }

                        int dbBarCount = 0;
                        // The full count is only taken when asked for and bars were found;
                        // otherwise 0 is passed on.
                        if (items.Count > 0 && countAll)
                        {
                            dbBarCount = connection.ExecuteScalar<int>(
                                String.Format("select count(*) from {0} where {1} = ? and {2} = ?;"
                                , _aliasBarEntity.Table
                                , _aliasBarEntity.Columns["SymbolId"]
                                , _aliasBarEntity.Columns["BarWidthType"])
                                , symbolEntity.SymbolId, barWidthType);
                        }

                        dbCache = new DbStudyCache(items, backGaps, fwdGaps, getBarsReq.ActualNumBack, dbBarCount, getBarsReq.Delay, getBarsReq.Snapshot);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] Query {0} ({1}_{2}) error:{3}", getBarsReq.Symbol, getBarsReq.BarType, getBarsReq.BarWidth, ex.Message);
            }
            return dbCache;
        }

        /// <summary>
        /// Collects the chunks of one server reply by request id. When isLast is set, it processes
        /// the joined text for GetBars or ValidateLastEdit. Input is ignored while the manager is
        /// not running. Exceptions inside the try are logged as warnings with the chunk that was
        /// being handled.
        /// </summary>
        public void HandleTSSResponse(string rqstData, string respData, bool isLast)
        {
            if (_running)
            {
                // The request JSON is parsed before the try, so a parse failure reaches the caller
                // rather than the warning log.
                TSSRequestMessage tssReqMsg = JsonConvert.DeserializeObject<TSSRequestMessage>(rqstData);
                try
                {
                    if (_tssResponse.ContainsKey(tssReqMsg.RequestId))
                    {
                        // Chunks are joined in the order of the calls, so the caller must deliver
                        // them in sequence for each request id.
                        _tssResponse[tssReqMsg.RequestId] += respData;
                    }
                    else
                    {
                        _tssResponse.Add(tssReqMsg.RequestId, respData);
                    }

                    if (isLast)
                    {
                        string fullResponse = _tssResponse[tssReqMsg.RequestId];
                        // Removing the entry before processing means a failure below also discards
                        // the joined text.
                        _tssResponse.Remove(tssReqMsg.RequestId);

                        if (tssReqMsg.APIUrl == "TimeSeries/GetBars")
                        {
                            GetBarsRequestMessage getBarsReq = JsonConvert.DeserializeObject<GetBarsRequestMessage>(rqstData);
                            GetBarsResponseMessage getBarsResp = JsonConvert.DeserializeObject<GetBarsResponseMessage>(fullResponse);
                            TSSErrCode tssErrCode;
                            // Copies the reply's error code onto the request, and starts with
                            // success only for SUCCESS.
                            bool successful = ((tssErrCode = (getBarsReq.ResponseTSSErrCode = (TSSErrCode)getBarsResp.ErrCode)) == TSSErrCode.SUCCESS);
                            int errCode = (int)tssErrCode;
                            // Codes 0 to 2 lead to storing data. Others skip StoreDB and are only
                            // reported through the watcher below.
                            if (errCode >= 0 && errCode <= 2)
                            {
                                LastTimeUpdateMessage lastTimeUpdate = new LastTimeUpdateMessage(getBarsReq.RequestId);
                                lastTimeUpdate.SetTSEExtendBar(getBarsReq, getBarsResp);

                                WatcherDbInfo watcher = new WatcherDbInfo();
                                // Uses a copy of the registered watcher with the request replaced,
                                // so the stored watcher keeps the original request for the final
                                // callback.
                                watcher.Clone(_watcher[tssReqMsg.RequestId]);
                                watcher.Request = lastTimeUpdate;

                                // This callback runs before StoreDB, so the receiver can act on
                                // the update before the data is saved.
                                _responseDelegate(lastTimeUpdate, watcher);

                                if (!string.IsNullOrEmpty(StoreDB(getBarsReq, getBarsResp)))
                                {
                                    // Any stored write counts as success, even when the error code
                                    // was not SUCCESS.
                                    successful = true;
                                }
                            }

                            if (_watcher.ContainsKey(tssReqMsg.RequestId))
                            {
                                // The watcher's own request gets the same error code that was
                                // recorded on the parsed copy.
                                _watcher[tssReqMsg.RequestId].Success = successful;
                                (_watcher[tssReqMsg.RequestId].Request as GetBarsRequestMessage).ResponseTSSErrCode = getBarsReq.ResponseTSSErrCode;
                                _responseDelegate(tssReqMsg, _watcher[tssReqMsg.RequestId]);
                                // Each watcher gets one final callback and is removed, so a
                                // repeated reply for the same id is not reported again.
                                _watcher.Remove(tssReqMsg.RequestId);
                            }
                        }
                        else if (tssReqMsg.APIUrl == "TimeSeries/ValidateLastEdit")
                        {
                            // Symbols the server marks as stale are removed from the local cache,
                            // and the bar limits are applied afterwards.
                            ValidateLastEditResponseMessage validateLastEditResp = JsonConvert.DeserializeObject<ValidateLastEditResponseMessage>(fullResponse);
                            // Clear all which are stale.
                            if (validateLastEditResp.ClearSymbols.Count > 0) {
                                List<string> encryptSymbols = new List<string>();

                                // Remove any duplicates.
                                validateLastEditResp.ClearSymbols = validateLastEditResp.ClearSymbols.Distinct().ToList();

                                foreach (var clearSymbol in validateLastEditResp.ClearSymbols) {
                                    // The cache stores symbols in the form
                                    // DbUtilities.EncryptSymbol gives, so names are converted
                                    // before the lookup.
                                    encryptSymbols.Add(DbUtilities.EncryptSymbol(clearSymbol));
                                }

                                _dbMapBatch.ClearSymbolsFromCache(encryptSymbols);
                            }

                            // Runs after every ValidateLastEdit reply, including one with no
                            // symbols to clear.
                            ClearDBIfExceedMaxBars();
                        }
                    }
                }
                catch (Exception ex)
                {
                    StringBuilder strbld = new StringBuilder();
                    // The logged response is only the current chunk, not the joined text.
                    strbld.AppendFormat("[SQLiteManager][HandleTSSResponse][{0}] reqID:{1} error:{2} (response:{3})", DateTime.Now.ToString("HH:mm:ss.fff"), tssReqMsg.RequestId, ex.Message, respData);
                    log.Warn(strbld.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a validation request from the symbols and edit times that DbMapBatch reports.
        /// Returns "" when there is nothing to check or building fails.
        /// </summary>
        public string PreValidateLastEditTime(bool snapshot)
        {
            string request = "";
            try
            {
                Dictionary<string, DateTime> dic = _dbMapBatch.GetDataToValidateLastEditTime();
                if (dic.Count > 0)
                {
                    var validateLastEditReq = new ValidateLastEditRequestMessage();
                    validateLastEditReq.LastEditOfSymbols = dic;
                    validateLastEditReq.Snapshot = snapshot;
                    request = validateLastEditReq.GetData();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] PreValidateLastEditTime error:{0}", ex.Message);
            }
            return request;
        }

        public string GetStatInfo(string tsePackage)
        {
            // Passes straight through to DbMapBatch.
            return _dbMapBatch.GetStatInfo(tsePackage);
        }

        /// <summary>
        /// Goes through every symbol and bar width that DbMapBatch reports above MAX_BARS_IN_CACHE
        /// and trims each to that limit. Any failure stops the loop and is logged to the console.
        /// </summary>
        public void ClearDBIfExceedMaxBars()
        {
            try
            {
                foreach (SymbolInfoEntity symbolInfo in _dbMapBatch.GetSymbolInfoEntitiesExceedMaxBar(MAX_BARS_IN_CACHE))
                {
                    // Checks the count again, since the list comes from DbMapBatch and is not
                    // rechecked when built.
                    if (symbolInfo.BarCount > MAX_BARS_IN_CACHE)
                    {
                        SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntityByEncryptSymbol(symbolInfo.EncryptSymbol);
                        if (symbolEntity != null)
                        {
                            string dbName = symbolEntity.FileId.ToString() + DATABASE_EXTENSION;
                            string dbFilePath = Path.Combine(_dbFolder, dbName);
                            DbBatch dbBatch = _dbMapBatch.GetDbBatch(dbFilePath, symbolEntity.FileId);
                            // The bar-width key is recovered from the entry's combined key,
                            // because only the encrypted symbol and key are at hand here.
                            ushort barWidthType = DbUtilities.GetDbBarWidthTypeFromSymbolInfoEntityKey(symbolInfo.SymbolInfoKey);

                            ClearExceedMaxBars(dbBatch, symbolEntity, barWidthType, symbolInfo, MAX_BARS_IN_CACHE);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] ClearDBIfExceedMaxBars error:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Trims the bars for one GetBars request's symbol and width, but never below what that
        /// request asked for.
        /// </summary>
        public void ClearDBIfExceedMaxBars(TSSRequestMessage tssRequestMsg)
        {
            try
            {
                /* Only check GetBars message. */
                GetBarsRequestMessage getBarsReq = tssRequestMsg as GetBarsRequestMessage;

                // A message that is not a GetBarsRequestMessage makes the cast yield null; the
                // exception on the next access is caught and logged.
                ushort barWidthType = DbUtilities.GetBarWidthType(getBarsReq.BarType, getBarsReq.BarWidth, getBarsReq.IncludeOutsideMkt);
                SymbolEntity symbolEntity = _dbMapBatch.GetSymbolEntity(getBarsReq.Symbol);
                if (symbolEntity != null)
                {
                    SymbolInfoEntity symbolInfo = _dbMapBatch.GetSymbolInfoEntity(symbolEntity.SymbolId, barWidthType);
                    if (symbolInfo != null && symbolInfo.BarCount > MAX_BARS_IN_CACHE)
                    {
                        // Example: with a limit of 3000, a request for 5000 bars keeps 5000 and a
                        // request for 800 keeps 3000.
                        int maxBackOrMax = getBarsReq.ActualNumBack > MAX_BARS_IN_CACHE ? getBarsReq.ActualNumBack : MAX_BARS_IN_CACHE;
                        string dbName = symbolEntity.FileId.ToString() + DATABASE_EXTENSION;
                        string dbFilePath = Path.Combine(_dbFolder, dbName);
                        DbBatch dbBatch = _dbMapBatch.GetDbBatch(dbFilePath, symbolEntity.FileId);

                        ClearExceedMaxBars(dbBatch, symbolEntity, barWidthType, symbolInfo, maxBackOrMax);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] ClearDBIfExceedMaxBars by GetBarRequestMessage error:{0}", ex.Message);
            }
        }

        /* Clean only on local database. Should be no need to update to TSS. */
        public bool ClearExceedMaxBars(DbBatch dbBatch, SymbolEntity symbolEntity, ushort barWidthTypeByte, SymbolInfoEntity symbolInfoEntity, int maxCacheBars)
        {
            // Keeps the newest maxCacheBars bars and time slots of one symbol and width by queuing
            // deletes for everything older. It returns false only when a query or enqueue throws.
            bool isSuccessful = true;
            try
            {
                // Only the time column is read, newest first, to find the oldest time that is
                // kept.
                List<BarEntity> items = dbBatch.DbConnection.Query<BarEntity>(
                    string.Format("select {0} from {1} where {2} = ? and {3} = ? order by {0} desc limit ?;"
                    , _aliasBarEntity.Columns["BarDateTime"], _aliasBarEntity.Table
                    , _aliasBarEntity.Columns["SymbolId"]
                    , _aliasBarEntity.Columns["BarWidthType"])
                    , symbolEntity.SymbolId, barWidthTypeByte, maxCacheBars);

                // Fewer rows than maxCacheBars means the limit is not reached and nothing is
                // deleted.
                if (items != null && items.Count == maxCacheBars)
                {
                    DbCommands dbCommands = new DbCommands();
                    // Values are written into the SQL text, and the cutoff is the oldest kept
                    // time. Example: with 3500 bars and a limit of 3000, everything older than the
                    // 3000th newest bar is deleted.
                    dbCommands.Commands.Add(
                        string.Format("delete from {0} where {1} = {2} and {3} = {4} and {5} < {6};"
                        , _aliasBarEntity.Table
                        , _aliasBarEntity.Columns["SymbolId"], symbolEntity.SymbolId
                        , _aliasBarEntity.Columns["BarWidthType"], barWidthTypeByte
                        , _aliasBarEntity.Columns["BarDateTime"], items.Last().BarDateTime));

                    // Time slots older than the same cutoff go too, so no slots remain before the
                    // first kept bar.
                    dbCommands.Commands.Add(
                        string.Format("delete from {0} where {1} = {2} and {3} = {4} and {5} < {6};"
                        , _aliasDateEntity.Table
                        , _aliasDateEntity.Columns["SymbolId"], symbolEntity.SymbolId
                        , _aliasDateEntity.Columns["BarWidthType"], barWidthTypeByte
                        , _aliasDateEntity.Columns["BarDateTime"], items.Last().BarDateTime));

                    dbBatch.EnqueueItem(symbolEntity.SymbolId, null, null, dbCommands, BatchState.Execute);
                    // The count is set at enqueue time, before the queued deletes have run.
                    symbolInfoEntity.BarCount = maxCacheBars;
                    _dbMapBatch.UpdateSymbolInfoEntity(symbolInfoEntity);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQLiteManager] Clear local database symbolId:{0}, barWidth:{1}, error:{2}", symbolEntity.SymbolId, barWidthTypeByte, ex.Message);
                isSuccessful = false;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Tells the delegate the cache is being cleared, tears down the manager, deletes every
        /// cache file and rebuilds unless clear_then_exit is set. A failed delete is only logged
        /// inside DeleteCacheFile, so the manager stays disposed and this still returns true.
        /// </summary>
        public bool ClearChartLocalCache(bool clear_then_exit = false)
        {
            bool isSuccessful = true;

            /* Prepare to clear all chart cache. */
            try
            {
                // The notification goes out first, with a null watcher, while the old state is
                // still in place.
                _responseDelegate(new TSSClearChartCacheRequestMessage(), null);

                // Dispose comes before deleting the files, so the DbMapBatch is released before
                // its files are removed.
                Dispose();

                /* Delete all DB files */
                if (DeleteCacheFile())
                {
                    // Reinitializing recreates the folder and an empty DbMapBatch with the current
                    // static limits and path.
                    if (!clear_then_exit)
                        Initialize();
                }
            }
            catch (Exception ex)
            {
                isSuccessful = false;
                String errMsg = "Error to clear chart cache: " + ex.Message;
                log.Error(errMsg);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Deletes the files directly inside the cache folder; subfolders are left alone. The first
        /// failure stops the loop, so some files may remain.
        /// </summary>
        bool DeleteCacheFile()
        {
            bool isSuccessful = true;
            try
            {
                foreach (string f in Directory.GetFiles(_dbFolder))
                {
                    File.Delete(f);
                }
            }
            catch (Exception ex)
            {
                isSuccessful = false;
                String errMsg = "Error to delete chart cache files at:" + _dbFolder + ", error:" + ex.Message;
                log.Error(errMsg);
            }
            return isSuccessful;
        }

        public static void SetApplicationDataPath(string appDataPath)
        {
            // Only read by Initialize, so it affects new instances and later cache clears, not the
            // folder already in use.
            APP_DATA_PATH = appDataPath;
        }

        public static void SetMaxSymbolsInFile(int maxSymbolsInFile)
        {
            // Read when Initialize builds the DbMapBatch.
            MAX_SYMBOLS_IN_FILE = maxSymbolsInFile;
        }

        public static void SetMaxSymbolsInCache(int maxSymbolsInCache)
        {
            // Read when Initialize builds the DbMapBatch.
            MAX_SYMBOLS_IN_CACHE = maxSymbolsInCache;
        }

        public static void SetMaxBarsInCache(int maxBarsInCache)
        {
            // Stores twice the given value. For example, 1500 becomes 3000, the same as the
            // starting limit.
            MAX_BARS_IN_CACHE = maxBarsInCache * 2;
        }
    }
}
