namespace IIQInvestService
{
    /// <summary>The client asks for the Aspen server's name and time.</summary>
    public class GetServerInfoRequest : BaseAspenMessage
    {
    }
}
