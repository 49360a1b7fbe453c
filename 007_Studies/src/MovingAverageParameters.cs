/*
 * Holds the type, period, source series and shift for a single moving average; the second
 * constructor presets type and period and leaves Price and Shift at their defaults.
 */
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class MovingAverageParameters : StudyParameters
	{
	    public MovingAverageParameters()
	    {
	    }
        public MovingAverageParameters(MovingAverageType averageType, double period)
        {
            this.averageType = averageType;
            this.period = period;
        }
		#region Parameters
			private MovingAverageType averageType;
			private int shift = 0;
			private DataSeries price = DataSeries.FirstStudy;
			private double period = 5;

			[DataMember]
			public virtual MovingAverageType AverageType
			{
				get { return averageType; }
				set { averageType = value; }
			}
			[DataMember]
			public double Period
			{
				get { return period; }
				set { period = value; }
			}
			[DataMember]
			public DataSeries Price
			{
				get { return price; }
				set { price = value; }
			}
			public override int Delay
			{
				// Only the average's own delay counts here; Shift does not add to it.
				get { return MovingAverage.CalculateDelay(averageType, period); }
			}
			[DataMember]
			public int Shift
			{
				get { return shift; }
				set { shift = value; }
			}
			#endregion
		
		public override string ToString()
		{
			// ToString and GetParamValueLabel give the same text, "5" for the default period.
			return period.ToString();
		}

		public override string GetParamValueLabel()
		{
		    return this.Period.ToString();
		}
	}
}
