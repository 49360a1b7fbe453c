/*
 * Keeps an in-memory cache of symbol mappings, per-bar-width symbol info, per-file symbol counts
 * and configuration, backed by a SQLite map file in the given folder, and persists every change
 * through one background writer thread. The constructor opens or creates the map file, compares
 * the stored limits with its arguments (wiping the folder when they differ), loads all rows into
 * concurrent dictionaries, starts the writer thread and then evicts entries not looked up for
 * three months. Public mutators change the dictionaries under _lock_entity and call EnqueueDb,
 * which queues a DbMapBatchContext and signals the thread; the thread drains the queue in FIFO
 * order, committing each item in its own transaction. Symbol removals are also forwarded to the
 * per-file DbBatch objects, and Dispose drains the queue before closing the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Threading;
using SelreVel.Logging;

using SQLite;
using SQLiteEntity.Models;

namespace SQLiteEntity
{
	public class DbMapBatch
	{

		#region FIELDS
		/// <summary>
		/// Name of the map database inside the folder; the per-file data databases sit next to it
		/// as "&lt;fileId&gt;.db".
		/// </summary>
		internal const string DATABASE_MAPPER = ".items.db";
		/// <summary>
		/// Config keys stored as ConfigEntity rows: the two limits must equal the constructor
		/// arguments or the whole folder is rebuilt, and LAST_LOGIN holds a date in ddMMyyyy form.
		/// </summary>
		private const string CFG_MAX_SYMBOLS_IN_FILE = "MAX_SYMBOLS_IN_FILE";
		private const string CFG_MAX_SYMBOLS_IN_CACHE = "MAX_SYMBOLS_IN_CACHE";
		private const string CFG_LAST_LOGIN = "LAST_LOGIN";
		
		protected static readonly ILog log = LogManager.GetLogger (
			                                    System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

		/// <summary>
		/// Folder holding the map file and every per-file database; Reinitialize deletes every file
		/// in it.
		/// </summary>
		private string _dbFolder;
		private string _dataSrc;
		/// <summary>
		/// Opened with FullMutex because the constructor, the writer thread and Dispose all use
		/// this single connection.
		/// </summary>
		private SQLiteConnection _dbMapConnection;
		//ConcurrentQueue, in order processing enqueued item with FIFO strategy
		private ConcurrentQueue<DbMapBatchContext> _mapQueue;

		/// <summary>
		/// Keyed by the encrypted symbol string, the same value stored in
		/// SymbolEntity.EncryptSymbol.
		/// </summary>
		private ConcurrentDictionary<string,SymbolEntity> _symbolEntities;

		//symbolInfoKey
		private ConcurrentDictionary<int,SymbolInfoEntity> _symbolInfoEntites;

		/// <summary>
		/// Database batch by fileId , each db file will has one dbBatch
		///
		/// </summary>
		private ConcurrentDictionary<int,DbBatch> _fileBatch;
		/// <summary>
		/// Keyed by file id; SymbolCount tracks how many symbol slots of that file are taken, at
		/// most MAX_SYMBOLS_IN_FILE.
		/// </summary>
		private ConcurrentDictionary<byte,FileEntity> _fileSymbolCounter;
		/// <summary>
		/// Config rows read by ValidateConfig or created by InitialConfiguration; StampLastLogin
		/// reuses the LAST_LOGIN entry from here.
		/// </summary>
		private List<ConfigEntity> _configEntities;
		/// <summary>
		/// Collects, per decrypted symbol, the bar width types of symbol infos created since the
		/// last login and before today.
		/// </summary>
		private StatInfoMessage _statInfoMsg;

		/// <summary>
		/// Serializes compound operations such as id allocation and eviction, which read and change
		/// several dictionaries together.
		/// </summary>
		private object _lock_entity = new object ();

		/// <summary>
		/// The maximum symbols in file.
		/// </summary>
		private int MAX_SYMBOLS_IN_FILE = 20;
		/// <summary>
		/// Defaults only; the constructor overwrites both limits before Initialize compares them
		/// with the stored config.
		/// </summary>
		private int MAX_SYMBOLS_IN_CACHE = 1000;
		/// <summary>
		/// Set by ValidateConfig from the stored value or by InitialConfiguration to today; stays
		/// MinValue if no row exists.
		/// </summary>
		private DateTime LAST_LOGIN = DateTime.MinValue;

		/// <summary>
		/// Cleared at the start of each insert or update and set only after its commit, so it stays
		/// false if that write threw.
		/// </summary>
		private bool _done;

		#region thread write DB
		private Thread _batchThread;
		/// <summary>
		/// Auto-reset signal from EnqueueDb and Dispose that wakes the writer thread after it has
		/// drained the queue.
		/// </summary>
		private AutoResetEvent _batchEvent;
		/// <summary>
		/// Cleared by Dispose; the writer loop then drains what is left and exits.
		/// </summary>
		private bool _runningBatch;
		#endregion~thread write DB
		#endregion~FIELDS

		#region PROPERTIES

		public string DataSrc {
			get {
				return _dataSrc;
			}
		}

		/// <summary>
		/// True only when nothing is queued and the last insert or update committed; before the
		/// first write _done is false, so this returns false. Removes do not change _done.
		/// </summary>
		public bool IsComplete()
		{
			return _mapQueue.Count == 0 && _done;
		}
		#endregion
		/// <summary>
		/// Initialize does not enqueue, but ClearOutOfDateCache does, so it must run after the
		/// queue, event and thread exist.
		/// </summary>
		public DbMapBatch (string dbFolder,  int maxSymbolsInFile,int maxSymbolsInCache)
		{
			_dbFolder=dbFolder;
			_dataSrc = Path.Combine(dbFolder,DATABASE_MAPPER);

			_symbolEntities = new ConcurrentDictionary<string, SymbolEntity> ();
			_symbolInfoEntites = new ConcurrentDictionary<int, SymbolInfoEntity> ();
			_fileBatch= new ConcurrentDictionary<int, DbBatch> ();
			_configEntities = new List<ConfigEntity> ();
			_fileSymbolCounter = new ConcurrentDictionary<byte, FileEntity> ();
			MAX_SYMBOLS_IN_FILE = maxSymbolsInFile;
			MAX_SYMBOLS_IN_CACHE = maxSymbolsInCache;
			//init db file to map file name with string symbol id
			Initialize ();


			_mapQueue = new ConcurrentQueue<DbMapBatchContext> ();
			_runningBatch = true;
			_batchEvent = new AutoResetEvent (false);
			_batchThread = new Thread (ProcessDbBatchThread);
			_batchThread.Name = "DbMapBatch";
			_batchThread.Start ();
			ClearOutOfDateCache ();
		}

		/// <summary>
		/// Returns a snapshot list; the comparison is strict, so an entry with exactly maxBars bars
		/// is not included.
		/// </summary>
		public List<SymbolInfoEntity> GetSymbolInfoEntitiesExceedMaxBar(int maxBars)
		{
			List<SymbolInfoEntity> results = null;
			lock (_lock_entity) {
				results = _symbolInfoEntites.Select (item => item.Value).Where (value => value.BarCount>maxBars).ToList();
			}
			return results;
		}
		#region PRIVATE

		/// <summary>
		/// Initialize database's tables 
		/// </summary>
		private void Initialize ()
		{
			// Checked before opening, because opening with the Create flag makes the file exist
			// afterwards.
			bool createTables = !File.Exists (_dataSrc);

			_dbMapConnection = new SQLiteConnection (_dataSrc, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
			_statInfoMsg = new StatInfoMessage ();
            try
            {
                if (createTables)
                {
                    // Fresh map file: create the four tables and write the current limits and
                    // today's login date.
                    _dbMapConnection.CreateTables<SymbolEntity, SymbolInfoEntity, FileEntity, ConfigEntity>();
                    InitialConfiguration();
                }
                else
                {
                    // Reset so that, without a stored LAST_LOGIN row, every symbol info created
                    // before today falls into the stats window.
                    LAST_LOGIN = DateTime.MinValue;
                    // A mismatching or unreadable config sends control to Reinitialize, which
                    // wipes the folder and starts empty.
                    if (ValidateConfig())
                    {
						//add last tsc
						SQLiteCommand cmd = new SQLiteCommand(_dbMapConnection);
						cmd.CommandText = "select count(*) from pragma_table_info('SSS2') where name='SF';";
						if (cmd.ExecuteScalar<int>() == 0)
						{
							cmd.CommandText = "ALTER TABLE SSS2 ADD COLUMN SF DateTime;";
							cmd.ExecuteNonQuery();
						}

						//add last snapshot
						cmd.CommandText = "select count(*) from pragma_table_info('SSS2') where name='SG';";
						if (cmd.ExecuteScalar<int>() == 0)
						{
							cmd.CommandText = "ALTER TABLE SSS2 ADD COLUMN SG DateTime;";
							cmd.ExecuteNonQuery();

						}
						// Every table is read fully into memory; afterwards lookups go to the
						// dictionaries, not the database.
						var entitiesTable = _dbMapConnection.Table<SymbolEntity> ();
                        var symbolInfosTable = _dbMapConnection.Table<SymbolInfoEntity>();
                        var filesTable = _dbMapConnection.Table<FileEntity>();
						foreach (var entity in entitiesTable) {
							_symbolEntities.TryAdd (entity.EncryptSymbol, entity);

						}
						// UTC date boundaries: entries created today are excluded from the stats
						// window, and yesterday is the value written for repaired entries.
						DateTime dateTimeNow = DateTime.UtcNow.Date;
						DateTime yesterdayDateTime = dateTimeNow.AddDays (-1);
						foreach (var symbolInfoEntity in symbolInfosTable)
                        {
							bool bFixedCreatedBug = false;
							string decryptionSymbol=DbUtilities.DecryptSymbol (symbolInfoEntity.EncryptSymbol);
							//validate created bug
							if(symbolInfoEntity.Created==DateTime.MinValue){
								bFixedCreatedBug = true;
								symbolInfoEntity.Created = yesterdayDateTime;
								_dbMapConnection.InsertOrReplace (symbolInfoEntity);
							}

                            _symbolInfoEntites.TryAdd(symbolInfoEntity.SymbolInfoKey, symbolInfoEntity);
							// Counts infos created in [LAST_LOGIN, today). Example: last login on
							// the 3rd and today the 5th, infos created on the 3rd or 4th are
							// counted, those created on the 5th are not.
							if (bFixedCreatedBug || (symbolInfoEntity.Created >= LAST_LOGIN && symbolInfoEntity.Created < dateTimeNow))
							{
								// The bar width type is taken back out of the info key, and types
								// are grouped per decrypted symbol.
								ushort ushortBarWidthType = DbUtilities.GetDbBarWidthTypeFromSymbolInfoEntityKey (symbolInfoEntity.SymbolInfoKey);
								//add symbol if symbol is new created tomorrow
								if (_statInfoMsg.StatInfoList.ContainsKey (decryptionSymbol)) 
								{
									_statInfoMsg.StatInfoList [decryptionSymbol].Add (ushortBarWidthType);
								} 
								else
								{
									_statInfoMsg.StatInfoList.Add (
										decryptionSymbol,
										new List<ushort> { ushortBarWidthType }
									);
								}
							}

                        }
                        // Each stored file gets its counter entry and a DbBatch on "<fileId>.db"
                        // in the same folder.
                        foreach (var file in filesTable)
                        {
                            _fileSymbolCounter.TryAdd(file.FileId, file);
                            string filePath = System.IO.Path.Combine(_dbFolder, file.FileId + ".db");
                            _fileBatch.TryAdd((int)file.FileId, new DbBatch(filePath, file.FileId));
                        }
						//update last login
						StampLastLogin(dateTimeNow);
                    }
                    else
                    {
                        Reinitialize();
                    }

                }
            }
			catch (Exception exp) {
				// Failures are only printed; the constructor continues with whatever was loaded.
				Console.WriteLine("[DbMapBatch] Initialize failed, error:{0}", exp.Message);
			}

		}
		private void StampLastLogin(DateTime dateTimeNow)
		{
			// Reuses the entity loaded by ValidateConfig when present, otherwise writes a new
			// LAST_LOGIN row.
			ConfigEntity lastLoginConfigEntity = _configEntities.Where(item => item.ConfigName == CFG_LAST_LOGIN).FirstOrDefault();
			if (lastLoginConfigEntity != null)
			{
				lastLoginConfigEntity.Value = dateTimeNow.ToString("ddMMyyyy");
			}
			else
			{
				lastLoginConfigEntity = new ConfigEntity() { ConfigName = CFG_LAST_LOGIN, Value = dateTimeNow.ToString("ddMMyyyy") };
			}
			// The stamp is written only when no transaction is already open on the connection.
			if (!_dbMapConnection.IsInTransaction)
			{
				_dbMapConnection.BeginTransaction();
				_dbMapConnection.InsertOrReplace(lastLoginConfigEntity);
				_dbMapConnection.SaveTransactionPoint();
				_dbMapConnection.Commit();
			}
		}
		private void ClearOutOfDateCache()
		{
			try
			{
				// Cutoff is three months back in UTC; entries never looked up keep LastLookUped at
				// MinValue and are removed too. Distinct is needed because several infos share one
				// symbol.
				DateTime oldestLookup = DateTime.UtcNow.AddMonths(-3);
				var removeEncryptSymbols = _symbolInfoEntites.Where(item => item.Value.LastLookUped < oldestLookup).Select(item => item.Value.EncryptSymbol).Distinct().ToList();
				ClearSymbolsFromCache(removeEncryptSymbols);
			}
			catch (Exception exp) {
				Console.WriteLine("[DbMapBatch] ClearOutOfDateCache error:{0}", exp.Message);
			}
		}
		private void Reinitialize()
		{
			try
			{
				//replace file			
				_dbMapConnection.Close();
				// The connection is closed first so the map file can be deleted; every file in the
				// folder is removed, including the per-file databases.
				DirectoryInfo Dir = new DirectoryInfo(_dbFolder);
				foreach (FileInfo file in Dir.GetFiles())
				{
					file.Delete();
				}
				_dbMapConnection = new SQLiteConnection(_dataSrc, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
				//create again
				_dbMapConnection.CreateTables<SymbolEntity, SymbolInfoEntity, FileEntity, ConfigEntity>();
				InitialConfiguration();
			}
			catch (Exception exp) {
				Console.WriteLine("[DbMapBatch] Reinitialize error:{0}", exp.Message);
			}
		}
		/// <summary>
		/// Returns false at the first stored limit that differs from the constructor value, or when
		/// a value fails to parse. Example: stored MAX_SYMBOLS_IN_FILE "20" with 25 passed in gives
		/// false and a rebuild.
		/// </summary>
		private bool ValidateConfig()
		{
			bool bAllFilesExist = true;

			try
			{
				var configTable = _dbMapConnection.Table<ConfigEntity>();
				foreach (var config in configTable)
				{
					_configEntities.Add(config);
					switch (config.ConfigName)
					{
						case CFG_MAX_SYMBOLS_IN_FILE:
							bAllFilesExist = MAX_SYMBOLS_IN_FILE == int.Parse(config.Value);
							break;
						case CFG_MAX_SYMBOLS_IN_CACHE:
							bAllFilesExist = MAX_SYMBOLS_IN_CACHE == int.Parse(config.Value);
							break;
						case CFG_LAST_LOGIN:
							// A malformed date throws, which the catch turns into a false result.
							LAST_LOGIN = DateTime.ParseExact(config.Value, "ddMMyyyy", CultureInfo.InvariantCulture);
							break;
						default:
							break;
					}
					if (!bAllFilesExist)
					{
						break;
					}
				}
			}
			catch (Exception exp) {
				bAllFilesExist = false;
				Console.WriteLine("[DbMapBatch] ValidateConfig error:{0}", exp.Message);
			}
			if (!bAllFilesExist)
			{
				// Emptied on failure so InitialConfiguration, run by Reinitialize, adds fresh rows
				// without duplicates.
				_configEntities.Clear();
			}
			return bAllFilesExist;
		}
		private void InitialConfiguration()
		{
			try
			{
				// Today's date, so a fresh map counts nothing created before this run.
				LAST_LOGIN = DateTime.UtcNow.Date;
				_configEntities.Add(new ConfigEntity() { ConfigName = CFG_MAX_SYMBOLS_IN_FILE, Value = MAX_SYMBOLS_IN_FILE.ToString() });
				_configEntities.Add(new ConfigEntity() { ConfigName = CFG_MAX_SYMBOLS_IN_CACHE, Value = MAX_SYMBOLS_IN_CACHE.ToString() });
				_configEntities.Add(new ConfigEntity() { ConfigName = CFG_LAST_LOGIN, Value = LAST_LOGIN.ToString("ddMMyyyy") });
				if (!_dbMapConnection.IsInTransaction)
				{
					_dbMapConnection.BeginTransaction();
				}
				// InsertOrReplace lets a rebuilt map overwrite rows with the same keys.
				foreach (var config in _configEntities) {
					_dbMapConnection.InsertOrReplace (config);
				}
				_dbMapConnection.SaveTransactionPoint();
				_dbMapConnection.Commit();
			}
			catch (Exception exp) {
				Console.WriteLine("DbMapBatch] InitialConfiguration error:{0}",exp.Message);
			}

		}
		#endregion thread batch
		#region process db thread
		/// <summary>
		/// Daemon thread to write data from queue to database
		/// </summary>
		private void ProcessDbBatchThread ()
		{         
			// The outer loop keeps running after Dispose clears the flag until the queue is empty,
			// so queued writes are flushed. A Set arriving between the drain and WaitOne leaves
			// the event signaled, so the item is picked up.
			while (_runningBatch || !_mapQueue.IsEmpty) {
				DbMapBatchContext dbCtx = null;
				while (_mapQueue.TryDequeue (out dbCtx)) {
					// Add and Update share the same InsertOrReplace path; other states are ignored
					// here.
					if (dbCtx.State == BatchState.Add || dbCtx.State == BatchState.Update) {
						ProcessDbInsertOrUpdate (dbCtx);
					} else if (dbCtx.State == BatchState.Remove) {
						ProcessDbRemove (dbCtx);
					}
				}
				if (_runningBatch) {
					_batchEvent.WaitOne ();
				}
			}
			// Once the thread ends the queue is gone, so EnqueueDb must not be called after
			// Dispose.
			_mapQueue = null;
		}

		private void ProcessBatchAdd (DbMapBatchContext dbCtx)
		{
			if (_dbMapConnection != null) {
				try {
					_done = false;
					if (!_dbMapConnection.IsInTransaction) {
						_dbMapConnection.BeginTransaction ();
					}
					_dbMapConnection.InsertOrReplace (dbCtx.SymbolMapItem);
					_dbMapConnection.InsertOrReplace (dbCtx.SymbolInfoItem);
					_dbMapConnection.InsertOrReplace (dbCtx.FileItem);

					_dbMapConnection.SaveTransactionPoint ();
					_dbMapConnection.Commit ();

					_done = true;
				} catch (Exception exp) {
					Console.WriteLine("[DbMapBatch] ProcessBatchAdd error:{0}",exp.Message);
				}
			}	
		}

		/// <summary>
		/// Writes only the non-null parts, in the order symbol, info, file, inside one committed
		/// transaction; an exception is printed and leaves _done false.
		/// </summary>
		private void ProcessDbInsertOrUpdate (DbMapBatchContext dbCtx)
		{
			if (_dbMapConnection != null) {
				try {
					_done = false;
					if (!_dbMapConnection.IsInTransaction) {
						_dbMapConnection.BeginTransaction ();
					}
					if (dbCtx.SymbolMapItem != null) {
						_dbMapConnection.InsertOrReplace (dbCtx.SymbolMapItem);
					}
					if (dbCtx.SymbolInfoItem != null) {
						_dbMapConnection.InsertOrReplace (dbCtx.SymbolInfoItem);
					}
					if (dbCtx.FileItem != null) {
						_dbMapConnection.InsertOrReplace (dbCtx.FileItem);
					}

					_dbMapConnection.SaveTransactionPoint ();
					_dbMapConnection.Commit ();

					_done = true;
				} catch (Exception exp) {
					Console.WriteLine("[DbMapBatch] ProcessDbInsertOrUpdate error:{0}",exp.Message);
				}
			}	
		}

		/// <summary>
		/// A symbol item deletes its row and all info rows sharing its encrypted symbol; an info
		/// item deletes one key; a file item drops its DbBatch, queues a Delete on it and deletes
		/// the file row. The result reflects only the last delete run, and the writer thread
		/// ignores it.
		/// </summary>
		private bool ProcessDbRemove (DbMapBatchContext dbCtx)
		{
			int result = 0;

			try {
				if (!_dbMapConnection.IsInTransaction) {
						
					_dbMapConnection.BeginTransaction ();
				}	

				if (dbCtx.SymbolMapItem != null) {
					var encryptionSymbol = dbCtx.SymbolMapItem.EncryptSymbol;
					result = _dbMapConnection.Table<SymbolEntity> ().Delete (symbolEnItem => symbolEnItem.EncryptSymbol == encryptionSymbol);
					result = _dbMapConnection.Table<SymbolInfoEntity> ().Delete (symbolInfoItem => symbolInfoItem.EncryptSymbol == encryptionSymbol);
				}	
				if (dbCtx.SymbolInfoItem != null) {
					result = _dbMapConnection.Table<SymbolInfoEntity> ().Delete (symbolInfoItem => symbolInfoItem.SymbolInfoKey == dbCtx.SymbolInfoItem.SymbolInfoKey);

                }
                if (dbCtx.FileItem != null)
                {
                    DbBatch dbBatch;
                    _fileBatch.TryRemove((int)dbCtx.FileItem.FileId, out dbBatch);
                    dbBatch.EnqueueItem(0, null, null, null, BatchState.Delete);
                    result = _dbMapConnection.Table<FileEntity>().Delete(fileItem => (int)fileItem.FileId == (int)dbCtx.FileItem.FileId);
                }

				//we just delete data in map file only, data in folder will be removed later in other thread
				_dbMapConnection.SaveTransactionPoint ();
					
				_dbMapConnection.Commit ();

			} catch (Exception exp) {
				Console.WriteLine("[DbMapBatch] RemoveItem {0} error:{1}", dbCtx.SymbolMapItem != null ? DbUtilities.DecryptSymbol(dbCtx.SymbolMapItem.EncryptSymbol) : "", exp.Message);
			}
			return result > 0;
		}
		#endregion thread write to db

		#region METHODS

		/// <summary>
		/// Encrypts the plain symbol so it matches the dictionary key.
		/// </summary>
		public SymbolEntity GetSymbolEntity (string symbol)
		{
			string encryptionSymbol = DbUtilities.EncryptSymbol (symbol);
			return GetSymbolEntityByEncryptSymbol (encryptionSymbol);
		}
		public SymbolEntity GetSymbolEntityByEncryptSymbol(string encryptSymbol)
		{
			SymbolEntity result = null;
			lock (_lock_entity) {
				_symbolEntities.TryGetValue (encryptSymbol, out result);
			}
			return result;
		}
		/// <summary>
		/// The info key is built from symbol id and bar width type, the same way AddSymbolEntity
		/// builds it.
		/// </summary>
		public SymbolInfoEntity GetSymbolInfoEntity (int symbolId, ushort barWidthTypeByte)
		{
			int symbolInfoKey = DbUtilities.GetSymbolInfoEntityKey (symbolId, barWidthTypeByte);
			SymbolInfoEntity symbolInfoEntity=null;
			lock (_lock_entity) {
				
				_symbolInfoEntites.TryGetValue (symbolInfoKey, out symbolInfoEntity);
			}
			return symbolInfoEntity;
		}

		/// <summary>
		/// Enumerates the concurrent dictionary without taking _lock_entity.
		/// </summary>
		public List<int> GetAllSymbolInfoEntityKeyByEncryptSymbol(string encryptSymbol)
		{
			return _symbolInfoEntites.Where (item => item.Value.EncryptSymbol == encryptSymbol).Select (item => item.Value.SymbolInfoKey).ToList ();
		}
		/// <summary>
		/// Get all data from mapping file to validate with backend
		/// </summary>
		/// <returns>The data to validate last edit time.</returns>
		public Dictionary<string,DateTime> GetDataToValidateLastEditTime()
		{
			Dictionary<string,DateTime> dataToValidate = new Dictionary<string, DateTime> ();
			lock (_lock_entity) {
				foreach (KeyValuePair<string,SymbolEntity> itemPair in _symbolEntities) {
					string decryptionSymbol = DbUtilities.DecryptSymbol (itemPair.Key);
					dataToValidate.Add (decryptionSymbol, DateTime.SpecifyKind(itemPair.Value.LastEdited, DateTimeKind.Utc));
				}	
			}
			return dataToValidate;
		}		
		/// <summary>
		/// Returns an empty string when no symbol info fell into the stats window at startup.
		/// </summary>
		public string GetStatInfo(string tsePackage)
		{
			_statInfoMsg.SetTSEPackage (tsePackage);
			if (_statInfoMsg == null || _statInfoMsg.StatInfoList.Count <= 0) {
				return "";
			}
			return _statInfoMsg.GetData ();
		}
		/// <summary>
		/// Add symbol entity to dictionary symbolEntities and build queue us an action for inserting a new record into database mapping
		/// </summary>
		/// <param name="symbol">Symbol.</param>
		public void AddSymbolEntity (string symbol,ushort dbBarWidthType, IDictionary<string, DateTime> _watchingSymbols)
		{
			//data in cache
			lock (_lock_entity) {
				// Three cases choose the id and file: an empty cache starts at symbol 0 in file 0;
				// a full cache with a new symbol evicts one symbol and reuses its id and file
				// slot; otherwise a fresh id and the first file with room are used.
				string encryptionSymbol = DbUtilities.EncryptSymbol (symbol);

				//validate count in dictionary
				byte fileId = 255;
				int symbolId = ushort.MaxValue;
				int fileSymbolCount = 1;

				//first item
				if(_symbolEntities.Count()==0)
				{
					fileId = 0;
					symbolId = 0;
					fileSymbolCount=1;

				}else if (_symbolEntities.Count() >= MAX_SYMBOLS_IN_CACHE && !_symbolEntities.ContainsKey (encryptionSymbol)) {
					//remove oldes symbol
					var oldestSymbol = _symbolInfoEntites.Select (item => item.Value)
						.Where (itemData => !_watchingSymbols.Keys.Contains (DbUtilities.DecryptSymbol (itemData.EncryptSymbol)))
						.OrderBy (item => item.LastLookUped).FirstOrDefault ();
					
					// Every cached info belongs to a watched symbol, so the watched symbol with
					// the smallest timestamp is dropped from the caller's dictionary and its info
					// chosen instead.
					if (oldestSymbol == null) {
						// The watch keys are plain symbols, so the key is encrypted only after
						// being removed from the dictionary.
						string encryptOldest = _watchingSymbols.OrderBy (item => item.Value).FirstOrDefault ().Key;
						_watchingSymbols.Remove (encryptOldest);
						encryptOldest = DbUtilities.EncryptSymbol(encryptOldest);
						oldestSymbol = _symbolInfoEntites.Select (item => item.Value)
							.Where (itemData => itemData.EncryptSymbol == encryptOldest)
							.FirstOrDefault ();
					}
					if (oldestSymbol != null) {
						string encryptOlderSymbol = oldestSymbol.EncryptSymbol;
						SymbolEntity symbolEntity = null;
						_symbolEntities.TryRemove (oldestSymbol.EncryptSymbol, out symbolEntity);

						//get older file (var is removed from _symbolEntities
						symbolId = (int)symbolEntity.SymbolId;
						fileId = symbolEntity.FileId;
						FileEntity fileEntity;
						_fileSymbolCounter.TryGetValue (fileId, out fileEntity);
						fileSymbolCount = fileEntity.SymbolCount;

						// The map removal also deletes all info rows of the evicted symbol, and
						// the DbBatch removal clears its data in the per-file database.
						EnqueueDb (symbolEntity, null, null, BatchState.Remove);

						DbBatch dbBatch;
						_fileBatch.TryGetValue ((int)symbolEntity.FileId,out dbBatch);
						if (dbBatch != null) {
							dbBatch.EnqueueItem (symbolEntity.SymbolId, null, null, null, BatchState.Remove);
						}

						//remove all symbol info in older variant
						//remove it in _symbolInfo entities too
						var removedList = _symbolInfoEntites.Where (item => item.Value.EncryptSymbol == encryptOlderSymbol).Select (item => item.Key).ToList ();
						// Drops every bar width variant of the evicted symbol from memory and
						// queues each for deletion.
						foreach (int olderSymbolInfoKey in removedList) {
							SymbolInfoEntity olderSymbolInfo;
							_symbolInfoEntites.TryRemove (olderSymbolInfoKey, out olderSymbolInfo);
							EnqueueDb (null, null, olderSymbolInfo, BatchState.Remove);
						}
					}
				}else {
					//check space in file
					var allVariants = _symbolEntities.Select (item => item.Value.SymbolId).Distinct ().ToList ();

					// Ids grow from the largest cached id; ids freed by ClearSymbolsFromCache are
					// not reused here.
					symbolId = allVariants.Max () + 1;

					// Takes the first file whose count is below the limit. Example: limit 20 and
					// files {0:20, 1:7} choose file 1 with count 8.
					foreach (var fileEntity in _fileSymbolCounter) {
						byte count = fileEntity.Value.SymbolCount;
						if (count < MAX_SYMBOLS_IN_FILE) {
							fileId = fileEntity.Key;
							fileSymbolCount = ( count + 1);
							break;
						}
					}
					// All files are full, so a new file id one above the largest existing id
					// starts with one symbol.
					if (fileId == 255) {
						fileId =(byte)(_fileSymbolCounter.Keys.Max () + 1);
						fileSymbolCount = 1;
					}
				}

				//not in memory yet				
				SymbolEntity symbolEntry = new SymbolEntity () {
					EncryptSymbol = encryptionSymbol,
					SymbolId = (ushort)symbolId,
					FileId = fileId
				};

              
                // This key uses the id chosen above; it is recomputed below when the symbol turns
                // out to be cached already.
                int symbolInfoTableKey = DbUtilities.GetSymbolInfoEntityKey(symbolId, dbBarWidthType);

				SymbolInfoEntity symbolInfoEntity = new SymbolInfoEntity
                {
                    SymbolInfoKey = symbolInfoTableKey,
                    EncryptSymbol = encryptionSymbol,
                    LastLookUped = DateTime.MinValue,
                    LastInserted= DateTime.MinValue,
                    BarCount = 0,
                    Created = DateTime.UtcNow.Date,
                    LastTimeUpdate = DateTime.MinValue
                };
				// TryAdd fails when the symbol is already cached, which also happens when a full
				// cache sees a known symbol and falls into the fresh-id branch above.
				bool added = _symbolEntities.TryAdd (encryptionSymbol, symbolEntry);
				if (added) {
					//not in memory yet
					_symbolInfoEntites.TryAdd (symbolInfoTableKey, symbolInfoEntity);
					FileEntity addFileEntity = new FileEntity () {
						FileId = fileId,
						SymbolCount = (byte)fileSymbolCount
					};
					// Replaces the counter with the new count, which the writer thread stores with
					// the symbol and info rows.
					_fileSymbolCounter.AddOrUpdate (fileId, addFileEntity, (key, oldValue) => addFileEntity);
					EnqueueDb (symbolEntry, addFileEntity, symbolInfoEntity, BatchState.Add);
				} else {
					//symbol already in memory, symbolinfokey maybe not
					_symbolEntities.TryGetValue (encryptionSymbol, out symbolEntry);
					// The existing id is used and the id and file picked above are discarded; only
					// the info entity is added and queued.
					symbolId = (int)symbolEntry.SymbolId;
                    symbolInfoEntity.SymbolInfoKey = symbolInfoTableKey = DbUtilities.GetSymbolInfoEntityKey(symbolId, dbBarWidthType);
					_symbolInfoEntites.TryAdd (symbolInfoTableKey, symbolInfoEntity);
					EnqueueDb (null, null, symbolInfoEntity, BatchState.Add);
				}
			}
		}	

		/// <summary>
		/// TryAdd keeps an existing in-memory entry for the key, but the new entity is queued for
		/// insert or replace either way.
		/// </summary>
		public void AddSymbolInfoEntity(SymbolEntity symbolEntity, ushort dbBarWidthType)
        {
        
            int symbolInfoTableKey = DbUtilities.GetSymbolInfoEntityKey(symbolEntity.SymbolId, dbBarWidthType);
            lock (_lock_entity)
            {               
                SymbolInfoEntity symbolInfoEntity = new SymbolInfoEntity
                {
                    SymbolInfoKey = symbolInfoTableKey,
                    EncryptSymbol = symbolEntity.EncryptSymbol,
                    LastLookUped = DateTime.MinValue,
                    LastInserted = DateTime.MinValue,
                    BarCount = 0,
                    Created = DateTime.UtcNow.Date,
                    LastTimeUpdate = DateTime.MinValue
                };
                _symbolInfoEntites.TryAdd(symbolInfoTableKey, symbolInfoEntity);
                EnqueueDb(null, null, symbolInfoEntity, BatchState.Add);
            }       
        }
		/// <summary>
		/// Updates symbol entity in dictionary and build queue us an action for update current record into database mapping
		/// </summary>
		/// <param name="symbolEntity">Symbol entity.</param>
		public void UpdateSymbolEntity (SymbolEntity symbolEntity)
		{
			string encryptionSymbol = symbolEntity.EncryptSymbol;
			lock (_lock_entity) {
				// The indexer throws KeyNotFoundException when the symbol is not cached; otherwise
				// the current value is the comparison value, so the entry is replaced.
				_symbolEntities.TryUpdate (encryptionSymbol, symbolEntity, _symbolEntities [encryptionSymbol]);
			}
			// Queued outside the lock, unlike UpdateSymbolInfoEntity, which queues inside it.
			EnqueueDb (symbolEntity, null, null, BatchState.Update);
		}

		public void UpdateSymbolInfoEntity (SymbolInfoEntity symbolInfoEntity)
		{
			int symbolInfoKey = symbolInfoEntity.SymbolInfoKey;
			lock (_lock_entity) {
				// Same replace pattern as UpdateSymbolEntity: throws for an unknown key, otherwise
				// replaces the cached info.
				_symbolInfoEntites.TryUpdate (symbolInfoKey, symbolInfoEntity, _symbolInfoEntites [symbolInfoKey]);

				EnqueueDb (null, null, symbolInfoEntity, BatchState.Update);
			}

		}

		/// <summary>
		/// Enqueues action to add, update or remove a record from database mapping.
		/// </summary>
		/// <param name="symbolMapItem">
		/// Adding : The newly added record.
		/// Updating : The updated record.
		/// Removing : The searched record or null , if the searched record was not found in database mapping.
		/// </param>
		/// <param name="fileItem">
		/// Adding : The newly added record.
		/// Updating : The updated record.
		/// Removing : The searched record or null , if the searched record was not found in database mapping.
		/// </param>
		/// <param name="state">Enqueue action type.</param>
		public void EnqueueDb (SymbolEntity symbolMapItem, FileEntity fileItem, SymbolInfoEntity symbolInfoItem, BatchState state)
		{
			// Null parts are skipped by the writer thread; State chooses between the insert or
			// replace path and the delete path.
			DbMapBatchContext ctx = new DbMapBatchContext () {
				SymbolMapItem = symbolMapItem,
				FileItem = fileItem,
				SymbolInfoItem = symbolInfoItem,
				State = state
			};
			_mapQueue.Enqueue (ctx);
			// Wakes the writer thread; several Sets before it waits again collapse into one
			// wake-up, and the drain loop still picks up every item.
			_batchEvent.Set ();
		}
		/// <summary>
		/// Get the DbBatch of a file, creating and caching it if it does not exist yet.
		/// </summary>
		/// <returns>The db batch.</returns>
		/// <param name="dbPath">Database file path.</param>
		/// <param name="fileId">File id.</param>
		internal DbBatch GetDbBatch (string dbPath,int fileId)
		{
			DbBatch result = null;

			// The lookup and add run under _lock_entity, so callers holding the lock never create
			// two DbBatch objects for one file.
			lock (_lock_entity) {
				_fileBatch.TryGetValue (fileId, out result);
				if (result == null) {
					result = new DbBatch (dbPath, fileId);
					_fileBatch.TryAdd (fileId, result);
				}
			}
			return result;
		}

		/// <summary>
		/// Clears the symbols other time frame, call if we add new symbolinfoentity
		/// </summary>
		/// <param name="encryptSymbol">Encrypt symbol.</param>
		/// <param name="inusedKey">Inused key.</param>
		internal void ClearSymbolsOtherTimeFrame(string encryptSymbol,int inusedKey, int symbolId,int fileId)
		{
			try
			{
				var removeSymbols = _symbolInfoEntites.Where(item => item.Value.EncryptSymbol == encryptSymbol && item.Value.SymbolInfoKey != inusedKey).Select(item => item.Value.SymbolInfoKey).ToList();
				if (removeSymbols != null && removeSymbols.Count > 0)
				{
					lock (_lock_entity)
					{
						foreach (int symbolKey in removeSymbols)
						{
							SymbolInfoEntity removedSymbol;
							_symbolInfoEntites.TryRemove(symbolKey, out removedSymbol);
							if (removedSymbol != null)
							{
								EnqueueDb(null, null, removedSymbol, BatchState.Remove);
								// The bar width type is recovered from the removed key so the
								// DbBatch removes only that variant's data.
								ushort symBarWidthType = DbUtilities.GetDbBarWidthTypeFromSymbolInfoEntityKey(symbolKey);

								DbBatch dbBatch = null;

								_fileBatch.TryGetValue(fileId, out dbBatch);
								dbBatch.EnqueueItem((int)symbolId, null, null, symBarWidthType, BatchState.Remove);
							}
						}
					}
				}
			}
			catch (Exception exp) {
				Console.WriteLine("[DbMapBatch] ClearSymbolsOtherTimeFrame error:{0}", exp.Message);
			}

		}
		/// <summary>
		/// For each symbol: remove it from memory, queue its map deletion (which also deletes its
		/// info rows), tell its DbBatch to remove the data, drop its infos from memory and free one
		/// slot in its file.
		/// </summary>
		internal void ClearSymbolsFromCache(List<string> removeEncryptSymbols)
		{
			lock (_lock_entity)
			{
				if (removeEncryptSymbols != null && removeEncryptSymbols.Count > 0)
				{
					//remove file
					List<byte> fileOlderIds = new List<byte>();

					foreach (var encryptionSymbol in removeEncryptSymbols)
					{
						SymbolEntity oldestSymbol;
						_symbolEntities.TryRemove(encryptionSymbol, out oldestSymbol);
						EnqueueDb(oldestSymbol, null, null, BatchState.Remove);

						DbBatch dbBatch = null;
						
						_fileBatch.TryGetValue((int)oldestSymbol.FileId, out dbBatch);
						if (dbBatch != null)
						{
							dbBatch.EnqueueItem((int)oldestSymbol.SymbolId, null, null, null, BatchState.Remove);
						}

						// Infos are removed from memory only; the symbol's map deletion already
						// deletes their rows.
						var removedList = _symbolInfoEntites.Where(item => item.Value.EncryptSymbol == oldestSymbol.EncryptSymbol).Select(item => item.Key).ToList();
						foreach (int olderSymbolInfoKey in removedList)
						{
							SymbolInfoEntity olderSymbolInfo;
							_symbolInfoEntites.TryRemove(olderSymbolInfoKey, out olderSymbolInfo);
						}
						byte fileId = oldestSymbol.FileId;
						// Each removed symbol frees one slot in its file counter.
						_fileSymbolCounter[fileId].SymbolCount -= 1;
						if (!fileOlderIds.Contains(fileId))
						{
							fileOlderIds.Add(fileId);
						}
					}
					// Files with slots still used get their count written back; a file that
					// reaches zero loses its counter, and its removal drops the DbBatch and the
					// file row. Example: two removed symbols from file 3 with count 2 leave 0, so
					// file 3 is removed.
					foreach (byte fileId in fileOlderIds)
					{
						FileEntity oldElList = _fileSymbolCounter[fileId];
						if (oldElList.SymbolCount > 0)
						{
							EnqueueDb(null, oldElList, null, BatchState.Update);
						}
						else
						{
							_fileSymbolCounter.TryRemove(fileId, out oldElList);
							EnqueueDb(null, oldElList, null, BatchState.Remove);						
						}
					}
					fileOlderIds.Clear();
				}
			}
		}
		#endregion

		#region DISPOSE

		/// <summary>
		/// Disposes resources using by mapping database file.
		/// </summary>
		public void Dispose ()
		{
			// Clearing the flag then signaling lets the writer thread drain the queue and leave
			// its loop.
			_runningBatch = false;
			if (_batchEvent != null) {
				_batchEvent.Set ();
			}

            if (_fileBatch != null)
            {
                // Every per-file DbBatch is disposed and the dictionary cleared before the writer
                // thread is joined.
                foreach (var fileBatch in _fileBatch)
                {
                    fileBatch.Value.Dispose();
                }
                _fileBatch.Clear();
            }
            System.Threading.Thread.Sleep (50);
			if (_batchThread != null) {
				// Join waits until the queue has been drained, so the connection is closed only
				// after the last map write.
				_batchThread.Join ();
			}
			_dbMapConnection.Close ();
		}
		#endregion
	}
}
