using System;
using System.Collections.Generic;

namespace SelreVel.Core.Msg.FlexNetNotice
{
    /// <summary>
    /// A field of the master table (the instrument's data) as a flex notice carries it: which field (its tag
    /// byte) and its new value. Each field has its own class below, holding its value.
    /// </summary>
    internal abstract class FlexMTabField
    {
        /// <summary>The tags of the master-table fields.</summary>
        internal enum MTabField : byte
        {
            MTAB_all_field_request = 1,
            MTAB_ask = 2,
            MTAB_ask_1 = 3,
            MTAB_ask_2 = 4,
            MTAB_ask_3 = 5,
            MTAB_ask_4 = 6,
            MTAB_ask_ext_1 = 7,
            MTAB_ask_ext_2 = 8,
            MTAB_ask_ext_3 = 9,
            MTAB_ask_ext_4 = 10,
            MTAB_ask_sz = 11,
            MTAB_ask_sz_1 = 12,
            MTAB_ask_sz_2 = 13,
            MTAB_ask_sz_3 = 14,
            MTAB_ask_sz_4 = 15,
            MTAB_ask_tb_1 = 16,
            MTAB_ask_tb_2 = 17,
            MTAB_ask_tb_3 = 18,
            MTAB_ask_tb_4 = 19,
            MTAB_ato_vol = 20,
            MTAB_ayield = 21,
            MTAB_bid = 22,
            MTAB_bid_1 = 23,
            MTAB_bid_2 = 24,
            MTAB_bid_3 = 25,
            MTAB_bid_4 = 26,
            MTAB_bid_ask_base = 27,
            MTAB_bid_ext_1 = 28,
            MTAB_bid_ext_2 = 29,
            MTAB_bid_ext_3 = 30,
            MTAB_bid_ext_4 = 31,
            MTAB_bid_sz = 32,
            MTAB_bid_sz_1 = 33,
            MTAB_bid_sz_2 = 34,
            MTAB_bid_sz_3 = 35,
            MTAB_bid_sz_4 = 36,
            MTAB_bid_tb_1 = 37,
            MTAB_bid_tb_2 = 38,
            MTAB_bid_tb_3 = 39,
            MTAB_bid_tb_4 = 40,
            MTAB_buy_value = 41,
            MTAB_byield = 42,
            MTAB_chksum = 43,
            MTAB_close = 44,
            MTAB_close2 = 45,
            MTAB_condition = 46,
            MTAB_eps = 47,
            MTAB_expire = 48,
            MTAB_high = 49,
            MTAB_high52 = 50,
            MTAB_high52_alert = 51,
            MTAB_idx_buyvol_ext = 52,
            MTAB_idx_volume_ext = 53,
            MTAB_last = 54,
            MTAB_last_time = 55,
            MTAB_low = 56,
            MTAB_low52 = 57,
            MTAB_low52_alert = 58,
            MTAB_mflag = 59,
            MTAB_new_ask_sz = 60,
            MTAB_new_bid_sz = 61,
            MTAB_oi = 62,
            MTAB_open = 63,
            MTAB_open2 = 64,
            MTAB_prev = 65,
            MTAB_sell_value = 66,
            MTAB_settle = 67,
            MTAB_status = 68,
            MTAB_tot_oi = 69,
            MTAB_tot_vol = 70,
            MTAB_trade = 71,
            MTAB_trade_flags = 72,
            MTAB_tradeside = 73,
            MTAB_tvol = 74,
            MTAB_up_doc = 75,
            MTAB_value = 76,
            MTAB_volume = 77,
            MTAB_vwap = 78,
            MTAB_vwap_ext = 79,
            MTAB_yield = 80,
            MTAB_yield_chg = 81,
            MTAB_yield_hst = 82,
        }

        private readonly MTabField field;

        protected FlexMTabField(MTabField field)
        {
            this.field = field;
        }

        internal MTabField Field
        {
            get { return field; }
        }

        internal abstract object BoxedValue { get; }

        internal virtual string BigString()
        {
            return field + "=" + BoxedValue;
        }

        public override string ToString()
        {
            return BigString();
        }

        /// <summary>A field with its value.</summary>
        internal abstract class Of<T> : FlexMTabField
        {
            private readonly T value;

            protected Of(MTabField field, T value) : base(field)
            {
                this.value = value;
            }

            internal T Value
            {
                get { return value; }
            }

            internal override object BoxedValue
            {
                get { return value; }
            }
        }

