using SelreVel.Core.API.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Asks for the names of the XTickers the server has predefined (GetPredefXTickerResp).</summary>
	internal class GetPredefXTicker : BaseClientSynchRqst
	{
		private const int MSG_LEN = 17;

		private readonly IAspenDisposable handler;

		internal GetPredefXTicker (byte [] msg) : base (msg)
		{
		}

		internal GetPredefXTicker (IAspenDisposable handler) : base (MSG_LEN, (byte) ServiceCode.GET_PREDEF_XTICKER)
		{
			this.handler = handler;
		}

		/// <summary>the XTicker handler that asked</summary>
		internal IAspenDisposable Handler {
			get { return handler; }
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
