/*
 * Counts retries of the startup queries sent to the server, with MAX_INIT_MSG_RETRY_COUNT setting
 * a cap of 3.
 */
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapServerResp;

namespace mellaRex
{
	public class Service1
	{
		#region Members

		private const int MAX_INIT_MSG_RETRY_COUNT = 3;
		private int serverInfoRetryCount;
		private int serverTimeRetryCount;
		private int serverTimeZoneTextRetryCount;
		private int serverVersionRetryCount;
		private int serverHolidaysRetryCount;
		private int serverExchangeInfoRetryCount;

		#endregion

		#region Message Handlers

		private void handleServerVersionResponse(GetServerVersionResp resp)
		{
			if (resp.wasSuccessful() == false)
			{
				// A failed version response only raises its counter; this handler does not compare
				// it with the cap.
				serverVersionRetryCount++;
			}
		}

		#endregion

	}

}
