using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Volatility Index parameters.
	/// </summary>
	[DataContract]
	public class RelativeVolatilityIndexParameters : StudyParameters
	{
		/// <summary>
		/// Defaults: a 10-bar standard deviation, then a 13-period Wilder's smoothing.
		/// </summary>
		private int stdDevPeriod = 10;
		private double averagePeriod = 13;
		private MovingAverageType averageType = MovingAverageType.WildersSmoothing;

		/// <summary>
		/// Standard Deviation Period.
		/// </summary>
		[DataMember]
		public int StdDevPeriod
		{
			get { return stdDevPeriod; }
			set { stdDevPeriod = value; }
		}

		/// <summary>
		/// Gets or sets the average period.
		/// </summary>
		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		/// <summary>
		/// Gets or sets the type of the average.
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
			// The standard deviation lookback is added to the average's delay. The default is 10
			// plus CalculateDelay for Wilder's smoothing over 13.
			get { return stdDevPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); }
		}

		/// <summary>
		/// Gets the parameter value label.
		/// </summary>
		/// <returns></returns>
		public override string GetParamValueLabel()
		{
			// The label shows only the two periods, not the average type.
			return $"{StdDevPeriod},{AveragePeriod}";
		}

	}
}
