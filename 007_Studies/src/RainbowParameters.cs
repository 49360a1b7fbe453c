/*
 * Holds the source series, period and average type shared by all ten rainbow averages.
 */
using System.Runtime.Serialization;
using System.Windows;

using SelreVel.Utilities;

namespace SelreVel.Studies
{
	[DataContract]
	public class RainbowParameters : StudyParameters
	{
		private MovingAverageType averageType;

		private DataSeries price = DataSeries.FirstStudy;
		private double period = 2;

		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}

		[DataMember]
		public double Period
		{
			get { return period; }
			set { period = value; }
		}

		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>Set indicator delay</summary>
		public override int Delay
		{
			// The delay of one average is multiplied by ten because RainbowBands chains ten
			// averages, each fed by the one before it.
			get { return MovingAverage.CalculateDelay(averageType, period) * 10; }
		}

		public override string GetParamValueLabel()
		{
			return Period.ToString();
		}
	}
}
