namespace IIQInvestService
{
    /// <summary>The client changes its password: logs in again with the new one.</summary>
    public class ChangePasswordRequest : BaseAspenMessage
    {
        public string LoginName;
        public string Password;
        public string NewPassword;
    }
}
