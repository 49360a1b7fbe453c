/*
 * Settings for the crossover signal study: the stochastic periods come from the base class, seeded
 * with 9, 1, 3, and this class adds the label text and color for up and down markers.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
    [DataContract]
    public class FastStochasticSignalParameters : StochasticParameters
    {
        public FastStochasticSignalParameters()
            : base(9, 1, 3)
        {
        }

        ThemeColor downColor = ThemeColors.Red8;

        ThemeColor upColor = ThemeColors.Green8;

        string downLabel = "%K";

        string upLabel = "%K";

		[DataMember]
        public ThemeColor DownColor { get { return downColor; } set { downColor = value; } }

        [DataMember]
        public ThemeColor UpColor { get { return upColor; } set { upColor = value; } }

        /// <summary>
        /// String form of the color for serialization; both this and the ThemeColor property are
        /// data members, and setting either updates the same field.
        /// </summary>
        [DataMember]
        public string DownColorStr { get { return DownColor.ToHexColor(); } set { DownColor = value.ToThemeColor(); } }

        [DataMember]
        public string UpColorStr { get { return UpColor.ToHexColor(); } set { UpColor = value.ToThemeColor(); } }

        [DataMember]
        public string DownLabel { get { return downLabel; } set { downLabel = value; } }

        [DataMember]
        public string UpLabel { get { return upLabel; } set { upLabel = value; } }

        /// <summary>
        /// Overridden only to hide GapFill from the property grid; it is still serialized.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }
    }
}
