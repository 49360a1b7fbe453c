/*
 * Settings for StochasticRsi: the RSI period (default 14) plus stochastic defaults of K period 14,
 * a simple K average of period 1 and an exponential D average of period 3. Because the K average
 * period is 1, the base Delay adds no K-average term, and Delay then adds the RSI period on top.
 */
using SelreVel.ComponentModel;
using SelreVel.Studies.Properties;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Parameters class of StochasticRsi
    /// </summary>
    [DataContract]
    public class StochasticRsiParameters : StochasticParameters
    {
        private int rsiPeriod = 14;

        public StochasticRsiParameters()
            : base(14, MovingAverageType.Simple, 1, MovingAverageType.Exponential, 3)
        {
        }

        [DataMember]
        public int RsiPeriod
        {
            get
            {
                return this.rsiPeriod;
            }
            set
            {
                this.rsiPeriod = value;
            }
        }

        public override int Delay
        {
            get
            {
                return base.Delay + this.rsiPeriod;
            }
        }

        public override string GetParamValueLabel()
        {
            return string.Format("{0},{1},{2},{3}", RsiPeriod, this.KPeriod.ToString(),
                this.KAveragePeriod.ToString(), this.DAveragePeriod.ToString());
        }
    }
}
