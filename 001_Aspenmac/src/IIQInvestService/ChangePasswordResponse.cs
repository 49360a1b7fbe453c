namespace IIQInvestService
{
    /// <summary>The answer to the client's ChangePasswordRequest (ErrorCode 0: changed).</summary>
    public class ChangePasswordResponse : BaseAspenMessage
    {
        public int ErrorCode;
        public string ErrorMessage;
    }
}
