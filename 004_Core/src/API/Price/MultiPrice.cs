/*
 * Holds the tick prices of a bar as one field. An empty array is the gap, and the text output
 * joins the text of each price with single spaces.
 */
using System;
using System.Text;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// Several prices in one field: the ticks of a bar shown as dots (the DOT_TICK series).
    /// </summary>
    public sealed class MultiPrice : BaseFieldUpdate
    {
        public static readonly MultiPrice Gap = new MultiPrice(new AspenPrice[0]);

        private readonly AspenPrice[] prices;

        public MultiPrice(AspenPrice[] prices) : base(FieldType.MULTIPRICE)
        {
            // A null array becomes an empty one, so the field is a gap instead of failing later in
            // IsGap or ToString.
            this.prices = prices ?? new AspenPrice[0];
        }

        public AspenPrice[] Prices
        {
            get { return prices; }
        }

        public override bool IsGap
        {
            get { return prices.Length == 0; }
        }

        public override object ToPrimitiveObject()
        {
            return ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (AspenPrice p in prices)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(p);
            }
            return sb.ToString();
        }
    }
}
