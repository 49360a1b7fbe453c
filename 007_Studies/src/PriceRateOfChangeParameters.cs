/*
 * Holds the period and source series for the price rate of change; the period also serves as the
 * delay and as the display label.
 */
using System.Runtime.Serialization;

using SelreVel.Utilities;

using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
	[DataContract]
	public class PriceRateOfChangeParameters : StudyParameters
	{
		private int period = 14;
		private DataSeries price = DataSeries.FirstStudy;

		[DataMember]
		public int Period
		{
			get { return period; }
			// Zero or negative values are ignored, so the period keeps its previous value, 14 by
			// default.
			set { if (value > 0) period = value; }
		}

		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}

		/// <summary>Overrides StudyParameters.Delay</summary>
		public override int Delay
		{
			get { return period; }
		}

		public override string ToString()
		{
			return period.ToString();
		}

    public override string GetParamValueLabel()
    {
			return Period.ToString();
    }
	}
}
