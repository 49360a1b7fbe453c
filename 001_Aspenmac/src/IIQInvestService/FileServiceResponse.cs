namespace IIQInvestService
{
    /// <summary>
    /// The answer to a client data request: done or not, the file's text or the folder's listing (names
    /// separated by '\0'), or the file's information.
    /// </summary>
    public class FileServiceResponse : BaseAspenMessage
    {
        public string RequestID;
        public bool Success;
        public string Data;
        public bool FileExists;
        public bool IsDirectory;
        public long ModDateLow;
        public long ModDateHigh;
        public long FileSize;

        public FileServiceResponse(string requestID, bool success)
        {
            RequestID = requestID;
            Success = success;
        }

        public FileServiceResponse(string requestID, string data)
            : this(requestID, true)
        {
            Data = data;
        }

        public FileServiceResponse(string requestID, bool fileExists, bool isDirectory, long modDateLow, long modDateHigh, long fileSize)
            : this(requestID, true)
        {
            FileExists = fileExists;
            IsDirectory = isDirectory;
            ModDateLow = modDateLow;
            ModDateHigh = modDateHigh;
            FileSize = fileSize;
        }
    }
}
