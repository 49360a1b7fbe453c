namespace mellaRex
{
    /// <summary>
    /// The counts of one client bar request: server requests sent and answered, answers sent to
    /// the client, and the times the server had nothing (the request gives up at DefaultConfig's limits).
    /// </summary>
    public class TempCounter
    {
        public int rqstCounter;
        public int respCounter;
        public int responseToClient;
        public int counterFor5year;
    }
}
