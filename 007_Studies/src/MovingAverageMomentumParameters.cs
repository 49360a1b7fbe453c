/*
 * Holds the settings of the moving-average momentum study: the source series, a momentum lookback,
 * and the period and type of the moving average applied to it. All four are data members, so they
 * survive serialization, while Delay and the label are derived from them on each read.
 */
using System;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.ComponentModel;

namespace SelreVel.Studies
{
	[DataContract]
	[LocalizationResourceType(typeof(MovingAverageMomentum))]
	public class MovingAverageMomentumParameters : StudyParameters
	{
		private MovingAverageType averageType;
		private DataSeries price = DataSeries.FirstStudy;
		private int momentumPeriod = 5;
		private double averagePeriod = 10;

		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}
		[DataMember]
		public int MomentumPeriod
		{
			get { return momentumPeriod; }
			set { momentumPeriod = value; }
		}
		[DataMember]
		public double AveragePeriod
		{
			get { return averagePeriod; }
			set { averagePeriod = value; }
		}
		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}
		public override int Delay
		{
			// Lead-in bars are the momentum lookback plus the average's own delay; with the
			// defaults that is 5 plus MovingAverage.CalculateDelay(type, 10).
			get { return momentumPeriod + MovingAverage.CalculateDelay(averageType, averagePeriod); }
		}
		public override string GetParamValueLabel()
		{
		    return String.Format("{0},{1}", MomentumPeriod.ToString(), AveragePeriod.ToString());
		}
	}
}
