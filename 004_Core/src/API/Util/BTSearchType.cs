namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// How the server searches its b-tree for a key (a page, a fund record...): the key itself, or the
    /// one before or after it.
    /// </summary>
    public class BTSearchType
    {
        public enum ScanType
        {
            EQUAL = 0, GREATER_EQUAL = 1, GREATER = 2, LESS_EQUAL = 3, LESS = 4, FIRST = 5, LAST = 6
        }

        public static readonly BTSearchType Equal = new BTSearchType(ScanType.EQUAL);

        private readonly ScanType scanType;

        public BTSearchType(ScanType scanType)
        {
            this.scanType = scanType;
        }

        public ScanType Scan
        {
            get { return scanType; }
        }

        /// <summary>The value the request carries.</summary>
        public int SearchVal
        {
            get { return (int)scanType; }
        }

        public override string ToString()
        {
            return scanType.ToString();
        }
    }

    /// <summary>The kinds of the fix-format pages.</summary>
    public static class FFSnapshot
    {
        public const int KEY_PAGE = 0;
        public const int TITLE_PAGE = 1;
    }
}
