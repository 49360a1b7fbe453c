/*
 * Holds the settings for a candlestick-pattern signal study: signal colors, up and down label
 * texts, a set of ratio thresholds, a trend-detection method and period, and three bit-flag fields
 * that record which bullish, bearish and neutral patterns are enabled. Each pattern appears as its
 * own boolean property that reads or edits one bit of the matching flag field, so a property grid
 * or the data contract sees simple booleans, while the BullishFlag, BearishFlag and NeutralFlag
 * properties hand over a whole set at once. Each color is exposed twice, as a ThemeColor and as a
 * hex string, and both forms share one field.
 */
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using System.ComponentModel;
using SelreVel.Utilities;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    /// <summary>
    /// Only members marked DataMember belong to the data contract; BullishFlag, BearishFlag and
    /// NeutralFlag are not marked, so the enabled-pattern state is carried by the per-pattern
    /// boolean properties instead.
    /// </summary>
    [DataContract]
    public class CandleSignalParameters : StudyParameters
    {
        /// <summary>
        /// The default colors are parsed from hex strings through ToThemeColor each time an
        /// instance is created.
        /// </summary>
        private ThemeColor downColor = "#fc6b59".ToThemeColor();
        private ThemeColor upColor = "#3bff72".ToThemeColor();
        private ThemeColor neutralColor = "#ffff66".ToThemeColor();
        /// <summary>
        /// Both labels start with the same text, so up and down signals differ only by color until
        /// one of the labels is changed.
        /// </summary>
        private string downLabel = "CNDL";
        private string upLabel = "CNDL";
        /// <summary>
        /// These ratio defaults are stored and serialized exactly as given; no setter in this class
        /// checks their range.
        /// </summary>
        private double longCandlePriceRatio = 0.02;
        private double longCandleLengthRatio = 0.6;
        /// <summary>
        /// The remaining ratios are plain doubles with fixed defaults, and their public properties
        /// accept any double, including zero, negatives and NaN.
        /// </summary>
        private double hammerRatio = 0.5;
        private double shortShadowRatio = 0.25;
        private double starRatio = 0.02;
        private double spinningRatio = 0.21;
        private double spinningUpperLowerShadowRatio = 0.3;
        /// <summary>
        /// Every pattern starts enabled because each flag field starts at its All value; clearing a
        /// single boolean property later removes only that bit.
        /// </summary>
        private CandlestickPattern.BuySignalPattern bullishFlag = CandlestickPattern.BuySignalPattern.All;
        private CandlestickPattern.SellSignalPattern bearishFlag = CandlestickPattern.SellSignalPattern.All;
        private CandlestickPattern.NeutralSignalPattern neutralFlag = CandlestickPattern.NeutralSignalPattern.All;
        /// <summary>
        /// The trend method defaults to TREND_METHOD_EMA and the period to 5; the period is a
        /// double, so fractional values are kept as they are.
        /// </summary>
        private TrendDetection.TrendDetectionMethod trendMethod = TrendDetection.TrendDetectionMethod.TREND_METHOD_EMA;
        private double trendPeriod = 5;

        /// <summary>
        /// Browsable(false) hides this from property grids, but the DataMember attribute keeps it
        /// serialized; the getter and setter only pass through to the base value.
        /// </summary>
        [BrowsableAttribute(false)]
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
            get
            {
                return downColor;
            }
            set
            {
                downColor = value;
            }
        }

        [DataMember]
        public ThemeColor UpColor
        {
            get
            {
                return upColor;
            }
            set
            {
                upColor = value;
            }
        }
        [DataMember]
        public ThemeColor NeutralColor
        {
            get
            {
                return neutralColor;
            }
            set
            {
                neutralColor = value;
            }
        }
        [DataMember]
        public string DownLabel
        {
            get
            {
                return downLabel;
            }
            set
            {
                downLabel = value;
            }
        }
        [DataMember]
        public string UpLabel
        {
            get
            {
                return upLabel;
            }
            set
            {
                upLabel = value;
            }
        }

        /// <summary>
        /// Shares the downColor field with DownColor. Reading converts the current color to hex,
        /// and writing parses the string back through ToThemeColor, so if both members are assigned
        /// during deserialization, the one assigned last decides the color.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get
            {
                return DownColor.ToHexColor();
            }
            set
            {
                DownColor = value.ToThemeColor();
            }
        }


        /// <summary>
        /// Same pairing as DownColorStr, but over upColor.
        /// </summary>
        [DataMember]
        public string UpColorStr
        {
            get
            {
                return UpColor.ToHexColor();
            }
            set
            {
                UpColor = value.ToThemeColor();
            }
        }

        /// <summary>
        /// Same pairing over neutralColor; the class has a neutral color but no neutral label.
        /// </summary>
        [DataMember]
        public string NeutralColorStr
        {
            get
            {
                return NeutralColor.ToHexColor();
            }
            set
            {
                NeutralColor = value.ToThemeColor();
            }
        }

        /// <summary>
        /// Exposes the enum as its underlying int; the setter casts any int without checking that
        /// it names a defined TrendDetectionMethod member.
        /// </summary>
        [DataMember]
        public int TrendMethod
        {
            get
            {
                return (int)trendMethod;
            }
            set
            {
                trendMethod = (TrendDetection.TrendDetectionMethod)value;
            }
        }

        [DataMember]
        public double TrendPeriod
        {
            get
            {
                return trendPeriod;
            }
            set
            {
                trendPeriod = value;
            }
        }

        /// <summary>
        /// Like every ratio property below, this passes the value straight through, so zero or
        /// negative values are stored unchanged.
        /// </summary>
        [DataMember]
        public double LongCandlePriceRatio
        {
            get { return longCandlePriceRatio; }
            set { longCandlePriceRatio = value; }
        }

        [DataMember]
        public double LongCandleLengthRatio
        {
            get { return longCandleLengthRatio; }
            set { longCandleLengthRatio = value; }
        }
        [DataMember]
        public double HammerRatio
        {
            get { return hammerRatio; }
            set { hammerRatio = value; }
        }
        [DataMember]
        public double ShortShadowRatio
        {
            get { return shortShadowRatio; }
            set { shortShadowRatio = value; }
        }
        [DataMember]
        public double StarRatio
        {
            get { return starRatio; }
            set { starRatio = value; }
        }
        [DataMember]
        public double SpinningRatio
        {
            get { return spinningRatio; }
            set { spinningRatio = value; }
        }
        [DataMember]
        public double SpinningUpperLowerShadowRatio
        {
            get { return spinningUpperLowerShadowRatio; }
            set { spinningUpperLowerShadowRatio = value; }
        }

        #region Bullish Candlestick
        /// <summary>
        /// Each pattern property follows one scheme: the getter tests whether its bit is set in the
        /// flag field, and the setter ORs the bit in for true or ANDs with its complement for
        /// false, leaving the other bits alone. For example, starting from All, setting
        /// BullishEngulfing to false clears only that bit, so BullishEngulfing then reads false
        /// while Hammer still reads true.
        /// </summary>
        [DataMember]
        public bool BullishEngulfing
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.BullishEngulfing) > 0;
            }
            // Assigning the value a property already reads leaves the flag field unchanged,
            // because ORing a bit that is already set, or clearing one that is already clear,
            // changes nothing.
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.BullishEngulfing;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.BullishEngulfing;
            }
        }
        [DataMember]
        public bool Hammer
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.Hammer) > 0;
            }
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.Hammer;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.Hammer;
            }
        }
        [DataMember]
        public bool InvertedHammer
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.InvertedHammer) > 0;
            }
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.InvertedHammer;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.InvertedHammer;
            }
        }
        [DataMember]
        public bool MorningStar
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.MorningStar) > 0;
            }
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.MorningStar;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.MorningStar;
            }
        }
        [DataMember]
        public bool PiercingLine
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.PiercingLine) > 0;
            }
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.PiercingLine;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.PiercingLine;
            }
        }
        [DataMember]
        public bool ThreeWhiteSoldiers
        {
            get
            {
                return (bullishFlag & CandlestickPattern.BuySignalPattern.ThreeWhiteSoldiers) > 0;
            }
            set
            {
                if (value)
                    bullishFlag |= CandlestickPattern.BuySignalPattern.ThreeWhiteSoldiers;
                else
                    bullishFlag &= ~CandlestickPattern.BuySignalPattern.ThreeWhiteSoldiers;
            }
        }
        #endregion

        #region Bearish Candlestick
        /// <summary>
        /// The bearish properties apply the same bit scheme to bearishFlag.
        /// </summary>
        [DataMember]
        public bool BearishEngulfing
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.BearishEngulfing) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.BearishEngulfing;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.BearishEngulfing;
            }
        }
        [DataMember]
        public bool DarkCloudCover
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.DarkCloudCover) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.DarkCloudCover;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.DarkCloudCover;
            }
        }
        [DataMember]
        public bool EveningStar
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.EveningStar) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.EveningStar;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.EveningStar;
            }
        }
        /// <summary>
        /// HangingMan is backed by the SellSignalPattern.Hangman bit; the property name and the
        /// enum member name differ.
        /// </summary>
        [DataMember]
        public bool HangingMan
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.Hangman) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.Hangman;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.Hangman;
            }
        }
        [DataMember]
        public bool ShootingStar
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.ShootingStar) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.ShootingStar;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.ShootingStar;
            }
        }
        [DataMember]
        public bool ThreeBlackCrows
        {
            get
            {
                return (bearishFlag & CandlestickPattern.SellSignalPattern.ThreeBlackCrows) > 0;
            }
            set
            {
                if (value)
                    bearishFlag |= CandlestickPattern.SellSignalPattern.ThreeBlackCrows;
                else
                    bearishFlag &= ~CandlestickPattern.SellSignalPattern.ThreeBlackCrows;
            }

        }
        #endregion

        #region Neutral Candlestick
        /// <summary>
        /// Neutral patterns use neutralFlag in the same way; only Doji and SpinningTop are exposed
        /// as booleans.
        /// </summary>
        [DataMember]
        public bool Doji
        {
            get
            {
                return (neutralFlag & CandlestickPattern.NeutralSignalPattern.Doji) > 0;
            }
            set
            {
                if (value)
                    neutralFlag |= CandlestickPattern.NeutralSignalPattern.Doji;
                else
                    neutralFlag &= ~CandlestickPattern.NeutralSignalPattern.Doji;
            }
        }
        [DataMember]
        public bool SpinningTop
        {
            get
            {
                return (neutralFlag & CandlestickPattern.NeutralSignalPattern.SpinningTop) > 0;
            }
            set
            {
                if (value)
                    neutralFlag |= CandlestickPattern.NeutralSignalPattern.SpinningTop;
                else
                    neutralFlag &= ~CandlestickPattern.NeutralSignalPattern.SpinningTop;
            }
        }
        /// <summary>
        /// Reads or replaces the whole bullish bit set in one step; after an assignment, every
        /// bullish boolean property reports its bit from the new value.
        /// </summary>
        public CandlestickPattern.BuySignalPattern BullishFlag
        {
            get
            {
                return bullishFlag;
            }
            set
            {
                bullishFlag = value;
            }
        }

        /// <summary>
        /// Same whole-set access for bearishFlag.
        /// </summary>
        public CandlestickPattern.SellSignalPattern BearishFlag
        {
            get
            {
                return bearishFlag;
            }
            set
            {
                bearishFlag = value;
            }
        }

        /// <summary>
        /// Same whole-set access for neutralFlag.
        /// </summary>
        public CandlestickPattern.NeutralSignalPattern NeutralFlag
        {
            get
            {
                return neutralFlag;
            }
            set
            {
                neutralFlag = value;
            }
        }
        #endregion

        public override string GetParamValueLabel()
        {
            return string.Format($"");
        }
    }
}
