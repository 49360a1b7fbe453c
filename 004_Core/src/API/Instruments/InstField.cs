/*
 * Defines the quote fields as one InstField per value of Vals, all built once during static
 * initialization and kept in two lookups, by number and by name. Each field fixes at construction
 * the kind of update it carries and a getter that pulls its value out of an instrument's
 * InstrumentData, so callers read a field through GetFieldFromInstrument or
 * GetFieldFromInstrumentData without a switch of their own. Sets of fields travel as bit arrays
 * indexed by field number, built by buildBitArray and read back by getInstFields. InstFieldUpdate
 * pairs a field with a changed value and the symbol it belongs to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelreVel.Core.API.Price;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// A quote field of an instrument (last, bid, ask, times, exchanges...): its number, the kind of value it
    /// gives and where the value comes from in the instrument's data.
    /// </summary>
    public sealed class InstField : IQuoteField
    {
        /// <summary>
        /// The numbers are the fields' ids, the keys of fieldDic and the bit positions; they are
        /// not contiguous (nothing at 82 to 85, 90 to 105 or 109 to 112), so code may not assume
        /// every number below InstFieldCount has a field.
        /// </summary>
        public enum Vals
        {
            SYMBOL = 0, SETTLE = 1, OPEN_INT = 2, EXPIRE = 3, STRIKE = 4,
            LAST = 5, BID = 6, ASK = 7, OPEN = 8, HIGH = 9, LOW = 10, BID_EXCH = 11, PREV = 12, NET = 13,
            VOLUME = 14, LAST_TIME = 15, BID_SIZE = 16, ASK_SIZE = 17, ASK_EXCH = 18, TRADE_EXCH = 19,
            LAST_EXCH = 20, BATE = 21, TREND = 22, DESCRIPTION = 23, LSYMBOL = 24, EXCHANGE = 25, EXCHDESC = 26,
            INST_TYPE = 27, UPDOC = 28, TRADE_DATE = 29, CONDITION = 30, MARKET_CENTER = 31, TRADE_TOD = 32,
            BID_TOD = 33, ASK_TOD = 34, OPEN_TIME = 35, CLOSE_TIME = 36,
            OPEN_TIME1 = 37, OPEN_TIME2 = 38, OPEN_TIME3 = 39, OPEN_TIME4 = 40,
            CLOSE_TIME1 = 41, CLOSE_TIME2 = 42, CLOSE_TIME3 = 43, CLOSE_TIME4 = 44,
            BID_TOD2 = 45, BID_TOD3 = 46, BID_TOD4 = 47, BID_TOD5 = 48, BID_TOD6 = 49, BID_TOD7 = 50,
            ASK_TOD2 = 51, ASK_TOD3 = 52, ASK_TOD4 = 53, ASK_TOD5 = 54, ASK_TOD6 = 55, ASK_TOD7 = 56,
            LAST_PRICE1 = 57, LAST_PRICE2 = 58, LAST_PRICE3 = 59, LAST_PRICE4 = 60,
            LAST_PRICE5 = 61, LAST_PRICE6 = 62, LAST_PRICE7 = 63, LAST_PRICE8 = 64,
            LAST_TICKVOL1 = 65, LAST_TICKVOL2 = 66, LAST_TICKVOL3 = 67, LAST_TICKVOL4 = 68,
            LAST_TICKVOL5 = 69, LAST_TICKVOL6 = 70, LAST_TICKVOL7 = 71, LAST_TICKVOL8 = 72, LAST_TICKVOL = 73,
            LAST_TICKTIME1 = 74, LAST_TICKTIME2 = 75, LAST_TICKTIME3 = 76, LAST_TICKTIME4 = 77,
            LAST_TICKTIME5 = 78, LAST_TICKTIME6 = 79, LAST_TICKTIME7 = 80, LAST_TICKTIME8 = 81,
            FUTURE_BID5PRICE = 86, FUTURE_ASK5PRICE = 87, TIMEANDSALESTICKS = 88, NEWS_STORY_EXIST = 89,
            BEST_BID_SOURCE = 106, BEST_BID_TIME = 107, BEST_ASK_TIME = 108, BEST_ASK_SOURCE = 113
        }

        /// <summary>
        /// Filled once by MakeFields; these must stay declared above fieldsMade, or MakeFields
        /// would run while they are still null.
        /// </summary>
        private static readonly Dictionary<int, InstField> fieldDic = new Dictionary<int, InstField>();
        private static readonly Dictionary<string, int> fieldIDDic = new Dictionary<string, int>();
        // the fields are made before the named fields below read them (static initializers run in order)
        private static readonly bool fieldsMade = MakeFields();

        private readonly Vals val;
        private readonly BaseFieldUpdate.FieldType updateFieldType;
        /// <summary>
        /// Chosen by GetterOf for this field; it takes the instrument, which may be null, and its
        /// data, and returns the boxed value or null.
        /// </summary>
        private readonly Func<BaseInst, InstrumentData, object> getter;

        /// <summary>
        /// Makes one field per Vals value; since the enum values are distinct, each number and each
        /// name maps to exactly one field. It returns true only so it can initialize a static field
        /// and so run in declaration order.
        /// </summary>
        private static bool MakeFields()
        {
            foreach (Vals v in Enum.GetValues(typeof(Vals)))
            {
                InstField f = new InstField(v);
                fieldDic[(int)v] = f;
                fieldIDDic[v.ToString()] = (int)v;
            }
            return true;
        }

        /// <summary>
        /// Each looks up fieldDic, which is already filled here because fieldsMade is declared
        /// above; placed before it, GetInstField would give null.
        /// </summary>
        public static readonly InstField SYMBOL = GetInstField((int)Vals.SYMBOL);
        public static readonly InstField INST_DESCRIPTION = GetInstField((int)Vals.DESCRIPTION);
        public static readonly InstField NEWS_STORY_EXIST = GetInstField((int)Vals.NEWS_STORY_EXIST);
        public static readonly InstField TIMEANDSALESTICKS = GetInstField((int)Vals.TIMEANDSALESTICKS);

        private InstField(Vals val)
        {
            this.val = val;
            // The type and getter are worked out once here, so each field's switch is taken once
            // per process, not on every read.
            this.updateFieldType = TypeOf(val);
            this.getter = GetterOf(val);
        }

        /// <summary>The fields by number.</summary>
        public static Dictionary<int, InstField> FieldDic
        {
            get { return fieldDic; }
        }

        /// <summary>The field numbers by invariant name.</summary>
        public static Dictionary<string, int> FieldIDDic
        {
            get { return fieldIDDic; }
        }

        public static ICollection<InstField> AllFields
        {
            get { return fieldDic.Values; }
        }

        /// <summary>One more than the highest field number: the length of the bit arrays of fields.</summary>
        public static int InstFieldCount
        {
            // Assumes BEST_ASK_SOURCE is the highest value: 113 + 1 = 114 bits. A new field with a
            // higher number needs this changed, or buildBitArray would drop its bit and
            // getInstFields would never see it.
            get { return (int)Vals.BEST_ASK_SOURCE + 1; }
        }

        public static InstField GetInstField(int id)
        {
            InstField f;
            // An unknown number, such as 84, gives null rather than throwing.
            return fieldDic.TryGetValue(id, out f) ? f : null;
        }

        /// <summary>A bit array with the bits of the given fields set (null when there are none).</summary>
        public static BitArray buildBitArray(IQuoteField[] fields)
        {
            // Only a null array gives null; an empty array gives 114 clear bits. Null entries and
            // ids outside 0 to 113 are skipped, and duplicates just set the same bit again.
            if (fields == null)
                return null;
            BitArray bits = new BitArray(InstFieldCount);
            foreach (IQuoteField f in fields)
            {
                if (f != null && f.Id >= 0 && f.Id < InstFieldCount)
                    bits[f.Id] = true;
            }
            return bits;
        }

        /// <summary>The fields whose bits are set.</summary>
        public static InstField[] getInstFields(BitArray bits)
        {
            List<InstField> fields = new List<InstField>();
            // Walks the whole array, whatever its length; a set bit with no field behind it, a gap
            // number or one past 113 in a longer array, is skipped. Fields come out in ascending
            // number order.
            for (int i = 0; i < bits.Length; i++)
            {
                InstField f;
                if (bits[i] && fieldDic.TryGetValue(i, out f))
                    fields.Add(f);
            }
            return fields.ToArray();
        }

        public int Id
        {
            get { return (int)val; }
        }

        public Vals InstFieldVal
        {
            get { return val; }
        }

        public string InvariantName
        {
            get { return val.ToString(); }
        }

        /// <summary>The field's name for the client: its number in three digits, as the gateway keys the fields of its quotes.</summary>
        public string MappingName
        {
            // For example LAST (5) gives "005" and BEST_ASK_SOURCE (113) gives "113"; every id is
            // below 1000, so every name has exactly three digits.
            get { return Id.ToString("000"); }
        }

        public BaseFieldUpdate.FieldType UpdateFieldType
        {
            get { return updateFieldType; }
        }

        /// <summary>True for the fields of the option tables (none of the fields here).</summary>
        public bool IsOptField
        {
            get { return false; }
        }

        /// <summary>True for the fields taken from the fundamental data.</summary>
        public bool IsFundamentalField
        {
            get { return false; }
        }

        /// <summary>True for the fields taken from the instrument's data.</summary>
        public bool IsInstDataField
        {
            // With IsFundamentalField always false, this is true for every field except
            // TIMEANDSALESTICKS and NEWS_STORY_EXIST.
            get { return !IsFundamentalField && val != Vals.TIMEANDSALESTICKS && val != Vals.NEWS_STORY_EXIST; }
        }

        public object GetFieldFromInstrument(BaseInst inst)
        {
            // Data that has not yet arrived gives null for any field; the instrument is passed on
            // so LSYMBOL can use its lookup symbol.
            InstrumentData data = inst.InstData;
            return data == null ? null : getter(inst, data);
        }

        public object GetFieldFromInstrumentData(InstrumentData data)
        {
            // No instrument is passed, so LSYMBOL falls back to the data's own symbol here.
            return data == null ? null : getter(null, data);
        }

        public object GetFieldFromFundamentalData(FundamentalData data)
        {
            // The fundamental data is looked up by the field's invariant name, for example
            // "VOLUME".
            return data == null ? null : data.GetValue(InvariantName);
        }

        public override string ToString()
        {
            return InvariantName;
        }

        private static BaseFieldUpdate.FieldType TypeOf(Vals v)
        {
            // The fields not listed fall to TIME: EXPIRE, LAST_TIME, UPDOC, TRADE_DATE, the TOD
            // fields, the session open and close times, LAST_TICKTIME1 to 8 and the best bid and
            // ask times. A new field left out of this switch is therefore typed as a time.
            switch (v)
            {
                case Vals.SETTLE: case Vals.STRIKE: case Vals.BID: case Vals.ASK: case Vals.OPEN: case Vals.HIGH:
                case Vals.LOW: case Vals.PREV: case Vals.NET: case Vals.FUTURE_BID5PRICE: case Vals.FUTURE_ASK5PRICE:
                    return BaseFieldUpdate.FieldType.ASPEN_PRICE;
                case Vals.LAST: case Vals.LAST_PRICE1: case Vals.LAST_PRICE2: case Vals.LAST_PRICE3: case Vals.LAST_PRICE4:
                case Vals.LAST_PRICE5: case Vals.LAST_PRICE6: case Vals.LAST_PRICE7: case Vals.LAST_PRICE8:
                    return BaseFieldUpdate.FieldType.FULLTICK;
                case Vals.TREND:
                    return BaseFieldUpdate.FieldType.DIRECTION;
                case Vals.BATE:
                    return BaseFieldUpdate.FieldType.BATE;
                case Vals.SYMBOL: case Vals.LSYMBOL: case Vals.DESCRIPTION: case Vals.MARKET_CENTER: case Vals.CONDITION:
                case Vals.BID_EXCH: case Vals.ASK_EXCH: case Vals.TRADE_EXCH: case Vals.LAST_EXCH: case Vals.BEST_BID_SOURCE:
                case Vals.BEST_ASK_SOURCE: case Vals.EXCHANGE: case Vals.EXCHDESC: case Vals.TIMEANDSALESTICKS:
                    return BaseFieldUpdate.FieldType.STRING;
                case Vals.NEWS_STORY_EXIST:
                    return BaseFieldUpdate.FieldType.BOOLEAN;
                case Vals.OPEN_INT: case Vals.VOLUME: case Vals.BID_SIZE: case Vals.ASK_SIZE: case Vals.INST_TYPE:
                case Vals.LAST_TICKVOL: case Vals.LAST_TICKVOL1: case Vals.LAST_TICKVOL2: case Vals.LAST_TICKVOL3:
                case Vals.LAST_TICKVOL4: case Vals.LAST_TICKVOL5: case Vals.LAST_TICKVOL6: case Vals.LAST_TICKVOL7:
                case Vals.LAST_TICKVOL8:
                    return BaseFieldUpdate.FieldType.INT;
                default:
                    return BaseFieldUpdate.FieldType.TIME;
            }
        }

        private static Func<BaseInst, InstrumentData, object> GetterOf(Vals v)
        {
            // Several fields share a getter: BID_EXCH and BEST_BID_SOURCE both read BidExch,
            // ASK_EXCH and BEST_ASK_SOURCE both read AskExch, OPEN_TIME and OPEN_TIME1 both read
            // index 0, and UPDOC and TRADE_DATE both read UpDOC.
            switch (v)
            {
                case Vals.SYMBOL: return (i, d) => d.Symbol;
                case Vals.LSYMBOL: return (i, d) => i != null ? i.LookupSymbol : d.Symbol;
                case Vals.DESCRIPTION: return (i, d) => d.Description;
                case Vals.SETTLE: return (i, d) => d.Settle;
                case Vals.OPEN_INT: return (i, d) => d.OI;
                case Vals.EXPIRE: return (i, d) => d.Expire;
                case Vals.STRIKE: return (i, d) => d.Strike;
                case Vals.LAST: return (i, d) => d.Last;
                case Vals.BID: return (i, d) => d.Bid;
                case Vals.ASK: return (i, d) => d.Ask;
                case Vals.OPEN: return (i, d) => d.Open;
                case Vals.HIGH: return (i, d) => d.High;
                case Vals.LOW: return (i, d) => d.Low;
                case Vals.PREV: return (i, d) => d.Prev;
                case Vals.NET: return (i, d) => d.Net;
                case Vals.VOLUME: return (i, d) => d.Volume;
                case Vals.LAST_TIME: return (i, d) => d.LastTime;
                case Vals.BID_SIZE: return (i, d) => d.BidSize;
                case Vals.ASK_SIZE: return (i, d) => d.AskSize;
                case Vals.BID_EXCH: case Vals.BEST_BID_SOURCE: return (i, d) => d.BidExch;
                case Vals.ASK_EXCH: case Vals.BEST_ASK_SOURCE: return (i, d) => d.AskExch;
                case Vals.TRADE_EXCH: return (i, d) => d.TradeExch;
                case Vals.LAST_EXCH: return (i, d) => d.LastExch;
                case Vals.BATE: return (i, d) => d.Bate;
                case Vals.TREND: return (i, d) => DirectionField.Direction.Empty;
                case Vals.EXCHANGE: case Vals.EXCHDESC: return (i, d) => d.ExchNum;
                case Vals.INST_TYPE: return (i, d) => d.InstType;
                case Vals.UPDOC: case Vals.TRADE_DATE: return (i, d) => d.UpDOC;
                case Vals.CONDITION: return (i, d) => d.Condition;
                case Vals.MARKET_CENTER: return (i, d) => d.MarketCenter;
                case Vals.TRADE_TOD: return (i, d) => d.TradeTOD;
                case Vals.BID_TOD: case Vals.BEST_BID_TIME: return (i, d) => d.BidTOD;
                case Vals.ASK_TOD: case Vals.BEST_ASK_TIME: return (i, d) => d.AskTOD;
                // The index passed is the field's suffix minus one, so OPEN_TIME4 passes 3; the
                // flag is true for the opens and false for the closes.
                case Vals.OPEN_TIME: case Vals.OPEN_TIME1: return (i, d) => d.SessionTime(0, true);
                case Vals.OPEN_TIME2: return (i, d) => d.SessionTime(1, true);
                case Vals.OPEN_TIME3: return (i, d) => d.SessionTime(2, true);
                case Vals.OPEN_TIME4: return (i, d) => d.SessionTime(3, true);
                case Vals.CLOSE_TIME: case Vals.CLOSE_TIME1: return (i, d) => d.SessionTime(0, false);
                case Vals.CLOSE_TIME2: return (i, d) => d.SessionTime(1, false);
                case Vals.CLOSE_TIME3: return (i, d) => d.SessionTime(2, false);
                case Vals.CLOSE_TIME4: return (i, d) => d.SessionTime(3, false);
                // As with the sessions, the index is the suffix minus one: BID_TOD2 reads
                // StockBid(1), up to BID_TOD7 reading StockBid(6).
                case Vals.BID_TOD2: return (i, d) => d.StockBid(1).TOD;
                case Vals.BID_TOD3: return (i, d) => d.StockBid(2).TOD;
                case Vals.BID_TOD4: return (i, d) => d.StockBid(3).TOD;
                case Vals.BID_TOD5: return (i, d) => d.StockBid(4).TOD;
                case Vals.BID_TOD6: return (i, d) => d.StockBid(5).TOD;
                case Vals.BID_TOD7: return (i, d) => d.StockBid(6).TOD;
                case Vals.ASK_TOD2: return (i, d) => d.StockAsk(1).TOD;
                case Vals.ASK_TOD3: return (i, d) => d.StockAsk(2).TOD;
                case Vals.ASK_TOD4: return (i, d) => d.StockAsk(3).TOD;
                case Vals.ASK_TOD5: return (i, d) => d.StockAsk(4).TOD;
                case Vals.ASK_TOD6: return (i, d) => d.StockAsk(5).TOD;
                case Vals.ASK_TOD7: return (i, d) => d.StockAsk(6).TOD;
                case Vals.FUTURE_BID5PRICE: return (i, d) => d.Bid5Price;
                case Vals.FUTURE_ASK5PRICE: return (i, d) => d.Ask5Price;
                case Vals.LAST_TICKVOL: return (i, d) => d.LastSize;
                case Vals.NEWS_STORY_EXIST: return (i, d) => d.NewsAlert;
                case Vals.TIMEANDSALESTICKS: return (i, d) => null;
                default:
                    // Only LAST_PRICE1 to 8, LAST_TICKVOL1 to 8 and LAST_TICKTIME1 to 8 reach
                    // here, and n is the position 1 to 8 within its group: LAST_TICKVOL3 (67)
                    // gives 67 - 65 + 1 = 3, and LAST_TICKTIME8 (81) gives 81 - 74 + 1 = 8.
                    int n = (v >= Vals.LAST_PRICE1 && v <= Vals.LAST_PRICE8) ? v - Vals.LAST_PRICE1 + 1
                        : (v >= Vals.LAST_TICKVOL1 && v <= Vals.LAST_TICKVOL8) ? v - Vals.LAST_TICKVOL1 + 1
                        : v - Vals.LAST_TICKTIME1 + 1;
                    // n is captured by the lambda, so each getter keeps its own position; a
                    // missing tick at that position reads as null instead of throwing.
                    if (v >= Vals.LAST_PRICE1 && v <= Vals.LAST_PRICE8)
                        return (i, d) => d.LastTick(n) == null ? (object)null : d.LastTick(n).Price;
                    if (v >= Vals.LAST_TICKVOL1 && v <= Vals.LAST_TICKVOL8)
                        return (i, d) => d.LastTick(n) == null ? (object)null : (int)d.LastTick(n).Size;
                    return (i, d) => d.LastTick(n) == null ? (object)null : d.LastTick(n).Time;
            }
        }
    }

    /// <summary>A changed quote field of a symbol, with its new value.</summary>
    public class InstFieldUpdate
    {
        private readonly InstField instrumentField;
        private readonly BaseFieldUpdate fieldUpdate;

        public InstFieldUpdate(InstField instrumentField, BaseFieldUpdate fieldUpdate)
        {
            this.instrumentField = instrumentField;
            this.fieldUpdate = fieldUpdate;
        }

        public InstField InstrumentField
        {
            get { return instrumentField; }
        }

        public BaseFieldUpdate FieldUpdate
        {
            get { return fieldUpdate; }
        }

        /// <summary>
        /// Not set by the constructor: it stays null until a caller sets it, and ToString then
        /// starts with an empty symbol.
        /// </summary>
        public string Symbol { get; set; }

        public override string ToString()
        {
            return Symbol + ":" + instrumentField + "=" + fieldUpdate;
        }
    }
}
