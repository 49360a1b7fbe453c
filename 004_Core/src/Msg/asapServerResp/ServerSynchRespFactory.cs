/*
 * Turns a response read as the generic base type into the subclass for the service of the request
 * it answers, by handing the same byte array to that subclass's byte-array constructor. The caller
 * passes the service in, so the choice rests on the request's service rather than on anything read
 * from the message here. A service with no case falls through to the client-data check, and the
 * request link is copied onto the new object.
 */
using SelreVel.Core.Msg.asapClientRqst;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Builds the response class of a request's service from a response read as a plain BaseServerSynchResp.
	/// </summary>
	internal static class ServerSynchRespFactory
	{
		internal static BaseServerSynchResp create (BaseServerSynchResp resp, int service)
		{
			byte [] msg = resp.Bytes;
			BaseServerSynchResp typed;
			switch (service) {
			case ServiceCode.VALIDATE:
				typed = new ValidateResponse (msg);
				break;
			case ServiceCode.GET_BARS:
				typed = new GetBarsResp (msg);
				break;
			case ServiceCode.GET_BARS_NATIVE:
				typed = new GetBarsNativeResp (msg);
				break;
			case ServiceCode.BLACKBOX:
				typed = new BlackboxResp (msg);
				break;
			case ServiceCode.GET_XTICKER:
				typed = new GetXTickerResp (msg);
				break;
			case ServiceCode.GET_TICKS:
				typed = new GetTicksResp (msg);
				break;
			case ServiceCode.GET_SERVER_INFO:
				typed = new GetServerInfoResp (msg);
				break;
			case ServiceCode.GET_SERVER_VERSION:
				typed = new GetServerVersionResp (msg);
				break;
			case ServiceCode.GET_SERVER_TIME:
				typed = new GetServerTimeResp (msg);
				break;
			case ServiceCode.GET_SERVER_TIME_ZONE_TEXT:
				typed = new GetServerTimeZoneTextResp (msg);
				break;
			case ServiceCode.GET_HOLIDAYS:
				typed = new GetHolidaysResp (msg);
				break;
			case ServiceCode.GET_CONTRACT:
				typed = new GetContractResp (msg);
				break;
			case ServiceCode.GET_SYMBOL:
				typed = new GetSymbolResp (msg);
				break;
			case ServiceCode.GET_FUND:
				typed = new GetFundResp (msg);
				break;
			case ServiceCode.GET_NEWS_INDEX:
				typed = new GetNewsIndexResp (msg);
				break;
			case ServiceCode.GET_STORY_INFO:
				typed = new GetStoryInfoResp (msg);
				break;
			case ServiceCode.GET_NEWS_STORY:
				typed = new GetNewsStoryResp (msg);
				break;
			case ServiceCode.GET_NUMBERED_STORY:
				typed = new GetNumberedStoryResp (msg);
				break;
			case ServiceCode.QMACROS:
				typed = new QMacroResp (msg);
				break;
			case ServiceCode.GET_PREDEF_XTICKER:
				typed = new GetPredefXTickerResp (msg);
				break;
			case ServiceCode.THAI_NEWS:
				typed = new ThaiNewsResp (msg);
				break;
			case ServiceCode.GET_FF:
				typed = new GetFFResp (msg);
				break;
			case ServiceCode.GET_DTN_NEWS_CATEGORIES:
				typed = new GetDTNNewsCategoriesResp (msg);
				break;
			default:
				// Every service that ClientDataMsgType knows shares ClientDataResp. For any other
				// service the original object is returned unchanged, with its own Rqst, and the
				// copy below is skipped.
				if (ClientDataMsgType.ofService (service) != null)
					typed = new ClientDataResp (msg);
				else
					return resp;
				break;
			}
			// Carries over the request this response answers, because the byte-array constructor
			// is not given it.
			typed.Rqst = resp.Rqst;
			return typed;
		}
	}
}