        internal sealed class ATOVolume : Of<int> { internal ATOVolume(int value) : base(MTabField.MTAB_ato_vol, value) { } }
        internal sealed class AYield : Of<float> { internal AYield(float value) : base(MTabField.MTAB_ayield, value) { } }
        internal sealed class AllFieldRequest : Of<byte> { internal AllFieldRequest(byte value) : base(MTabField.MTAB_all_field_request, value) { } }
        internal sealed class Ask : Of<int> { internal Ask(int value) : base(MTabField.MTAB_ask, value) { } }
        internal sealed class AskDelta1 : Of<int> { internal AskDelta1(int value) : base(MTabField.MTAB_ask_1, value) { } }
        internal sealed class AskDelta2 : Of<int> { internal AskDelta2(int value) : base(MTabField.MTAB_ask_2, value) { } }
        internal sealed class AskDelta3 : Of<int> { internal AskDelta3(int value) : base(MTabField.MTAB_ask_3, value) { } }
        internal sealed class AskDelta4 : Of<int> { internal AskDelta4(int value) : base(MTabField.MTAB_ask_4, value) { } }
        internal sealed class AskExt1 : Of<int> { internal AskExt1(int value) : base(MTabField.MTAB_ask_ext_1, value) { } }
        internal sealed class AskExt2 : Of<int> { internal AskExt2(int value) : base(MTabField.MTAB_ask_ext_2, value) { } }
        internal sealed class AskExt3 : Of<int> { internal AskExt3(int value) : base(MTabField.MTAB_ask_ext_3, value) { } }
        internal sealed class AskExt4 : Of<int> { internal AskExt4(int value) : base(MTabField.MTAB_ask_ext_4, value) { } }
        internal sealed class AskSize : Of<int> { internal AskSize(int value) : base(MTabField.MTAB_new_ask_sz, value) { } }
        internal sealed class AskSize1 : Of<int> { internal AskSize1(int value) : base(MTabField.MTAB_ask_sz_1, value) { } }
        internal sealed class AskSize2 : Of<int> { internal AskSize2(int value) : base(MTabField.MTAB_ask_sz_2, value) { } }
        internal sealed class AskSize3 : Of<int> { internal AskSize3(int value) : base(MTabField.MTAB_ask_sz_3, value) { } }
        internal sealed class AskSize4 : Of<int> { internal AskSize4(int value) : base(MTabField.MTAB_ask_sz_4, value) { } }
        internal sealed class AskTB1 : Of<int> { internal AskTB1(int value) : base(MTabField.MTAB_ask_tb_1, value) { } }
        internal sealed class AskTB2 : Of<int> { internal AskTB2(int value) : base(MTabField.MTAB_ask_tb_2, value) { } }
        internal sealed class AskTB3 : Of<int> { internal AskTB3(int value) : base(MTabField.MTAB_ask_tb_3, value) { } }
        internal sealed class AskTB4 : Of<int> { internal AskTB4(int value) : base(MTabField.MTAB_ask_tb_4, value) { } }
        internal sealed class BYield : Of<float> { internal BYield(float value) : base(MTabField.MTAB_byield, value) { } }
        internal sealed class Bid : Of<int> { internal Bid(int value) : base(MTabField.MTAB_bid, value) { } }
        internal sealed class BidAskBase : Of<int> { internal BidAskBase(int value) : base(MTabField.MTAB_bid_ask_base, value) { } }
        internal sealed class BidDelta1 : Of<int> { internal BidDelta1(int value) : base(MTabField.MTAB_bid_1, value) { } }
        internal sealed class BidDelta2 : Of<int> { internal BidDelta2(int value) : base(MTabField.MTAB_bid_2, value) { } }
        internal sealed class BidDelta3 : Of<int> { internal BidDelta3(int value) : base(MTabField.MTAB_bid_3, value) { } }
        internal sealed class BidDelta4 : Of<int> { internal BidDelta4(int value) : base(MTabField.MTAB_bid_4, value) { } }
        internal sealed class BidExt1 : Of<int> { internal BidExt1(int value) : base(MTabField.MTAB_bid_ext_1, value) { } }
        internal sealed class BidExt2 : Of<int> { internal BidExt2(int value) : base(MTabField.MTAB_bid_ext_2, value) { } }
        internal sealed class BidExt3 : Of<int> { internal BidExt3(int value) : base(MTabField.MTAB_bid_ext_3, value) { } }
        internal sealed class BidExt4 : Of<int> { internal BidExt4(int value) : base(MTabField.MTAB_bid_ext_4, value) { } }
        internal sealed class BidSize : Of<int> { internal BidSize(int value) : base(MTabField.MTAB_new_bid_sz, value) { } }
        internal sealed class BidSize1 : Of<int> { internal BidSize1(int value) : base(MTabField.MTAB_bid_sz_1, value) { } }
        internal sealed class BidSize2 : Of<int> { internal BidSize2(int value) : base(MTabField.MTAB_bid_sz_2, value) { } }
        internal sealed class BidSize3 : Of<int> { internal BidSize3(int value) : base(MTabField.MTAB_bid_sz_3, value) { } }
        internal sealed class BidSize4 : Of<int> { internal BidSize4(int value) : base(MTabField.MTAB_bid_sz_4, value) { } }
        internal sealed class BidTB1 : Of<int> { internal BidTB1(int value) : base(MTabField.MTAB_bid_tb_1, value) { } }
        internal sealed class BidTB2 : Of<int> { internal BidTB2(int value) : base(MTabField.MTAB_bid_tb_2, value) { } }
        internal sealed class BidTB3 : Of<int> { internal BidTB3(int value) : base(MTabField.MTAB_bid_tb_3, value) { } }
        internal sealed class BidTB4 : Of<int> { internal BidTB4(int value) : base(MTabField.MTAB_bid_tb_4, value) { } }
        internal sealed class BuyValue : Of<long> { internal BuyValue(long value) : base(MTabField.MTAB_buy_value, value) { } }
        internal sealed class BuyVolumeExt : Of<long> { internal BuyVolumeExt(long value) : base(MTabField.MTAB_idx_buyvol_ext, value) { } }
        internal sealed class ChkSum : Of<int> { internal ChkSum(int value) : base(MTabField.MTAB_chksum, value) { } }
        internal sealed class Close : Of<int> { internal Close(int value) : base(MTabField.MTAB_close, value) { } }
        internal sealed class Close2 : Of<int> { internal Close2(int value) : base(MTabField.MTAB_close2, value) { } }
        internal sealed class Condition : Of<byte> { internal Condition(byte value) : base(MTabField.MTAB_condition, value) { } }
        internal sealed class EPS : Of<int> { internal EPS(int value) : base(MTabField.MTAB_eps, value) { } }
        internal sealed class Expire : Of<int> { internal Expire(int value) : base(MTabField.MTAB_expire, value) { } }
        internal sealed class High : Of<int> { internal High(int value) : base(MTabField.MTAB_high, value) { } }
        internal sealed class High52 : Of<int> { internal High52(int value) : base(MTabField.MTAB_high52, value) { } }
        internal sealed class High52Alert : Of<int> { internal High52Alert(int value) : base(MTabField.MTAB_high52_alert, value) { } }
        internal sealed class Last : Of<int> { internal Last(int value) : base(MTabField.MTAB_last, value) { } }
        internal sealed class LastTime : Of<int> { internal LastTime(int value) : base(MTabField.MTAB_last_time, value) { } }
        internal sealed class Low : Of<int> { internal Low(int value) : base(MTabField.MTAB_low, value) { } }
        internal sealed class Low52 : Of<int> { internal Low52(int value) : base(MTabField.MTAB_low52, value) { } }
        internal sealed class Low52Alert : Of<int> { internal Low52Alert(int value) : base(MTabField.MTAB_low52_alert, value) { } }
        internal sealed class MFlag : Of<byte> { internal MFlag(byte value) : base(MTabField.MTAB_mflag, value) { } }
        internal sealed class OI : Of<int> { internal OI(int value) : base(MTabField.MTAB_oi, value) { } }
        internal sealed class Open : Of<int> { internal Open(int value) : base(MTabField.MTAB_open, value) { } }
        internal sealed class Open2 : Of<int> { internal Open2(int value) : base(MTabField.MTAB_open2, value) { } }
        internal sealed class Prev : Of<int> { internal Prev(int value) : base(MTabField.MTAB_prev, value) { } }
        internal sealed class SellValue : Of<long> { internal SellValue(long value) : base(MTabField.MTAB_sell_value, value) { } }
        internal sealed class Settle : Of<int> { internal Settle(int value) : base(MTabField.MTAB_settle, value) { } }
        internal sealed class Status : Of<int> { internal Status(int value) : base(MTabField.MTAB_status, value) { } }
        internal sealed class TVol : Of<int> { internal TVol(int value) : base(MTabField.MTAB_tvol, value) { } }
        internal sealed class TotOI : Of<int> { internal TotOI(int value) : base(MTabField.MTAB_tot_oi, value) { } }
        internal sealed class TotVol : Of<int> { internal TotVol(int value) : base(MTabField.MTAB_tot_vol, value) { } }
        internal sealed class Trade : Of<int> { internal Trade(int value) : base(MTabField.MTAB_trade, value) { } }
        internal sealed class TradeFlags : Of<int> { internal TradeFlags(int value) : base(MTabField.MTAB_trade_flags, value) { } }
        internal sealed class TradeSide : Of<int> { internal TradeSide(int value) : base(MTabField.MTAB_tradeside, value) { } }
        internal sealed class UpDoc : Of<int> { internal UpDoc(int value) : base(MTabField.MTAB_up_doc, value) { } }
        internal sealed class VWAP : Of<int> { internal VWAP(int value) : base(MTabField.MTAB_vwap, value) { } }
        internal sealed class VWAPExt : Of<sbyte> { internal VWAPExt(sbyte value) : base(MTabField.MTAB_vwap_ext, value) { } }
        internal sealed class Value : Of<int> { internal Value(int value) : base(MTabField.MTAB_value, value) { } }
        internal sealed class Vol : Of<int> { internal Vol(int value) : base(MTabField.MTAB_volume, value) { } }
        internal sealed class VolumeExt : Of<long> { internal VolumeExt(long value) : base(MTabField.MTAB_idx_volume_ext, value) { } }
        internal sealed class Yield : Of<float> { internal Yield(float value) : base(MTabField.MTAB_yield, value) { } }
        internal sealed class YieldChg : Of<float> { internal YieldChg(float value) : base(MTabField.MTAB_yield_chg, value) { } }
        internal sealed class YieldHist : Of<float> { internal YieldHist(float value) : base(MTabField.MTAB_yield_hst, value) { } }
    }
}
