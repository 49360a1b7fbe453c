/*
 * Holds the zigzag settings, all serialized: significance in percent (default 5), the price series
 * used when SwingHighLow is off (default FirstStudy), SwingHighLow (on by default) and whether to
 * extend to the last bar. The delay is fixed at 1, and the label shows the significance.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	public class ZigZagParameters : StudyParameters
	{
		private DataSeries price = DataSeries.FirstStudy;
		/// <summary>
		/// This is a percent, divided by 100 in ZigZag.Calculate, so 5 means a 5% move.
		/// </summary>
		private double significance = 5;
        private bool extendToLastBar = false;
        private bool swingHighLow = true;

		[DataMember]
		public double Significance
		{
			get { return significance; }
			set { significance = value; }
		}

		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}

		[DataMember]
		public bool SwingHighLow
		{
			get { return swingHighLow; }
			set { swingHighLow = value; }
		}
        
		[DataMember]
		public bool ExtendToLastBar
		{
            get { return extendToLastBar; }
            set { extendToLastBar = value; }
		}
        
		public override int Delay
		{
			get { return 1; }
		}

		public override string GetParamValueLabel()
		{
			return Significance.ToString();
		}
	}
}
