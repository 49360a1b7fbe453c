/*
 * Holds the period and moving average type for QStick. The delay is the warm-up the moving-average
 * code reports for those two values, and the period is the display label.
 */
using System.Runtime.Serialization;
using System.Windows;

using SelreVel.Windows;

namespace SelreVel.Studies
{
	[DataContract]
	public class QStickParameters : StudyParameters
	{
		private double period = 14;
		private MovingAverageType averageType;

		[DataMember]
		public double Period
		{
			get { return period; }
			set { period = value; }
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
			get { return MovingAverage.CalculateDelay(averageType, period); }
		}

		public override string GetParamValueLabel()
		{
			return Period.ToString();
		}
	}
}
