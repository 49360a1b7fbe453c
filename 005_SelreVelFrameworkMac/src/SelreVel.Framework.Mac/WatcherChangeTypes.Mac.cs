/*
 * Bit flags for kinds of file change; All combines the four, 15.
 */
using System;

namespace SelreVel.IO
{
    [Flags]
    public enum WatcherChangeTypes
    {
        Created = 1,
        Deleted = 2,
        Changed = 4,
        Renamed = 8,
        All = Created | Deleted | Changed | Renamed
    };
}
