/*
 * Stores the Stochastic Momentum Index settings: the high-low lookback Period (default 13), the
 * two smoothing averages (exponential, periods 25 and 2) and the exponential signal average
 * (period 3). Delay and the value label are derived from these fields.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
    public class StochasticMomentumIndexParameters : SelreVel.Studies.StudyParameters
    {
        private int period = 13;
        private double averagePeriod1 = 25;
        private double averagePeriod2 = 2;
        private double signalPeriod = 3;
        private MovingAverageType averageType1 = MovingAverageType.Exponential;
        private MovingAverageType averageType2 = MovingAverageType.Exponential;
        private MovingAverageType signalType = MovingAverageType.Exponential;

        [DataMember]
        public int Period { get { return this.period; } set { this.period = value; } }

        [DataMember]
        public double AveragePeriod1 { get { return this.averagePeriod1; } set { this.averagePeriod1 = value; } }

        [DataMember]
        public MovingAverageType AverageType1 { get { return this.averageType1; } set { this.averageType1 = value; } }

        [DataMember]
        public double AveragePeriod2 { get { return this.averagePeriod2; } set { this.averagePeriod2 = value; } }

        [DataMember]
        public MovingAverageType AverageType2 { get { return this.averageType2; } set { this.averageType2 = value; } }

        [DataMember]
        public double SignalPeriod { get { return this.signalPeriod; } set { this.signalPeriod = value; } }

        [DataMember]
        public MovingAverageType SignalAverageType { get { return this.signalType; } set { this.signalType = value; } }

        public override int Delay
        {
            get
            {
                // Sum of the lookback and the delay that MovingAverage.CalculateDelay reports for
                // each average. Every average counts in full here, unlike StochasticParameters,
                // where the K average counts only for periods above 1.
                return period + MovingAverage.CalculateDelay(averageType1, averagePeriod1) +
                    MovingAverage.CalculateDelay(averageType2, averagePeriod2) +
                    MovingAverage.CalculateDelay(signalType, signalPeriod);
            }
        }

        public override string GetParamValueLabel()
        {
            // The signal period and the average types are left out; the defaults give "13,25,2".
            return string.Format("{0},{1},{2}",
                this.Period.ToString(),
                this.AveragePeriod1.ToString(),
                this.AveragePeriod2.ToString());
        }
    }
}
