/*
 * Serializes writes to one SQLite database file through a single background thread. The
 * constructor opens or creates the file: it creates the bar and date tables for a new file, or
 * adds the BM column to BBB in an existing one, and then starts the worker. EnqueueItem puts a
 * DbBatchContext on a concurrent queue and signals an event. The worker drains the queue and
 * dispatches each item by its State. Dispose stops the worker once the queue is drained, while
 * Delete also skips any remaining items and removes the file.
 */
using SQLite;
using SQLiteEntity.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace SQLiteEntity
{
    public class DbBatch
    {
        private SQLiteConnection _dbConnection;
        private string _dbSource;
        private ConcurrentQueue<DbBatchContext> _itemQueue;
        private Thread _batchThread;
        private AutoResetEvent _batchEvent;
        private bool _runningBatch;
        /// <summary>
        /// Starts false and only AddOrUpdateItem sets it true, so IsComplete stays false until an
        /// Add or Update item has been written.
        /// </summary>
        private bool _done;
        /// <summary>
        /// Set by Delete: the worker stops dequeuing, leaves the remaining items and removes the
        /// database file when it exits.
        /// </summary>
        private bool _delete;
        
        public SQLiteConnection DbConnection { get { return _dbConnection; } }

        public bool IsComplete()
        {
            return _itemQueue.Count == 0 && _done == true;
        }

        public DbBatch(string dbPath, int fileId)
        {
            _dbSource = dbPath;
            var dbExists = File.Exists(_dbSource);
            // FullMutex puts the connection in serialized mode, so it can be shared between the
            // worker and callers of DbConnection.
            _dbConnection = new SQLiteConnection(_dbSource, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
            if (dbExists == false)
            {
                //If create flags are used with a database connection to a file which doesn't exist, 
                //these calls will attempt to create the necessary DB tables, 
                //if they do not exist, and attempt to determine the schema from any existing DB tables. 
                _dbConnection.CreateTables<BarEntity, DateEntity>();
            }
            else
            {
                SQLiteCommand cmd = new SQLiteCommand(_dbConnection);
                // Counts columns named BM in table BBB; zero means the existing file lacks it, so
                // it is added in place.
                cmd.CommandText = @"select count(*) from pragma_table_info('BBB') where name='BM';";
                int columnCount = cmd.ExecuteScalar<int>();
                if (columnCount == 0)
                {
                    cmd.CommandText = @"ALTER TABLE BBB ADD COLUMN BM INTEGER;";
                    cmd.ExecuteNonQuery();
                }
            }

            _itemQueue = new ConcurrentQueue<DbBatchContext>();
            _runningBatch = true;
            _batchEvent = new AutoResetEvent(false);
            _batchThread = new Thread(ProcessBatchThread);
            _batchThread.Name = "DbBatch_" + fileId.ToString();
            _batchThread.Start();
        }
        public void EnqueueItem(int symbolId, List<BarEntity> barEntities, List<DateEntity> dateEntities, object closure, BatchState state = BatchState.Add)
        {
            DbBatchContext dbCtx = new DbBatchContext()
            {
                SymbolID = symbolId,
                BarItems = barEntities,
                DateTimeItems = dateEntities,
                Closure = closure,
                State = state
            };

            // Only Add items clear _done, so IsComplete turns false as soon as new data is queued;
            // Remove and Execute items leave it unchanged.
            if (state == BatchState.Add) _done = false;  // reset only for first record of a file        

            _itemQueue.Enqueue(dbCtx);
            // Several Sets before a wait release it only once, which is enough because each pass
            // drains the whole queue.
            _batchEvent.Set();
        }

        private void ProcessBatchThread()
        {
            // && binds tighter than ||, so after Dispose the loop keeps draining the remaining
            // items and then exits, unless _delete is set.
            while (_runningBatch || !_delete && !_itemQueue.IsEmpty)
            {
               
                DbBatchContext dbCtx = null;
                // Checking _delete before each dequeue stops processing right after a Delete item.
                while (!_delete && _itemQueue.TryDequeue(out dbCtx))
                {
                    //add, update, remove, delete or execute
                    if (dbCtx.State == BatchState.Add || dbCtx.State == BatchState.Update) AddOrUpdateItem(dbCtx);
                    else if (dbCtx.State == BatchState.Remove) RemoveItem(dbCtx);
                    else if (dbCtx.State == BatchState.Delete) Delete();
                    else if (dbCtx.State == BatchState.Execute) Execute(dbCtx);

                }
                
                // After Dispose there is no wait, so the loop re-checks its condition instead of
                // blocking.
                if (_runningBatch) _batchEvent.WaitOne();

            }

            if (_delete)
            {
                File.Delete(_dbSource);
                _delete = false;
            }
            _itemQueue = null;
        }

        /// <summary>
        /// Writes all bar and date rows of one item in one transaction, replacing rows with equal
        /// primary keys. A null list throws and the whole item is rolled back; _done becomes true
        /// even on failure.
        /// </summary>
        private void AddOrUpdateItem(DbBatchContext dbCtx)
        {
            _done = false;
            if (_dbConnection != null)
            {
                try
                {
                    _dbConnection.BeginTransaction();

                    foreach (var barItem in dbCtx.BarItems)
                    {
                        _dbConnection.InsertOrReplace(barItem);
                    }

                    foreach (var dateItem in dbCtx.DateTimeItems)
                    {
                        _dbConnection.InsertOrReplace(dateItem);
                    }

                    if (dbCtx.Closure != null && dbCtx.Closure is GetBarsResponseMessage)
                        (dbCtx.Closure as GetBarsResponseMessage).StampCompleteTime = DateTime.Now;

                    _dbConnection.SaveTransactionPoint();

                    _dbConnection.Commit();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[DbBatch] ProcessBatch error:{0}", e.Message);
                    _dbConnection.Rollback();
                }
            }
            _done = true;
        }

        /// <summary>
        /// A null Closure removes every bar width for the symbol; otherwise it must be a boxed
        /// ushort, or the cast throws and the catch rolls back. Example: SymbolID 7 with (ushort)2
        /// deletes only rows where SymbolId is 7 and BarWidthType is 2.
        /// </summary>
        private bool RemoveItem(DbBatchContext dbCtx)
        {
            bool result = true;
            try
            {
                if (!_dbConnection.IsInTransaction) _dbConnection.BeginTransaction();
                
                if (dbCtx.Closure == null) 
                { 
                    _dbConnection.Table<BarEntity>().Delete(barItem => barItem.SymbolId == dbCtx.SymbolID); 
                    _dbConnection.Table<DateEntity>().Delete(dateItem => dateItem.SymbolId == dbCtx.SymbolID); 
                }
                else 
                { 
                    ushort dbBarWidthType = (ushort)dbCtx.Closure; 
                    _dbConnection.Table<BarEntity>().Delete(barItem => barItem.SymbolId == dbCtx.SymbolID && barItem.BarWidthType == dbBarWidthType);
                    _dbConnection.Table<DateEntity>().Delete(dateItem => dateItem.SymbolId == dbCtx.SymbolID && dateItem.BarWidthType == dbBarWidthType);
                }              
                
                _dbConnection.SaveTransactionPoint();
                _dbConnection.Commit();
            }
            catch (Exception e)
            {
                Console.WriteLine("[DbBatch] RemoveItem error:{0}", e.Message);
                _dbConnection.Rollback();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// When this runs on the worker as a queued item, Dispose skips the Join and the worker
        /// exits and deletes the file; when called from another thread, it waits for that exit.
        /// </summary>
        public bool Delete()
        {
            bool result = true;
            try
            {
                _delete = true;
                Dispose();
            }
            catch(Exception e)
            {
                result = false;
                Console.WriteLine("[DbBatch] Delete error:{0}", e.Message);
            }
            return result;
        }

        /// <summary>
        /// Runs each SQL string in one transaction, then empties and drops the list; a null Closure
        /// returns true without doing anything.
        /// </summary>
        private bool Execute(DbBatchContext dbCtx)
        {
            bool result = true;
            try
            {
                if (dbCtx.Closure != null)
                {
                    DbCommands dbCmd = dbCtx.Closure as DbCommands;
                    _dbConnection.BeginTransaction();
                    foreach (string cmd in dbCmd.Commands)
                    {
                        _dbConnection.ExecuteScalar<Int32>(cmd);
                    }
                    _dbConnection.SaveTransactionPoint();
                    _dbConnection.Commit();
                    dbCmd.Commands.Clear();
                    dbCmd.Commands = null;
                }
            }
            catch(Exception e)
            {
                result = false;
                Console.WriteLine("[DbBatch] Execute error:{0}", e.Message);
                _dbConnection.Rollback();
            }
            return result;
        }

        /// <summary>
        /// Join is skipped on the worker itself, where it would wait on its own thread forever.
        /// </summary>
        public void Dispose()
        {
            _runningBatch = false;
            _batchEvent.Set();
            if (Thread.CurrentThread != _batchThread) _batchThread.Join();
            _dbConnection.Close();
        }
    }

    /// <summary>
    /// Closure depends on State: an optional GetBarsResponseMessage for Add and Update, null or a
    /// ushort width for Remove, DbCommands for Execute.
    /// </summary>
    public class DbBatchContext
    {
        public int SymbolID;
        public List<BarEntity> BarItems;
        public List<DateEntity> DateTimeItems;
        public object Closure;
        public BatchState State;

        public DbBatchContext() { State = BatchState.Add; }
    }

    public class DbCommands 
    {
        public List<string> Commands;
        public DbCommands() { Commands = new List<string>(); }
    }

}
