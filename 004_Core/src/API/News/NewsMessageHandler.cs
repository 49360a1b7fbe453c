/*
 * Base for news handlers. Each instance gets a process-unique ID and a pair of DQDelegate
 * callbacks that a subclass registers. The static part loads category definitions from a
 * comma-separated text file into one shared NewsCategoryFactory and keeps the outcome of the last
 * attempt in loadErrorString. A load builds a temporary factory and replaces the shared one only
 * after every line parses and is added and the audit passes. If the load fails and no factory
 * exists yet, a factory holding all categories is installed instead.
 */
namespace SelreVel.Core.API.News
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;
    using SelreVel.Core.API.Util;
    using SelreVel.Logging;
    using SelreVel.Core.API.Main;

    public abstract class NewsMessageHandler
    {
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Interlocked.Increment returns the new value, so the first handler gets ID 2, and IDs
        /// stay unique even when handlers are built on several threads.
        /// </summary>
        private static int NextNewsHandlerId = 1;

        private DQDelegate OnNewsNoticeDelegate = null;
        private DQDelegate OnNewsResponseDelegate = null;

        private int id = 0;

        /// <summary>
        /// Shared by all handlers. It holds the outcome text of the most recent init or load and is
        /// null until one runs.
        /// </summary>
        private static string loadErrorString = null;
        protected static NewsCategoryFactory  newsCategoryFactory = null;

        public NewsMessageHandler()
        {
            id = System.Threading.Interlocked.Increment(ref NextNewsHandlerId);
        }
        internal int ID  { get { return id; } }

        /// <summary>
        /// Subclasses call this to register their notice and response callbacks. Until then both
        /// properties return null.
        /// </summary>
        protected void initMessageDelegates(DQDelegate OnNewsNoticeDelegate, DQDelegate OnNewsResponseDelegate)
        {
            this.OnNewsNoticeDelegate = OnNewsNoticeDelegate;
            this.OnNewsResponseDelegate = OnNewsResponseDelegate;
        }

        internal DQDelegate NewsNoticeDelegate
        {
            get { return OnNewsNoticeDelegate; }
        }

        internal DQDelegate NewsResponseDelegate
        {
            get { return OnNewsResponseDelegate; }
        }

        public static string LoadErrorString { get { return loadErrorString; } }

        /// <summary>
        /// QM_CATEGORY is the zero value, meaning neither the keyword bit nor the full-text bit is
        /// set.
        /// </summary>
        [Flags]
        protected enum QueryMode
        {
            QM_CATEGORY = 0,
            QM_KEYWORD = 2,
            QM_FULLTEXT = 4
        };

        /// <summary>
        /// The file path is the install support directory plus a localized file name. Loading runs
        /// only while no factory exists. After a failed load that installed the fallback factory, a
        /// later call returns true without reading the file again.
        /// </summary>
        internal static bool InitNewsCategories()
        {
            loadErrorString = "Load Success";
            if (newsCategoryFactory == null)
            {
                if (!LoadNewsCategories(UberMgr.Instance.CoreMain.InstallSupportDir + System.IO.Path.DirectorySeparatorChar + CoreMain.GetLocalizedString("NewsCategoryFile")))
                {
                    log.Error("NewsCategory init failed : " + loadErrorString);
                        return false;
                }
            }
            return true;
        }
        public static NewsCategoryFactory NewsCategoryFactory
        {
            get { return newsCategoryFactory; }
        }
        /// <summary>
        /// A backslash makes the next character literal, and only unescaped commas split fields.
        /// Empty fields are dropped, so the positions of later fields shift. Example: the input
        /// 1,\,x,,Name gives "1", ",x" and "Name". A trailing lone backslash is discarded.
        /// </summary>
        private static String[] CustomSplit( string line)
        {
            List<string> sl = new List<string>();
            if (line == null || line.Length == 0)
            {
                return sl.ToArray();
            }
            StringBuilder sb = new StringBuilder();
            bool echeck = false;
            foreach (char c in line)
            {
                if (c == ('\\') && !echeck)
                {
                    echeck = true;
                    continue;
                }
                if (c == (',') && !echeck)
                {
                    if (sb.Length > 0)
                    {
                        sl.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                }
                else
                {
                    sb.Append(c);
                }
                echeck = false;
            }
            if (sb.Length > 0)
            {
                sl.Add(sb.ToString());
            }
            return sl.ToArray();
        }
        /// <summary>
        /// Expected fields are: feed number, category code, name, then optional keywords. Any
        /// failure sets loadErrorString and returns null. That includes a bad integer, an unknown
        /// feed, or a category field that is empty or holds only a quote; the resulting exception
        /// is caught below.
        /// </summary>
        private static NewsCategory ParseLine(string line)
        {
            try
            {
                string[] tokens = CustomSplit(line);

                if (tokens.Length < 3)
                {
                    loadErrorString = "NewsCategory:ParseLine line does not contain minimum elements: " + line;
                    log.Error(loadErrorString);
                    return null;
                }

                AspenFeed feed = AspenFeed.getFeed(int.Parse(tokens[0].Trim()));

                if (feed == AspenFeed.BAD_FEED)
                {
                    loadErrorString = "NewsCategory:ParseLine unknown feed in line : " + line;
                    log.Error(loadErrorString);
                    return null;
                }


                string cat = tokens[1].Trim();
                int catch_code = 0;

                // A code written with a leading quote uses the numeric value of the next
                // character: 'A gives 65. Anything after that character is ignored.
                if (cat[0] == '\'')
                {
                    catch_code = cat[1];
                }
                else
                {
                    catch_code = int.Parse(cat);
                }

                string name = tokens[2].Trim();

                List<string> kws = new List<string>();

                // Parse keywords
                for (int idx = 3; idx < tokens.Length; idx++)
                {
                    // Keywords start at the fourth field, and ones that are blank after trimming
                    // are skipped.
                    string kw = tokens[idx].Trim();
                    if (kw != null && kw.Length > 0) kws.Add(kw);
                }
                return new NewsCategory(feed, name, catch_code, kws);
            }
            catch (Exception e)
            {
                loadErrorString = "NewsCategory:ParseLine error parsing line : " + line;
                log.Error(loadErrorString);
                log.Error(e, e);
                return null;
            }
        }
        /// <summary>
        /// Returns false on a missing file, on the first line that fails to parse or add, on a
        /// failed audit, or on an exception. Lines are trimmed, and blank lines and lines starting
        /// with # are skipped.
        /// </summary>
        public static bool LoadNewsCategories(string fullpath)
        {
            try
            {
                bool ret = true;
                // A partly read file therefore never replaces the factory already in use.
                NewsCategoryFactory tempNewsCategoryFactory = new NewsCategoryFactory();

                if (!System.IO.File.Exists(fullpath))
                {
                    loadErrorString = "File \"" + fullpath + "\" not found.";
                    if (newsCategoryFactory == null)
                    {
                        newsCategoryFactory = new NewsCategoryFactory();
                        newsCategoryFactory.CreateAllCategories();
                    }
                    return false;
                }
                // The file is read with the platform default encoding rather than a fixed one.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fullpath, Encoding.Default))
                {

                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        if (line.Length == 0 || line[0] == '#')
                        {
                            continue;
                        }
                        NewsCategory news = ParseLine(line);

                        if (news == null)
                        {
                            ret = false;
                            break;
                        }

                        if (!tempNewsCategoryFactory.AddCategory(news))
                        {
                            ret = false;
                            loadErrorString = "Failed to add category for line: " + line;
                            break;
                        }
                    }
                }
                if (ret)
                {
                    // Audit receives loadErrorString by reference and can replace it with its own
                    // message.
                    ret = tempNewsCategoryFactory.Audit(ref loadErrorString);
                }

                if (ret)
                {
                    // FinishLoad runs before the new factory is assigned to the shared field.
                    tempNewsCategoryFactory.FinishLoad();
                    newsCategoryFactory = tempNewsCategoryFactory;
                }
                else if (newsCategoryFactory == null)
                {
                    // The fallback is built only when nothing has loaded before; an earlier good
                    // factory stays in place after a failed reload.
                    newsCategoryFactory = new NewsCategoryFactory();
                    newsCategoryFactory.CreateAllCategories();
                }
                return ret;
            }
            catch (Exception e)
            {
                // This path installs no fallback, so the shared factory can still be null
                // afterwards.
                log.Warn(e.Message);
                loadErrorString = "Internal error during load";
                return false;
            }
        }
    }
}
