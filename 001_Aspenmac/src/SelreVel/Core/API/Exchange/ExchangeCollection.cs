/*
 * Process-wide registry of exchange descriptions, filled from a sequence of exchange-info
 * responses. A main response clears the registry and records how many detail responses should
 * follow. Each detail response is converted to an ExchangeInfo and stored by exchange number.
 * Readers get the entries as a cached array, a fresh copy, or a single lookup by number or
 * description. Parse throws away the cached array, so the next read rebuilds it from the
 * dictionary.
 */
using System.Collections.Generic;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Util;

namespace SelreVel.Core.API.Exchange
{
    public class ExchangeCollection
    {
        ExchangeInfo[] emptyExchangeInfo;
        /// <summary>
        /// Single shared instance; the constructor is private, so this is the only way to reach the
        /// collection.
        /// </summary>
        public static ExchangeCollection Instance = new ExchangeCollection();

        IDictionary<int, ExchangeInfo> exchangeInfoSet;
        /// <summary>
        /// Cached array for ExchangeInfoSet; the empty array means the cache must be rebuilt.
        /// </summary>
        ExchangeInfo[] printableInfoSet;

        int expectedMessageCount;

        /// <summary>
        /// This flag helps the Request Blocker to know when it's done collecting
        /// data.  If initial is true, then the request blocker will prefill with
        /// previously cached data.
        /// </summary>
        public bool isInitial = false;

        ExchangeCollection()
        {
            exchangeInfoSet = new Dictionary<int, ExchangeInfo>();
            emptyExchangeInfo = new ExchangeInfo[0];
            printableInfoSet = emptyExchangeInfo;
        }

        /// <summary>
        /// Exchange 0 and exchanges 250 to 255 inclusive count as in-house.
        /// </summary>
        public static bool IsInHouseExchange(int exchNum)
        {
            return (exchNum == 0 || (exchNum >= 250 && exchNum <= 255));
        }

        internal bool Parse(GetExchangeInfoResp resp)
        {
            printableInfoSet = emptyExchangeInfo;

            // The main response resets the set and returns false, because no detail has arrived
            // yet.
            if (resp.IsMain)
            {
                exchangeInfoSet.Clear();
                expectedMessageCount = resp.Count;

                return false;
            }
            else
            {
                ExchangeInfo ei = new ExchangeInfo(resp);

                // A repeated exchange number replaces the earlier entry instead of throwing from
                // Add.
                if (exchangeInfoSet.ContainsKey(ei.Exchange))
                {
                    exchangeInfoSet.Remove(ei.Exchange);
                }

                exchangeInfoSet.Add(ei.Exchange, ei);

                // With an expected count of 3, detail indexes 0, 1 and 2 arrive; only index 2
                // returns true.
                return (resp.Index == expectedMessageCount - 1);
            }

        }

        /// <summary>
        /// Counts distinct exchange numbers, so duplicate details leave the count below the
        /// expected number.
        /// </summary>
        public bool IsParseSuccess()
        {
            return exchangeInfoSet.Count == expectedMessageCount;
        }

        public ExchangeInfo[] ExchangeInfoSet
        {
            get
            {
                // Rebuilds the cached array only when it is empty and the dictionary holds
                // entries; otherwise the same array instance is returned to every caller.
                if ((printableInfoSet.Length == 0) && (exchangeInfoSet != null) && (exchangeInfoSet.Count > 0))
                {
                    ICollection<ExchangeInfo> values = exchangeInfoSet.Values;
                    printableInfoSet = new ExchangeInfo[values.Count];
                    values.CopyTo(printableInfoSet, 0);
                }

                return printableInfoSet;
            }
        }

        public ExchangeInfo GetExchangeInfo(int exchange)
        {
            if (!exchangeInfoSet.ContainsKey(exchange))
            {
                return null;
            }

            return exchangeInfoSet[exchange];
        }

        /// <summary>
        /// Unlike ExchangeInfoSet, this returns a new array on each call and null instead of an
        /// empty array.
        /// </summary>
        public ExchangeInfo[] GetExchangeInfo()
        {
            if ((exchangeInfoSet != null) && (exchangeInfoSet.Count > 0))
            {
                ExchangeInfo[] ret = new ExchangeInfo[exchangeInfoSet.Values.Count];
                exchangeInfoSet.Values.CopyTo(ret, 0);

                return ret;
            }

            return null;
        }

        /// <summary>
        /// Linear scan returning the first entry whose description matches exactly, or null.
        /// </summary>
        public ExchangeInfo GetByDescription(string description)
        {
            foreach (ExchangeInfo exchInfo in exchangeInfoSet.Values)
            {
                if (exchInfo.Description == description)
                {
                    return exchInfo;
                }
            }

            return null;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
