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

        /// <summary>The conditions of the last trade (the trade flags field), one bit each.</summary>
        [Flags]
        public enum TradeFlags
        {
            NONE = 0,
            FLAG1 = 0x0001, FLAG2 = 0x0002, FLAG3 = 0x0004, FLAG4 = 0x0008, FLAG5 = 0x0010, FLAG6 = 0x0020, FLAG7 = 0x0040, FLAG8 = 0x0080,
            FLAG9 = 0x0100, FLAG10 = 0x0200, FLAG11 = 0x0400, FLAG12 = 0x0800, FLAG13 = 0x1000, FLAG14 = 0x2000, FLAG15 = 0x4000, FLAG16 = 0x8000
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

    /// <summary>The trade flags field read as its flags.</summary>
    public static class TradeFlagsExtensions
    {
        /// <summary>The flags set in the field's value, lowest bit first (the servers of every build here set the same bits).</summary>
        public static InstEnums.TradeFlags[] ToTradeFlags(this ushort value, string buildID, int buildNumber)
        {
            System.Collections.Generic.List<InstEnums.TradeFlags> flags = new System.Collections.Generic.List<InstEnums.TradeFlags>();
            for (int bit = 0; bit < 16; bit++)
                if ((value & (1 << bit)) != 0)
                    flags.Add((InstEnums.TradeFlags)(1 << bit));
            return flags.ToArray();
        }

        /// <summary>The flag's number, as the quote shows it ("F1".."F16").</summary>
        public static string ToShortString(this InstEnums.TradeFlags flag)
        {
            return flag.ToString().Replace("FLAG", "F");
        }
    }
}
