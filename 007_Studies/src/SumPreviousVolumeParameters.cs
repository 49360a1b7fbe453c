/*
 * Serializable settings holding a day count (default 5) and a ForceSumVol flag; Day accepts any
 * value unchecked and the label shows only the day count.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	public class SumPreviousVolumeParameters : StudyParameters
	{
		private int noOfDays = 5;
		private bool forceSumVol = false;

		public SumPreviousVolumeParameters()
			: base()
		{}

		[DataMember]
		public int Day
		{
			get {return this.noOfDays;}
			set {this.noOfDays = value;}
		}

		[DataMember]
		public bool ForceSumVol
		{
			get {return this.forceSumVol;}
			set {this.forceSumVol = value;}
		}

		public override string GetParamValueLabel()
		{
			return this.Day.ToString();
		}
	}
}
