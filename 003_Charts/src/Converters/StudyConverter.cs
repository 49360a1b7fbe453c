/*
 * Turns a study type code and a JSON container of inputs into a configured Study. Each known code
 * creates its study, and only when the container holds more than one entry does it read named
 * integer inputs into a parameters object and assign it. Most values are skipped unless above
 * zero, and enum values are skipped unless defined, so the parameters keep their own defaults. An
 * unknown code returns null.
 */
using System;
using SelreVel.Studies;
using Newtonsoft.Json.Linq;

namespace SelreVel.Charts.Converters
{
	public class StudyConverter
	{
		public static Study CreateStudy(string type, JContainer inputs)
		{
			Study study = null;
			switch (type) {
			case "CCI":
				study = new CommodityChannelIndex ();
				// With one entry or none, the study keeps whatever parameters it was built with.
				if (inputs.Count > 1) {
					var period = (int)inputs.Value<int> ("Period");
					if (period > 0) {
						var param = new PeriodParameters (period);
						study.Parameters = param;
					}
				}
				break;
			case "MACD":
			case "MACDCS":
				if (type == "MACD")
					study = new Macd ();
				else
					study = new Macdc ();
				if (inputs.Count > 1) {
					// The as-casts below treat both MacdParameters and MacdcParameters as
					// MacdParameters to set the three periods.
					StudyParameters param = new MacdParameters ();
					if (type != "MACD")
						param = new MacdcParameters ();
					var value = inputs.Value<int> ("Fast MA Period");
					if (value > 0)
						(param as MacdParameters).Period1 = value;
					value = inputs.Value<int> ("Slow MA Period");
					if (value > 0)
						(param as MacdParameters).Period2 = value;
					value = inputs.Value<int> ("Signal Period");
					if (value > 0)
						(param as MacdParameters).SignalPeriod = value;
					study.Parameters = param;
				}
				break;
			case "MAV":
				study = new MovingAverage ();
				if (inputs.Count > 1) {
					var param = new MovingAverageParameters ();
					var period = (int)inputs.Value<int> ("Period");
					if (period > 0)
						param.Period = period;
					var price = inputs.Value<int> ("Price");
					// A price of 0 is skipped even if DataSeries defines it.
					if (price > 0 && Enum.IsDefined (typeof (DataSeries), price))
						param.Price = (DataSeries)price;
					var mode = inputs.Value<int> ("AverageType");
					// Unlike Price, AverageType has no positive check, so 0 is accepted when it is
					// a defined member.
					if (Enum.IsDefined (typeof (MovingAverageType), mode))
						param.AverageType = (MovingAverageType)mode;
					study.Parameters = param;
				}
				break;
			case "RSI":
				study = new RelativeStrengthIndex ();
				if (inputs.Count > 1) {
					var param = new RelativeStrengthIndexParameters ();
					var period = (int)inputs.Value<int> ("Period");
					if (period > 0)
						param.Period = period;
					var price = inputs.Value<int> ("Price");
					if (price > 0 && Enum.IsDefined (typeof (DataSeries), price))
						param.Price = (DataSeries)price;
					study.Parameters = param;
				}
				break;
			}

			return study;
		}
	}
}
