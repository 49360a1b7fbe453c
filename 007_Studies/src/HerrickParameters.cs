/*
 * Holds the two serialized inputs of the payoff-index study: a multiplier that defaults to 10 and
 * a per-cent value that defaults to 100.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	public class HerrickParameters : StudyParameters
	{
		private double multiplyingFactor = 10.0;
		private double oneCentValue = 100.0;

		public HerrickParameters()
		{
		}

		[DataMember]
		public double MultiplyingFactor
		{
			get
			{
				return multiplyingFactor;
			}
			set
			{
				multiplyingFactor = value;
			}
		}

		[DataMember]
		public double OneCentValue
		{
			get
			{
				return oneCentValue;
			}
			set
			{
				oneCentValue = value;
			}
		}

		public override int Delay
		{
			get
			{
				return 1;
			}
		}

		public override string GetParamValueLabel()
		{
			// The label joins both values with a comma, giving "10,100" with the defaults.
			return string.Format("{0},{1}", MultiplyingFactor.ToString(), OneCentValue.ToString());
		}		
	}
}
