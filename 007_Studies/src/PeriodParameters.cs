/*
 * Holds a single whole-number period, 14 unless the constructor or setter supplies another, and
 * uses it unchanged both as the Delay and, as text, for the label.
 */
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class PeriodParameters : StudyParameters
	{
	    public PeriodParameters()
	    {
	        
	    }

        public PeriodParameters(int period)
        {
            this.period = period;
        }

		private int period = 14;

		[DataMember]
		public virtual int Period
		{
			get { return period; }
			set { period = value; }
		}
		public override int Delay
		{
			get { return period; }
		}

		public override string GetParamValueLabel()
		{
		    return Period.ToString();
		}
	}
}
