/*
 * Stores the settings for a volume oscillator built from two moving averages. Each average has its
 * own type and period, defaulting to exponential 14 and exponential 28, and all four are
 * serialized as data members. The label joins the two periods, for example "14,28".
 */
using System.Runtime.Serialization;
using System;

namespace SelreVel.Studies
{
	[DataContract]
	public class VolumeOscillatorParameters : StudyParameters
	{
		private MovingAverageType averageType1 = MovingAverageType.Exponential;
		private MovingAverageType averageType2 = MovingAverageType.Exponential;

		private double period1 = 14;
		private double period2 = 28;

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
			// The delay is the larger of the two averages' delays from
			// MovingAverage.CalculateDelay, so the slower average sets it.
			get { return Math.Max(MovingAverage.CalculateDelay(averageType1, period1), MovingAverage.CalculateDelay(averageType2, period2)); }
		}

		public override string GetParamValueLabel()
		{
			return string.Format("{0},{1}", Period1.ToString(), Period2.ToString());
		}
	}
}
