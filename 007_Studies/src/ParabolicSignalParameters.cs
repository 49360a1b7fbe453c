/*
 * Extends the parabolic parameters with colours and text for the up and down labels, both texts
 * defaulting to "SAR". It also hides GapFill from the property browser while keeping it
 * serialized.
 */
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using System.ComponentModel;
using SelreVel.Utilities;
using System.Windows;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	public class ParabolicSignalParameters : ParabolicParameters
	{
		#region Parameters
			private ThemeColor downColor = ThemeColor.OrangeRed, upColor = ThemeColor.LawnGreen;
			private string downLabel = "SAR", upLabel = "SAR";

			[Browsable(false)]
			[DataMember]
			public override bool GapFill
			{
				get
				{
					return base.GapFill;
				}
				set
				{
					base.GapFill = value;
				}
			}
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
			[DataMember]
			public string DownColorStr
			{
				// Each colour is also exposed as a hex string, and setting the string converts it
				// and writes through to the colour. Because DataContractSerializer reads unordered
				// members alphabetically, the string form is applied after the colour.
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
			#endregion
	}
}
