using System.Collections.Generic;

namespace IIQInvestService
{
    /// <summary>News headlines for the client (an answer of its news session, or one headline as it comes).</summary>
    public class HeadlineResponse : BaseAspenMessage
    {
        public int ErrorCode;
        public string ErrorMessage;
        public int SessionID;
        public int TurnAround;
        public int Flag;
        public bool IsAlert;
        public int Count;
        public List<HeadlineProperty> News;
    }
}
