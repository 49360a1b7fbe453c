using SelreVel.Utilities;
using SelreVel.Windows.Media;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// IdeaTradeNodeSignal doc
    /// </summary>
    [DataContract]
    public class IdeaTradeNodeSignalParameters : StudyParameters
    {
        /// <summary>
        /// Default marker texts for down and up signals; both are serialized through DownLabel and
        /// UpLabel and can be replaced there.
        /// </summary>
        private string downLabel = "ITD";
        private string upLabel = "ITU";
        private int _MAVPeriod = 9;
        /// <summary>
        /// Default RSI and MACD thresholds. The RSI pair sits about equally far from 0 and 100,
        /// while the MACD pair is not symmetric around zero (2 against -1.7).
        /// </summary>
        private double rsiOverBought = 73.3;
        private double rsiOverSold = 26.6;
        private double macdOverBought = 2;
        private double macdOverSold = -1.7;
        /// <summary>
        /// Down uses Line2 and up uses Line; the hex string properties report these same defaults.
        /// </summary>
        private ThemeColor downColor = ThemeColors.Line2;
        private ThemeColor upColor = ThemeColors.Line;
        private MovingAverageType averageType;

        /// <summary>
        /// Gets or sets a value indicating whether [gap fill].
        /// </summary>
        /// <value><c>true</c> if [gap fill]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            // Overridden only to attach the attributes: the value is hidden from the property grid
            // but still serialized, and it is kept in the base class.
            get
            {
                return base.GapFill;
            }

            set
            {
                base.GapFill = value;
            }
        }

        /// <summary>
        /// Gets or sets the RSI over bought.
        /// </summary>
        /// <value>The RSI over bought.</value>
        [DataMember]
        public double RSIOverBought
        {
            get { return rsiOverBought; }
            set { rsiOverBought = value; }
        }

        /// <summary>
        /// Gets or sets the RSI over sold.
        /// </summary>
        /// <value>The RSI over sold.</value>
        [DataMember]
        public double RSIOverSold
        {
            get { return rsiOverSold; }
            set { rsiOverSold = value; }
        }

        /// <summary>
        /// Gets or sets the m ACD over bought.
        /// </summary>
        /// <value>The m ACD over bought.</value>
        [DataMember]
        public double MACDOverBought
        {
            get { return macdOverBought; }
            set { macdOverBought = value; }
        }

        /// <summary>
        /// Gets or sets the m ACD over sold.
        /// </summary>
        /// <value>The m ACD over sold.</value>
        [DataMember]
        public double MACDOverSold
        {
            get { return macdOverSold; }
            set { macdOverSold = value; }
        }

        /// <summary>
        /// Gets or sets the color of the down.
        /// </summary>
        /// <value>The color of the down.</value>
        [DataMember]
        public ThemeColor DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the up.
        /// </summary>
        /// <value>The color of the up.</value>
        [DataMember]
        public ThemeColor UpColor
        {
            get { return upColor; }
            set { upColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the down.
        /// </summary>
        /// <value>The color of the down.</value>
        [DataMember]
        public string DownColorStr
        {
            // Hex string view of DownColor. Both are data members, so when both are read back,
            // whichever is assigned last decides the color.
            get { return DownColor.ToHexColor(); }
            set { DownColor = value.ToThemeColor(); }
        }

        /// <summary>
        /// Gets or sets the color of the up.
        /// </summary>
        /// <value>The color of the up.</value>
        [DataMember]
        public string UpColorStr
        {
            // Same pairing as DownColorStr, but for UpColor.
            get { return UpColor.ToHexColor(); }
            set { UpColor = value.ToThemeColor(); }
        }

        /// <summary>
        /// Gets or sets the down label.
        /// </summary>
        /// <value>The down label.</value>
        [DataMember]
        public string DownLabel
        {
            get { return downLabel; }
            set { downLabel = value; }
        }

        /// <summary>
        /// Gets or sets the up label.
        /// </summary>
        /// <value>The up label.</value>
        [DataMember]
        public string UpLabel
        {
            get { return upLabel; }
            set { upLabel = value; }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the parm value label.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetParamValueLabel()
        {
            // Empty, so no parameter values appear in the label.
            return string.Empty;
        }
    }
}
