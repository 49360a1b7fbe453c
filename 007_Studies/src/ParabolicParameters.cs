/*
 * Holds the acceleration step and its cap for the parabolic study, defaulting to 0.02 and 0.2, and
 * labels them as the two numbers joined by a comma in the current culture's format.
 */
using System;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class ParabolicParameters : StudyParameters
	{
		private double accelerator = 0.02;
		private double limit = 0.2;

		[DataMember]
		public double Accelerator
		{
			get { return accelerator; }
			set { accelerator = value; }
		}
		[DataMember]
		public double Limit
		{
			get { return limit; }
			set { limit = value; }
		}
		public override int Delay
		{
			// Fixed at 100 whatever the step and cap are.
			get { return 100; }
		}

		public override string GetParamValueLabel()
		{
		    return String.Format("{0},{1}", this.Accelerator.ToString(), this.Limit.ToString());
		}
	}
}
