/*
 * Holds the two period lengths and the price source for the acceleration study. The period setters
 * silently ignore zero or negative values, so each period stays at 1 or more. Delay is the sum of
 * both periods, so the defaults 10 and 10 give a delay of 20 bars and the label "10,10".
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Util;

namespace SelreVel.Studies
{
	[DataContract]
	[SelreVel.ComponentModel.LocalizationResourceType(typeof(Acceleration))]
	public class AccelerationParameters : StudyParameters
	{
		private int period1 = 10;
		private int period2 = 10;
		private DataSeries price = DataSeries.FirstStudy;

		[DataMember]
		public int Period1
		{
			get
			{
				return this.period1;
			}
			set
			{
				if (value > 0)
				{
					this.period1 = value;
				}
			}
		}

		[DataMember]
		public int Period2
		{
			get
			{
				return this.period2;
			}
			set
			{
				if (value > 0)
				{
					this.period2 = value;
				}
			}
		}

		[DataMember]
		public DataSeries Price
		{
			get
			{
				return this.price;
			}
			set
			{
				this.price = value;
			}
		}

		public override int Delay
		{
			get
			{
				return this.period1 + this.period2;
			}
		}

		public override string GetParamValueLabel()
		{
			return string.Format("{0},{1}", Period1.ToString(), Period2.ToString());
		}
	}
}
