/*
 * Marks where the RSI leaves its oversold or overbought zone, drawing arrows on the price chart.
 * The constructor creates one RSI sub-study in its own panel and sets that study's upper and lower
 * guide lines to the overbought and oversold levels. The Parameters setter repeats that sync
 * whenever settings change. Calculate computes the RSI directly from the chosen price series and
 * compares each value with the last valid one. It emits one text entry per bar, null where no
 * crossing occurs.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using SelreVel.Utilities;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Summary description for RsiOverlay.
    /// </summary>
    [DataContract, Overlay(true)]
    public class RsiOverlay : Study
    {
        /// <summary>
        /// Scale is hidden from the property grid and not serialized. It passes straight through to
        /// the base.
        /// </summary>
        [Browsable(false), IgnoreDataMember, TypeConverter(typeof(StudyScaleConverter))]
        public override SelreVel.Core.API.Price.AspenScale Scale
        {
            get { return base.Scale; }
            set { base.Scale = value; }
        }

        public override StudyParameters Parameters
        {
            get
            {
                return base.Parameters;
            }

            set
            {
                base.Parameters = value;

                // The null and count checks let this setter run before GenerateSubStudy has
                // created the RSI sub-study.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    RsiOverlayParameters parms = (RsiOverlayParameters)value;


                    // The casts expect ListSubStudy[0] to be the RelativeStrengthIndex built in
                    // GenerateSubStudy. The parameters are changed in place.
                    RelativeStrengthIndex subStudy = (RelativeStrengthIndex)ListSubStudy[0];
                    RelativeStrengthIndexParameters param = (RelativeStrengthIndexParameters)ListSubStudy[0].Parameters;
                    param.Period = parms.Period;
                    param.Price = parms.Price;

                    // Guide lines are found by comparing their label with the UpperLimit and
                    // LowerLimit resource strings. A line with any other label is left unchanged.
                    foreach (StudyLine line in subStudy.Lines)
                    {
                        if (line is HorizontalLine)
                        {
                            if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                            {
                                ((HorizontalLine)line).Model.Value = parms.OverboughtLevel;
                            }
                            else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                            {
                                ((HorizontalLine)line).Model.Value = parms.OversoldLevel;
                            }
                        }
                    }
                }

            }
        }

        public RsiOverlay()
        {
            // Assigned before GenerateSubStudy, which reads period, price and both levels from it.
            Parameters = new RsiOverlayParameters();

            DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal4;
            Lines.Add(new TextLine(Studies.Properties.Resources.RsiOverlay_Label));

            GenerateSubStudy();
            IsExpertAdvisor = true;
        }
        /// <summary>
        /// Create the sub study which is the RSI study.
        /// </summary>
        void GenerateSubStudy()
        {
            RsiOverlayParameters parameters = (RsiOverlayParameters)Parameters;

            //create RSI sub study
            RelativeStrengthIndexParameters rsiParam = new RelativeStrengthIndexParameters();
            rsiParam.Period = parameters.Period;
            rsiParam.Price = parameters.Price;
            RelativeStrengthIndex rsiSubStudy = new RelativeStrengthIndex();
            rsiSubStudy.Parameters = rsiParam;
            rsiSubStudy.IsSubStudy = true;
            rsiSubStudy.IsSubPanel = true;

            // The RSI sub-study points back to this study as its parent and becomes the only entry
            // in ListSubStudy.
            rsiSubStudy.ParentStudy = this;

            // Uses the same label matching as the Parameters setter, applied once to the new
            // sub-study's lines.
            foreach (StudyLine line in rsiSubStudy.Lines)
            {
                if (line is HorizontalLine)
                {
                    if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                    {
                        ((HorizontalLine)line).Model.Value = parameters.OverboughtLevel;
                    }
                    else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                    {
                        ((HorizontalLine)line).Model.Value = parameters.OversoldLevel;
                    }
                }
            }

            //add rsi to ribbon study
            ListSubStudy = new List<Study>();
            ListSubStudy.Add(rsiSubStudy);
        }

        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            // Always returns true, whatever the constructor assigns.
            get { return true; }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            get { return (TextLine)Lines[0]; }
        }


        public override void Calculate(StudyCache cache)
        {
            RsiOverlayParameters param = (RsiOverlayParameters)Parameters;

            IList<double> dataHighs = cache.HighSeries;
            IList<double> dataLows = cache.LowSeries;
            // The RSI is computed here from the series chosen by Price. The sub-study is not read.
            IList<double> rsis = RelativeStrengthIndex.Calculate(GetDataSeries(cache, param.Price), param.Period);

            // With no RSI, the text array is set to null so no arrows from an earlier run remain.
            if (rsis == null)
            {
                TextLine.TextArray = null;
                return;
            }

            int count = rsis.Count;
            var arrowArray = new List<StudyText>(count);
            // last holds the most recent non-NaN RSI. A crossing is therefore detected across NaN
            // gaps by comparing with the value before the gap.
            double last = Double.NaN;

            for (int i = 0; i < count; ++i)
            {
                StudyText arrow = null;

                double datum = rsis[i];
                if (!Double.IsNaN(datum))
                {
                    // The first valid RSI only sets last, so it never produces an arrow.
                    if (!Double.IsNaN(last))
                    {
                        // Upward exit from oversold. With level 30, last 28 and current 33 give an
                        // arrow. Last 30 and current 30.5 also count, since the test on last is
                        // inclusive.
                        if (last <= param.OversoldLevel && datum > param.OversoldLevel)
                        {
                            arrow = new StudyText();
                            // The format shows at most two decimals, so 30 prints as "RSI > 30"
                            // and 30.5 as "RSI > 30.5".
                            arrow.Text = "RSI > " + param.OversoldLevel.ToString("0.##");
                            // Anchored at the bar's low, or at NaN when the low series has no
                            // entry for this bar.
                            arrow.Price = dataLows != null && i < dataLows.Count ? dataLows[i] : Double.NaN;
                            arrow.DrawArrow = true;
                            arrow.Color = param.UpColor;
                            arrow.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else
                        {
                            // Tested only when no upward signal fired, so a bar gets at most one
                            // arrow. With level 70, last 72 and current 68 give a down arrow.
                            if (last >= param.OverboughtLevel && datum < param.OverboughtLevel)
                            {
                                arrow = new StudyText();
                                arrow.Text = "RSI < " + param.OverboughtLevel.ToString("0.##");
                                arrow.Price = dataHighs != null && i < dataHighs.Count ? dataHighs[i] : Double.NaN;
                                arrow.DrawArrow = true;
                                arrow.Color = param.DownColor;
                                arrow.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                        }
                    }
                    // Updated for every valid value, whether or not an arrow was made.
                    last = datum;
                }

                // Null entries keep arrow index i aligned with RSI index i.
                arrowArray.Add(arrow);
            }

            TextLine.TextArray = arrowArray;



            if (rsis != null)
            {
                // The RSI list is local to this method and unused once the arrows are built, so it
                // is emptied here.
                rsis.Clear();
                rsis = null;
            }
        }
    }



    /// <summary>
    /// Adds arrow colours and the overbought and oversold levels to the inherited RSI period and
    /// price.
    /// </summary>
    [DataContract]
    public class RsiOverlayParameters : RelativeStrengthIndexParameters
    {
        private ThemeColor downColor = ThemeColor.Dark_Red;
        private ThemeColor upColor = ThemeColor.Green;
        private double overboughtLevel = 70.0;
        private double oversoldLevel = 30.0;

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
            set { upColor = value; }
        }

        [DataMember]
        public String DownColorStr
        {
            // The hex string views read and write the same colour fields as DownColor and UpColor.
            get { return downColor.ToHexColor(); }
            set { downColor = value.ToThemeColor(); }
        }

        [DataMember]
        public String UpColorStr
        {
            get { return upColor.ToHexColor(); }
            set { upColor = value.ToThemeColor(); }
        }
    

        [DataMember]
        public double OverboughtLevel
        {
            get
            {
                // Both levels at zero count as unset and are restored to 70 and 30, as when
                // deserialization skips the field initializers. The getter therefore writes state,
                // and zero for both levels cannot be kept.
                if (overboughtLevel == 0.0 && oversoldLevel == 0.0)
                {
                    overboughtLevel = 70.0;
                    oversoldLevel = 30.0;
                }
                return overboughtLevel;
            }
            set { overboughtLevel = value; }
        }

        [DataMember]
        public double OversoldLevel
        {
            get
            {
                if (overboughtLevel == 0.0 && oversoldLevel == 0.0)
                {
                    overboughtLevel = 70.0;
                    oversoldLevel = 30.0;
                }
                return oversoldLevel;
            }
            set { oversoldLevel = value; }
        }
    }
}
