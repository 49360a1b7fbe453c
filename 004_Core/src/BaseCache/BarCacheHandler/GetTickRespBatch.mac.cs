/*
 * Collects one request's tick data as the server returns it over several responses and turns it
 * into bars in a private BarCache. Add is called once per response. A state field steps through a
 * header step and then only the column bits chosen in the request's Selects, storing the count,
 * prices, volumes, times and bates. UpdateBarCache then turns the stored arrays into ticks, adds
 * them to the cache and resets for the next block. MoreDataOnServer and GetNextStartTime tell the
 * caller whether to ask again and from what time. With reverse set, ticks that carry bates are
 * buffered a minute at a time before they reach the cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Util;
using SelreVel.Logging;

using SelreVel.Core.API.TSC;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	partial class GetTickRespBatch
	{
		private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

		/// <summary>
		/// Sentinel for requestedTicks meaning the batch is bounded by the request's start and end
		/// times rather than by a tick count; MoreDataOnServer, FirstTime and LastTime branch on
		/// it.
		/// </summary>
		private static readonly uint USE_DATE_RANGE = int.MaxValue;

		private GetTicksRqst getTicksRequest;
		private uint count;
		private uint nextBlock;
		private bool isFinal;
		private DateTime nextStartTime;
		/// <summary>
		/// The current block's columns: Add fills them and UpdateBarCache reads them, then Reset
		/// sets them back to null.
		/// </summary>
		private int[] prices;
		private long[] volumes;
		private DateTime[] dateTimes;
		private AspenBate[] bates;
		/// <summary>
		/// In reverse mode with bates, ticks from the same minute wait here until a tick from a
		/// later minute arrives; Reset does not empty the list, so it carries over between blocks
		/// and only Clear empties it.
		/// </summary>
		private List<TimeAndSalesTick> curMinTicks;
		/// <summary>
		/// Zero while waiting for a block header, then a single Selects bit naming the column the
		/// next response holds; any value above 32 means the batch is complete.
		/// </summary>
		private int state;
		private BarCache batchBarCache;
		private DateTime startTime;
		private DateTime endTime;
		private uint requestedTicks;
		private bool reverse;

		internal
		GetTickRespBatch (CoreMain coreMain, GetTicksRqst rqst, BarWidthVal barWidthVal, uint requestedTicks, bool reverse)
		{
			this.getTicksRequest = rqst;

			// The caller's BarWidthVal is changed in place before the cache is built, so the same
			// object is altered for anyone else holding it.
			barWidthVal.AllowTicksInMinute = true;
			this.batchBarCache = new BarCache (coreMain, barWidthVal);
			this.startTime = rqst.StartTime;
			this.endTime = rqst.EndTime;
			this.requestedTicks = requestedTicks;
			this.reverse = reverse;
			this.curMinTicks = new List<TimeAndSalesTick> ();

			nextBlock = 0;
			Reset ();
		}

		internal
		GetTickRespBatch (CoreMain coreMain, GetTicksRqst rqst, BarWidthVal barWidthVal)
			: this (coreMain, rqst, barWidthVal, USE_DATE_RANGE, false)
		{
		}

		/// <summary>
		/// Starts a fresh, empty batch for the same request: it reuses the bar width and settings
		/// of the old batch, but no ticks, buffered minute or block position are carried over.
		/// </summary>
		internal
		GetTickRespBatch (CoreMain coreMain, GetTickRespBatch old)
		{
			this.getTicksRequest = old.getTicksRequest;
			this.batchBarCache = new BarCache (coreMain, old.BatchBarCache.BarWidth);
			this.startTime = old.getTicksRequest.StartTime;
			this.endTime = old.getTicksRequest.EndTime;
			this.requestedTicks = old.requestedTicks;
			this.reverse = old.reverse;
			this.curMinTicks = new List<TimeAndSalesTick> ();

			nextBlock = 0;
			Reset ();
		}

		private void
		Reset ()
		{
			state = 0;

			// The count is kept when the server has pointed to a following block and zeroed
			// otherwise; the constructors and Clear set nextBlock to 0 first, so they always start
			// from a zero count.
			if (NextBlock == 0)
			{
				count = 0;
			}
			prices = null;
			volumes = null;
			dateTimes = null;
			bates = null;
		}

		internal void
		Clear ()
		{
			batchBarCache.Clear ();
			curMinTicks.Clear ();
			nextBlock = 0;
			Reset ();
		}

		internal BarCache
		BatchBarCache
		{
			get { return batchBarCache; }
		}

		internal void
		UpdateBarCache ()
		{
			// Nothing is built until prices, volumes and times have all arrived; bates are
			// optional and select the branch below.
			if (dateTimes == null || prices == null || volumes == null)
			{
				return;
			}

			// A length mismatch is only logged, and the loops below still index up to count.
			if (count != dateTimes.Length)
			{
				log.Warn ("Unexpected date time array length. Expected " + count + ", received " + dateTimes.Length);
			}
			if (count != prices.Length)
			{
				log.Warn ("Unexpected price array length. Expected " + count + ", received " + prices.Length);
			}
			if (count != volumes.Length)
			{
				log.Warn ("Unexpected volume array length. Expected " + count + ", received " + volumes.Length);
			}

			if (bates == null)
			{
				// No bates. Build the bars up one minute at a time.
				AspenBate bate = AspenBate.TradeBate;
				// Tracks the time of the previous tick; when a tick's time differs, cached bars
				// from that time to one minute later are removed before adding, so re-received
				// data replaces what the cache held.
				DateTime curMin = DateTime.MinValue;
				if (reverse)
				{
					// In reverse mode the arrays are walked from the last index down to the first.
					for (int i = (int)count - 1; i >= 0; i--)
					{
						BaseBar tick = new TimeAndSalesTick (dateTimes[i], prices[i], volumes[i], bate);
						if (curMin != tick.Time)
						{
							curMin = tick.Time;
							DateTime nextMin = curMin.AddMinutes (1);
							batchBarCache.RemoveBars (curMin, nextMin);
						}
						batchBarCache.AddBar (tick);
					}
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						BaseBar tick = new TimeAndSalesTick (dateTimes[i], prices[i], volumes[i], bate);
						if (curMin != tick.Time)
						{
							curMin = tick.Time;
							DateTime nextMin = curMin.AddMinutes (1);
							batchBarCache.RemoveBars (curMin, nextMin);
						}
						batchBarCache.AddBar (tick);
					}
				}
			}
			else
			{
				if (count != bates.Length)
				{
					log.Warn ("Unexpected bates array length. Expected " + count + ", received " + bates.Length);
				}

				// The merge candidate continues from earlier blocks: the newest cached bar going
				// forward, or the last buffered tick in reverse mode.
				TimeAndSalesTick prevTick = !reverse
											? (TimeAndSalesTick)batchBarCache.NewestBar
											: (curMinTicks.Count > 0 ? curMinTicks [curMinTicks.Count - 1] : null);

				for (int i = 0; i < count; i++)
				{
					TimeAndSalesTick tick = new TimeAndSalesTick (dateTimes[i], prices[i], volumes[i], bates[i]);
					// After a merge prevTick is cleared, so the following tick cannot merge into
					// the same tick again and is stored as a new one.
					if (prevTick != null && TimeAndSalesTick.MergeTimeAndSaleTick (prevTick, tick, reverse))
					{
						// combined into existing Tick
						prevTick = null;
					}
					else
					{
						// Move the previous minute's ticks into the bar cache
						if (reverse)
						{
							// The tick joins the buffer while it is less than 59.9 seconds from
							// the first buffered tick. For example, with 10:00:30 buffered, a tick
							// at 09:59:31 joins, but one at 09:59:30 is 60 seconds away and
							// flushes the buffer.
							if (curMinTicks.Count == 0 || Math.Abs ((curMinTicks [0].Time - tick.Time).TotalSeconds) < 59.9)
							{
								curMinTicks.Add (tick);
							}
							else
							{
								// The buffer is flushed last-added first, then restarted with the
								// tick that did not fit.
								for (int j = curMinTicks.Count - 1; j >= 0; j--)
								{
									batchBarCache.AddBar (curMinTicks [j]);
								}
								curMinTicks.Clear ();
								curMinTicks.Add (tick);
							}
						}
						else
						{
							batchBarCache.AddBar (tick);
						}
						prevTick = tick;
					}
				}
			}
			Reset ();
		}

		/// <summary>
		/// Moves to the next bit that is set in Selects. For example, with Selects = 2|8, 0 goes to
		/// 2 (bit 1 is skipped), 2 goes to 8, and 8 goes through 16 and 32 to 64, which ends the
		/// batch.
		/// </summary>
		private void
		AdvanceState ()
		{
			do
			{
				if (state == 0)
				{
					state = 1;
				}
				else
				{
					state <<= 1;
				}
			}
			while (state <= 32 && (this.getTicksRequest.Selects & state) == 0);
		}

		/// <summary>
		/// Consumes one response according to the current state, then advances. Column responses
		/// depend on the count taken from the header, so the header must come first.
		/// </summary>
		internal void
		Add (GetTicksResp resp, bool flexLargeVol)
		{
			switch (state)
			{
				case 0:
					isFinal = resp.isFinal;
					count = resp.Count;
					nextStartTime = resp.NextStartTime;
					nextBlock = resp.NextBlock;

					if (log.IsDebugEnabled)
					{
						log.Debug ("Received " + count + " ticks. IsFinal: " + isFinal + ", nextStartTime: " + nextStartTime);
					}

					// An empty final block with no next start time jumps to 16, so AdvanceState
					// ends the batch unless Selects asks for bit 32.
					if (count == 0 && isFinal && nextStartTime == DateTime.MinValue)
					{
						state = 16;

						// No more records in block and no more blocks to view
						if (log.IsDebugEnabled)
						{
							log.Debug ("No more ticks in range " + getTicksRequest.StartTime + " - " + getTicksRequest.EndTime);
						}
					}
					break;
				case 2:
					prices = resp.getPrices (count);
					break;
				case 4:
					volumes = resp.getVolumes (count);
					if (flexLargeVol)
					{
						// Check for a special flag for vol>2147483647
						for (int i = 0; i < volumes.Length; ++i)
						{
							long vol = volumes [i];
							// For example, a raw value of 0x80000064 is masked to 100 and stored
							// as 10000 shares.
							if ((vol & 0x80000000) != 0)
							{
								// Server sends volume/100 and sets the high bit; the value is an unsigned int in increments of 100 shares
								vol &= 0x7fffffff;
								vol *= 100;
								volumes [i] = vol;
							}
						}
					}
					break;
				case 8:
					dateTimes = resp.getTimes (count);
					break;
				case 16:
					this.bates = resp.getBates (count);
					break;
				case 1:
					break;
				case 3:
					break;
				case 5:
					break;
				case 6:
					break;
				case 7:
					break;
				case 32:
					break;
			}

			AdvanceState ();
		}

		internal bool
		IsCompletedBatch ()
		{
			// True only once AdvanceState has moved past bit 32.
			return state > 32;
		}

		internal bool
		MoreDataOnServer ()
		{
			// A MinValue next start time means the server has nothing after this block.
			if (nextStartTime == DateTime.MinValue)
			{
				return false;
			}

			if (RequestedTicks == USE_DATE_RANGE)
			{
				return true;
			}

			// In tick-count mode, more data is fetched only until the cache holds the requested
			// number of bars; merged ticks count once, and reverse ticks still in the buffer are
			// not counted.
			return RecievedTicks < RequestedTicks;
		}

		internal DateTime
		GetNextStartTime ()
		{
			// If an empty block points back to the request's own start time, asking again from
			// there would return the same empty result.
			if (Count == 0 && this.getTicksRequest.StartTime.Equals (nextStartTime))
			{
				// Move a minute in the request direction to get past the boundary
				return reverse ? nextStartTime.AddMinutes(-1) : nextStartTime.AddMinutes(1);
			}
			return nextStartTime;
		}

		internal bool
		IsFinal
		{
			get { return isFinal; }
		}

		internal uint
		Count
		{
			get { return count; }
		}

		internal DateTime
		NextStartTime
		{
			get { return nextStartTime; }
		}

		internal uint
		NextBlock
		{
			get { return nextBlock; }
		}

		internal uint
		RequestedTicks
		{
			get { return requestedTicks; }
		}

		internal int
		RecievedTicks
		{
			// Counts bars in the cache, not raw ticks received.
			get { return batchBarCache.Count; }
		}

		internal DateTime
		FirstTime
		{
			get
			{
				// In date-range mode both ends are the request's own times; otherwise the end the
				// batch grows toward follows the cached bars.
				if (requestedTicks == USE_DATE_RANGE)
				{
					return startTime;
				}

				if (reverse)
				{
					if (batchBarCache.OldestBar != null)
					{
						return batchBarCache.OldestBar.Time;
					}
					return endTime;
				}
				return startTime;
			}
		}

		internal DateTime
		LastTime
		{
			get
			{
				if (requestedTicks == USE_DATE_RANGE)
				{
					return endTime;
				}

				if (reverse)
				{
					return startTime;
				}

				if (batchBarCache.NewestBar != null)
				{
					return batchBarCache.NewestBar.Time;
				}
				return endTime;
			}
		}

		public override string
		ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append (GetType ().FullName);
			sb.Append (" # requested : " + RequestedTicks);
			sb.Append (", # received : " + RecievedTicks);
			sb.Append (", isFinal : " + IsFinal);
			sb.Append (", Count : " + Count);
			sb.Append (", NextStartTime : " + NextStartTime);
			sb.Append (", NextBlock : " + NextBlock);
			sb.Append (", BatchBarCache : " + (batchBarCache == null ? null : batchBarCache.ToString ()));
			sb.Append (", Request : " + (getTicksRequest == null ? null : getTicksRequest.ToString ()));
			return sb.ToString ();
		}
	}
}
