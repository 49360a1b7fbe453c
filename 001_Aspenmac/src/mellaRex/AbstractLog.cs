namespace mellaRex
{
    /// <summary>The gateway's log: the kinds of line it writes (ServerHandler.OnLog).</summary>
    public abstract class AbstractLog
    {
        public enum Type
        {
            Debug,
            Info,
            Warn,
            Error
        }
    }
}
