using System;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// The scale of an instrument's feed prices: the server sends prices as whole numbers of 1/Units.
    /// </summary>
    public class AspenScale : BaseFieldUpdate
    {
        public static readonly AspenScale AspenScaleInteger = new AspenScale(0);
        public static readonly AspenScale AspenScaleDecimal1 = new AspenScale(1);
        public static readonly AspenScale AspenScaleDecimal2 = new AspenScale(2);
        public static readonly AspenScale AspenScaleDecimal3 = new AspenScale(3);
        public static readonly AspenScale AspenScaleDecimal4 = new AspenScale(4);
        public static readonly AspenScale AspenScaleDecimal5 = new AspenScale(5);
        public static readonly AspenScale AspenScaleDecimal6 = new AspenScale(6);
        public static readonly AspenScale AspenScaleDecimal7 = new AspenScale(7);
        public static readonly AspenScale AspenScaleDecimal8 = new AspenScale(8);

        /// <summary>
        /// The array index equals the number of decimals, so scaleFactory can look a scale up by
        /// casting the enum to int.
        /// </summary>
        private static readonly AspenScale[] scales = {
            AspenScaleInteger, AspenScaleDecimal1, AspenScaleDecimal2, AspenScaleDecimal3, AspenScaleDecimal4,
            AspenScaleDecimal5, AspenScaleDecimal6, AspenScaleDecimal7, AspenScaleDecimal8
        };

        private readonly int numDigits;
        private readonly int units;

        private AspenScale(int numDigits) : base(FieldType.SCALE)
        {
            this.numDigits = numDigits;
            // Units is 10 raised to the number of decimals, e.g. 4 digits gives 10000.
            int u = 1;
            for (int i = 0; i < numDigits; i++)
                u *= 10;
            this.units = u;
        }

        public static AspenScale scaleFactory(InstEnums.ScaleFactors scale)
        {
            int i = (int)scale;
            // Values outside 0..8 fall back to the integer scale instead of throwing.
            return (i >= 0 && i < scales.Length) ? scales[i] : AspenScaleInteger;
        }

        /// <summary>Number of decimals.</summary>
        public int NumDigits
        {
            get { return numDigits; }
        }

        /// <summary>The scale factor of the number of decimals.</summary>
        public InstEnums.ScaleFactors Scale
        {
            get { return (InstEnums.ScaleFactors)numDigits; }
        }

        /// <summary>Feed units in one price unit.</summary>
        public int Units
        {
            get { return units; }
        }

        public override bool IsGap
        {
            get { return false; }
        }

        public override object ToPrimitiveObject()
        {
            return numDigits;
        }

        public double ToDouble(int feedPrice)
        {
            // For example, 123456 at 4 digits gives 12.3456.
            return (double)feedPrice / units;
        }

        public int ToFeedPrice(double price)
        {
            // Math.Round sends midpoints to the even number, and 12.34567 at 4 digits gives
            // 123457.
            return (int)Math.Round(price * units);
        }

        public override string ToString()
        {
            return "Scale:" + numDigits;
        }
    }
}
