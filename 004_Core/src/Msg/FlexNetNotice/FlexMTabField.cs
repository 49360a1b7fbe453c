/*
 * Models each field of an extended notice as an immutable object that pairs a one-byte MTab id
 * with a typed value. The MTabField enum holds the ids. The abstract base stores the id,
 * ValueField<T> adds the value, and each sealed nested class fixes one id and one value type in
 * its constructor, so a caller picks the field by picking the class. BigString renders a field for
 * logs as the enum name, followed by "=" and the value when the field has one. Nothing here reads
 * or writes bytes; the classes only hold what is passed to their constructors.
 */
namespace SelreVel.Core.Msg.FlexNetNotice
{
	/// <summary>
	/// One field of a FlexExtendedNotice: its MTab field id (the byte before its value in the notice) and
	/// its value, one class for each field.
	/// </summary>
	internal abstract class FlexMTabField
	{
		/// <summary>
		/// Backed by byte, so a field id read as a byte casts straight to a member. The ids run
		/// without gaps from 1 to 82. A byte outside that range still casts, but BigString then
		/// prints it as a number instead of a name.
		/// </summary>
		internal enum MTabField : byte
		{
			MTAB_mflag = 1,
			MTAB_high = 2,
			MTAB_low = 3,
			MTAB_prev = 4,
			MTAB_open = 5,
			MTAB_volume = 6,
			MTAB_tvol = 7,
			MTAB_high52 = 8,
			MTAB_low52 = 9,
			MTAB_condition = 10,
			MTAB_high52_alert = 11,
			MTAB_low52_alert = 12,
			MTAB_eps = 13,
			MTAB_yield = 14,
			MTAB_byield = 15,
			MTAB_ayield = 16,
			MTAB_yield_hst = 17,
			MTAB_yield_chg = 18,
			MTAB_settle = 19,
			MTAB_oi = 20,
			MTAB_open2 = 21,
			MTAB_close = 22,
			MTAB_close2 = 23,
			MTAB_tot_oi = 24,
			MTAB_tot_vol = 25,
			MTAB_up_doc = 26,
			MTAB_chksum = 27,
			MTAB_bid = 28,
			MTAB_ask = 29,
			MTAB_trade = 30,
			MTAB_last = 31,
			MTAB_last_time = 32,
			MTAB_vwap = 33,
			MTAB_bid_sz = 34,
			MTAB_ask_sz = 35,
			MTAB_bid_ask_base = 36,
			/// <summary>
			/// Depth levels 1 to 4 each take six ids in the order bid, ask, bid_sz, ask_sz, bid_tb,
			/// ask_tb, so level n starts at 37 + 6 × (n − 1); for level 3 that is 37 + 12 = 49,
			/// which is MTAB_bid_3.
			/// </summary>
			MTAB_bid_1 = 37,
			MTAB_ask_1 = 38,
			MTAB_bid_sz_1 = 39,
			MTAB_ask_sz_1 = 40,
			MTAB_bid_tb_1 = 41,
			MTAB_ask_tb_1 = 42,
			MTAB_bid_2 = 43,
			MTAB_ask_2 = 44,
			MTAB_bid_sz_2 = 45,
			MTAB_ask_sz_2 = 46,
			MTAB_bid_tb_2 = 47,
			MTAB_ask_tb_2 = 48,
			MTAB_bid_3 = 49,
			MTAB_ask_3 = 50,
			MTAB_bid_sz_3 = 51,
			MTAB_ask_sz_3 = 52,
			MTAB_bid_tb_3 = 53,
			MTAB_ask_tb_3 = 54,
			MTAB_bid_4 = 55,
			MTAB_ask_4 = 56,
			MTAB_bid_sz_4 = 57,
			MTAB_ask_sz_4 = 58,
			MTAB_bid_tb_4 = 59,
			MTAB_ask_tb_4 = 60,
			MTAB_value = 61,
			MTAB_expire = 62,
			MTAB_tradeside = 63,
			MTAB_all_field_request = 64,
			MTAB_new_bid_sz = 65,
			MTAB_new_ask_sz = 66,
			/// <summary>
			/// The ext ids come in bid/ask pairs per level: bid_ext_n is 65 + 2n and ask_ext_n is
			/// one above it, so level 4 gives 73 and 74.
			/// </summary>
			MTAB_bid_ext_1 = 67,
			MTAB_ask_ext_1 = 68,
			MTAB_bid_ext_2 = 69,
			MTAB_ask_ext_2 = 70,
			MTAB_bid_ext_3 = 71,
			MTAB_ask_ext_3 = 72,
			MTAB_bid_ext_4 = 73,
			MTAB_ask_ext_4 = 74,
			MTAB_trade_flags = 75,
			MTAB_status = 76,
			MTAB_idx_buyvol_ext = 77,
			MTAB_idx_volume_ext = 78,
			MTAB_buy_value = 79,
			MTAB_sell_value = 80,
			MTAB_ato_vol = 81,
			MTAB_vwap_ext = 82,
		}

