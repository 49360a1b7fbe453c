/*
 * Holds what one file-information request returns for a path: whether it is a folder, its size,
 * and its modification time split into a low and a high part, all fixed at construction.
 */
namespace SelreVel.IO
{
    /// <summary>
    /// Information about a path on an <see cref="IAspenFileSystem"/>.
    /// </summary>
    public class AspenFileInfo
    {
        public AspenFileInfo(bool isDirectory, long modDateLow, long modDateHigh, long fileSize)
        {
            IsDirectory = isDirectory;
            ModDateLow = modDateLow;
            ModDateHigh = modDateHigh;
            FileSize = fileSize;
        }

        public bool IsDirectory { get; private set; }
        public long ModDateLow { get; private set; }
        public long ModDateHigh { get; private set; }
        public long FileSize { get; private set; }
    }
}
