/*
 * Stores three Ichimoku periods, 9, 26 and 52 by default, as overridable serialized properties.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	public class IchimokuParameters : StudyParameters
	{
		private int period1 = 9;
		private int period2 = 26;
		private int period3 = 52;

		public IchimokuParameters()
        {
        }

        /// <summary>
        /// Lets a caller such as IchimokuClouds set all three periods at once.
        /// </summary>
        public IchimokuParameters(int period1, int period2, int period3)
        {
            this.period1 = period1;
            this.period2 = period2;
            this.period3 = period3;
        }

        [DataMember]
		public virtual int Period1
		{
			get
			{
				return period1;
			}
			set
			{
				period1 = value;
			}
		}

		[DataMember]
		public virtual int Period2
		{
			get
			{
				return period2;
			}
			set
			{
				period2 = value;
			}
		}

		[DataMember]
		public virtual int Period3
		{
			get
			{
				return period3;
			}
			set
			{
				period3 = value;
			}
		}
		
		/// <summary>
		/// The sum of all three periods, which is 87 with the defaults.
		/// </summary>
		public override int Delay
		{
			get
			{
				return period1 + period2 + period3;
			}
		}
		
		/// <summary>
		/// Equals Period2, the shift that IchimokuClouds applies to both Senkou spans.
		/// </summary>
		public override int Ahead
		{
			get
			{
				return period2;
			}
		}

        /// <summary>
        /// Produces a label such as "9,26,52".
        /// </summary>
        public override string GetParamValueLabel()
        {
            return string.Format("{0},{1},{2}", Period1.ToString(), Period2.ToString(), Period3.ToString());
        }
    }
}
