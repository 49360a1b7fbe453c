/*
 * Places buy and sell markers on the price chart where the Fisher transform line and its signal
 * line cross beyond the configured levels. Calculate runs a private FisherTransform with this
 * study's parameters, walks its two output series, and fills the text line with one entry per bar,
 * which is null where no signal occurs. A separate FisherTransform sub-study, built in the
 * constructor, shows the transform in a sub panel, and the Parameters setter keeps its period and
 * its horizontal lines in step with the overbought and oversold levels.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using SelreVel.Core.API.Price;


namespace SelreVel.Studies
{
    [DataContract]
    [OverlayAttribute(true)]
    public class FisherTransformSignal : Study
    {
        /// <summary>
        /// Hidden from property grids and left out of the data contract; it only delegates to the
        /// base scale.
        /// </summary>
        [BrowsableAttribute(false)]
        [IgnoreDataMember]
        [TypeConverterAttribute(typeof(StudyScaleConverter))]
        public override AspenScale Scale
        {
            set
            {
                base.Scale = value;
            }
            get
            {
                return base.Scale;
            }
        }

        public override StudyParameters Parameters
        {
            get
            {
                return base.Parameters;
            }
            set
            {
                // The new parameters are stored first and then pushed into the sub-study if one
                // exists; the null-or-empty check lets the constructor's first assignment succeed
                // before GenerateSubStudy has run.
                base.Parameters = value;
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    // value must be a FisherTransformSignalParameters; any other type throws
                    // InvalidCastException on this cast.
                    FisherTransformSignalParameters p = (FisherTransformSignalParameters)value;
                    FisherTransform sub = (FisherTransform)ListSubStudy[0];
                    ((FisherTransformParameters)sub.Parameters).Period = p.Period;

                    foreach (StudyLine line in sub.Lines)
                    {
                        if (line is HorizontalLine)
                        {
                            // Horizontal lines are told apart only by their DataModel label, so a
                            // line whose label matches neither resource keeps its old value.
                            if (line.DataModel.Label == Studies.Properties.Resources.FisherTransformUpperLimit_Label)
                            {
                                ((HorizontalLine)line).Model.Value = p.OverboughtLevel;
                            }
                            else if (line.DataModel.Label == Studies.Properties.Resources.FisherTransformLowerLimit_Label)
                            {
                                ((HorizontalLine)line).Model.Value = p.OversoldLevel;
                            }
                        }
                    }
                }
            }
        }

        private FisherTransform _fisher = new FisherTransform();

        public FisherTransformSignal()
        {
            // Parameters must be set before GenerateSubStudy runs, because that method reads
            // Period and both levels from them.
            Parameters = new FisherTransformSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            // The text line is added first, which is why the TextLine property can read it as
            // Lines[0].
            Lines.Add(new TextLine(Studies.Properties.Resources.FisherTransformSignal_Label));
            GenerateSubStudy();
            // The IsExpertAdvisor getter always returns true, whatever is assigned here.
            IsExpertAdvisor = true;
        }

        private void GenerateSubStudy()
        {
            FisherTransformSignalParameters p = (FisherTransformSignalParameters)Parameters;

            FisherTransformParameters parameters = new FisherTransformParameters();
            parameters.Period = p.Period;

            FisherTransform sub = new FisherTransform();
            sub.Parameters = parameters;
            sub.IsSubStudy = true;
            sub.IsSubPanel = true;
            sub.ParentStudy = this;

            foreach (StudyLine line in sub.Lines)
            {
                if (line is HorizontalLine)
                {
                    // Here the new sub-study's horizontal lines are matched against the UpperLimit
                    // and LowerLimit resources and set to the overbought and oversold levels.
                    if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                    {
                        ((HorizontalLine)line).Model.Value = p.OverboughtLevel;
                    }
                    else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                    {
                        ((HorizontalLine)line).Model.Value = p.OversoldLevel;
                    }
                }
            }

            // Replaces any existing sub-study list with a new list that holds only this sub-study.
            ListSubStudy = new List<Study>();
            ListSubStudy.Add(sub);
        }

        [BrowsableAttribute(false)]
        public override bool IsExpertAdvisor
        {
            get { return true; }
        }


        private FisherTransform Fisher
        {
            // Recreates the calculator on demand if the field is ever null.
            get { return _fisher ?? (_fisher = new FisherTransform()); }
        }

        [BrowsableAttribute(false)]
        public TextLine TextLine
        {
            get { return (TextLine)Lines[0]; }
        }

        public override void Calculate(StudyCache cache)
        {
            FisherTransformSignalParameters setting = (FisherTransformSignalParameters)Parameters;
            // The study's own parameters object is assigned to the private calculator, so the
            // Fisher period and the signal levels come from the same settings.
            Fisher.Parameters = setting;

            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;

            // high and low are read before the calculation and are used only to place the markers.
            Fisher.Calculate(cache);

            IList<double> fish = Fisher.FisherLine.DataArray;
            IList<double> trigger = Fisher.SignalLine.DataArray;

            // If the transform produced no output, the markers are cleared instead of keeping
            // those from an earlier run.
            if (fish == null || trigger == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // trigger[i] is read for every i below fish.Count, so the signal series must be at
            // least as long as the Fisher series.
            int count = fish.Count;
            List<StudyText> textAr = new List<StudyText>(count);

            for (int i = 0; i < count; i++)
            {
                StudyText textSignal = null;

                double prevFish = GetPrevData(fish, i - 1);
                double prevTrigger = GetPrevData(trigger, i - 1);

                // A crossing needs the previous bar; when either previous value comes back NaN,
                // this bar gets no signal.
                if (!double.IsNaN(prevFish) && !double.IsNaN(prevTrigger))
                {
                    //Buy
                    if (trigger[i] > fish[i] && prevTrigger <= prevFish && trigger[i] < setting.OversoldLevel)
                    {
                        // A buy fires when the trigger crosses above the Fisher line while it is
                        // below the oversold level. For example, with OversoldLevel -1, a previous
                        // trigger of -1.4 and Fisher of -1.3, and a current trigger of -1.2 and
                        // Fisher of -1.25: -1.2 > -1.25, -1.4 <= -1.3 and -1.2 < -1, so a marker
                        // is placed at that bar's low.
                        textSignal = new StudyText();
                        textSignal.Text = setting.UpLabel;
                        // The price falls back to NaN when the low series is missing or shorter
                        // than the Fisher series.
                        textSignal.Price = (low != null && i < low.Count) ? low[i] : double.NaN;
                        textSignal.DrawArrow = true;
                        textSignal.Color = setting.UpColor;
                        textSignal.VerticalAlignment = VerticalAlignment.Top;
                    }
                    //Sell
                    else if (trigger[i] < fish[i] && prevTrigger >= prevFish && trigger[i] > setting.OverboughtLevel)
                    {
                        // Sell is the mirror case: the trigger crosses below the Fisher line while
                        // it is above the overbought level, and the marker is placed at the bar's
                        // high, with the same NaN fallback.
                        textSignal = new StudyText();
                        textSignal.Text = setting.DownLabel;

                        textSignal.Price = (high != null && i < high.Count) ? high[i] : double.NaN;
                        textSignal.DrawArrow = true;
                        textSignal.Color = setting.DownColor;
                        textSignal.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                }
                // Every bar adds exactly one entry, null when no signal fires, so marker indexes
                // stay aligned with the Fisher series.
                textAr.Add(textSignal);

            }

            TextLine.TextArray = textAr;
        }
    }
}
