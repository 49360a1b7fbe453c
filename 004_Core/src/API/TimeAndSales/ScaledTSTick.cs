using System;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.TimeAndSales
{
    /// <summary>A time-and-sales tick with its price in the instrument's scale: what a line of the window shows.</summary>
    public class ScaledTSTick : BaseBar
    {
        private readonly AspenPrice price;
        private long size;
        private readonly AspenBate bate;

        public ScaledTSTick(TimeAndSalesTick tick, AspenScale scale) : base(tick.Time)
        {
            price = new AspenPrice(tick.Price, scale ?? AspenScale.AspenScaleInteger);
            size = tick.Size;
            bate = tick.Bate;
        }

        public ScaledTSTick(ScaledTSTick copy) : base(copy.Time)
        {
            price = copy.price;
            size = copy.size;
            bate = copy.bate;
        }

        public AspenPrice Price
        {
            get { return price; }
        }

        /// <summary>The volume of the tick (the studies scale it to shares when the feed counts lots).</summary>
        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        public AspenBate Bate
        {
            get { return bate; }
        }

        public override string ToString()
        {
            return Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + price + " x " + size + " " + bate;
        }
    }
}
