namespace IIQInvestService
{
    /// <summary>
    /// A message between the gateway and its client (the front end), carried as JSON (see mellaRex.JSONTools):
    /// the client's requests and the gateway's answers and notifications.
    /// </summary>
    public class BaseAspenMessage
    {
        public string ClientSessionID;
    }
}
