/*
 * Holds the settings for TimeAndMoneyChannels: which price series to read, the moving average type
 * and period, and the band multiplier. The delay comes from the moving average type and period.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies {

	[DataContract] public class TimeAndMoneyChannelsParameters : StudyParameters {

        #region Variables

		DataSeries price = DataSeries.FirstStudy;
		double period = 25;
		double multiplier = 0.05;
		MovingAverageType averageType;

        #endregion

        #region Properties

		[ DataMember ] public DataSeries Price {
			get { return price; }
			set { price = value; }
		}

		[ DataMember ] public double Multiplier {
			get { return multiplier; }
			// Values outside 0.01 to 10 are ignored, and the previous multiplier stays in place.
			set {
				if ((value >= 0.01) && (value <= 10.00))
					multiplier = value;
			}
		}

		[ DataMember ] public double Period {
			get { return period; }
			set { period = value; }
		}

		[ DataMember ] public MovingAverageType AverageType {
			get { return averageType; }
			set { averageType = value; }
		}

		public override int Delay {
			get {
				return MovingAverage.CalculateDelay(averageType, period);
			}
		}

		/// <summary>
		/// The label is the multiplier, then the period, separated by a comma.
		/// </summary>
		public override string GetParamValueLabel() {
			return Multiplier.ToString() + "," +
			       Period.ToString();
		}

        #endregion
    }

}
