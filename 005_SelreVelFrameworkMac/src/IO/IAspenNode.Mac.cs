namespace SelreVel.IO
{
    /// <summary>
    /// Abstraction of a file or directory on any file system.
    /// </summary>
    public interface IAspenNode
    {
        /// <summary>
        /// True if node is a folder.
        /// </summary>
        bool IsDirectory { get; }

        /// <summary>
        /// True if this process has read permission.
        /// </summary>
        bool IsReadPermission { get; }
        /// <summary>
        /// True if this process has write permission.
        /// </summary>
        bool IsWritePermission { get; }
    

        /// <summary>
        /// Gets the string representing the extension part of the fileName. 
        /// Files have an extension, including a leading period (".").
        /// Directories will not have an extension and will return an empty string.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Returns the full path. If the path is a file, returns the file name.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Name of the file or directory.
        /// </summary>
        string Name { get; }
            
        /// <summary>
        /// Get the file or directory description. If file or directory does 
        /// not have a description, then returns the file or directory name.
        /// </summary>
        string Description { get; }

        #region [   Fundamental File IO API    ]
        /// <summary>
        /// Delete the entry.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        /// <param name="errString">Error string or empty on success.</param>
        bool Delete(out string errString);
        #endregion


        /// <summary>
        /// Rename this node. If successful, returns this node, otherwise null.
        /// </summary>
        /// <returns></returns>
        /// <param name="newPath">New path, including file name.</param>
        /// <param name="errString">Error string or empty on success.</param>
        IAspenNode Rename(string newPath, out string errString);
    }
}
