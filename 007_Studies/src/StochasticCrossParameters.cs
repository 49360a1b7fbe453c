/*
 * Settings for StochasticCross: the inherited stochastic settings, with constructor defaults of K
 * period 9 and both averaging periods 3. On top of these come the label text, the colors and the
 * optional %K ranges that decide which crosses get an up or down marker. Colors are exposed twice,
 * as ThemeColor and as hex strings that convert to and from ThemeColor.
 */
using SelreVel.ComponentModel;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using System.ComponentModel;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
    /// <summary>
    /// Parameters for Stochastic Cross
    /// </summary>
    [DataContract]
    [LocalizationResourceType(typeof(StochasticCross))]
    public class StochasticCrossParameters : StochasticParameters
    {
        /// <summary>
        /// Off by default, so every cross is labelled regardless of the %K value. When on,
        /// up-crosses need %K strictly between UpTrendMin and UpTrendMax, and down-crosses need it
        /// strictly between DownTrendMin and DownTrendMax.
        /// </summary>
        private bool checkKValueRange = false;
        private double downTrendMin = 0;

        /// <summary>
        /// Hidden from the property grid but still serialized; StochasticCross passes it to its
        /// moving-average calls.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill { get { return base.GapFill; } set { base.GapFill = value; } }

        private ThemeColor downColor = ThemeColor.Red;
        private ThemeColor upColor = ThemeColor.Blue;
        private string downLabel = "%K";
        private string upLabel = "%K";

        private double upTrendMin = 20;
        private double upTrendMax = 100;
        private double downTrendMax = 80;

        /// <summary>
        /// Only the three periods are passed, so both average types keep the StochasticParameters
        /// default of Modified.
        /// </summary>
        public StochasticCrossParameters() : base(9, 3, 3) { }

        [DataMember]
        public ThemeColor DownColor { get { return downColor; } set { downColor = value; } }

        [DataMember]
        public ThemeColor UpColor { get { return upColor; } set { upColor = value; } }

        [DataMember]
        public string DownColorStr { get { return DownColor.ToHexColor(); } set { DownColor = value.ToThemeColor(); } }

        [DataMember]
        public string UpColorStr { get { return UpColor.ToHexColor(); } set { UpColor = value.ToThemeColor(); } }

        [DataMember]
        public string DownLabel { get { return downLabel; } set { downLabel = value; } }

        [DataMember]
        public string UpLabel { get { return upLabel; } set { upLabel = value; } }

        [DataMember]
        public bool CheckKValueRange { get { return this.checkKValueRange; } set { this.checkKValueRange = value; } }

        [DataMember]
        public double UpTrendMin { get { return this.upTrendMin; } set { this.upTrendMin = value; } }

        [DataMember]
        public double UpTrendMax { get { return this.upTrendMax; } set { this.upTrendMax = value; } }

        [DataMember]
        public double DownTrendMin { get { return this.downTrendMin; } set { this.downTrendMin = value; } }

        [DataMember]
        public double DownTrendMax { get { return this.downTrendMax; } set { this.downTrendMax = value; } }
    }
}
