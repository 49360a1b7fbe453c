/*
 * Holds the projection period for the bands and the type and period of the average drawn over the
 * oscillator.
 */
using System.Runtime.Serialization;
using SelreVel.Windows;

namespace SelreVel.Studies
{
	[DataContract]
	public class ProjectionOscillatorParameters : StudyParameters
	{
		private int projectionPeriod = 14;
		private double averagePeriod = 3;
		private MovingAverageType averageType;

		[DataMember]
		public int ProjectionPeriod
		{
			get { return projectionPeriod; }
			set { projectionPeriod = value; }
		}

		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		/// <summary>Get moving average type</summary>
		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>Set indicator delay</summary>
		public override int Delay
		{
			get
			{
				// The average works on oscillator values that exist only once the bands do, so its
				// warm-up is added to the projection period rather than compared with it.
				return projectionPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod);
			}
		}

		public override string GetParamValueLabel()
		{
			// With the defaults this gives "14,3".
			return string.Format("{0},{1}", ProjectionPeriod.ToString(), AveragePeriod.ToString());
		}
	}
}
