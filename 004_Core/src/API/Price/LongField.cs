/*
 * Field update that carries a 64-bit integer, with a shared Gap instance whose value is
 * InstEnums.NoNumLong marking a missing value. Any LongField holding that value counts as a gap,
 * not only the shared instance. Gaps sort before every value and equal only other gaps. A gap
 * becomes 0L as a primitive and "Gap" as text.
 */
using System;
using SelreVel.Core.API.Price;

namespace SelreVel.Core.API.Price
{
    public sealed class LongField : BaseFieldUpdate
    {
        public static LongField Gap = new LongField(Util.InstEnums.NoNumLong);

        private long longValue;

        public LongField(long field) : base(FieldType.LONG)
        {
            longValue = field;
        }

        public LongField(IntField intField)
            : base(FieldType.LONG)
        {
            // An int gap maps to the long gap value instead of being turned into a number.
            longValue = intField.IsGap ? LongField.Gap.LongValue : intField.IntValue;
        }

        public long LongValue { get { return longValue; } }

        public override bool IsGap
        {
            // Checks by reference or by value, so new LongField(NoNumLong) is also a gap.
            get { return this == Gap || LongValue == LongField.Gap.LongValue; }
        }

        public override int CompareTo(object o)
        {
            LongField lf = o as LongField;
            if (lf == null)
            {
                // Any object that is not a LongField is compared by the base class.
                return base.CompareTo(o);
            }
            else if (IsGap && !lf.IsGap)
            {
                return -1;
            }
            else if (!IsGap && lf.IsGap)
            {
                return 1;
            }
            else
            {
                // Two gaps hold the same value, so they compare as 0.
                return LongValue.CompareTo(lf.LongValue);
            }
        }

        public override bool Equals(object obj)
        {
            LongField lf = obj as LongField;
            if (lf == null)
            {
                return false;
            }
            else if (IsGap || lf.IsGap)
            {
                // A gap equals another gap and nothing else.
                return IsGap && lf.IsGap;
            }
            else
            {
                return LongValue == lf.LongValue; 
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override Object ToPrimitiveObject()
        {
            if (IsGap)
            {
                // A gap and a real zero give the same primitive.
                return 0L;
            }
            else
            {
                return this.longValue;
            }
        }

        public override string ToString()
        {
            if (IsGap)
            {
                return "Gap";
            }
            else
            {
                return longValue.ToString();
            }
        }
    }
}
