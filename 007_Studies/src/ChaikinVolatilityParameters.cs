/*
 * Holds the rate-of-change period (default 10) and the range-averaging period and type (default 3,
 * exponential) for Chaikin volatility.
 */
namespace SelreVel.Studies
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ChaikinVolatilityParameters : StudyParameters
	{
		private int rocPeriod = 10;

		private double averagePeriod = 3.0;

		private MovingAverageType averageType = MovingAverageType.Exponential;

		[DataMember]
		public int RateOfChangePeriod
		{
			get
			{
				return this.rocPeriod;
			}
			set
			{
				this.rocPeriod = value;
			}
		}

		[DataMember]
		public double AveragePeriod
		{
			get
			{
				return this.averagePeriod;
			}
			set
			{
				this.averagePeriod = value;
			}
		}

		[DataMember]
		public MovingAverageType AverageType
		{
			get
			{
				return this.averageType;
			}
			set
			{
				this.averageType = value;
			}
		}

		public override int Delay
		{
			get
			{
				// The rate-of-change lag is added to the average's own delay because the rate of
				// change is taken after smoothing.
				return this.rocPeriod + MovingAverage.CalculateDelay(this.averageType, this.averagePeriod);
			}
		}

		public override string GetParamValueLabel()
		{
			// Gives a label such as "10,3".
			return string.Format("{0},{1}", RateOfChangePeriod.ToString(), AveragePeriod.ToString());
		}
	}
}
