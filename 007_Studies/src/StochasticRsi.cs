/*
 * Applies the stochastic to RSI instead of price. Calculate converts the close series into an RSI
 * series over RsiPeriod and passes that one series as the high, low and close inputs of the
 * inherited stochastic calculation.
 */
using System.Collections.Generic;
using SelreVel.ComponentModel;
using SelreVel.Studies.Properties;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{		
	/// <summary>
	/// Stochastic RSI (STOCHRSI)
	/// </summary>
    [DataContract]
    [StudyName("StochasticRsi")]
    public class StochasticRsi : ModifiedStochastic
    {
        public StochasticRsi()
        {
            this.Parameters = new StochasticRsiParameters();
        }

        public override void Calculate(StudyCache cache)
        {
            IList<double> newSeries = RelativeStrengthIndex.Calculate(cache.CloseSeries,
                ((StochasticRsiParameters)this.Parameters).RsiPeriod);
            this.Calculate(newSeries, newSeries, newSeries);
        }
    }
}
