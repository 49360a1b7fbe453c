using System;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// The enumerations and "no number" values of the instrument fields, and the trade rules' tests.
    /// </summary>
    public class InstEnums
    {
        /// <summary>An int field that holds no number.</summary>
        public const int NoNum = int.MinValue;

        /// <summary>A long field that holds no number.</summary>
        public const long NoNumLong = long.MinValue;

        /// <summary>How many decimals an instrument's feed prices carry.</summary>
        public enum ScaleFactors
        {
            INTEGER = 0, DECIMAL1, DECIMAL2, DECIMAL3, DECIMAL4, DECIMAL5, DECIMAL6, DECIMAL7, DECIMAL8
        }

        /// <summary>
        /// Which quotes (bids, asks, their mid) count as trades and may make a bar's high or low.
        /// </summary>
        [Flags]
        public enum TradeRules
        {
            NONE = 0,
            BIDTRD = 0x0001, ASKTRD = 0x0002, MIDTRD = 0x0004,
            BIDHI = 0x0008, BIDLO = 0x0010, ASKHI = 0x0020, ASKLO = 0x0040,
            HLRANGE = 0x0080, PRCXBA = 0x0100, HLXBA = 0x0200, PRCOHL = 0x0400, TRDXBA = 0x0800
        }

        public static bool IsNotANumber(int val)
        {
            return val == NoNum;
        }

        public static bool IsNotANumber(long val)
        {
            return val == NoNumLong || val == NoNum;
        }

        public static bool IsNotANumber(double val)
        {
            return double.IsNaN(val) || val == NoNum || val == NoNumLong;
        }

        /// <summary>True when a long does not fit an int field.</summary>
        public static bool IntOverflow(long val)
        {
            return val > int.MaxValue || val < int.MinValue;
        }

        public static bool BidCanMakeHigh(TradeRules trule)
        {
            return (trule & TradeRules.BIDHI) != 0;
        }

        public static bool BidCanMakeLow(TradeRules trule)
        {
            return (trule & TradeRules.BIDLO) != 0;
        }

        public static bool AskCanMakeHigh(TradeRules trule)
        {
            return (trule & TradeRules.ASKHI) != 0;
        }

        public static bool AskCanMakeLow(TradeRules trule)
        {
            return (trule & TradeRules.ASKLO) != 0;
        }

        /// <summary>
        /// True when a tick of this bate goes into bars: a trade or a settle always, a bid or an ask
        /// when the trade rules count it as a trade.
        /// </summary>
        public static bool TRuleBate(AspenBate bate, TradeRules trule)
        {
            switch (bate.MyBateCode)
            {
                case AspenBate.BateCode.TRADE:
                case AspenBate.BateCode.SETTLE:
                    return true;
                case AspenBate.BateCode.BID:
                    return (trule & (TradeRules.BIDTRD | TradeRules.MIDTRD)) != 0;
                case AspenBate.BateCode.ASK:
                    return (trule & (TradeRules.ASKTRD | TradeRules.MIDTRD)) != 0;
                default:
                    return false;
            }
        }
    }
}
