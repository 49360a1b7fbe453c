using System;

namespace SelreVel.IO
{
    [Flags]
    public enum WatcherChangeTypes
    {
        Created = 0,
        Deleted = 1,
        Changed = 2,
        Renamed = 3,
        All = 3
    };
}
