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
			case Service.VALIDATE:
				typed = new ValidateResponse (msg);
				break;
			case Service.GET_BARS:
				typed = new GetBarsResp (msg);
				break;
			case Service.GET_BARS_NATIVE:
				typed = new GetBarsNativeResp (msg);
				break;
			case Service.BLACKBOX:
				typed = new BlackboxResp (msg);
				break;
			case Service.GET_XTICKER:
				typed = new GetXTickerResp (msg);
				break;
			case Service.GET_FF:
				typed = new GetFFResp (msg);
				break;
			case Service.GET_DTN_NEWS_CATEGORIES:
				typed = new GetDTNNewsCategoriesResp (msg);
				break;
			default:
				if (ClientDataMsgType.ofService (service) != null)
					typed = new ClientDataResp (msg);
				else
					return resp;
				break;
			}
			typed.Rqst = resp.Rqst;
			return typed;
		}
	}
}
