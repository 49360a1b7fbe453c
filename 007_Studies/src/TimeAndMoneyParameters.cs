/*
 * Holds the settings shared by TimeAndMoneyVolatility and TimeAndMoneyArms: the price series, the
 * look-back span, and the moving average type and period.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies {

	[DataContract] public class TimeAndMoneyParameters : StudyParameters {

        #region Variables

		DataSeries price = DataSeries.FirstStudy;
		int lookBack = 12;
		double averagePeriod = 25;
		MovingAverageType averageType;

        #endregion

        #region Properties

		[ DataMember ] public DataSeries Price {
			get { return price; }
			set { price = value; }
		}

		[ DataMember ] public int LookBack {
			get { return lookBack; }
			set { lookBack = value; }
		}

		[ DataMember ] public double AveragePeriod {
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}

		[ DataMember ] public MovingAverageType AverageType {
			get { return averageType; }
			set { averageType = value; }
		}

		/// <summary>
		/// The volatility calculation smooths once before and once after the look-back comparison,
		/// so the moving average delay is counted twice. Look-back 12 with an average delay of 25
		/// gives 62.
		/// </summary>
		public override int Delay { 
			get { 
				return lookBack + 
                (MovingAverage.CalculateDelay(averageType, averagePeriod) * 2); 
			}
		}

		public override string GetParamValueLabel() {
			return LookBack.ToString() + "," +
			       AveragePeriod.ToString();
		}

		#endregion
	}
}
