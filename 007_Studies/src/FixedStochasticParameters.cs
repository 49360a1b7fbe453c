/*
 * Subclass of StochasticParameters that re-declares the four averaging properties (K and D average
 * type and period) as overrides that read and write the base values unchanged, each marked as a
 * data member, so its values and behaviour match the base class. The parameterless constructor
 * keeps the base defaults (K period 14, both averages period 3, type Modified). The other
 * constructor forwards its three numbers to the matching base constructor and leaves the average
 * types at Modified.
 */
using System.Runtime.Serialization;
using SelreVel.ComponentModel;

namespace SelreVel.Studies
{
	/// <summary>
	/// Fixed parameter class of Stochastic
	/// </summary>
    [DataContract]
    public class FixedStochasticParameters : StochasticParameters
    {
        public FixedStochasticParameters()
        {
        }

        public FixedStochasticParameters(int kPeriod, double kAveragePeriod, double dAveragePeriod)
			: base(kPeriod, kAveragePeriod, dAveragePeriod)
        {
        }

        [DataMember]
        public override MovingAverageType KAverageType
        {
            get
            {
                return base.KAverageType;
            }
            set
            {
                base.KAverageType = value;
            }
        }

        [DataMember]
        public override double KAveragePeriod
        {
            get
            {
                return base.KAveragePeriod;
            }
            set
            {
                base.KAveragePeriod = value;
            }
        }

        [DataMember]
        public override MovingAverageType DAverageType
        {
            get
            {
                return base.DAverageType;
            }
            set
            {
                base.DAverageType = value;
            }
        }

        [DataMember]
        public override double DAveragePeriod
        {
            get
            {
                return base.DAveragePeriod;
            }
            set
            {
                base.DAveragePeriod = value;
            }
        }
    }
}
