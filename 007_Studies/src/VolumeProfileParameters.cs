/*
 * Display settings for the volume profile. The colors are held as ThemeColor values but exposed as
 * hex strings through ToHexColor and ToThemeColor, so they round-trip as text. Defaults are 10
 * zones, right alignment, the POC line on and opacity 0.25. NumberOfBar is not checked here;
 * VolumeProfile.Calculate clamps it to 1..50 and writes the result back.
 */
using System.Runtime.Serialization;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
	public class VolumeProfileParameters : StudyParameters
	{
		private int numberOfBar;
		private bool alignRight;
		private Windows.Media.ThemeColor upColor;
		private Windows.Media.ThemeColor downColor;
		private Windows.Media.ThemeColor flatColor;
		private Windows.Media.ThemeColor singleVolColor;
		private bool pocLine;
		private Windows.Media.ThemeColor pocColor;
		private double opacity;

		public VolumeProfileParameters()
		{
			this.numberOfBar = VolumeProfile.ZONE_DEFAULT;
			this.alignRight = true;
			this.upColor = Windows.Media.ThemeColor.ST_CandleUpColor;
			this.downColor = Windows.Media.ThemeColor.ST_CandleDownColor;
			this.flatColor = Windows.Media.ThemeColor.ST_HistogramColor19;
			// Unlike the other colors, this one is built from a hex string instead of a theme
			// constant.
			this.singleVolColor = "#d1fffb".ToThemeColor();
			this.pocLine = true;
			this.pocColor = Windows.Media.ThemeColor.ST_CandleDownColor;
			this.opacity = 0.25;
		}

		[DataMember]
		public int NumberOfBar
		{
			get { return numberOfBar; }
			set { numberOfBar = value; }
		}

		[DataMember]
		public bool AlignRight
		{
			get { return alignRight; }
			set { alignRight = value; }
		}

		/// <summary>
		/// Each color property converts on every access: the getter formats the stored ThemeColor
		/// as hex, and the setter parses the incoming string.
		/// </summary>
		[DataMember]
		public string UpColor
		{
			get { return this.upColor.ToHexColor(); }
			set { upColor = value.ToThemeColor(); }
		}

		[DataMember]
		public string DownColor
		{
			get { return this.downColor.ToHexColor(); }
			set { downColor = value.ToThemeColor(); }
		}

		[DataMember]
		public string FlatColor
		{
			get { return this.flatColor.ToHexColor(); }
			set { flatColor = value.ToThemeColor(); }
		}

		[DataMember]
		public string SingleVolColor
		{
			get { return this.singleVolColor.ToHexColor(); }
			set { singleVolColor = value.ToThemeColor(); }
		}

		[DataMember]
		public bool POCLine
		{
			get { return pocLine; }
			set { pocLine = value; }
		}

		[DataMember]
		public string POCColor
		{
			get { return this.pocColor.ToHexColor(); }
			set { pocColor = value.ToThemeColor(); }
		}

		/// <summary>
		/// Opacity is stored as given, with no range check.
		/// </summary>
		[DataMember]
		public double Opacity
		{
			get { return opacity; }
			set { opacity = value; }
		}

		public override string GetParamValueLabel()
		{
			return numberOfBar.ToString();
		}
	}
}
