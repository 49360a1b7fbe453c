/*
 * Names the one-byte service codes that request classes write at SERVICE_OFFSET. They are int
 * constants, so a constructor that takes the service as a byte needs a cast, as GetNewsIndexRqst
 * does with (byte) ServiceCode.GET_NEWS_INDEX.
 */
namespace SelreVel.Core.Msg
{
	/// <summary>The service codes (header offset 4) of the requests, as the request classes write them.</summary>
	internal static class ServiceCode
	{
		/// <summary>
		/// Every value fits in a byte, the highest being 145. A new code above 255 would lose its
		/// high bits in that cast, and codes 110 to 117 are already used by ClientDataMsgType.
		/// </summary>
		internal const int GET_SERVER_VERSION = 0;
		internal const int INVALIDATE = 2;
		internal const int GET_SERVER_INFO = 3;
		internal const int GET_SERVER_TIME = 4;
		internal const int GET_SERVER_TIME_ZONE_TEXT = 5;
		internal const int GET_HOLIDAYS = 6;
		internal const int GET_EXCHANGE_INFO = 7;
		internal const int GET_CONTRACT = 10;
		internal const int STOP_UPDATES = 14;
		internal const int GET_SYMBOL = 16;
		internal const int QMACROS = 17;
		internal const int GET_TICKS = 18;
		internal const int GET_BARS = 19;
		internal const int SET_NEWS_WATCH = 20;
		internal const int GET_NEWS_INDEX = 21;
		internal const int GET_STORY_INFO = 22;
		internal const int GET_NEWS_STORY = 24;
		internal const int GET_NUMBERED_STORY = 25;
		internal const int GET_FF = 26;
		internal const int GET_DTN_NEWS_CATEGORIES = 57;
		internal const int VALIDATE = 75;
		internal const int GET_FUND = 84;
		internal const int THAI_NEWS = 97;
		internal const int SERIAL_KEEP_ALIVE = 100;
		internal const int FIND_MULTIPLE = 101;
		internal const int GET_XTICKER = 103;
		internal const int GET_PREDEF_XTICKER = 104;
		internal const int GET_BARS_NATIVE = 144;
		internal const int BLACKBOX = 145;
	}
}
