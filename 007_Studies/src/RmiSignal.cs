using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
    /// <summary>
    /// This study calculates the Relative Momentum Index study and plot as an overlay.
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class RmiSignal : Study
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public RmiSignal()
        {
            // Parameters must be assigned before GenerateSubStudy. At this point ListSubStudy is
            // still null, so the setter's sync is skipped.
            Parameters = new RmiSignalParameters();

            DefaultScale = AspenScale.AspenScaleDecimal4;

            Lines.Add(new TextLine(Resources.RmiSignal_Label));

            GenerateSubStudy();

            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Scale is not applicable to this study.
        /// </summary>
        [Browsable(false)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale { get { return base.Scale; } set { base.Scale = value; } }

        /// <summary>
        /// Gets or Sets key value parameters for current study.
        /// </summary>
        public override StudyParameters Parameters
        {
            get { return base.Parameters; }
            set
            {
                base.Parameters = value;

                // Later parameter changes are pushed into the RMI sub-study, so the sub-panel
                // shows the same settings and limit lines as the signals.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    RmiSignalParameters parameter = (RmiSignalParameters)value;
                    RelativeMomentumIndex rmiStudy = (RelativeMomentumIndex)ListSubStudy[0];
                    RelativeMomentumIndexParameters rmiParam = (RelativeMomentumIndexParameters)ListSubStudy[0].Parameters;
                    rmiParam.Price = parameter.Price;
                    rmiParam.MomentumPeriod = parameter.MomentumPeriod;
                    rmiParam.AveragePeriod = parameter.AveragePeriod;
                    rmiParam.AverageType = parameter.AverageType;
                    foreach (var line in rmiStudy.Lines)
                    {
                        if (line is HorizontalLine)
                        {
                            // Limit lines are found by their localized label. A label that matches
                            // neither resource leaves that line unchanged.
                            if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                            {
                                ((HorizontalLine)line).Model.Value = parameter.OverboughtLevel;
                            }
                            else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                            {
                                ((HorizontalLine)line).Model.Value = parameter.OversoldLevel;
                            }
                        }
                    }
                }
            }
        }

        private void GenerateSubStudy()
        {
            RmiSignalParameters rmiSignalParam = (RmiSignalParameters)Parameters;

            RelativeMomentumIndexParameters rmiParam = new RelativeMomentumIndexParameters();
            rmiParam.Price = rmiSignalParam.Price;
            rmiParam.MomentumPeriod = rmiSignalParam.MomentumPeriod;
            rmiParam.AveragePeriod = rmiSignalParam.AveragePeriod;
            rmiParam.AverageType = rmiSignalParam.AverageType;

            RelativeMomentumIndex rmiStudy = new RelativeMomentumIndex();
            rmiStudy.Parameters = rmiParam;
            rmiStudy.IsSubStudy = true;
            rmiStudy.IsSubPanel = true;
            // The RMI shows in its own sub-panel as a child of this overlay study.
            rmiStudy.ParentStudy = this;
            foreach (var line in rmiStudy.Lines)
            {
                if (line is HorizontalLine)
                {
                    if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                    {
                        ((HorizontalLine)line).Model.Value = rmiSignalParam.OverboughtLevel;
                    }
                    else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                    {
                        ((HorizontalLine)line).Model.Value = rmiSignalParam.OversoldLevel;
                    }
                }
            }

            ListSubStudy = new List<Study>();
            ListSubStudy.Add(rmiStudy);
        }

        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The text line for this study.
        /// </summary>
        [Browsable(false)]
        public TextLine TextLine
        {
            get { return (TextLine)Lines[0]; }
        }

        /// <summary>
        /// Calculates the study on the specified <see cref="StudyCache"/>.
        /// </summary>
        /// <param name="cache">The cache to calculate this study upon.</param>
        public override void Calculate(StudyCache cache)
        {
            RmiSignalParameters signalParameter = (RmiSignalParameters)Parameters;
            // Valid because RmiSignalParameters derives from RelativeMomentumIndexParameters.
            RelativeMomentumIndexParameters parameters = (RelativeMomentumIndexParameters)Parameters;
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;

            IList<double> rvi = RelativeMomentumIndex.Calculate(GetDataSeries(cache, signalParameter.Price), parameters);

            // check null
            if (rvi == null)
            {
                TextLine.TextArray = null;
                return;
            }

            int count = rvi.Count;
            var texts = new List<StudyText>(count);

            // prevValue only changes on non-NaN values, so a crossing is still detected across a
            // run of NaN.
            double prevValue = double.NaN;
            for (int i = 0; i < count; i++)
            {
                StudyText text = null;
                double value = rvi[i];

                if (!double.IsNaN(value))
                {
                    // if not gapped
                    if (!double.IsNaN(prevValue))
                    {
                        // if RMI crosses above the oversold level
                        if (prevValue <= signalParameter.OversoldLevel && value > signalParameter.OversoldLevel)
                        {
                            text = new StudyText();
                            text.Text = "RMI > " + signalParameter.OversoldLevel.ToString("0.##");
                            text.Price = (low != null && i < low.Count) ? low[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = signalParameter.UpColor;
                            text.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if (prevValue >= signalParameter.OverboughtLevel && value < signalParameter.OverboughtLevel)
                        {
                            text = new StudyText();
                            text.Text = "RMI < " + signalParameter.OverboughtLevel.ToString("0.##");
                            text.Price = (high != null && i < high.Count) ? high[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = signalParameter.DownColor;
                            text.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                    }
                    prevValue = value;
                }
                // One entry per RMI value, with null where there is no signal, keeping texts
                // aligned with the bars.
                texts.Add(text);
            }

            TextLine.TextArray = texts;

            // clear resources
            if (rvi != null)
            {
                rvi.Clear();
                rvi = null;
            }
        }
    }

    /// <summary>
    /// Encapsulates the parameters of Relative Momentum Index signal study.
    /// </summary>
    [DataContract]
    public class RmiSignalParameters : RelativeMomentumIndexParameters
    {
        /// <summary>
        /// The GapFill property of the base study is not applicable for this study. So hide it from the application.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            // Hidden from the UI but still serialized through DataMember.
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }

        /// <summary>
        /// Gets or sets the color of the text for downward RMI.
        /// </summary>
        [DataMember]
        public ThemeColor DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of the text for upward RMI.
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
            // Colours are also stored as hex strings so they can be restored from text.
            get { return DownColor.ToHexColor(); }
            set { DownColor = value.ToThemeColor(); }
        }

        /// <summary>
        /// Gets or sets the string representation of the upward color.
        /// </summary>
        [DataMember]
        public string UpColorStr
        {
            get { return UpColor.ToHexColor(); }
            set { UpColor = value.ToThemeColor(); }
        }

        /// <summary>
        /// Gets or sets the level which is the pivot for overbought condition.
        /// </summary>
        [DataMember]
        public double OverboughtLevel
        {
            get
            {
                // Both levels at zero count as unset, for example after data-contract
                // deserialization, which skips field initializers. Both then reset to 70/30 on
                // first read.
                if (overboughtLevel == 0 && oversoldLevel == 0)
                {
                    overboughtLevel = 70;
                    oversoldLevel = 30;
                }
                return overboughtLevel;
            }
            set
            {
                overboughtLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which is the pivot for oversold condition.
        /// </summary>
        [DataMember]
        public double OversoldLevel
        {
            get
            {
                if (overboughtLevel == 0 && oversoldLevel == 0)
                {
                    overboughtLevel = 70;
                    oversoldLevel = 30;
                }
                return oversoldLevel;
            }
            set
            {
                oversoldLevel = value;
            }
        }

        private ThemeColor downColor = ThemeColor.Red;
        private ThemeColor upColor = ThemeColor.Green;
        private double overboughtLevel = 70;
        private double oversoldLevel = 30;
    }
}
