/*
 * Maps the type byte of an incoming notice to the class that parses it. The factory reads only
 * that byte at BaseServerNotice.NOTICE_OFFSET and passes the whole buffer to the chosen
 * constructor. Each notice class then reads its own body from the same bytes.
 */
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>
	/// The notice types (header offset 4 of a notice) and the factory that builds
	/// the notice class of each type from the bytes read.
	/// </summary>
	internal static class Notice
	{
		internal const int CONTRACT_UPDATE_NOTICE = 1;
		internal const int HISTORICAL_UPDATE_NOTICE = 4;
		internal const int SYMBOL_CHANGE_NOTICE = 5;
		internal const int NEWS_NOTICE = 2;		// 2, 3 and 21: the news notices as BatchNewsHandler reads them
		internal const int NEWS_NOTIFY_NOTICE = 21;
		internal const int NEWS_DELETE_NOTICE = 3;
		internal const int TIME_SET_NOTICE = 7;
		internal const int FIXED_FORMAT_NOTICE = 8;
		internal const int FEATURE_CHANGE_NOTICE = 9;
		internal const int CLOSURE_NOTICE = 10;
		internal const int EXCHANGE_NOTICE = 11;
		internal const int ALERT_NOTICE = 12;
		internal const int OBJECT_NOTICE = 13;
		internal const int DTN_SEGMENT_LIST_NOTICE = 14;
		internal const int DTN_SEGMENT_DEF_NOTICE = 15;
		internal const int DTN_NEWS_KEYLIST_NOTICE = 16;
		internal const int DTN_SEGMENT_CAT_MAP_NOTICE = 17;
		internal const int DTN_PAGE_NOTICE = 18;
		internal const int DTN_RT_PAGE_NOTICE = 19;
		internal const int DTN_SEGMENT_NOTICE = 20;
		internal const int FUND_UPDATE_NOTICE = 6;
		internal const int JACC_PROFILE_NOTICE = 22;
		internal const int FLEX_CONTRACT_NOTICE = 23;
		internal const int FLEX_DOM_NOTICE = 24;
		internal const int THAI_NEWS_NOTICE = 25;
		internal const int BLACK_BOX_NOTICE = 26;
		internal const int XTICKER_NOTICE = 27;

		/// <summary>
		/// Types with no case here (9, 11, 14 to 20, 22 and 24) and any unknown byte become a plain
		/// BaseServerNotice. A caller therefore cannot assume the result is one of the subclasses.
		/// </summary>
		internal static BaseServerNotice factory (byte [] msg)
		{
			// The switch matches a single byte by value, so the order of the constants above has
			// no effect.
			switch (msg [BaseServerNotice.NOTICE_OFFSET]) {
			case CONTRACT_UPDATE_NOTICE:
				return new ContractUpdateNotice (msg);
			case HISTORICAL_UPDATE_NOTICE:
				return new HistoricalUpdateNotice (msg);
			case NEWS_NOTICE:
				return new NewsNotice (msg);
			case NEWS_NOTIFY_NOTICE:
				return new NewsNotifyNotice (msg);
			case NEWS_DELETE_NOTICE:
				return new NewsDeleteNotice (msg);
			case FIXED_FORMAT_NOTICE:
				return new FixedFormatNotice (msg);
			case CLOSURE_NOTICE:
				return new ClosureNotice (msg);
			case ALERT_NOTICE:
				return new AlertNotice (msg);
			case FUND_UPDATE_NOTICE:
				return new FundNotice (msg);
			case FLEX_CONTRACT_NOTICE:
				return new FlexContractUpdateNotice (msg);
			case SYMBOL_CHANGE_NOTICE:
				return new SymbolChangeNotice (msg);
			case TIME_SET_NOTICE:
				return new TimeSetNotice (msg);
			case OBJECT_NOTICE:
				return new ObjectNotice (msg);
			case THAI_NEWS_NOTICE:
				return new ThaiNewsNotice (msg);
			case BLACK_BOX_NOTICE:
				return new BlackboxNotice (msg);
			case XTICKER_NOTICE:
				return new XTickerNotice (msg);
			default:
				return new BaseServerNotice (msg);
			}
		}
	}
}
