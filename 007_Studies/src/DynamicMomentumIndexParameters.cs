using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Defines parameters that are used when calculating a <see cref="DynamicMomentumIndex"/> study.
	/// </summary>
	[DataContract]
	public class DynamicMomentumIndexParameters : StudyParameters
	{
		/// <summary>
		/// Defaults are a 10-bar average of a 5-bar standard deviation and a base lookback of 14.
		/// </summary>
		private double averagePeriod = 10;
		private int stdDevPeriod = 5;
		private int dmiPeriod = 14;

		/// <summary>
		/// Gets or sets a value that defines the <see cref="DataSeries"/> to use when calculating.
		/// </summary>
		[DataMember]
		public DataSeries Price { get; set; } = DataSeries.FirstStudy;

		/// <summary>
		/// Gets or sets a value that defines the standard deviation lookback.
		/// </summary>
		[DataMember]
		public int StdDevPeriod
		{
			get { return stdDevPeriod; }
			set { stdDevPeriod = value; }
		}

		/// <summary>
		/// Gets or sets a value that defines the averaging value.
		/// </summary>
		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		/// <summary>
		/// Has no initializer, so it defaults to the zero value of MovingAverageType.
		/// </summary>
		private MovingAverageType averageType;
		/// <summary>
		/// Gets or sets a value that defines the averaging type.
		/// </summary>
		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>
		/// Gets or sets a value that defines the index value
		/// </summary>
		[DataMember]
		public int DmiPeriod
		{
			get { return dmiPeriod; }
			set { dmiPeriod = value; }
		}

		/// <summary>
		/// Gets the number of points prior to the first valid data point.
		/// </summary>
		public override int Delay
		{
			// For example, 5 + 14 plus the delay of the 10-bar average.
			get { return stdDevPeriod + dmiPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); }
		}

		public override string GetParamValueLabel()
		{
			// Order is StdDev, Average, Dmi, for example "5,10,14".
			return string.Format("{0},{1},{2}", StdDevPeriod.ToString(), AveragePeriod.ToString(), DmiPeriod.ToString());
		}
	}
}
