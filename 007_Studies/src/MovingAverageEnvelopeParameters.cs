/*
 * Serializable settings for the envelope study: price series, average type and period, and band
 * percentages, with defaults of a 10-bar average and 5 percent bands. Delay is not stored; each
 * read derives it from the current type and period.
 */
namespace SelreVel.Studies
{
    using System.Runtime.Serialization;
    using ComponentModel;

    [DataContract(IsReference=true)]
    [LocalizationResourceType(typeof(MovingAverageEnvelope))]
    public class MovingAverageEnvelopeParameters: StudyParameters
    {
        #region Constructors

        public MovingAverageEnvelopeParameters()
        { }

        #endregion

        #region Properties

        #region Price

        private DataSeries price = DataSeries.FirstStudy;
        [DataMember]
        public DataSeries Price
        {
            get { return price; }
            set { price = value; }
        }

        #endregion

        #region AveragePeriod

        private double averagePeriod = 10;
        [DataMember]
        public double AveragePeriod
        {
            get { return averagePeriod; }
            set { averagePeriod = value; }
        }

        #endregion

        #region Average

        private MovingAverageType averageType;
        [DataMember]
        public MovingAverageType AverageType
        {
            get { return averageType; }
            set { averageType = value; }
        }

        #endregion

        #region TopPercent

        private double topPercent = 5;
        [DataMember]
        public double TopPercent
        {
            get { return topPercent; }
            set { topPercent = value; }
        }

        #endregion

        #region BottomPercent

        private double bottomPercent = 5;
        [DataMember]
        public double BottomPercent
        {
            get { return bottomPercent; }
            set { bottomPercent = value; }
        }
        #endregion
        #endregion

        public override int Delay
        {
            // Derived from the period as entered, e.g. 10 bars give 10 for a simple average and 20
            // for an exponential one.
            get { return (MovingAverage.CalculateDelay(averageType, averagePeriod)); }
        }
        public override string GetParamValueLabel()
        {
            // Only the period appears in the label.
            return AveragePeriod.ToString();
        }
    }
}
