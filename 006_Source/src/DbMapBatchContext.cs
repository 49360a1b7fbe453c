/*
 * Holds one queued symbol-map work item: a symbol, file or symbol-info entity, all null by
 * default, plus a State that defaults to Add.
 */
using SQLiteEntity.Models;

namespace SQLiteEntity
{
    public class DbMapBatchContext
    {
        public SymbolEntity SymbolMapItem;
        public FileEntity FileItem;
        public SymbolInfoEntity SymbolInfoItem;
        public BatchState State;

        public DbMapBatchContext()
        {
            SymbolMapItem = null;
            FileItem = null;
            SymbolInfoItem = null;
            State = BatchState.Add;
        }

    }
}
