/*
 * Keeps one shared table of exchange descriptions keyed by exchange number, rebuilt from a series
 * of server responses. A main response clears the table and records how many entries will follow;
 * each later response becomes an ExchangeInfo, and Parse reports gaps and the final entry. Readers
 * look entries up by number or description, or get an array that is cached until the next Parse.
 */
using System;
using System.Collections.Generic;
using SelreVel.Logging;
using System.Reflection;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.Exchange
{
	public class ExchangeCollection
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static ExchangeCollection Instance = new ExchangeCollection();

        private ExchangeInfo[] emptyExchangeInfo;
        private IDictionary<int, ExchangeInfo> exchangeInfoSet;
        private int expectedMessageCount;
        private ExchangeInfo[] printableInfoSet;

		private ExchangeCollection()
		{
            exchangeInfoSet = new Dictionary<int, ExchangeInfo>();
            emptyExchangeInfo = new ExchangeInfo[0];
            printableInfoSet = emptyExchangeInfo;
		}

		/// <summary>
		/// Checks the number alone: 0 and 250 through 255 inclusive count as in-house, so 250 gives
		/// true and 249 false.
		/// </summary>
		public static bool IsInHouseExchange(int exchNum)
		{
			return exchNum == 0 || (exchNum >= 250 && exchNum <= 255);
		}

		/// <summary>
		/// A repeated exchange number replaces the earlier entry, so such a round ends short of the
		/// expected count and gives false.
		/// </summary>
		public bool IsParseSuccess()
		{
			return (exchangeInfoSet.Count == expectedMessageCount);
		}

        /// <summary>
        /// Returns 0 for a main response or an ordinary entry, 1 when the last index arrives
        /// without a gap, and -1 when the index runs ahead of the stored count. With three
        /// expected, indexes 0, 1, 2 give 0, 0, 1. If index 2 follows only index 0, the count is 1,
        /// so the result is -1, but the entry is still stored.
        /// </summary>
        internal int Parse(GetExchangeInfoResp resp)
        {
            printableInfoSet = emptyExchangeInfo;
            if (resp.IsMain)
            {
                exchangeInfoSet.Clear();
                expectedMessageCount = resp.Count;
                return 0;
            }
            ExchangeInfo info = new ExchangeInfo(resp);
            if (exchangeInfoSet.ContainsKey(info.Exchange))
            {
                log.Warn("Duplicate exchange found old: " 
                    + (exchangeInfoSet[info.Exchange] == null ? "" : "" + exchangeInfoSet[info.Exchange])
                    + " new: " + info);
                exchangeInfoSet.Remove(info.Exchange);
            }
            int total = 0;
            if (resp.Index > exchangeInfoSet.Count)
            {
                log.Warn("Expecting ExchInfo Index " + exchangeInfoSet.Count + ", receiving "
                    + resp.Index + " [" + resp.Exchange + "]");
                total = -1;
            }
            exchangeInfoSet.Add(info.Exchange, info);
            return (total == 0 && resp.Index == (expectedMessageCount - 1)) ? 1 : total;
        }

        /// <summary>
        /// Built lazily and returned as the same shared array until the next Parse; it is empty,
        /// not null, when the table is empty.
        /// </summary>
        public ExchangeInfo[] ExchangeInfoSet
        {
            get
            {
                if (printableInfoSet.Length == 0 && exchangeInfoSet != null && exchangeInfoSet.Count > 0)
                {
                    ICollection<ExchangeInfo> tmpInfo = exchangeInfoSet.Values;
                    printableInfoSet = new ExchangeInfo[tmpInfo.Count];
                    tmpInfo.CopyTo(printableInfoSet, 0);
                }
                return printableInfoSet;
            }
        }

        public ExchangeInfo GetExchangeInfo(int exchange)
        {
            ExchangeInfo val;
            return (exchangeInfoSet.TryGetValue(exchange, out val)) ? val : null;
        }

        /// <summary>
        /// Unlike ExchangeInfoSet, this makes a fresh copy on each call and returns null for an
        /// empty table.
        /// </summary>
        public ExchangeInfo[] GetExchangeInfo()
        {
            if (exchangeInfoSet != null && exchangeInfoSet.Count > 0)
            {
                ExchangeInfo[] retVal = new ExchangeInfo[exchangeInfoSet.Values.Count];
                exchangeInfoSet.Values.CopyTo(retVal, 0);
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Returns the first exact description match, or null; which one wins among duplicates
        /// depends on dictionary order.
        /// </summary>
        public ExchangeInfo GetByDescription(string description)
        {
            foreach (KeyValuePair<int, ExchangeInfo> pair in exchangeInfoSet)
            {
                ExchangeInfo info = pair.Value;
                if (info.Description == description)
                {
                    return info;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return String.Empty;
        }
    }
}
