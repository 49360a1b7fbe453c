/*
 * Holds the settings for Bomar bands: the price series, the centre and volatility average periods
 * and types, a depth, a percent and a multiplier. The setters for Depth, Percent and Multiplier
 * ignore out-of-range values and keep the previous one.
 */
namespace SelreVel.Studies
{
	using System;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies;
	using SelreVel.Windows.Media;

	[DataContract]
	public class BomarParameters : StudyParameters
	{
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

		[DataMember]
		public double VolatilityPeriod
		{
			get
			{
				return this.vltyPeriod;
			}
			set
			{
				this.vltyPeriod = value;
			}
		}

		[DataMember]
		public MovingAverageType VolatilityType
		{
			get
			{
				return this.vltyType;
			}
			set
			{
				this.vltyType = value;
			}
		}

		[DataMember]
		public int Depth
		{
			get
			{
				return this.depth;
			}
			set
			{
				// A zero depth, as left when deserialization skips field initializers, is reset to
				// 250 before the new value is checked. A rejected value below 2 therefore still
				// leaves a usable depth.
				if (this.depth == 0)
				{
					this.depth = 250;
				}
				if (value >= 2)
				{
					this.depth = value;
				}
			}
		}

		[DataMember]
		public double Percent
		{
			get
			{
				return this.percent;
			}
			set
			{
				if (value >= 1.0 && value <= 100.0)
				{
					this.percent = value;
				}
			}
		}

		[DataMember]
		public double Multiplier
		{
			get
			{
				return this.mux;
			}
			set
			{
				if (value >= 0.1 && value <= 10.0)
				{
					this.mux = value;
				}
			}
		}

		public override int Delay
		{
			get
			{
				// Adds a 1/40 margin using integer division. For example, a longest average delay
				// of 20 plus a depth of 250 gives 270, and 270 + 6 = 276.
				int num = Math.Max(MovingAverage.CalculateDelay(this.averageType, this.averagePeriod), MovingAverage.CalculateDelay(this.vltyType, this.vltyPeriod)) + this.depth;
				return num + num / 40;
			}
		}

		public override string GetParamValueLabel()
		{
			// Only the centre average period appears in the label.
			return AveragePeriod.ToString();
		}

		private DataSeries price = DataSeries.FirstStudy;

		private double averagePeriod = 21.0;

		private MovingAverageType averageType;

		private double vltyPeriod = 21.0;

		private MovingAverageType vltyType;

		private int depth = 250;

		private double percent = 85.0;

		private double mux = 1.0;
	}
}
