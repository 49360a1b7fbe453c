using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.News
{
    /// <summary>
    /// A category of news of a feed: its name, the code the server marks its stories with, and keywords that also
    /// put a story into it.
    /// </summary>
    public class NewsCategory
    {
        /// <summary>The code of the category that takes every story.</summary>
        public const int ALL_CODE = -1;
        /// <summary>The feed of the all-stories category when the file names none: the real-time feed.</summary>
        public const int REAL_TIME_FEED = 1;

        private readonly AspenFeed feed;
        private readonly string name;
        private readonly int code;
        private readonly List<string> keywords;

        public NewsCategory(AspenFeed feed, string name, int code, List<string> keywords)
        {
            this.feed = feed;
            this.name = name;
            this.code = code;
            this.keywords = keywords ?? new List<string>();
        }

        public AspenFeed Feed { get { return feed; } }
        public string Name { get { return name; } }
        public int Code { get { return code; } }
        public IList<string> Keywords { get { return keywords; } }

        public bool IsAll
        {
            get { return code == ALL_CODE; }
        }

        /// <summary>True when a story with the category code or the keywords falls in this category.</summary>
        public bool Matches(int storyCode, string text)
        {
            if (IsAll || storyCode == code)
                return true;
            if (text == null)
                return false;
            foreach (string kw in keywords)
            {
                if (text.IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>The news categories, as the categories file lists them (one with all stories always there).</summary>
    public class NewsCategoryFactory
    {
        private readonly List<NewsCategory> categories = new List<NewsCategory>();
        private NewsCategory all;
        private bool finished;

        public bool AddCategory(NewsCategory category)
        {
            if (finished || category == null)
                return false;
            if (categories.Exists(c => c.Feed == category.Feed && c.Code == category.Code))
                return false;
            categories.Add(category);
            return true;
        }

        /// <summary>Checks the categories: each has a name; false with the reason otherwise.</summary>
        public bool Audit(ref string error)
        {
            foreach (NewsCategory c in categories)
            {
                if (string.IsNullOrEmpty(c.Name))
                {
                    error = "News category without a name, code " + c.Code;
                    return false;
                }
            }
            return true;
        }

        /// <summary>Closes the list; the all-stories category is added when the file had none.</summary>
        public void FinishLoad()
        {
            if (categories.Find(c => c.IsAll) == null)
                categories.Insert(0, new NewsCategory(AspenFeed.getFeed(NewsCategory.REAL_TIME_FEED), "All", NewsCategory.ALL_CODE, null));
            all = categories.Find(c => c.IsAll);
            finished = true;
        }

        /// <summary>The categories when no file could be read: the all-stories one.</summary>
        public void CreateAllCategories()
        {
            categories.Clear();
            finished = false;
            FinishLoad();
        }

        public NewsCategory AllCategory()
        {
            return all;
        }

        public IList<NewsCategory> Categories
        {
            get { return categories; }
        }
    }
}
