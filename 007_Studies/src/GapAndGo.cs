/*
 * Marks each bar whose range lies wholly above or wholly below the previous bar's range with a
 * colored, arrowed text label. Calculate produces one StudyText per bar, or null where there is no
 * gap, and stores the list on the text line that the constructor adds. GapSignalParameters holds
 * the label texts and colors, and Calculate reads them on each run. The colors are also exposed as
 * strings, which share the same fields.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// This Gap Signal class generates a signal of up or down labeled with "Gap" when Low is above
    /// yesterday's High (gap up), or when High is below yesterday's Low (gap down).  The
    /// signal is placed in the High or Low fields respective to its direction.
    /// </summary>
    [DataContract, Overlay(true)]
    public class GapSignal : Study
    {
        /// <summary>
        /// The constructor adds the text line that the TextLine property reads back as Lines[0], so
        /// that property relies on this line being first in Lines.
        /// </summary>
        public GapSignal()
        {
            Parameters = new GapSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.Add(new TextLine(Resources.GapSignal));
            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Price scale.
        /// </summary>
        [Browsable(false), IgnoreDataMember, TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale
        {
            get { return base.Scale; }
            set { base.Scale = value; }
        }

        /// <summary>
        /// The getter reports true whatever the constructor's assignment stores through the
        /// inherited setter.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get { return true; }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            get { return (TextLine)Lines[0]; }
        }

        /// <summary>
        /// Generates the up or down text label for each bar that gaps
        /// from the previous bar.
        /// </summary>
        public override void Calculate(StudyCache cache)
        {                                      
            GapSignalParameters param = (GapSignalParameters)Parameters;
            var highArray = cache.HighSeries;
            var lowArray = cache.LowSeries;
            var timeArray = cache.TimeSeries;
            var closeArray = cache.CloseSeries;
            
            // Without high and low no gaps can be found, so any earlier labels are cleared.
            if (highArray == null || lowArray == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // The loop length comes from the low series and indexes the high series with the same
            // i, so the high series must be at least as long.
            int count = lowArray.Count;            

            // Populate textArray from these highArray and lowArray
            var textArray = new System.Collections.Generic.List<StudyText>(count);
            for (int i = 0; i < count; i++)
            {
                StudyText stText = null;
                // Index 0 never gets a label because it has no previous bar. A NaN in the current
                // bar skips it, and a NaN in the previous bar makes both comparisons false.
                if (!Double.IsNaN(highArray[i]) && !Double.IsNaN(lowArray[i]) && i - 1 >= 0)
                {
                    // Example: with a previous high of 10 and low of 8, a bar whose low is 10.5 is
                    // a gap up labelled at 10.5 and top-aligned, while a bar whose high is 7.5 is
                    // a gap down labelled at 7.5 and bottom-aligned.
                    if (lowArray[i] > highArray[i - 1])
                    {
                        // Gap up
                        stText = new StudyText();
                        stText.Text = param.UpLabel;
                        stText.Price = lowArray != null && i < lowArray.Count ? lowArray[i] : double.NaN;
                        stText.DrawArrow = true;
                        stText.Color = param.UpColor;
                        stText.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else if (highArray[i] < lowArray[i - 1])
                    {
                        // Gap down
                        stText = new StudyText();
                        stText.Text = param.DownLabel;
                        stText.Price = highArray != null && i < highArray.Count ? highArray[i] : double.NaN;
                        stText.DrawArrow = true;
                        stText.Color = param.DownColor;
                        stText.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                }
                // A null entry for a bar without a gap keeps textArray index-aligned with the
                // price bars.
                textArray.Add(stText);
            }
            TextLine.TextArray = textArray;
        }
    }    

    [DataContract]
    public class GapSignalParameters : StudyParameters
    {
        /// <summary>
        /// Hidden from the property grid but still serialized; get and set pass straight to the
        /// base.
        /// </summary>
        [Browsable(false), DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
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
            set {upColor = value;}
        }

        /// <summary>
        /// DownColor and DownColorStr both read and write downColor, so whichever is assigned last
        /// sets the color; the string form goes through ToHexColor and ToThemeColor, and UpColor
        /// and UpColorStr share upColor the same way.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get { return downColor.ToHexColor(); }
            set { downColor = value.ToThemeColor(); }
        }

        [DataMember]
        public string UpColorStr
        {
            get { return upColor.ToHexColor(); }
            set { upColor = value.ToThemeColor(); }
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

        public override string GetParamValueLabel()
        {
            return "";
        }

        /// <summary>
        /// Defaults are red for gaps down and green for gaps up, with the same text for both
        /// directions, so only color and label position tell the two directions apart.
        /// </summary>
        private ThemeColor downColor = ThemeColor.Red;
        private ThemeColor upColor = ThemeColor.Green;
        private string downLabel = "Gap";
        private string upLabel = "Gap";
    }
}
