using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Momentum Index parameters.
	/// </summary>
	[DataContract]
	public class RelativeMomentumIndexParameters : StudyParameters
	{
		/// <summary>
		/// Defaults: the first study's series, 14-bar momentum, and a 14-period Wilder's smoothing.
		/// </summary>
		private DataSeries price = DataSeries.FirstStudy;
		private int momentumPeriod = 14;
		private double averagePeriod = 14;
		private MovingAverageType averageType = MovingAverageType.WildersSmoothing;

		/// <summary>
		/// Gets or sets the DataSeries 1 to price.
		/// </summary>
		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}

		/// <summary>
		/// Gets or sets the momentum period.
		/// </summary>
		[DataMember]
		public int MomentumPeriod
		{
			get { return momentumPeriod; }
			set { momentumPeriod = value; }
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
		/// Gets or sets the average type.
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
			// The momentum lookback is added to the average's delay. The default is 14 plus
			// CalculateDelay for Wilder's smoothing over 14.
			get { return momentumPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); }
		}

		/// <summary>
		/// Gets the parameter value label.
		/// </summary>
		/// <returns></returns>
		public override string GetParamValueLabel()
		{
			// The label shows only the two periods, not the price series or average type.
			return $"{MomentumPeriod},{AveragePeriod}";
		}
	}
}
