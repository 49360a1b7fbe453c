/*
 * Settings for the forecast oscillator: price series, forecast period, and the type and period of
 * the average applied to it.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
    public class ForecastOscillatorParameters : StudyParameters
    {
        DataSeries price = DataSeries.FirstStudy;
        [DataMember]
        public DataSeries Price { get { return price; } set { price = value; } }

        int forecastPeriod = 5;
        [DataMember]
        public int ForecastPeriod { get { return forecastPeriod; } set { forecastPeriod = value; } }

        double averagePeriod = 3;
        [DataMember]
        public double AveragePeriod { get { return averagePeriod; } set { averagePeriod = value; } }

        MovingAverageType averageType;
        [DataMember]
        public MovingAverageType AverageType { get { return averageType; } set { averageType = value; } }

        public override int Delay 
        { 
            // Adds the average's own delay from MovingAverage.CalculateDelay to the forecast
            // period.
            get { return forecastPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); } 
        }

        public override string GetParamValueLabel()
        {
            // With the defaults this gives "5,3".
            return string.Format("{0},{1}", ForecastPeriod.ToString(), AveragePeriod.ToString());
        }
    }
}
