/*
 * Shared settings for stochastic studies: the %K lookback period and the type and period of the %K
 * and %D moving averages, with defaults 14, 3 and 3 and type Modified. The averaging properties
 * are virtual so subclasses can override them. Delay and GetParamValueLabel read them through
 * those properties, so overrides take effect there too. Subclasses choose their defaults by
 * calling one of the two non-default constructors.
 */
using SelreVel.ComponentModel;
using SelreVel.Studies.Properties;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Parameter class of Stochastic
    /// </summary>
    [DataContract]
    public class StochasticParameters : SelreVel.Studies.StudyParameters
    {
        private int kPeriod = 14;
        private double dAveragePeriod = 3;
        private double kAveragePeriod = 3;
        private MovingAverageType dAverageType = MovingAverageType.Modified;
        private MovingAverageType kAverageType = MovingAverageType.Modified;

        public StochasticParameters()
        {
        }

        /// <summary>
        /// Sets only the periods; both average types keep their Modified default.
        /// </summary>
        public StochasticParameters(int kPeriod, double kAveragePeriod, double dAveragePeriod)
        {
            this.kPeriod = kPeriod;
            this.kAveragePeriod = kAveragePeriod;
            this.dAveragePeriod = dAveragePeriod;
        }

        public StochasticParameters(int kPeriod, MovingAverageType kAverageType, double kAveragePeriod,
            MovingAverageType dAverageType, double dAveragePeriod)
        {
            this.kPeriod = kPeriod;
            this.kAverageType = kAverageType;
            this.kAveragePeriod = kAveragePeriod;
            this.dAverageType = dAverageType;
            this.dAveragePeriod = dAveragePeriod;
        }

        [DataMember]
        public int KPeriod
        {
            get
            {
                return this.kPeriod;
            }
            set
            {
                // Zero or negative values are silently ignored and the previous period is kept.
                // The averaging periods have no such check.
                if (value > 0)
                {
                    this.kPeriod = value;
                }
            }
        }

        [DataMember]
        public virtual MovingAverageType KAverageType
        {
            get
            {
                return this.kAverageType;
            }
            set
            {
                this.kAverageType = value;
            }
        }

        [DataMember]
        public virtual double KAveragePeriod
        {
            get
            {
                return this.kAveragePeriod;
            }
            set
            {
                this.kAveragePeriod = value;
            }
        }

        [DataMember]
        public virtual MovingAverageType DAverageType
        {
            get
            {
                return this.dAverageType;
            }
            set
            {
                this.dAverageType = value;
            }
        }

        [DataMember]
        public virtual double DAveragePeriod
        {
            get
            {
                return this.dAveragePeriod;
            }
            set
            {
                this.dAveragePeriod = value;
            }
        }

        public override int Delay
        {
            get
            {
                // Example with the defaults: 14, plus the delay MovingAverage reports for a
                // Modified 3-period average. The same amount is then added again for the K
                // average, because its period 3 is above 1.
                int delay = kPeriod + MovingAverage.CalculateDelay(this.DAverageType, this.DAveragePeriod);
                // A K average period of 1 or less adds nothing, matching the calculation that
                // skips %K smoothing in that case.
                if (this.KAveragePeriod > 1)
                    delay += MovingAverage.CalculateDelay(this.KAverageType, this.KAveragePeriod);

                return delay;
            }
        }

        public override string GetParamValueLabel()
        {
            // The defaults give "14,3,3".
            return string.Format("{0},{1},{2}",
                this.KPeriod.ToString(),
                this.KAveragePeriod.ToString(),
                this.DAveragePeriod.ToString());
        }
    }
}
