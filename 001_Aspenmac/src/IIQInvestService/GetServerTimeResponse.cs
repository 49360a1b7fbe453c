using System;

namespace IIQInvestService
{
    /// <summary>The answer to the client's GetServerTimeRequest: the server's time in UTC.</summary>
    public class GetServerTimeResponse : BaseAspenMessage
    {
        public DateTime ServerTime;
    }
}
