using System;

namespace SelreVel.Core.API.News
{
    /// <summary>
    /// The keywords (a symbol, or several separated by spaces or commas) that the headlines of a news handler must
    /// carry beside its category: the server is asked for the index of the stories with one of them (keyword query),
    /// and a new headline is kept when one of its keywords is one of them. No keywords: every headline.
    /// </summary>
    public class NewsFilter
    {
        /// <summary>
        /// With no keywords, every headline passes, even one whose keywords are null.
        /// </summary>
        public static readonly NewsFilter NoFilter = new NewsFilter("");

        readonly string[] keywords;

        public NewsFilter(string expression)
        {
            // Null counts as empty. Runs of spaces and commas give no empty keywords, so "IBM,,
            // MSFT" gives two keywords and the ServerFilterString "IBM MSFT".
            keywords = (expression ?? "").Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsNoFilter
        {
            get { return keywords.Length == 0; }
        }

        /// <summary>the keywords as the index request carries them</summary>
        public string ServerFilterString
        {
            get { return string.Join(" ", keywords); }
        }

        /// <summary>true when one of the story's keywords is one of the filter's (case ignored)</summary>
        public bool SearchKeywords(string[] storyKeywords)
        {
            // This test comes before the null check, so an empty filter also passes stories that
            // have no keywords.
            if (IsNoFilter)
                return true;
            if (storyKeywords == null)
                return false;
            foreach (string storyKeyword in storyKeywords)
                foreach (string keyword in keywords)
                    if (string.Equals(storyKeyword, keyword, StringComparison.OrdinalIgnoreCase))
                        return true;
            return false;
        }

        public override string ToString()
        {
            return ServerFilterString;
        }
    }
}
