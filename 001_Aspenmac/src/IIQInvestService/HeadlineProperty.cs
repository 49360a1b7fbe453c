/*
 * A plain data holder with no logic; its NewsID and DisplayTime correspond to the NewsID and
 * HeadlineDisplayTime fields of StoryRequest.
 */
using System;

namespace IIQInvestService
{
    /// <summary>One news headline of a HeadlineResponse.</summary>
    public class HeadlineProperty
    {
        public string NewsID;
        public string Headline;
        public DateTime DisplayTime;
        public string ProductCode;
        public string Symbol;
        public string Categories;
        public string Keywords;
    }
}
