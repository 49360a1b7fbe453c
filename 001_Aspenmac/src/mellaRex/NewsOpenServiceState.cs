namespace mellaRex
{
    /// <summary>The state of the client's news service on the server.</summary>
    public enum NewsOpenServiceState
    {
        Closed,
        Opening,
        Opened
    }
}
