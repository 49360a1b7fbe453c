/*
 * Holds the settings for the price cross study: the moving average type, period and source series,
 * and the label and colour of the up and down markers. Each colour is serialized both as a
 * ThemeColor and as a hex string that reads and writes the same field. Delay takes the larger
 * warm-up of the price average and of a separate volume average whose settings are hidden from the
 * property browser.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;

using SelreVel.Windows.Media;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
	[DataContract]
	public class PriceCrossParameters : StudyParameters
	{
		#region private members

		private ThemeColor downColor = ThemeColor.RedThick;
		private ThemeColor upColor = ThemeColor.GreenThick;

		private string downLabel = "EMA";
		private string upLabel = "EMA";

		private MovingAverageType averageType = MovingAverageType.Exponential;
		private double period = 5;

		/// <summary>
		/// Left at the enum's default value; this and volumePeriod only feed Delay.
		/// </summary>
		private MovingAverageType volumeType;
		private double volumePeriod = 5;

		private DataSeries price = DataSeries.Close;
		#endregion

		#region Public properties

		#region hide from UI

		/// <summary>
		/// Overridden only to hide gap filling from the property browser; the value is still stored
		/// by the base class.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public override bool GapFill
		{
			get { return base.GapFill; }
			set { base.GapFill = value; }
		}

		#endregion

		[DataMember]
		public ThemeColor DownColor
		{
			get { return downColor; }
			set { downColor = value; }
		}

		[DataMember]
		public ThemeColor UpColor
		{
			get { return upColor; }
			set { upColor = value; }
		}

		/// <summary>
		/// Reads and writes DownColor through a hex string, so the two members describe one colour;
		/// whichever of them is assigned later wins.
		/// </summary>
		[DataMember]
		public string DownColorStr
		{
			get { return DownColor.ToHexColor(); }
			set { DownColor = value.ToThemeColor(); }
		}

		[DataMember]
		public string UpColorStr
		{
			get { return UpColor.ToHexColor(); }
			set { UpColor = value.ToThemeColor(); }
		}

		[DataMember]
		public string DownLabel
		{
			get { return downLabel; }
			set { downLabel = value; }
		}

		[DataMember]
		public string UpLabel
		{
			get { return upLabel; }
			set { upLabel = value; }
		}

		[DataMember]
		public DataSeries Price
		{
			get { return price; }
			set { price = value; }
		}

		[DataMember]
		public MovingAverageType AverageType
		{
			get { return averageType; }
			set { averageType = value; }
		}

		[DataMember]
		[Browsable(false)]
		public MovingAverageType VolumeType
		{
			get { return volumeType; }
			set { volumeType = value; }
		}

		[DataMember]
		public double Period
		{
			get { return period; }
			set { period = value; }
		}

		[DataMember]
		[Browsable(false)]
		public double VolumePeriod
		{
			get { return volumePeriod; }
			set { volumePeriod = value; }
		}

		#endregion

		/// <summary>Overrides StudyParameters.Delay</summary>
		public override int Delay
		{
			get
			{
				// Each term is the warm-up the moving-average code reports for that type and
				// period; the larger one decides how many leading bars the study needs.
				return Math.Max(MovingAverage.CalculateDelay(averageType, period), MovingAverage.CalculateDelay(volumeType, volumePeriod));
			}
		}

		public override string GetParamValueLabel()
		{
			return Period.ToString();
		}
	}
}
