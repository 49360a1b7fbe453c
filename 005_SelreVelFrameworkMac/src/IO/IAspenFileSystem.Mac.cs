using System.Collections.Generic;

namespace SelreVel.IO
{
    /// <summary>
    /// This interface defines an instance of a user's file system.
    /// </summary>
    public interface IAspenFileSystem
    {
        #region [   Fundamental File IO API    ]
        /// <summary>
        /// Gets the paths of all files contained within the specified path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="recursive">Search recursive, or just within this directory.</param>
        /// <param name="errString">Error string or empty on success.</param>
        /// <returns>List of files/directories in path or null if an error occured.</returns>
        List<IAspenNode> GetDirectoryListing(string path, bool recursive, out string errString);

        /// <summary>
        /// Gets information about a path on the file system.

        /// </summary>
        /// <returns>The file info object, or null if something is wrong.</returns>
        /// <param name="path">Path of the file or directory.</param>
        /// <param name="errString">Error string or empty on success.</param>
        AspenFileInfo GetFileInfo(string path, out string errString);

        /// <summary>
        /// Create a new directory.
        /// </summary>
        /// <param name="path">Path to the directory to create.</param>
        /// <param name="errString">Error string or empty on success.</param>
        /// <returns>The directory node, or null on an error.</returns>
        IAspenDirectory CreateDirectory(string path, out string errString);

        /// <summary>
        /// Create a new file.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <param name="errString">Error string or empty on success.</param>
        /// <returns></returns>
        IAspenFile CreateFile(string path, out string errString);

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns></returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Returns whether the specified path exists and refers to a file.
        /// 
        /// Note that this method will return false if the specified path exists, but 
        /// refers to a directory.  If the caller may be expecting a directory, call
        /// DirectoryExists to determine whether a directory exists at the specified path.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns></returns>
        bool FileExists(string path);

         /// <summary>
        /// Copy the source file to a different path.
        /// </summary>
        /// <param name="sourceFile">Source file to copy.</param>
        /// <param name="destFilePath">Destination path for the file.</param>
        /// <param name="errString">Error string or empty on success.</param>
        /// <returns>The new file, or null on an error.</returns>
        IAspenFile CopyFile(IAspenFile sourceFile, string destFilePath, out string errString);


        /// <summary>
        /// If the path is relative, or contains environment variables,
        /// expands the expression and returns a full path that can be
        /// used with file commands. If the path does not expand, returns null.
        /// </summary>
        /// <param name="path">Path to expand.</param>
        /// <returns>The path or null on an error.</returns>
        string ExpandPath(string path);
        #endregion


        #region [  FileSystemWatcher Methods  ]
        /// <summary>
        /// The four watcher events match the Created, Changed, Deleted and Renamed flags of
        /// WatcherChangeTypes. Created, Changed and Deleted share FileSystemEventHandler, whose
        /// arguments carry one ChangeType and a FullPath built from the directory joined with the
        /// name. Nothing in this interface starts, stops or scopes the watching, so which paths
        /// raise these events and when depends on the implementation.
        /// </summary>
        event FileSystemEventHandler Created;
        event FileSystemEventHandler Changed;
        event FileSystemEventHandler Deleted;
        /// <summary>
        /// Renamed has its own handler type, so subscribing to the other three events does not
        /// report renames. A subscriber that wants every change must attach to all four.
        /// </summary>
        event RenamedEventHandler Renamed;
        #endregion
    }
}
