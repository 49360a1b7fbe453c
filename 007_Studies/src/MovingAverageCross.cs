/*
 * Marks crossings between two moving averages as labelled arrows on the price chart. The study
 * owns two MovingAverage sub-studies built from its parameters, and the Parameters setter keeps
 * their type, period and price in step with later changes. Calculate does not read the
 * sub-studies: it asks MovingAverageOscillator for a series computed from both averages. An up
 * marker goes at the bar's low where that series turns positive, and a down marker at the bar's
 * high where it turns negative.
 */
namespace SelreVel.Studies
{
    using System.Windows;
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using Core.API.Price;
    using System.Collections.Generic;


    [DataContract(IsReference = true)]
    [Overlay(true)]
    public class MovingAverageCross : Study
    {
        /// <summary>
        /// Hidden from the property grid and left out of serialization; the override only forwards
        /// to the base.
        /// </summary>
        [Browsable(false)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale
        {
            get
            {
                return base.Scale;
            }
            set
            {
                base.Scale = value;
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
                base.Parameters = value;
                // Parameter objects of the sub-studies are updated in place, and only when exactly
                // two sub-studies exist.
                if (ListSubStudy != null && ListSubStudy.Count == 2)
                {
                    var pars = (MovingAverageCrossParameters)value;
                    var parsMa1 = (MovingAverageParameters)ListSubStudy[0].Parameters;
                    var parsMa2 = (MovingAverageParameters)ListSubStudy[1].Parameters;
                    // Only type, period and price are copied; the sub-studies keep their own
                    // values for every other setting.
                    parsMa1.AverageType = pars.AverageType1;
                    parsMa1.Period = pars.Period1;
                    parsMa1.Price = pars.Price1;
                    parsMa2.AverageType = pars.AverageType2;
                    parsMa2.Period = pars.Period2;
                    parsMa2.Price = pars.Price2;
                }
            }
        }

        public MovingAverageCross()
        {
            // Default cross of a 5-bar and a 10-bar exponential average.
            Parameters = new MovingAverageCrossParameters(5, 10, MovingAverageType.Exponential, MovingAverageType.Exponential);
            Lines.Add(new TextLine(Studies.Properties.Resources.MavCross_Label));

            // Runs after Parameters is assigned because it reads them; it replaces ListSubStudy
            // with a fresh list of the two averages.
            GenerateSubStudy();

            IsExpertAdvisor = true;
        }

        public MovingAverageCross(MovingAverageType type1, MovingAverageType type2, int period1, int period2)
        {
            Parameters = new MovingAverageCrossParameters(period1, period2, type1, type2);
            Lines.Add(new TextLine(Studies.Properties.Resources.MavCross_Label));

            GenerateSubStudy();

            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Each sub-study gets its own MovingAverageParameters copied from the cross parameters and
        /// refers back to this study as its parent.
        /// </summary>
        void GenerateSubStudy()
        {
            var pars = (MovingAverageCrossParameters)Parameters;

            var pars1 = new MovingAverageParameters();
            pars1.AverageType = pars.AverageType1;
            pars1.Period = pars.Period1;
            pars1.Price = pars.Price1;
            MovingAverage studyMa1 = new MovingAverage();
            studyMa1.Parameters = pars1;
            studyMa1.IsSubStudy = true;
            studyMa1.ParentStudy = this;
            
            ListSubStudy = new List<Study>();
            ListSubStudy.Add(studyMa1);

            var pars2 = new MovingAverageParameters();
            pars2.AverageType = pars.AverageType2;
            pars2.Period = pars.Period2;
            pars2.Price = pars.Price2;

            MovingAverage studyMa2 = new MovingAverage();
            studyMa2.Parameters = pars2;
            studyMa2.IsSubStudy = true;
            studyMa2.ParentStudy = this;

          
            ListSubStudy.Add(studyMa2);

        }

        #region Properties

        /// <summary>
        /// The getter returns true no matter what value was assigned.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get
            {
                return (true);
            }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            get
            {
                return ((TextLine)Lines[0]);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculate the moving average cross using the study parameter.
        /// </summary>
        /// <param name="cache">Cache that contains all available price series.</param>
        public override void Calculate(StudyCache cache)
        {
            var pars = (MovingAverageCrossParameters)Parameters;
            // The high and low series position the markers; if either is null or shorter than the
            // oscillator, the marker price is NaN.
            var high = cache.HighSeries;
            var low = cache.LowSeries;
            var values = (MovingAverageOscillator.Calculate(
                              GetDataSeries(cache, pars.Price1),
                              GetDataSeries(cache, pars.Price2),
                              pars.AverageType1,
                              pars.AverageType2,
                              pars.Period1,
                              pars.Period2,
                              pars.Delay,
                              pars.GapFill));
            // A null oscillator result clears the markers instead of leaving earlier ones in
            // place.
            if (values == null)
            {
                TextLine.TextArray = null;
                return;
            }
            int count = values.Count;
            var result = new List<StudyText>(count);
            // prev changes only on valid values, so a crossing across a run of NaN entries is
            // marked at the first valid value after it.
            double prev = double.NaN;
            for (var i = 0; i < count; i++)
            {
                StudyText tt = null;
                double value = values[i];
                if (!double.IsNaN(value))
                {
                    // Zero counts as below for an up cross and as above for a down cross: -1, 0, 1
                    // marks up at the 1, and 1, 0, 1 also marks up at the second 1 with no down
                    // marker.
                    if (!double.IsNaN(prev))
                        if ((prev <= 0.0) && (value > 0.0))
                        {
                            tt = new StudyText();
                            tt.Text = pars.UpLabel;
                            tt.Price = (low != null) 
                                        && (i < low.Count) 
                                       ? low[i] 
                                       : double.NaN;
                            tt.DrawArrow = true;
                            tt.Color = pars.UpColor;
                            tt.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if ((prev >= 0.0) && (value < 0.0))
                        {
                            tt = new StudyText();
                            tt.Text = pars.DownLabel;
                            tt.Price = ((high != null) 
                                        && (i < high.Count)) 
                                       ? high[i] 
                                       : double.NaN;
                            tt.DrawArrow = true;
                            tt.Color = pars.DownColor;
                            tt.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                    prev = value;
                }
                // One entry per value, null where there is no crossing, so indexes in TextArray
                // match the oscillator series.
                result.Add(tt);
            }
            TextLine.TextArray = result;

            if (values != null)
            {
                values.Clear();
                values = null;
            }
        }
        #endregion
    }
}
