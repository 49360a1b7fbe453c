/*
 * Holds the settings of the moving average cross. The constructor places the two averages' types
 * and periods on the inherited oscillator parameters, and this class adds the text and colors of
 * the up and down markers. Each color is exposed both as a theme color and as a hex string, and
 * both members of a pair read and write the same field.
 */
namespace SelreVel.Studies
{
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using Windows.Media;
    using Utilities;
    using ComponentModel;

    [DataContract(IsReference = true)]
    [LocalizationResourceType(typeof(MovingAverageCross))]
    public class MovingAverageCrossParameters : MovingAverageOscillatorParameters
    {
        #region Private Fields

        private string downLabel = "MAV";
        private string upLabel = "MAV";

        #endregion

        #region Constructor

        public MovingAverageCrossParameters(int period1, int period2, MovingAverageType averageType1, MovingAverageType averageType2)
        {
            this.Period1 = period1;
            this.Period2 = period2;
            this.AverageType1 = averageType1;
            this.AverageType2 = averageType2;
        }

        #endregion

        #region Properties

        #region MovingAverageOscillator

        /// <summary>
        /// Overridden only to hide gap filling from the property grid while keeping it serialized.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }

        #endregion

        #region Colors Label

        private ThemeColor downColor = ThemeColor.DarkRed;
        [DataMember]
        public ThemeColor DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }
        private ThemeColor upColor = ThemeColor.Green;
        [DataMember]
        [Bindable(true)]
        public ThemeColor UpColor
        {
            get { return upColor; }
            set { upColor = value; }
        }

        [DataMember]
        public string DownColorStr
        {
            // Converts through hex text; assigning it replaces DownColor.
            get { return DownColor.ToHexColor(); }
            set { DownColor = value.ToThemeColor(); }
        }

        [DataMember]
        public string UpColorStr
        {
            // Converts through hex text; assigning it replaces UpColor.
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
        #endregion
    }
}
