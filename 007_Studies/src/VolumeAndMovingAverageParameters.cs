/*
 * Settings for the volume moving average: average type (default Simple), period as a double
 * (default 5) and shift (default 0). None of the setters validate, and the label shows only the
 * period, so the defaults give "5".
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	[SelreVel.ComponentModel.LocalizationResourceType(typeof(VolumeAndMovingAverage))]
	public class VolumeAndMovingAverageParameters : StudyParameters
	{
		private MovingAverageType averageType = MovingAverageType.Simple;
		private double period = 5;
		private int shift = 0;

		public VolumeAndMovingAverageParameters() : base()
		{}

		[DataMember]
		public virtual MovingAverageType AverageType
		{
			get {return this.averageType;}
			set {this.averageType = value;}
		}

		[DataMember]
		public double Period
		{
			get {return this.period;}
			set {this.period = value;}
		}

		[DataMember]
		public int Shift
		{
			get { return shift; }
			set { shift = value; }
		}


		public override string GetParamValueLabel()
		{
			return string.Format("{0}", Period.ToString());
		}
	}
}
