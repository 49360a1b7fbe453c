/*
 * Event data for one file system change: it stores the change kind and the bare name, and builds
 * the full path once at construction.
 */
using System;
using System.IO;

namespace SelreVel.IO
{
    public class FileSystemEventArgs : EventArgs
    {
        public WatcherChangeTypes ChangeType { get; private set; }

        public String FileName { get; private set; }

        public String FullPath { get; private set; }

        public FileSystemEventArgs(WatcherChangeTypes changeType, String directory, String name)
        {
            ChangeType = changeType;
            FileName = name;
            // For example, directory "/tmp" and name "a.txt" give "/tmp/a.txt".
            FullPath = Path.Combine(directory, name);
        }
    }
}
