using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Range Indicator parameters.
	/// </summary>
	[DataContract]
	public class RangeParameters : StudyParameters
	{
		/// <summary>
		/// Defaults: a lookback of 5, then an exponential average of 3.
		/// </summary>
		private int rangePeriod = 5;
		private double averagePeriod = 3;
		private MovingAverageType averageType = MovingAverageType.Exponential;

		/// <summary>
		/// Lookback period for Range Calculation.
		/// </summary>
		[DataMember]
		public int RangePeriod
		{
			get { return rangePeriod; }
			set { rangePeriod = value; }
		}

		/// <summary>
		/// Period for moving average being applied.
		/// </summary>
		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		/// <summary>
		/// Type of moving average to use.
		/// </summary>
		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>
		/// Calaculation delay
		/// </summary>
		public override int Delay
		{
			// The lookback is added to whatever delay CalculateDelay reports for the chosen
			// average. The default is 5 plus the delay for an exponential average of 3.
			get { return rangePeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); }
		}


		/// <summary>
		/// Gets the parameter value label.
		/// </summary>
		/// <returns></returns>
		public override string GetParamValueLabel()
		{
			// The label shows only the two periods, not the average type.
			return $"{RangePeriod},{AveragePeriod}";
		}

	}
}
