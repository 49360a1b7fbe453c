using System;

namespace IIQInvestService
{
    /// <summary>The client asks for the story of a news headline of its news session.</summary>
    public class StoryRequest : BaseAspenMessage
    {
        public string NewsID;
        public int SessionID;
        public int SEQ;
        public DateTime HeadlineDisplayTime;
        public string Expression;
    }
}
