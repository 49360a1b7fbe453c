/*
 * Defines the concrete field values: a scaled price plus int, string, yes/no, double, bate,
 * instrument-type and tick fields. Each class decides its own gap rule, display object, text,
 * equality and hash. Classes with a natural order override CompareTo and pass fields of other
 * types to the base ordering, which puts gaps first and then sorts by field type; AspenPrice does
 * the same with gaps. A price is stored as a whole feed number plus a scale and becomes a double
 * only when it is read.
 */
using System;
using System.Globalization;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// A price: a feed price (whole number) and the scale it is in. Gap is the price that is not there.
    /// </summary>
    public sealed class AspenPrice : BaseFieldUpdate
    {
        /// <summary>The number format of prices: invariant digits, a point for decimals.</summary>
        public static readonly NumberFormatInfo AspenPriceNumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

        /// <summary>
        /// Gap carries the NoNum feed price. IsGap tests for that value, so any price built with
        /// NoNum is also a gap.
        /// </summary>
        public static readonly AspenPrice Gap = new AspenPrice(InstEnums.NoNum, AspenScale.AspenScaleInteger);

        private readonly int feedPrice;
        private readonly AspenScale scale;

        public AspenPrice(int feedPrice, AspenScale scale) : base(FieldType.ASPEN_PRICE)
        {
            this.feedPrice = feedPrice;
            // A null scale falls back to the integer scale, so Scale is never null.
            this.scale = scale ?? AspenScale.AspenScaleInteger;
        }

        public int FeedPrice
        {
            get { return feedPrice; }
        }

        public AspenScale Scale
        {
            get { return scale; }
        }

        public double DoubleValue
        {
            // Gaps read as NaN, so arithmetic on them yields NaN instead of working with the NoNum
            // number.
            get { return IsGap ? double.NaN : scale.ToDouble(feedPrice); }
        }

        public override bool IsGap
        {
            get { return feedPrice == InstEnums.NoNum; }
        }

        /// <summary>The feed price of a price given in units, in the scale.</summary>
        public static int ComputeFeedPrice(decimal price, AspenScale scale)
        {
            // Math.Round on a decimal rounds halves to even. If Units were 100, 12.345 would give
            // 1234.5 and then 1234, while 12.355 would give 1236.
            return (int)Math.Round(price * scale.Units);
        }

        /// <summary>The feed price of a price in units (NoNum for NaN).</summary>
        public static int ComputeFeedPrice(AspenScale scale, double price)
        {
            // NaN maps to NoNum, so it turns back into a gap price. Halves also round to even
            // here.
            if (double.IsNaN(price))
                return InstEnums.NoNum;
            return (int)Math.Round(price * scale.Units);
        }

        public override object ToPrimitiveObject()
        {
            // Gaps give empty text; otherwise the method returns the double value, so exports see
            // units and not the feed number.
            return IsGap ? (object)"" : DoubleValue;
        }

        public override int CompareTo(object o)
        {
            AspenPrice other = o as AspenPrice;
            if (other == null || IsGap || other.IsGap)
                return base.CompareTo(o);
            // Prices that are not gaps compare by value, so prices with different scales still
            // order by amount. This can return 0 for two prices that Equals treats as unequal.
            return DoubleValue.CompareTo(other.DoubleValue);
        }

        public override bool Equals(object obj)
        {
            AspenPrice other = obj as AspenPrice;
            // Equality uses the raw feed number and the decimal count, not the value.
            return other != null && other.feedPrice == feedPrice && other.scale.NumDigits == scale.NumDigits;
        }

        public override int GetHashCode()
        {
            // Uses only feedPrice, which prices that are equal under Equals always share.
            return feedPrice;
        }

        public override string ToString()
        {
            if (IsGap)
                return "";
            // Prints exactly NumDigits decimals with a point, so 1.5 with three digits prints
            // "1.500".
            return DoubleValue.ToString("F" + scale.NumDigits, AspenPriceNumberFormat);
        }
    }

    /// <summary>An int field.</summary>
    public sealed class IntField : BaseFieldUpdate
    {
        public static readonly IntField Gap = new IntField(InstEnums.NoNum);

        private readonly int intValue;

        public IntField(int intValue) : base(FieldType.INT)
        {
            this.intValue = intValue;
        }

        public int IntValue
        {
            get { return intValue; }
        }

        public override bool IsGap
        {
            get { return intValue == InstEnums.NoNum; }
        }

        public override object ToPrimitiveObject()
        {
            return IsGap ? (object)"" : intValue;
        }

        public override int CompareTo(object o)
        {
            IntField other = o as IntField;
            // Compares the raw ints, gaps included, so a gap sorts wherever NoNum falls
            // numerically instead of first.
            return other == null ? base.CompareTo(o) : intValue.CompareTo(other.intValue);
        }

        public override bool Equals(object obj)
        {
            IntField other = obj as IntField;
            return other != null && other.intValue == intValue;
        }

        public override int GetHashCode()
        {
            return intValue;
        }

        public override string ToString()
        {
            // A gap prints as empty text.
            return IsGap ? "" : intValue.ToString();
        }
    }

    /// <summary>A text field.</summary>
    public sealed class StringField : BaseFieldUpdate
    {
        public static readonly StringField Gap = new StringField(null);

        private readonly string value;

        public StringField(string value) : base(FieldType.STRING)
        {
            this.value = value;
        }

        public string Value
        {
            // Null reads as "", so a null field and an empty field look alike through Value.
            get { return value ?? ""; }
        }

        public override bool IsGap
        {
            // Both null and "" count as gaps.
            get { return String.IsNullOrEmpty(value); }
        }

        public override object ToPrimitiveObject()
        {
            return Value;
        }

        public override int CompareTo(object o)
        {
            StringField other = o as StringField;
            // The comparison is ordinal, by character code and independent of culture, so "B"
            // sorts before "a".
            return other == null ? base.CompareTo(o) : String.CompareOrdinal(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            StringField other = obj as StringField;
            // Compares through Value, so a null field equals an empty one; GetHashCode also uses
            // Value, so the two stay consistent.
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>A yes/no field.</summary>
    public sealed class BooleanField : BaseFieldUpdate
    {
        private readonly bool value;

        public BooleanField(bool value) : base(FieldType.BOOLEAN)
        {
            this.value = value;
        }

        public bool Value
        {
            get { return value; }
        }

        public override bool IsGap
        {
            // A yes/no field always holds a value. It has no CompareTo of its own, so under the
            // base ordering two yes/no fields compare as equal whatever their values.
            get { return false; }
        }

        public override object ToPrimitiveObject()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            BooleanField other = obj as BooleanField;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value ? 1 : 0;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    /// <summary>A floating-point field (yields, dollars...).</summary>
    public sealed class DoubleField : BaseFieldUpdate
    {
        private readonly double value;

        public DoubleField(double value) : base(FieldType.DOUBLE)
        {
            this.value = value;
        }

        public double Value
        {
            get { return value; }
        }

        public override bool IsGap
        {
            // NaN marks the gap.
            get { return double.IsNaN(value); }
        }

        public override object ToPrimitiveObject()
        {
            return IsGap ? (object)"" : value;
        }

        public override bool Equals(object obj)
        {
            DoubleField other = obj as DoubleField;
            // double.Equals treats NaN as equal to NaN, so two gap fields are equal even though
            // NaN == NaN is false.
            return other != null && other.value.Equals(value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant-based price format keeps a point as the decimal mark.
            return IsGap ? "" : value.ToString(AspenPrice.AspenPriceNumberFormat);
        }
    }

    /// <summary>The bate of the last tick as a field.</summary>
    public sealed class BateField : BaseFieldUpdate
    {
        private readonly AspenBate bate;

        public BateField(AspenBate bate) : base(FieldType.BATE)
        {
            this.bate = bate;
        }

        public AspenBate Bate
        {
            get { return bate; }
        }

        public override bool IsGap
        {
            // A null bate is the gap.
            get { return bate == null; }
        }

        public override object ToPrimitiveObject()
        {
            return bate == null ? "" : bate.ToString();
        }

        public override bool Equals(object obj)
        {
            BateField other = obj as BateField;
            // This calls the static object.Equals, so two null bates count as equal.
            return other != null && Equals(other.bate, bate);
        }

        public override int GetHashCode()
        {
            return bate == null ? 0 : bate.GetHashCode();
        }

        public override string ToString()
        {
            return ToPrimitiveObject().ToString();
        }
    }

    /// <summary>The instrument type as a field.</summary>
    public sealed class InstTypeField : BaseFieldUpdate
    {
        private readonly InstrumentType instType;

        public InstTypeField(InstrumentType instType) : base(FieldType.INSTRUMENT_TYPE)
        {
            this.instType = instType;
        }

        public InstrumentType InstType
        {
            get { return instType; }
        }

        public override bool IsGap
        {
            // Both a missing type and UNKNOWN count as gaps.
            get { return instType == null || instType == InstrumentType.UNKNOWN; }
        }

        public override object ToPrimitiveObject()
        {
            return instType == null ? "" : instType.ToString();
        }

        public override bool Equals(object obj)
        {
            InstTypeField other = obj as InstTypeField;
            return other != null && other.instType == instType;
        }

        public override int GetHashCode()
        {
            // Hashes on the type's Type number, with 0 for a null type.
            return instType == null ? 0 : instType.Type;
        }

        public override string ToString()
        {
            return ToPrimitiveObject().ToString();
        }
    }

    /// <summary>A tick as a field: its price, bate and size.</summary>
    public sealed class FullTick : BaseFieldUpdate
    {
        private readonly AspenPrice price;
        private readonly AspenBate bate;
        private readonly long size;

        public FullTick(AspenPrice price, AspenBate bate, long size) : base(FieldType.FULLTICK)
        {
            this.price = price;
            this.bate = bate;
            this.size = size;
        }

        public AspenPrice Price
        {
            get { return price; }
        }

        public AspenBate Bate
        {
            get { return bate; }
        }

        public long Size
        {
            get { return size; }
        }

        public override bool IsGap
        {
            // A tick is a gap when it has no price or its price is a gap. The bate and the size do
            // not affect this.
            get { return price == null || price.IsGap; }
        }

        public override object ToPrimitiveObject()
        {
            // Shows the price text and the size, for example "12.50 100". The bate is left out of
            // the text, although Equals compares it.
            return IsGap ? "" : price + " " + size;
        }

        public override bool Equals(object obj)
        {
            FullTick other = obj as FullTick;
            return other != null && Equals(other.price, price) && Equals(other.bate, bate) && other.size == size;
        }

        public override int GetHashCode()
        {
            // Hashes on the price only, so equal ticks, which always have equal prices, share a
            // hash.
            return price == null ? 0 : price.GetHashCode();
        }

        public override string ToString()
        {
            return ToPrimitiveObject().ToString();
        }
    }
}