		/// <summary>
		/// Set once by the constructor and never changed afterwards. Each sealed subclass passes
		/// its own constant, so every instance of one class has the same id.
		/// </summary>
		private readonly MTabField field;

		/// <summary>
		/// Protected, so only nested or derived classes create fields; nothing checks that the id
		/// passed in is a defined MTabField member.
		/// </summary>
		protected FlexMTabField (MTabField field)
		{
			this.field = field;
		}

		/// <summary>
		/// Lets a reader switch on the id without testing for each concrete class.
		/// </summary>
		internal MTabField Field {
			get { return field; }
		}

		/// <summary>
		/// Returns the enum member name, for example MTAB_high. Value-carrying subclasses append to
		/// this text rather than replace it, so the id always comes first.
		/// </summary>
		internal virtual string BigString ()
		{
			return field.ToString ();
		}

		/// <summary>a field of one value</summary>
		internal abstract class ValueField<T> : FlexMTabField
		{
			/// <summary>
			/// Readonly and set only in the constructor, so a field object never changes after it
			/// is created. Across the subclasses below, T is byte, sbyte, int, long or float.
			/// </summary>
			private readonly T value;

			protected ValueField (MTabField field, T value) : base (field)
			{
				this.value = value;
			}

			/// <summary>
			/// Typed as T, so code holding a plain FlexMTabField must cast to the concrete class,
			/// or to ValueField&lt;T&gt; with the matching T, before it can read the value.
			/// </summary>
			internal T Value {
				get { return value; }
			}

			/// <summary>
			/// The concatenation calls ToString on the value, which uses the current culture. For
			/// example, new High (1250) gives "MTAB_high=1250", while a float such as Yield (2.5f)
			/// prints its decimal separator according to that culture.
			/// </summary>
			internal override string BigString ()
			{
				return base.BigString () + "=" + value;
			}
		}

		/// <summary>
		/// Holds a byte, as Condition and AllFieldRequest do. The other classes hold int, except
		/// the five yields (float), the four classes at ids 77 to 80 (long) and VWAPExt (sbyte).
		/// </summary>
		internal sealed class MFlag : ValueField<byte>
		{
			internal MFlag (byte value) : base (MTabField.MTAB_mflag, value)
			{
			}
		}

		/// <summary>
		/// Each int class below is built the same way: a single constructor passes its fixed id and
		/// the value, with no check on the value's range.
		/// </summary>
		internal sealed class High : ValueField<int>
		{
			internal High (int value) : base (MTabField.MTAB_high, value)
			{
			}
		}

		internal sealed class Low : ValueField<int>
		{
			internal Low (int value) : base (MTabField.MTAB_low, value)
			{
			}
		}

		internal sealed class Prev : ValueField<int>
		{
			internal Prev (int value) : base (MTabField.MTAB_prev, value)
			{
			}
		}

		internal sealed class Open : ValueField<int>
		{
			internal Open (int value) : base (MTabField.MTAB_open, value)
			{
			}
		}

		/// <summary>
		/// The class name differs from the enum name, and BigString prints MTAB_volume, not Vol.
		/// </summary>
		internal sealed class Vol : ValueField<int>
		{
			internal Vol (int value) : base (MTabField.MTAB_volume, value)
			{
			}
		}

		internal sealed class TVol : ValueField<int>
		{
			internal TVol (int value) : base (MTabField.MTAB_tvol, value)
			{
			}
		}

		internal sealed class High52 : ValueField<int>
		{
			internal High52 (int value) : base (MTabField.MTAB_high52, value)
			{
			}
		}

		internal sealed class Low52 : ValueField<int>
		{
			internal Low52 (int value) : base (MTabField.MTAB_low52, value)
			{
			}
		}

		internal sealed class Condition : ValueField<byte>
		{
			internal Condition (byte value) : base (MTabField.MTAB_condition, value)
			{
			}
		}

