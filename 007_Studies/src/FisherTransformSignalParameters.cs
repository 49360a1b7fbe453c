/*
 * Extends the Fisher transform parameters with what the signal study needs to draw its markers: up
 * and down colors and labels, plus the overbought and oversold levels that crossings are tested
 * against. Each color is exposed both as a ThemeColor and as a hex string over the same field. The
 * level setters keep overbought above zero and oversold below zero by ignoring any value on the
 * wrong side.
 */
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using SelreVel.Utilities;
using SelreVel.Studies.Properties;
using System.ComponentModel;

namespace SelreVel.Studies
{
    [DataContract]
    public class FisherTransformSignalParameters : FisherTransformParameters
    {
        private ThemeColor downColor = ThemeColor.DownSignal;
        private ThemeColor upColor = ThemeColor.Up;

        private string downLabel = "FT";
        private string upLabel = "FT";

        /// <summary>
        /// The defaults form a symmetric band of 1.0 and -1.0 around zero.
        /// </summary>
        private double overboughtLevel = 1.0;
        private double oversoldLevel = -1.0;

        public FisherTransformSignalParameters()
        {
        }

        /// <summary>
        /// Hidden from property grids but still serialized; the getter and setter only delegate to
        /// the base.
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

        /// <summary>
        /// Reads and writes the same field as DownColor, converting through hex; if both members
        /// are assigned, the one assigned last wins. UpColorStr works the same way over upColor.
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

        [DataMember]
        public double OverboughtLevel
        {
            get
            {
                return overboughtLevel;
            }
            set
            {
                // Values of zero or below are silently dropped, and so is NaN, because every
                // comparison with NaN is false. For example, assigning -0.5 leaves the level at
                // its previous value, which is 1.0 by default.
                if (value > 0)
                {
                    overboughtLevel = value;
                }
            }
        }

        [DataMember]
        public double OversoldLevel
        {
            get
            {
                return oversoldLevel;
            }
            set
            {
                // Only negative values are kept; 0, positive values and NaN leave the level
                // unchanged, so oversold always stays below zero.
                if (value < 0)
                {
                    oversoldLevel = value;
                }
            }
        }
    }
}
