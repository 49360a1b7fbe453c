namespace IIQInvestService
{
    /// <summary>The client logs out; told back to it (code and message) when the server logs it out.</summary>
    public class LogoutRequest : BaseAspenMessage
    {
        public string LogoutCode;
        public string LogoutMessage;
    }
}
