/*
 * Assembles one batch of bar data that the server sends as a sequence of responses: a header
 * carrying the bar count and the next start time, then one response per field. AddGetBarsResp and
 * AddGetBarsRespNative each walk the private field enum as a state machine and store one parallel
 * array per call; the two differ only in the order the fields arrive. Once IsCompletedBatch
 * reports true, UpdateBarCache turns the arrays into PlainBar objects in the batch cache and
 * resets the parser for the next header. MoreDataOnServer and GetNextStartTime tell the caller
 * whether to request another batch and from which time.
 */
using System;
using System.Linq;
using System.Text;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.TSC;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using mellaRex;
using IIQInvestService;


namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    internal class GetBarsRespBatch
    {
        /// <summary>
        /// Parser states: each value names the response expected next, and COMPLETE means the batch
        /// is fully received, or was empty with nothing left on the server.
        /// </summary>
        private enum DATA_FIELDS
        {
            HEADER,
            OPEN,
            CLOSE,
            HIGH,
            LOW,
            OPEN_INTEREST,
            TICK_OR_VOLUME,
            TIME,
            COMPLETE
        }

        public  IIQInvestService.GetBarsRequest _barRequestParams;
        public mellaRex.BarBuildState _barBuildState;
        public int _counterBar = 0;

        private GetBarsRqst getBarsRequest;
        private GetBarsNativeRqst getBarsNativeRequest = null;
        private int holidayID;
        /// <summary>
        /// Bar count announced by the current header; UpdateBarCache reads this many entries from
        /// each array, so every array it indexes must hold at least count elements.
        /// </summary>
        private uint count;
        /// <summary>
        /// Start time the server gives for the following request; DateTime.MinValue means the
        /// server has nothing more.
        /// </summary>
        private DateTime nextStartTime;
        /// <summary>
        /// Parallel arrays: index i in each of them describes bar i of the current batch.
        /// </summary>
        private int[] openArray;
        private int[] closeArray;
        private int[] highArray;
        private int[] lowArray;
        private int[] oiArray;
        private int[] tickVolArray;
        private DateTime[] dateTimes;
        private DATA_FIELDS curField;
        /// <summary>
        /// Accumulates bars across batches, because Reset leaves it alone and only
        /// clearBatchBarCache replaces it.
        /// </summary>
        private BarCache batchBarCache;

        private DateTime startTime;
        private DateTime endTime;

        public int barWidth = 0;

        /// <summary>
        /// Maps the requested width to a BarWidthVal: 15 or 5 minutes only when the configured
        /// server intraday width matches, 1440 gives daily, and anything else falls back to one
        /// minute. For example, a 15-minute request against a server configured for 5 builds a
        /// one-minute cache.
        /// </summary>
        internal GetBarsRespBatch(GetBarsRqst rqst)
        {
            this.getBarsRequest = rqst;
            BarWidthVal barWidthVal = BarWidthVal.OneMinuteBarWidth;
            if (rqst.BarWidth == 15 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 15)
                barWidthVal = BarWidthVal.FifteenMinuteBarWidth;
            else if (rqst.BarWidth == 5 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 5)
                barWidthVal = BarWidthVal.FiveMinuteBarWidth;
            else if (rqst.BarWidth == 1440)
                barWidthVal = BarWidthVal.DailyBarWidth;
            batchBarCache = new BarCache(barWidthVal);
            startTime = rqst.StartTime;
            endTime = rqst.EndTime;
            Reset();
        }


        /// <summary>
        /// Clears the per-batch arrays and count and returns the parser to HEADER; batchBarCache is
        /// kept.
        /// </summary>
        private void Reset()
        {
            curField = DATA_FIELDS.HEADER;
            count = 0;
            openArray = null;
            closeArray = null;
            highArray = null;
            lowArray = null;
            oiArray = null;
            tickVolArray = null;
            dateTimes = null;
        }

        internal BarCache BatchBarCache
        {
            get { return batchBarCache; }
        }

        /// <summary>
        /// Builds one PlainBar per announced bar and adds it to the batch cache, then resets for
        /// the next header. Open, high, low, close, tick and time arrays are indexed directly, so
        /// this belongs after IsCompletedBatch is true.
        /// </summary>
        internal void UpdateBarCache()
        {

            for (int i = 0; i < count; i++)
            {
                PlainBar bar = new PlainBar(dateTimes[i]);
                bar.Open = openArray[i];
                bar.High = highArray[i];
                bar.Low = lowArray[i];
                bar.Close = closeArray[i];
                bar.TicksOrVol = tickVolArray[i];
                // Open interest is optional; a null array leaves the bar at PlainBar's
                // int.MinValue default.
                if (oiArray != null)
                    bar.OpenInterest = oiArray[i];
                BatchBarCache.AddBar(bar);
            }
            Reset();
        }

        /// <summary>
        /// Returns false when the server sent MinValue as the next start, when this batch was built
        /// from a native request (getBarsRequest is null), or when a forward range's next start
        /// already lies past the requested end.
        /// </summary>
        internal bool MoreDataOnServer()
        {
            if (nextStartTime == DateTime.MinValue)
            {
                // no more data to request
                return false;
            }

            if (this.getBarsRequest == null)
            {
                return false;
            }
            // The end check applies only when StartTime is before EndTime; otherwise the MinValue
            // sentinel alone decides.
            if ((this.getBarsRequest.StartTime < this.getBarsRequest.EndTime) && (this.GetNextStartTime() > this.getBarsRequest.EndTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Consumes one response per call in the order header, open, close, high, low, open
        /// interest, tick/volume, time. An empty header with nothing more on the server jumps
        /// straight to COMPLETE, leaving count 0 so UpdateBarCache adds nothing. Calls after
        /// COMPLETE are ignored.
        /// </summary>
        internal void AddGetBarsResp(GetBarsResp resp, bool useDays)
        {
            switch (curField)
            {
                case DATA_FIELDS.HEADER:
                    count = resp.Count;
                    nextStartTime = resp.NextStartTime;
                    // An empty batch while the server still has data goes on to OPEN, so the field
                    // responses are still expected.
                    if (count == 0 && !MoreDataOnServer())
                    {
                        curField = DATA_FIELDS.COMPLETE;
                    }
                    else
                        curField = DATA_FIELDS.OPEN;
                    break;
                case DATA_FIELDS.OPEN:
                    openArray = resp.getDataInt();
                    curField = DATA_FIELDS.CLOSE;
                    break;
                case DATA_FIELDS.CLOSE:
                    closeArray = resp.getDataInt();
                    curField = DATA_FIELDS.HIGH;
                    break;
                case DATA_FIELDS.HIGH:
                    highArray = resp.getDataInt();
                    curField = DATA_FIELDS.LOW;
                    break;
                case DATA_FIELDS.LOW:
                    lowArray = resp.getDataInt();
                    curField = DATA_FIELDS.OPEN_INTEREST;
                    break;
                case DATA_FIELDS.OPEN_INTEREST:
                    oiArray = resp.getDataInt();
                    curField = DATA_FIELDS.TICK_OR_VOLUME;
                    break;
                case DATA_FIELDS.TICK_OR_VOLUME:
                    tickVolArray = resp.getDataInt();
                    curField = DATA_FIELDS.TIME;
                    break;
                case DATA_FIELDS.TIME:
                    // useDays is passed through to the response's time decoding.
                    dateTimes = resp.getTimes(useDays);
                    curField = DATA_FIELDS.COMPLETE;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Native variant: the header is handled the same way but reads NextTime, and fields arrive
        /// as time, open, high, low, close, tick/volume, open interest, each copied from the
        /// response's TimeSeries into a new array.
        /// </summary>
        internal void AddGetBarsRespNative(GetBarsNativeResp resp, bool useDays)
        {
            switch (curField)
            {
                case DATA_FIELDS.HEADER:
                    count = resp.Count;
                    nextStartTime = resp.NextTime;
                    if (count == 0 && !MoreDataOnServer())
                    {
                        curField = DATA_FIELDS.COMPLETE;
                    }
                    else
                        curField = DATA_FIELDS.TIME;
                    break;
                case DATA_FIELDS.TIME:
                    dateTimes = resp.getTimesNative(useDays);
                    curField = DATA_FIELDS.OPEN;
                    break;
                case DATA_FIELDS.OPEN:
                    openArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.HIGH;
                    break;
                case DATA_FIELDS.HIGH:
                    highArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.LOW;
                    break;
                case DATA_FIELDS.LOW:
                    lowArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.CLOSE;
                    break;
                case DATA_FIELDS.CLOSE:
                    closeArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.TICK_OR_VOLUME;
                    break;
                case DATA_FIELDS.TICK_OR_VOLUME:
                    tickVolArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.OPEN_INTEREST;
                    break;
                case DATA_FIELDS.OPEN_INTEREST:
                    oiArray = resp.TimeSeries.ToArray();
                    curField = DATA_FIELDS.COMPLETE;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Same width mapping as the other constructor; only getBarsNativeRequest is set, so
        /// getBarsRequest stays null.
        /// </summary>
        internal GetBarsRespBatch(GetBarsNativeRqst rqst)
        {
            this.getBarsNativeRequest = rqst;
            BarWidthVal barWidthVal = BarWidthVal.OneMinuteBarWidth;
            if (rqst.BarWidth == 15 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 15)
                barWidthVal = BarWidthVal.FifteenMinuteBarWidth;
            else if (rqst.BarWidth == 5 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 5)
                barWidthVal = BarWidthVal.FiveMinuteBarWidth;
            else if (rqst.BarWidth == 1440)
                barWidthVal = BarWidthVal.DailyBarWidth;
            batchBarCache = new BarCache(barWidthVal);
            startTime = rqst.StartTime;
            endTime = rqst.EndTime;
            Reset();
        }

        /// <summary>
        /// Replaces the batch cache with an empty one using the same width mapping; parser state
        /// and arrays are left as they are.
        /// </summary>
        internal void clearBatchBarCache(GetBarsNativeRqst rqst)
        {
            BarWidthVal barWidthVal = BarWidthVal.OneMinuteBarWidth;
            if (rqst.BarWidth == 15 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 15)
                barWidthVal = BarWidthVal.FifteenMinuteBarWidth;
            else if (rqst.BarWidth == 5 && mellaRex.DefaultConfig.ServerIntradayBarWidth == 5)
                barWidthVal = BarWidthVal.FiveMinuteBarWidth;
            else if (rqst.BarWidth == 1440)
                barWidthVal = BarWidthVal.DailyBarWidth;
            batchBarCache = new BarCache(barWidthVal);
        }

        internal bool IsCompletedBatch()
        {
            return (curField == DATA_FIELDS.COMPLETE);
        }

        /// <summary>
        /// Get the next start time
        /// </summary>
        internal DateTime GetNextStartTime()
        {
            // When the server returned no bars and echoed the requested start as the next start,
            // steps forward one bar width so the next request does not repeat the same window;
            // e.g. start 09:30 with width 5 gives 09:35. Otherwise the server's value is returned.
            if (this.Count == 0)
            {
                if (getBarsRequest.StartTime.Equals(nextStartTime))
                {
                    return nextStartTime.AddMinutes(getBarsRequest.BarWidth);
                }
            }
            return nextStartTime;
        }


        internal uint Count
        {
            get { return count; }
        }

        internal DateTime NextStartTime
        {
            get { return nextStartTime; }
        }

        internal DateTime StartTime
        {
            get { return startTime; }
        }

        internal DateTime EndTime
        {
            get { return endTime; }
        }

        /// <summary>
        /// Describes the batch by the span of its decoded times if any are held, else by the
        /// cache's oldest and newest bars, else by parser state.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.GetType().FullName);

            if (dateTimes != null)
            {
                sb.Append(" dateTimes : #" + dateTimes.Length + " from : " + dateTimes[0] + " to " + dateTimes[dateTimes.Length - 1]);
            }
            else if (batchBarCache != null && batchBarCache.Count > 0)
            {
                sb.Append(" batch : #" + batchBarCache.Count + ", from : " + batchBarCache.OldestBar.Time + " to " + batchBarCache.NewestBar.Time);
            }
            else
            {
                sb.Append(" isCompletedBatch : " + this.IsCompletedBatch());
                sb.Append(", Count : " + this.Count);
                sb.Append(", NextStartTime : " + this.NextStartTime);

            }
            return sb.ToString();
        }
    }
}