		internal sealed class High52Alert : ValueField<int>
		{
			internal High52Alert (int value) : base (MTabField.MTAB_high52_alert, value)
			{
			}
		}

		internal sealed class Low52Alert : ValueField<int>
		{
			internal Low52Alert (int value) : base (MTabField.MTAB_low52_alert, value)
			{
			}
		}

		internal sealed class EPS : ValueField<int>
		{
			internal EPS (int value) : base (MTabField.MTAB_eps, value)
			{
			}
		}

		/// <summary>
		/// Yield, BYield, AYield, YieldHist and YieldChg, at ids 14 to 18, are the only float
		/// fields.
		/// </summary>
		internal sealed class Yield : ValueField<float>
		{
			internal Yield (float value) : base (MTabField.MTAB_yield, value)
			{
			}
		}

		internal sealed class BYield : ValueField<float>
		{
			internal BYield (float value) : base (MTabField.MTAB_byield, value)
			{
			}
		}

		internal sealed class AYield : ValueField<float>
		{
			internal AYield (float value) : base (MTabField.MTAB_ayield, value)
			{
			}
		}

		/// <summary>
		/// Prints as MTAB_yield_hst; BigString never uses the class name.
		/// </summary>
		internal sealed class YieldHist : ValueField<float>
		{
			internal YieldHist (float value) : base (MTabField.MTAB_yield_hst, value)
			{
			}
		}

		internal sealed class YieldChg : ValueField<float>
		{
			internal YieldChg (float value) : base (MTabField.MTAB_yield_chg, value)
			{
			}
		}

		internal sealed class Settle : ValueField<int>
		{
			internal Settle (int value) : base (MTabField.MTAB_settle, value)
			{
			}
		}

		internal sealed class OI : ValueField<int>
		{
			internal OI (int value) : base (MTabField.MTAB_oi, value)
			{
			}
		}

		internal sealed class Open2 : ValueField<int>
		{
			internal Open2 (int value) : base (MTabField.MTAB_open2, value)
			{
			}
		}

		internal sealed class Close : ValueField<int>
		{
			internal Close (int value) : base (MTabField.MTAB_close, value)
			{
			}
		}

		internal sealed class Close2 : ValueField<int>
		{
			internal Close2 (int value) : base (MTabField.MTAB_close2, value)
			{
			}
		}

		internal sealed class TotOI : ValueField<int>
		{
			internal TotOI (int value) : base (MTabField.MTAB_tot_oi, value)
			{
			}
		}

		internal sealed class TotVol : ValueField<int>
		{
			internal TotVol (int value) : base (MTabField.MTAB_tot_vol, value)
			{
			}
		}

		internal sealed class UpDoc : ValueField<int>
		{
			internal UpDoc (int value) : base (MTabField.MTAB_up_doc, value)
			{
			}
		}

		internal sealed class ChkSum : ValueField<int>
		{
			internal ChkSum (int value) : base (MTabField.MTAB_chksum, value)
			{
			}
		}

		internal sealed class Bid : ValueField<int>
		{
			internal Bid (int value) : base (MTabField.MTAB_bid, value)
			{
			}
		}

		internal sealed class Ask : ValueField<int>
		{
			internal Ask (int value) : base (MTabField.MTAB_ask, value)
			{
			}
		}

		internal sealed class Trade : ValueField<int>
		{
			internal Trade (int value) : base (MTabField.MTAB_trade, value)
			{
			}
		}

		internal sealed class Last : ValueField<int>
		{
			internal Last (int value) : base (MTabField.MTAB_last, value)
			{
			}
		}

		internal sealed class LastTime : ValueField<int>
		{
			internal LastTime (int value) : base (MTabField.MTAB_last_time, value)
			{
			}
		}

		internal sealed class VWAP : ValueField<int>
		{
			internal VWAP (int value) : base (MTabField.MTAB_vwap, value)
			{
			}
		}

		internal sealed class BidSize : ValueField<int>
		{
			internal BidSize (int value) : base (MTabField.MTAB_bid_sz, value)
			{
			}
		}

		internal sealed class AskSize : ValueField<int>
		{
			internal AskSize (int value) : base (MTabField.MTAB_ask_sz, value)
			{
			}
		}

		internal sealed class BidAskBase : ValueField<int>
		{
			internal BidAskBase (int value) : base (MTabField.MTAB_bid_ask_base, value)
			{
			}
		}

