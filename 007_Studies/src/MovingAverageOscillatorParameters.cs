/*
 * Stores the two source series, average types and periods for the moving-average oscillator; both
 * prices default to Close, the second type to Modified, and both periods to 10.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.ComponentModel;
namespace SelreVel.Studies
{
	[DataContract]
	[LocalizationResourceType(typeof(MovingAverageOscillator))]
	public class MovingAverageOscillatorParameters : StudyParameters
	{
		private MovingAverageType averageType1;
		private DataSeries price1 = DataSeries.Close;
		private DataSeries price2 = DataSeries.Close;
		private MovingAverageType averageType2 = MovingAverageType.Modified;
		private double period1 = 10;
		private double period2 = 10;

		[DataMember]
		public DataSeries Price1
		{
			get { return price1; }
			set { price1 = value; }
		}
		[DataMember]
		public DataSeries Price2
		{
			get { return price2; }
			set { price2 = value; }
		}

		[DataMember]
		public MovingAverageType AverageType1
		{
			get { return averageType1; }
			set { averageType1 = value; }
		}
		[DataMember]
		public MovingAverageType AverageType2
		{
			get { return averageType2; }
			set { averageType2 = value; }
		}
		[DataMember]
		public double Period1
		{
			get { return period1; }
			set { period1 = value; }
		}
		[DataMember]
		public double Period2
		{
			get { return period2; }
			set { period2 = value; }
		}
		public override int Delay
		{
			get { 
				// Takes the larger of the two averages' delays so the slower average gets enough
				// lead-in bars; this single delay is passed to both averages in the oscillator.
				return Math.Max(MovingAverage.CalculateDelay(averageType1, period1),
					MovingAverage.CalculateDelay(averageType2, period2));
			}
		}

		public override string GetParamValueLabel()
		{
		    // Produces text such as "10,10" for the default periods.
		    return String.Format("{0},{1}", Period1.ToString(), Period2.ToString());
		}
	}
}
