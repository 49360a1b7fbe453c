using mellaRex;
using IIQInvestService;
using SelreVel.Core.API.TSC;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	/// <summary>
	/// The gateway's half of a batch of tick answers (001's twin, The-VellaLia/.../GetTickRespBatch.cs): the client's
	/// bar request that it serves, the bars built so far, and the batch made without a CoreMain.
	/// </summary>
	partial class GetTickRespBatch
	{
		public BarBuildState _barBuildState;
		public BarWidthVal BarWidth;
		public GetBarsRequest _barRequestParams;
		public int _count = 0;
		public int GetNotHaveDataTimes = 0;

		internal
		GetTickRespBatch (GetTicksRqst rqst, BarWidthVal barWidthVal, uint requestedTicks, bool reverse)
		{
			this.getTicksRequest = rqst;
			BarWidth = barWidthVal;
			barWidthVal.AllowTicksInMinute = true;
			this.batchBarCache = new BarCache (barWidthVal);
			this.startTime = rqst.StartTime;
			this.endTime = rqst.EndTime;
			this.requestedTicks = requestedTicks;
			this.reverse = reverse;
			this.curMinTicks = new System.Collections.Generic.List<SelreVel.Core.API.BarCaches.TimeAndSalesTick> ();

			nextBlock = 0;
			Reset ();
		}

		/// <summary>
		/// Date-range form: USE_DATE_RANGE means no tick limit. Reverse is true here, while the
		/// CoreMain overload passes false.
		/// </summary>
		internal
		GetTickRespBatch (GetTicksRqst rqst, BarWidthVal barWidthVal)
			: this (rqst, barWidthVal, USE_DATE_RANGE, true)
		{
		}

		internal void
		Add (GetTicksResp resp)
		{
			// Large volumes flagged with the high bit are kept as sent and are not expanded.
			Add (resp, false);
		}
	}
}
