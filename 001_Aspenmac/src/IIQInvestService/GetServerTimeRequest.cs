namespace IIQInvestService
{
    /// <summary>The client asks for the Aspen server's time.</summary>
    public class GetServerTimeRequest : BaseAspenMessage
    {
    }
}
