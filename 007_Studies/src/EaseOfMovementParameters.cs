using Strings = SelreVel.Studies.Properties.Resources;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Parameters used in Ease of Movement study
	/// </summary>
	[DataContract]
	public class EaseOfMovementParameters : StudyParameters
	{
		/// <summary>
		/// Private fields
		/// </summary>
		double multiplier = 1E-08;
		/// <summary>
		/// divisor and multiplier are kept as reciprocals. Only the Divisor setter updates
		/// multiplier.
		/// </summary>
		double divisor = 1E+08;
		double averagePeriod = 10;
		MovingAverageType averageType = MovingAverageType.Exponential;

		/// <summary>
		/// Default constructor
		/// </summary>
		public EaseOfMovementParameters()
		{
		}

		/// <summary>
		/// The period of the average of the Ease of Movement calculation
		/// </summary>
		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		/// <summary>
		/// The moving average type to use in the average of the Ease of Movement calculation
		/// </summary>
		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>
		/// The divisor used in the formula; setting it also sets the Multiplier to 1/Divisor
		/// </summary>
		[DataMember]
		public double Divisor
		{
			get { return divisor; }
			set
			{
				divisor = value;
				// Multiplier is not a data member and is restored through this setter on
				// deserialization. A Divisor of 0 makes it infinite.
				multiplier = 1 / divisor;
			}
		}

		/// <summary>
		/// The Multiplier of the formula.  1/Divisor
		/// </summary>
		public double Multiplier
		{
			get { return multiplier; }
		}

		/// <summary>
		/// Number of points to skip at the beginning of the calculation because indicator was not valid prior
		/// to that point.
		/// </summary>
		public override int Delay
		{
			get
			{
				// The +1 covers the first valid bar, which has no previous midpoint and yields
				// NaN.
				return MovingAverage.CalculateDelay(averageType, averagePeriod) + 1;
			}
		}

		public override string GetParamValueLabel()
		{
			// Only the average period is shown. Divisor and type are left out of the label.
			return AveragePeriod.ToString();
		}
	}
}
