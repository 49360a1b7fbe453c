namespace IIQInvestService
{
    /// <summary>The answer of the server's news service when it opens for the client (ErrorCode 0: open), and where stories' files are downloaded.</summary>
    public class OpenNewsServiceResponse : BaseAspenMessage
    {
        public int ErrorCode;
        public string DownloadURL;
    }
}
