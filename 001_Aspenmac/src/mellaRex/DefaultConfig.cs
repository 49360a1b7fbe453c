/*
 * Static, mutable settings shared across the process: the session-monitor interval, the queue pull
 * size, the server timeout, bar widths in minutes, per-width caps on re-requests, and response
 * flag bits.
 */
namespace mellaRex
{
    public class DefaultConfig
    {
        public static int MONTIOR_SESSION_INTERVAL_IN_SECOND = 30;
        public static int MAX_DATA_IN_QUEUE_PULL = 200;
        public static int ServerIntradayBarWidth = 15;
        public static int ServerRequestTimeoutMillis = 240000;
        /// <summary>
        /// There are 1440 minutes in a day; widths that are whole multiples of this, above it, are
        /// treated as multi-day bars.
        /// </summary>
        public static int SERVER_DAILY_BAR = 24 * 60;

        public static int MAX_DAY_OF_REQUEST = 180;
        public static int MAX_WEEK_OF_REQUEST = 260;
        public static int MAX_MONTH_OF_REQUEST = 60;
        public static int MAX_QUARTER_OF_REQUEST = 20;
        public static int MAX_INTRADAY_OF_REQUEST = 60;
        public static int MAX_YEAR_OF_REQUEST = 70;
        public static int MAX_GAP_REQUEST = 10;
        public static int REQUEST_BACK_DAY = -200;
        public static int DAY_IN_PER_YEAR = 365;
        /// <summary>
        /// 1441–1444 sit just past the daily 1440 and act as codes, not minute counts, so none of
        /// them is a multiple of 1440.
        /// </summary>
        public static int BAR_WIDTH_WEEK = 1441;
        public static int BAR_WIDTH_MONTH = 1442;
        public static int BAR_WIDTH_QUARTER = 1443;
        public static int BAR_WIDTH_YEAR = 1444;
        public static short FLAG_TOTAL_EXACT = 1;
        public static short FLAG_FIRST_RESPONSE = 4;
        public static short FLAG_LAST_RESPONSE = 16;
        public static short FLAG_END_OF_SEARCH = 32;
        public static ushort FLAG_UPDATE_MESSAGE = 128 + 1;
        public static ushort FLAG_DELETE_MESSAGE = 128 + 2;
        public static ushort FLAG_MODIFY_MESSAGE = 128 + 4;
    }
}
