/*
 * Extends the regression settings with what LinearRegressionSignal needs to draw its marks: a
 * color and a text label for each crossing direction. Each color is a data member twice, as a
 * ThemeColor and as a hex string whose setter converts back into the same field. GapFill stays in
 * the data contract but is hidden from the property browser.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Utilities;



namespace SelreVel.Studies
{
    /// <summary>
    /// Linear Regression Signal study parameters
    /// </summary>
    [DataContract]
    public class LinearRegressionSignalParameters :LinearRegressionParameters
    {
        /// <summary>
        /// Not needed for LR Extension
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public override bool GapFill {
            get => base.GapFill;
            set => base.GapFill = value;  
        }
        /// <summary>
        /// down signal color
        /// </summary>
        [DataMember]
        public ThemeColor DownColor
        {
            get { return this.downColor; }
            set { this.downColor = value; }
        }

        /// <summary>
        /// up signal color
        /// </summary>
        [DataMember]
        public ThemeColor UpColor
        {
            get { return this.upColor; }
            set { this.upColor = value; }
        }
        [DataMember]
        public string DownColorStr
        {
            // Reading gives the hex form of DownColor and writing converts a string back into it,
            // so both members describe one stored color.
            get => this.DownColor.ToHexColor();
            set => this.DownColor = value.ToThemeColor();
        }
        [DataMember]
        public string UpColorStr
        {
            get => this.UpColor.ToHexColor();
            set => this.UpColor = value.ToThemeColor();
        }
        /// <summary>
        /// DownLabel
        /// </summary>
        [DataMember]
        public string DownLabel 
        {
            get { return this.downLabel; }
            set { this.downLabel = value; }
        }
        /// <summary>
        /// UpLabel
        /// </summary>
        [DataMember]
        public string UpLabel
        {
            get { return this.upLabel; }
            set { this.upLabel = value; }
        }

        #region Member data
        /// <summary>
        /// Up marks, for a close falling below the lower band, use upColor; down marks, for a close
        /// rising above the upper band, use downColor.
        /// </summary>
        private ThemeColor downColor = ThemeColor.StudyDown, upColor = ThemeColor.StudyUp;
        /// <summary>
        /// Both directions default to the same text, so by default only color and placement tell
        /// them apart.
        /// </summary>
        private string downLabel = "LR", upLabel = "LR";
        #endregion
    }//LinearRegressionSignalParameters
}//Namespace
