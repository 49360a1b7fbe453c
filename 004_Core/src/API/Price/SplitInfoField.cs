/*
 * Wraps a SplitInfo as a SPLIT_INFO field update, with the shared Gap instance standing for a
 * missing value. Comparison, text and primitive conversion each check for Gap first.
 */
using System;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Core.API.Price
{
    public sealed class SplitInfoField : BaseFieldUpdate
    {
        public static SplitInfoField Gap = new SplitInfoField();

        private SplitInfo splitInfo;

        public override bool IsGap
        {
            // Reference equality, so only the shared Gap instance counts as a gap, not another
            // instance holding a null SplitInfo.
            get { return this == Gap; }
        }

        private SplitInfoField() : base(FieldType.SPLIT_INFO)
        {
            splitInfo = null;
        }

        public SplitInfoField(SplitInfo sInfo) : base(FieldType.SPLIT_INFO)
        {
            splitInfo = sInfo;
        }

        public SplitInfo SplitInfoValue { get { return splitInfo; } }

        public override int CompareTo(object o)
        {
            SplitInfoField sif = o as SplitInfoField;
            // Objects that are not SplitInfoField fall back to the base comparison.
            if (sif == null)
            {
                return base.CompareTo(o);
            }
            else if (IsGap && !sif.IsGap)
            {
                // A gap sorts before any real split, and two gaps compare equal.
                return -1;
            }
            else if (!IsGap && sif.IsGap)
            {
                return 1;
            }
            else if (IsGap)
            {
                return 0;
            }
            else
            {
                return splitInfo.CompareTo(sif.splitInfo);
            }
        }

       

        public override Object ToPrimitiveObject()
        {
            // A gap becomes an empty string, while a real value becomes its SplitInfo text.
            return IsGap ? (object)"" : this.SplitInfoValue.ToString();
        }

        public override string ToString()
        {
            if (IsGap)
            {
                return "Gap";
            }
            else
            {
                return SplitInfoValue.ToString();
            }
        }
    }
}