		/// <summary>
		/// Carries MTAB_bid_1. The class names of the depth ids add Delta, but the printed enum
		/// names do not, and the same pattern holds for levels 2 to 4.
		/// </summary>
		internal sealed class BidDelta1 : ValueField<int>
		{
			internal BidDelta1 (int value) : base (MTabField.MTAB_bid_1, value)
			{
			}
		}

		internal sealed class AskDelta1 : ValueField<int>
		{
			internal AskDelta1 (int value) : base (MTabField.MTAB_ask_1, value)
			{
			}
		}

		internal sealed class BidSize1 : ValueField<int>
		{
			internal BidSize1 (int value) : base (MTabField.MTAB_bid_sz_1, value)
			{
			}
		}

		internal sealed class AskSize1 : ValueField<int>
		{
			internal AskSize1 (int value) : base (MTabField.MTAB_ask_sz_1, value)
			{
			}
		}

		internal sealed class BidTB1 : ValueField<int>
		{
			internal BidTB1 (int value) : base (MTabField.MTAB_bid_tb_1, value)
			{
			}
		}

		internal sealed class AskTB1 : ValueField<int>
		{
			internal AskTB1 (int value) : base (MTabField.MTAB_ask_tb_1, value)
			{
			}
		}

		internal sealed class BidDelta2 : ValueField<int>
		{
			internal BidDelta2 (int value) : base (MTabField.MTAB_bid_2, value)
			{
			}
		}

		internal sealed class AskDelta2 : ValueField<int>
		{
			internal AskDelta2 (int value) : base (MTabField.MTAB_ask_2, value)
			{
			}
		}

		internal sealed class BidSize2 : ValueField<int>
		{
			internal BidSize2 (int value) : base (MTabField.MTAB_bid_sz_2, value)
			{
			}
		}

		internal sealed class AskSize2 : ValueField<int>
		{
			internal AskSize2 (int value) : base (MTabField.MTAB_ask_sz_2, value)
			{
			}
		}

		internal sealed class BidTB2 : ValueField<int>
		{
			internal BidTB2 (int value) : base (MTabField.MTAB_bid_tb_2, value)
			{
			}
		}

		internal sealed class AskTB2 : ValueField<int>
		{
			internal AskTB2 (int value) : base (MTabField.MTAB_ask_tb_2, value)
			{
			}
		}

		internal sealed class BidDelta3 : ValueField<int>
		{
			internal BidDelta3 (int value) : base (MTabField.MTAB_bid_3, value)
			{
			}
		}

		internal sealed class AskDelta3 : ValueField<int>
		{
			internal AskDelta3 (int value) : base (MTabField.MTAB_ask_3, value)
			{
			}
		}

		internal sealed class BidSize3 : ValueField<int>
		{
			internal BidSize3 (int value) : base (MTabField.MTAB_bid_sz_3, value)
			{
			}
		}

		internal sealed class AskSize3 : ValueField<int>
		{
			internal AskSize3 (int value) : base (MTabField.MTAB_ask_sz_3, value)
			{
			}
		}

		internal sealed class BidTB3 : ValueField<int>
		{
			internal BidTB3 (int value) : base (MTabField.MTAB_bid_tb_3, value)
			{
			}
		}

		internal sealed class AskTB3 : ValueField<int>
		{
			internal AskTB3 (int value) : base (MTabField.MTAB_ask_tb_3, value)
			{
			}
		}

		internal sealed class BidDelta4 : ValueField<int>
		{
			internal BidDelta4 (int value) : base (MTabField.MTAB_bid_4, value)
			{
			}
		}

		internal sealed class AskDelta4 : ValueField<int>
		{
			internal AskDelta4 (int value) : base (MTabField.MTAB_ask_4, value)
			{
			}
		}

		internal sealed class BidSize4 : ValueField<int>
		{
			internal BidSize4 (int value) : base (MTabField.MTAB_bid_sz_4, value)
			{
			}
		}

		internal sealed class AskSize4 : ValueField<int>
		{
			internal AskSize4 (int value) : base (MTabField.MTAB_ask_sz_4, value)
			{
			}
		}

		internal sealed class BidTB4 : ValueField<int>
		{
			internal BidTB4 (int value) : base (MTabField.MTAB_bid_tb_4, value)
			{
			}
		}

