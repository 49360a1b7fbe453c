/*
 * Carries the outcome of a client-data request in one of three shapes: a bare success flag, file
 * data, or file information, the last two always successful. Only the constructors set the
 * properties, so a response never changes after it is made.
 */
namespace SelreVel.IO
{
    /// <summary>
    /// The answer to an <see cref="IClientDataHandler"/> request: success, the file's data, or its file info.
    /// </summary>
    public class ClientDataResponse
    {
        public ClientDataResponse(bool success)
        {
            Success = success;
        }

        public ClientDataResponse(byte[] data)
        {
            Success = true;
            Data = data;
        }

        /// <summary>
        /// The two modification-date halves are stored as given; Data stays null in this shape.
        /// </summary>
        public ClientDataResponse(bool fileExists, bool isDirectory, long modDateLow, long modDateHigh, long fileSize)
        {
            Success = true;
            FileExists = fileExists;
            IsDirectory = isDirectory;
            ModDateLow = modDateLow;
            ModDateHigh = modDateHigh;
            FileSize = fileSize;
        }

        public bool Success { get; private set; }
        public byte[] Data { get; private set; }
        public bool FileExists { get; private set; }
        public bool IsDirectory { get; private set; }
        public long ModDateLow { get; private set; }
        public long ModDateHigh { get; private set; }
        public long FileSize { get; private set; }
    }
}
