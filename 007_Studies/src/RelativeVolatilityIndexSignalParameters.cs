using SelreVel.Studies.Properties;
using SelreVel.Core.API.Price;
using SelreVel.Utilities;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq;
using System;
using System.Windows;

namespace SelreVel.Studies
{
    /// <summary>
    /// Encapsulates the parameters of Relative Volatility Index signal study.
    /// </summary>
    [DataContract]
    public class RelativeVolatilityIndexSignalParameters : RelativeVolatilityIndexParameters
    {
        /// <summary>
        /// The GapFill property of the base study is not applicable for this study. So hide it from the application.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }

        /// <summary>
        /// Gets or sets the color of the text for downward RVI.
        /// </summary>
        [DataMember]
        public ThemeColor DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the text for upward RVI.
        /// </summary>
        [DataMember]
        public ThemeColor UpColor
        {
            get { return upColor; }
            set { upColor = value; }
        }

		/// <summary>
		/// Gets or sets the string representation of the downward color.
		/// </summary>
		[DataMember]
		public string DownColorStr
		{
			// Both this and DownColor are data members, so on load whichever is applied last
			// decides the color.
			get { return DownColor.ToHexColor(); }
			set { DownColor = value.ToThemeColor(); }
		}

		/// <summary>
		/// Gets or sets the string representation of the upward color.
		/// </summary>
		[DataMember]
		public string UpColorStr
		{
			// This overlaps UpColor the same way DownColorStr overlaps DownColor.
			get { return UpColor.ToHexColor(); }
			set { UpColor = value.ToThemeColor(); }
		}

        /// <summary>
        /// Gets or sets the label of the downward RVI.
        /// </summary>
        [DataMember]
        public string DownLabel
        {
            get { return downLabel; }
            set { downLabel = value; }
        }

        /// <summary>
        /// Gets or sets the label of the upward RVI.
        /// </summary>
        [DataMember]
        public string UpLabel
        {
            get { return upLabel; }
            set { upLabel = value; }
        }

        /// <summary>
		/// Gets or sets the value which is the pivot for bullish condition.
		/// </summary>
		[DataMember]
        public double BullishLevel
		{
			get { return bullishLevel; }
			set 
			{
				// Out-of-range values, NaN included, are ignored and the old level stays. Setting
				// one level moves the other so the pair sums to 100: setting 70 makes BearishLevel
				// 30.
				if (value >= 0 && value <= 100) 
				{
                    bullishLevel = value;
					bearishLevel = 100 - bullishLevel;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value which is the base for bearish condition.
		/// </summary>
		[DataMember]
        public double BearishLevel
		{
			get { return bearishLevel; }
			set 
			{
				// This mirrors BullishLevel, so setting 20 here makes BullishLevel 80.
				if (value >= 0 && value <= 100) 
				{
					bearishLevel = value;
					bullishLevel = 100 - bearishLevel;
				}
			}
		}

		/// <summary>
		/// DataContractSerializer does not run field initializers, so these defaults apply only
		/// when a constructor builds the object. The two 50s start the pair summing to 100.
		/// </summary>
		private ThemeColor downColor = ThemeColor.Red;
        private ThemeColor upColor = ThemeColor.Green;
        private string downLabel = "RVI";
        private string upLabel = "RVI";
		private double bullishLevel = 50;
		private double bearishLevel = 50;
    }
}
