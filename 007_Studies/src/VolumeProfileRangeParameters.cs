/*
 * Extends the profile settings with start and end date values, a histogram width, and a histogram
 * box color and opacity. Its constructor runs after the base constructor, so it overrides the base
 * defaults, switching AlignRight to false and setting Opacity to 0.25.
 */
using SelreVel.Utilities;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	public class VolumeProfileRangeParameters : VolumeProfileParameters
	{
		private double startDate;
		private double endDate;
		private int histogramWidth;
		private Windows.Media.ThemeColor histogramBoxColor;
		private double histogramBoxOpacity;

		public VolumeProfileRangeParameters()
		{
			// Both date bounds start at double.MinValue.
			this.startDate = double.MinValue;
			this.endDate = double.MinValue;
			this.histogramWidth = 50;
			this.histogramBoxColor = Windows.Media.ThemeColor.ST_HistogramColor9;
			this.histogramBoxOpacity = 0.05;
			// This runs after the base constructor set AlignRight to true, so the range variant
			// defaults to left alignment.
			this.AlignRight = false;
			this.Opacity = 0.25;
		}

		#region Param Properties

		[DataMember]
		public double StartDate
		{
			get { return startDate; }
			set { startDate = value; }
		}

		[DataMember]
		public double EndDate
		{
			get { return endDate; }
			set { endDate = value; }
		}

		[DataMember]
		public int HistogramWidth
		{
			get { return histogramWidth; }
            set { histogramWidth = value; }
		}

		[DataMember]
		public string HistogramBoxColor
		{
			get { return this.histogramBoxColor.ToHexColor(); }
			// As in the base class, the box color is stored as a ThemeColor and exchanged as a hex
			// string.
			set { histogramBoxColor = value.ToThemeColor(); }
		}

		[DataMember]
		public double HistogramBoxOpacity
		{
			get { return histogramBoxOpacity; }
			set { histogramBoxOpacity = value; }
		}
		#endregion

		public override string GetParamValueLabel()
		{
			return NumberOfBar.ToString();
		}
	}
}
