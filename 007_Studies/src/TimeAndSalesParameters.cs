/*
 * Serializable settings holding a single bate filter that defaults to ALL; GetParamValueLabel
 * returns an empty string.
 */
using System.Runtime.Serialization;
using static SelreVel.Core.API.Util.AspenBate;

namespace SelreVel.Studies
{
	[DataContract]
	public class TimeAndSalesParameters : StudyParameters
	{
		private BateFilter filter = BateFilter.ALL;

		public TimeAndSalesParameters() : base()
		{}

		[DataMember]
		public BateFilter Filter
		{
			get {return this.filter;}
			set {this.filter = value;}
		}

		public override string GetParamValueLabel()
		{
			return "";
		}
	}
}
