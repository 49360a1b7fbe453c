using System;
using System.IO;

namespace SelreVel.IO
{
    public class RenamedEventArgs : EventArgs
    {
        public String OldFullPath { get; private set; }
        public String OldName { get; private set; }

        public RenamedEventArgs(WatcherChangeTypes changeType, String directory, String name, String oldName)
        {
            OldName = oldName;
            OldFullPath = Path.Combine(directory, oldName);
        }
    }
}
