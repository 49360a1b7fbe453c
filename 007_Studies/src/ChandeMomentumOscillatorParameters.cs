/*
 * Holds the price series, the summation period (default 20) and the average period and type
 * (default 9) for the Chande momentum oscillator.
 */
namespace SelreVel.Studies
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ChandeMomentumOscillatorParameters : StudyParameters
	{
		private DataSeries price = DataSeries.FirstStudy;

		private int sumPeriod = 20;

		private double averagePeriod = 9.0;

		/// <summary>
		/// Has no initializer, so the type starts at the enum's default value.
		/// </summary>
		private MovingAverageType averageType;

		[DataMember]
		public DataSeries Price
		{
			get
			{
				return this.price;
			}
			set
			{
				this.price = value;
			}
		}

		[DataMember]
		public int SumPeriod
		{
			get
			{
				return this.sumPeriod;
			}
			set
			{
				this.sumPeriod = value;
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
				// Adds the summation window to the average's delay, because the average runs on
				// the oscillator output.
				return this.sumPeriod + MovingAverage.CalculateDelay(this.averageType, this.averagePeriod);
			}
		}

		public override string GetParamValueLabel()
		{
			// Gives a label such as "20,9" for the defaults.
			return string.Format("{0},{1}", SumPeriod.ToString(), AveragePeriod.ToString());
		}
	}
}
