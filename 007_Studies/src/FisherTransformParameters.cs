/*
 * Settings for the Fisher transform: a lookback period and the price series, defaulting to 10 and
 * the midpoint.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
    public class FisherTransformParameters : StudyParameters
    {
        int period = 10;

        DataSeries price = DataSeries.MidPoint;

        [DataMember]
        public int Period
        {
            get { return period; }
            // Zero or negative values are ignored and the previous period is kept.
            set { if (value > 0) period = value; }
        }

        [DataMember]
        public DataSeries Price
        {
            get { return price; }
            set { price = value; }
        }

        public override string GetParamValueLabel()
        {
            return Period.ToString();
        }

        public override int Delay
        {
            // With the default period of 10 this is 12.
            get { return period + 2; }
        }

        public override string ToString()
        {
            return period.ToString();
        }
    }
}
