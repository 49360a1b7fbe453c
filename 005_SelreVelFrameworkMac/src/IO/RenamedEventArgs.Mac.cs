/*
 * Rename event data that adds the old name, whose full path is joined from the same directory as
 * the new name.
 */
using System;
using System.IO;

namespace SelreVel.IO
{
    public class RenamedEventArgs : FileSystemEventArgs
    {
        public String OldFullPath { get; private set; }
        public String OldName { get; private set; }

        public RenamedEventArgs(WatcherChangeTypes changeType, String directory, String name, String oldName)
            : base(changeType, directory, name)
        {
            OldName = oldName;
            // For example, "/d" and old name "b.txt" give "/d/b.txt".
            OldFullPath = Path.Combine(directory, oldName);
        }
    }
}