		internal sealed class AskTB4 : ValueField<int>
		{
			internal AskTB4 (int value) : base (MTabField.MTAB_ask_tb_4, value)
			{
			}
		}

		/// <summary>
		/// This sealed class carries MTAB_value, id 61. Its number is read through the Value
		/// property it inherits from ValueField&lt;int&gt;.
		/// </summary>
		internal sealed class Value : ValueField<int>
		{
			internal Value (int value) : base (MTabField.MTAB_value, value)
			{
			}
		}

		internal sealed class Expire : ValueField<int>
		{
			internal Expire (int value) : base (MTabField.MTAB_expire, value)
			{
			}
		}

		internal sealed class TradeSide : ValueField<int>
		{
			internal TradeSide (int value) : base (MTabField.MTAB_tradeside, value)
			{
			}
		}

		internal sealed class AllFieldRequest : ValueField<byte>
		{
			internal AllFieldRequest (byte value) : base (MTabField.MTAB_all_field_request, value)
			{
			}
		}

		/// <summary>
		/// BidExt1 to AskExt4 follow the paired ids 67 to 74 in order, one class per id.
		/// </summary>
		internal sealed class BidExt1 : ValueField<int>
		{
			internal BidExt1 (int value) : base (MTabField.MTAB_bid_ext_1, value)
			{
			}
		}

		internal sealed class AskExt1 : ValueField<int>
		{
			internal AskExt1 (int value) : base (MTabField.MTAB_ask_ext_1, value)
			{
			}
		}

		internal sealed class BidExt2 : ValueField<int>
		{
			internal BidExt2 (int value) : base (MTabField.MTAB_bid_ext_2, value)
			{
			}
		}

		internal sealed class AskExt2 : ValueField<int>
		{
			internal AskExt2 (int value) : base (MTabField.MTAB_ask_ext_2, value)
			{
			}
		}

		internal sealed class BidExt3 : ValueField<int>
		{
			internal BidExt3 (int value) : base (MTabField.MTAB_bid_ext_3, value)
			{
			}
		}

		internal sealed class AskExt3 : ValueField<int>
		{
			internal AskExt3 (int value) : base (MTabField.MTAB_ask_ext_3, value)
			{
			}
		}

		internal sealed class BidExt4 : ValueField<int>
		{
			internal BidExt4 (int value) : base (MTabField.MTAB_bid_ext_4, value)
			{
			}
		}

		internal sealed class AskExt4 : ValueField<int>
		{
			internal AskExt4 (int value) : base (MTabField.MTAB_ask_ext_4, value)
			{
			}
		}

		internal sealed class TradeFlags : ValueField<int>
		{
			internal TradeFlags (int value) : base (MTabField.MTAB_trade_flags, value)
			{
			}
		}

		internal sealed class Status : ValueField<int>
		{
			internal Status (int value) : base (MTabField.MTAB_status, value)
			{
			}
		}

		/// <summary>
		/// BuyVolumeExt, VolumeExt, BuyValue and SellValue, at ids 77 to 80, hold long values. This
		/// one prints as MTAB_idx_buyvol_ext.
		/// </summary>
		internal sealed class BuyVolumeExt : ValueField<long>
		{
			internal BuyVolumeExt (long value) : base (MTabField.MTAB_idx_buyvol_ext, value)
			{
			}
		}

		internal sealed class VolumeExt : ValueField<long>
		{
			internal VolumeExt (long value) : base (MTabField.MTAB_idx_volume_ext, value)
			{
			}
		}

		internal sealed class BuyValue : ValueField<long>
		{
			internal BuyValue (long value) : base (MTabField.MTAB_buy_value, value)
			{
			}
		}

		internal sealed class SellValue : ValueField<long>
		{
			internal SellValue (long value) : base (MTabField.MTAB_sell_value, value)
			{
			}
		}

		/// <summary>
		/// Goes back to int after the run of long fields.
		/// </summary>
		internal sealed class ATOVolume : ValueField<int>
		{
			internal ATOVolume (int value) : base (MTabField.MTAB_ato_vol, value)
			{
			}
		}

		/// <summary>
		/// The only sbyte field, so a negative value prints with its minus sign: VWAPExt (-2) gives
		/// "MTAB_vwap_ext=-2".
		/// </summary>
		internal sealed class VWAPExt : ValueField<sbyte>
		{
			internal VWAPExt (sbyte value) : base (MTabField.MTAB_vwap_ext, value)
			{
			}
		}
	}
}
