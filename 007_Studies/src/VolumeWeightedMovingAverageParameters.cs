/*
 * Settings for the volume-weighted average: average type (default Exponential), price source
 * (default FirstStudy), period as a double (default 5) and shift (default 0). Nothing is
 * validated, and the label shows only the period.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Util;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
	[DataContract]
	[SelreVel.ComponentModel.LocalizationResourceType(typeof(VolumeWeightedMovingAverage))]
	public class VolumeWeightedMovingAverageParameters : StudyParameters
	{
		private MovingAverageType averageType = MovingAverageType.Exponential;
        private DataSeries price = DataSeries.FirstStudy;
		private double period = 5;
		private int shift = 0;

		[DataMember]
		public virtual MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		[DataMember]
        public DataSeries Price
		{
            get { return price; }
            set { price = value; }
		}

		[DataMember]
		public double Period
		{
			get { return period; }
			set { period = value; }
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
