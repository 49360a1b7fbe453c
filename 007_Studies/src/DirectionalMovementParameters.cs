using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Defines parameters that are used when calculating a <see cref="DirectionalMovementIndex"/> study.
	/// </summary>
	[DataContract]
	public class DirectionalMovementParameters : StudyParameters
	{
		/// <summary>
		/// Defaults are a Modified average over 14 bars.
		/// </summary>
		private MovingAverageType averageType = MovingAverageType.Modified;
		private double period = 14;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DirectionalMovementParameters()
		{
		}

		/// <summary>
		/// Sets the average type and period directly. All other settings keep their base defaults.
		/// </summary>
		public DirectionalMovementParameters(MovingAverageType avgType, double dbPeriod)
		{
			averageType = avgType;
			period = dbPeriod;
		}

		/// <summary>
		/// Gets or sets a value that determines what type of <see cref="MovingAverageType"/> to use.
		/// </summary>
		[DataMember]
		[FeatureLevel(FeatureLevel.Advanced)]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>
		/// Gets or sets a value that is the period to calculate over.
		/// </summary>
		[DataMember]
		public double Period
		{
			get { return period; }
			set { period = value; }
		}

		/// <summary>
		/// Gets the number of points prior to the first valid data point.
		/// </summary>
		public override int Delay
		{
			// Derived only from average type and period. GapFill does not affect it.
			get { return MovingAverage.CalculateDelay(averageType, period); }
		}

		/// <summary>
		/// Only the period is shown. The average type is left out of the label.
		/// </summary>
		public override string GetParamValueLabel()
		{
			return Period.ToString();
		}
	}
}
