/*
 * Collects one batch of tick data that arrives as a header followed by one response per selected
 * field, then loads the ticks into a BarCache. Parser state is a single bit: 0 for the header,
 * then 2, 4, 8 and 16 for prices, volumes, times and bates, with AdvanceState skipping bits not
 * set in the request's Selects mask and finishing once the state passes 32. UpdateBarCache turns
 * the arrays into TimeAndSalesTick objects, clearing each new time's minute in the cache first.
 * The requested tick count, the reverse flag and the server's next start decide through
 * MoreDataOnServer and GetNextStartTime whether and from where to continue.
 */
using System;
using System.Linq;
using System.Text;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.API.TSC.TimeSeriesAccess;
using mellaRex;
using IIQInvestService;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    internal class GetTickRespBatch
    {

        public mellaRex.BarBuildState _barBuildState;
        public BarWidthVal BarWidth;
        public IIQInvestService.GetBarsRequest _barRequestParams;
        public int _count = 0;
        public int GetNotHaveDataTimes = 0;

        private GetTicksRqst getTicksRequest;
        private uint count;
        private bool isFinal;
        private DateTime nextStartTime;
        private int[] prices;
        private int[] volumes;
        private DateTime[] dateTimes;
        private AspenBate[] bates;
        private int state;
        private BarCache batchBarCache;

        /// <summary>
        /// Sentinel tick count equal to int.MaxValue, meaning the request is bounded by its date
        /// range rather than by a number of ticks.
        /// </summary>
        private static uint USE_DATE_RANGE = 2147483647;

        private DateTime startTime;
        private DateTime endTime;
        private uint requestedTicks;
        /// <summary>
        /// When true, response arrays are walked from the last index down, and an empty repeated
        /// window steps the next start backwards.
        /// </summary>
        private bool reverse;

        /// <summary>
        /// Sets AllowTicksInMinute on the passed width object itself before building the cache from
        /// it.
        /// </summary>
        internal GetTickRespBatch(GetTicksRqst rqst, BarWidthVal barWidthVal, uint requestedTicks, bool reverse)
        {
            this.getTicksRequest = rqst;
            BarWidth = barWidthVal;
            barWidthVal.AllowTicksInMinute = true;
            this.batchBarCache = new BarCache(barWidthVal);
            startTime = rqst.StartTime;
            endTime = rqst.EndTime;
            this.requestedTicks = requestedTicks;
            this.reverse = reverse;
            Reset();
        }

        /// <summary>
        /// Date-range form: no tick limit and reverse order.
        /// </summary>
        internal GetTickRespBatch(GetTicksRqst rqst, BarWidthVal barWidthVal) : this(rqst, barWidthVal, USE_DATE_RANGE, true)
        {
        }

        /// <summary>
        /// Returns the parser to the header state and drops the arrays; the batch cache keeps its
        /// ticks.
        /// </summary>
        private void Reset()
        {
            state = 0;
            count = 0;
            prices = null;
            volumes = null;
            dateTimes = null;
            bates = null;
        }

        internal BarCache BatchBarCache
        {
            get { return batchBarCache; }
        }

        /// <summary>
        /// Does nothing until prices, volumes and times are all present; without bates every tick
        /// is tagged TradeBate. Each time a tick's time differs from the previous tick's, the
        /// cache's bars from that time to one minute later are removed before adding, so a reloaded
        /// span replaces earlier ticks instead of duplicating them.
        /// </summary>
        internal void UpdateBarCache()
        {

            if (dateTimes == null || prices == null || volumes == null)
            {
                return;
            }
            if (bates == null)
            {
                AspenBate bate = AspenBate.TradeBate;
                DateTime lastTime = DateTime.MinValue;
                if (reverse)
                {
                    // Counts down, visiting indexes count-1 to 0.
                    for (int i = (int)count; i-- > 0; )
                    {
                        BaseBar bar = new TimeAndSalesTick(dateTimes[i], prices[i], volumes[i], bate);

                        if (lastTime != bar.Time)
                        {
                            lastTime = bar.Time;
                            DateTime endTime = lastTime.AddMinutes(1);
                            batchBarCache.RemoveBars(lastTime, endTime);
                        }
                        batchBarCache.AddBar(bar);
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        BaseBar bar = new TimeAndSalesTick(dateTimes[i], prices[i], volumes[i], bate);

                        if (lastTime != bar.Time)
                        {
                            lastTime = bar.Time;
                            DateTime endTime = lastTime.AddMinutes(1);
                            batchBarCache.RemoveBars(lastTime, endTime);
                        }
                        batchBarCache.AddBar(bar);
                    }
                }
            }
            else
            {
                DateTime lastTime = DateTime.MinValue;
                if (reverse)
                {
                    for (int i = (int)count; i-- > 0; )
                    {
                        BaseBar bar = new TimeAndSalesTick(dateTimes[i], prices[i], volumes[i], bates[i]);

                        if (lastTime != bar.Time)
                        {
                            lastTime = bar.Time;
                            DateTime endTime = lastTime.AddMinutes(1);
                            batchBarCache.RemoveBars(lastTime, endTime);
                        }
                        batchBarCache.AddBar(bar);
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        BaseBar bar = new TimeAndSalesTick(dateTimes[i], prices[i], volumes[i], bates[i]);

                        if (lastTime != bar.Time)
                        {
                            lastTime = bar.Time;
                            DateTime endTime = lastTime.AddMinutes(1);
                            batchBarCache.RemoveBars(lastTime, endTime);
                        }
                        batchBarCache.AddBar(bar);
                    }
                }
            }

            Reset();
        }

        /// <summary>
        /// Moves to the next bit (0 becomes 1, others double) until it reaches a bit set in Selects
        /// or exceeds 32. For Selects 2|4|8 from 0: 1 is skipped and it stops at 2; after 8, 16 and
        /// 32 are skipped and 64 ends the batch. A selected 1 or 32 stops the walk, but Add stores
        /// nothing for it.
        /// </summary>
        private void AdvanceState()
        {
            do
            {
                if (state == 0)
                {
                    state = 1;
                }
                else
                {
                    state = (state << 1);
                }
            }
            while ((state <= 32) && ((getTicksRequest.Selects & state) == 0));
        }

        /// <summary>
        /// Each call stores the field the current state names, then advances; the header records
        /// the final flag, count and next start.
        /// </summary>
        internal void Add(GetTicksResp resp)
        {
            switch (state)
            {
                case 0:
                    isFinal = resp.isFinal;
                    count = resp.Count;
                    nextStartTime = resp.NextStartTime;
                    if (count == 0 && isFinal && nextStartTime == DateTime.MinValue)
                    {
                        // Empty final batch with no next start: AdvanceState continues from 32, so
                        // the batch completes at once unless Selects contains 32.
                        state = 16;                        
                    }
                    break;
                case 2:
                    prices = resp.getPrices(count);
                    break;
                case 4:
                    volumes = resp.getVolumes(count);
                    break;
                case 8:
                    dateTimes = resp.getTimes(count);
                    break;
                case 16:
                    bates = resp.getBates(count);
                    break;
            }
            AdvanceState();
        }

        /// <summary>
        /// Complete once the state has walked past the last bit.
        /// </summary>
        internal bool IsCompletedBatch()
        {
            return (state > 32);
        }


        /// <summary>
        /// False when the server sent MinValue; otherwise always true for date-range requests, else
        /// true while the cache holds fewer ticks than requested. The cache count covers every
        /// batch loaded so far.
        /// </summary>
        internal bool MoreDataOnServer()
        {
            if (nextStartTime == DateTime.MinValue)
            {
                // no more data to request
                return false;
            }


            if (this.RequestedTicks == USE_DATE_RANGE)
            {
                return true;
            }
            return (this.RecievedTicks < this.RequestedTicks);
        }


        /// <summary>
        /// Get the next start time
        /// </summary>
        internal DateTime GetNextStartTime()
        {
            // When the batch was empty and the server echoed the requested start, steps one minute
            // back (reverse) or forward so the next request moves on; otherwise returns the
            // server's value.
            if (this.Count == 0)
            {
                if (getTicksRequest.StartTime.Equals(nextStartTime))
                {
                    if (reverse)
                        return nextStartTime.AddMinutes(-1);
                    return nextStartTime.AddMinutes(1);
                }
            }
            return nextStartTime;
        }


        internal bool IsFinal
        {
            get { return isFinal; }
        }

        internal uint Count
        {
            get { return count; }
        }

        internal DateTime NextStartTime
        {
            get { return nextStartTime; }
        }

        internal uint RequestedTicks
        {
            get { return requestedTicks; }
        }

        internal int RecievedTicks
        {
            get { return batchBarCache.Count; }
        }

        /// <summary>
        /// Date-range requests use startTime; reverse count-limited requests use the oldest cached
        /// tick's time, or endTime while the cache is empty; forward count-limited requests use
        /// startTime.
        /// </summary>
        internal DateTime FirstTime
        {
            get
            {
                if (requestedTicks == USE_DATE_RANGE)
                {
                    return startTime;
                }
                else if (reverse)
                {
                    if (batchBarCache.OldestBar != null)
                    {
                        return batchBarCache.OldestBar.Time;
                    }
                    else
                    {
                        return endTime;
                    }
                }
                return startTime;

            }
        }

        /// <summary>
        /// Date-range requests use endTime; reverse count-limited requests use startTime; forward
        /// count-limited requests use the newest cached tick's time, or endTime while the cache is
        /// empty.
        /// </summary>
        internal DateTime LastTime
        {
            get
            {
                if (requestedTicks == USE_DATE_RANGE)
                {
                    return endTime;
                }
                else if (reverse)
                {
                    return startTime;
                }
                if (batchBarCache.NewestBar != null)
                {
                    return batchBarCache.NewestBar.Time;
                }
                else
                {
                    return endTime;
                }
            }
        }

        /// <summary>
        /// Summarises counts, the final flag, next start, cache and request for logging.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.GetType().FullName);
            sb.Append(" # requested : " + this.RequestedTicks);
            sb.Append(", # received : " + this.RecievedTicks);
            sb.Append(", isFinal : " + this.IsFinal);
            sb.Append(", Count : " + this.Count);
            sb.Append(", NextStartTime : " + this.NextStartTime);
            sb.Append(", BatchBarCache : " + this.batchBarCache);
            sb.Append(", Request : " + this.getTicksRequest);

            return sb.ToString();
        }

    }
}
