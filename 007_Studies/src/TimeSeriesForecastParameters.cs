/*
 * Holds the regression period, default 50, and the price series for TimeSeriesForecast. The delay
 * equals the period.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies {
	[DataContract]
    
	public class TimeSeriesForecastParameters : StudyParameters {

        #region Variables

		int period = 50;
		DataSeries price = DataSeries.FirstStudy;
        #endregion

		#region Properties

		[ DataMember ] public int Period {
			get { return period; }
			// Zero or negative periods are ignored, and the previous value is kept.
			set { if (value > 0) period = value; }
		}

		[ DataMember ] public DataSeries Price {
			get { return price; }
			set { price = value; }
		}

		public override int Delay {
			get { return period; }
		}

		/// <summary>
		/// Both ToString and the label give only the period.
		/// </summary>
		public override string ToString() { return period.ToString(); }

		public override string GetParamValueLabel() {
			return Period.ToString();
		}

		#endregion
	}
}
