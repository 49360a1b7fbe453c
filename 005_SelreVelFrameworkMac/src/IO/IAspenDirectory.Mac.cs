using System.Collections.Generic;

namespace SelreVel.IO
{
    /// <summary>
    /// Abstraction of a directory on any file system. 
    /// </summary>
    public interface IAspenDirectory : IAspenNode
    {
        /// <summary>
        /// Returns the directory listing for this directory.
        /// </summary>
        /// <returns>The file system entries.</returns>
        List<IAspenNode> GetFileSystemEntries(out string errString);
    }
}
