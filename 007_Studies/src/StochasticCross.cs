/*
 * Overlay expert-advisor study that marks the bars where a smoothed stochastic %K crosses its %D
 * average, using arrow labels drawn on the price chart. The constructor installs a
 * StochasticCrossParameters object, a single TextLine, and one SlowStochastic sub-study whose
 * parameters are copied from this study's values. Later assignments to Parameters push the same
 * five values into that sub-study, so the two stay in step. Calculate rebuilds the %K and %D
 * series from the cache and asks Function.Cross for crossing flags. It then turns each flagged bar
 * into a StudyText placed at that bar's low or high, optionally filtered by a %K range.
 */
using System.Collections.Generic;
using SelreVel.ComponentModel;
using SelreVel.Core.API;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace SelreVel.Studies
{
    /// <summary>
    /// Stochastic Cross
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class StochasticCross : Study
    {
        /// <summary>
        /// Gets or sets the scale on which the study is drawn.
        /// The Scale property need not be persisted, because it is determined at construction.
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

        /// <summary>
        /// Gets or sets the set of parameters for this study.
        /// </summary>
        public override StudyParameters Parameters
        {
            get
            {
                return base.Parameters;
            }
            set
            {
                base.Parameters = value;
                // Before GenerateSubStudy has run, as in the constructor's first assignment,
                // ListSubStudy is null and only the base value is stored. Once the sub-study
                // exists, its parameters are overwritten field by field, and a value that is not a
                // StochasticCrossParameters makes the cast throw. KPeriod is copied last, and
                // through the StochasticParameters setter a value of zero or less leaves the
                // sub-study's K period unchanged.
                if (this.ListSubStudy != null && this.ListSubStudy.Count > 0)
                {
                    //Update Parameters to Stochastic Study
                    StochasticCrossParameters parameters = (StochasticCrossParameters)value;
                    StochasticParameters stoParameters = (StochasticParameters)this.ListSubStudy[0].Parameters;
                    stoParameters.KAverageType = parameters.KAverageType;
                    stoParameters.KAveragePeriod = parameters.KAveragePeriod;
                    stoParameters.DAverageType = parameters.DAverageType;
                    stoParameters.DAveragePeriod = parameters.DAveragePeriod;
                    stoParameters.KPeriod = parameters.KPeriod;
                }
            }
        }

        public StochasticCross()
        {
            // Parameters must be set before GenerateSubStudy, which reads the periods and average
            // types from it. Lines[0] must be the TextLine because the TextLine property casts it.
            this.Parameters = new StochasticCrossParameters();
            Lines.Add(new TextLine(Resources.StochasticCross_Label));
            // show only one copy of sub-study
            this.GenerateSubStudy();
            this.IsExpertAdvisor = true;
        }

        /// <summary>
        /// Set parameter for sub study with StochasticParameters
        /// </summary>
        private void GenerateSubStudy()
        {
            // Copies the five stochastic settings into a new SlowStochastic and marks it as a
            // sub-study drawn in its own panel, with this study as parent. It then replaces
            // ListSubStudy with a new list holding just that one study.
            SlowStochastic subStudy = new SlowStochastic();
            StochasticParameters parameters = (StochasticParameters)subStudy.Parameters;
            StochasticCrossParameters crossParameters = (StochasticCrossParameters)this.Parameters;
            parameters.KPeriod = crossParameters.KPeriod;
            parameters.KAverageType = crossParameters.KAverageType;
            parameters.KAveragePeriod = crossParameters.KAveragePeriod;
            parameters.DAverageType = crossParameters.DAverageType;
            parameters.DAveragePeriod = crossParameters.DAveragePeriod;

            subStudy.IsSubStudy = true;
            subStudy.IsSubPanel = true;
            subStudy.ParentStudy = this;
            this.ListSubStudy = new List<Study>();
            this.ListSubStudy.Add(subStudy);
        }

        /// <summary>
        /// Gets a value indicating whether this is an Expert Advisor.
        /// If true, then <see cref="ExpertAdvisor.Advise"/> can be called.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor { get { return true; } }

        /// <summary>
        /// Gets the text line.
        /// </summary>
        [Browsable(false)]
        public TextLine TextLine { get { return (TextLine)this.Lines[0]; } }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            StochasticCrossParameters parameters = (StochasticCrossParameters)this.Parameters;
            IList<double> highPrice = cache.HighSeries;
            IList<double> lowPrice = cache.LowSeries;
            IList<double> closePrice = cache.CloseSeries;
            var time = cache.TimeSeries;
            // Raw stochastic %K over KPeriod bars from high, low and close. With the defaults (9,
            // 3, 3) this uses 9 bars, then smooths %K over 3 and takes a 3-period %D.
            IList<double> fastST = ModifiedStochastic.CalculateStochastic(highPrice, lowPrice, cache.CloseSeries, parameters.KPeriod);

            // Set up to calculate Fast %K - This is just fast moving average of SlowK
            if (parameters.KAveragePeriod > 1)
            {
                // Skipped when KAveragePeriod is 1 or less, which leaves %K unsmoothed;
                // StochasticParameters.Delay omits the K-average delay under the same condition.
                fastST = MovingAverage.CalculateMovingAverage(fastST, parameters.KAverageType,
                    parameters.KAveragePeriod, parameters.GapFill);
            }

            // Set up to calculate Fast %D - This is just moving average of FastK
            IList<double> fastD = MovingAverage.CalculateMovingAverage(fastST, parameters.DAverageType,
                parameters.DAveragePeriod, parameters.GapFill);

            // Find Slow %K and %D crossing
            IList<double> crossResults = Function.Cross(fastST, fastD);
            // A null result from Function.Cross clears every label. An empty list instead falls
            // through and yields an empty label list.
            if (crossResults == null)
            {
                //No Crossing, remove all TextLines and return
                TextLine.TextArray = null;
                return;
            }

            int count = crossResults.Count;
            // Holds one entry per element of crossResults, with null where no label is drawn, so
            // list index i keeps matching bar i.
            List<StudyText> stoList = new List<StudyText>(count);

            for (int i = 0; i < count; i++)
            {
                StudyText st = null;
                double tmp = crossResults[i];

                // A flag of 1 is treated as an upward cross: the label sits at the bar's low with
                // top alignment and UpColor. A flag of -1 is treated as downward, placed at the
                // bar's high with bottom alignment and DownColor. Any other value leaves the entry
                // null.
                if (tmp == 1)
                {
                    // With CheckKValueRange on, the %K value at the cross must lie strictly inside
                    // the range. With the defaults 20 and 100, an up-cross at %K 35 is labelled
                    // and one at exactly 20 is not.
                    if (parameters.CheckKValueRange)
                    {
                        if (fastST[i] > parameters.UpTrendMin && fastST[i] < parameters.UpTrendMax)
                        {
                            st = new StudyText();
                            st.Text = parameters.UpLabel;
                            // Falls back to NaN when the low series is missing or shorter than the
                            // cross list.
                            st.Price = lowPrice != null && i < lowPrice.Count ?
                                lowPrice[i] : double.NaN;
                            st.DrawArrow = true;
                            st.Color = parameters.UpColor;
                            st.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        }
                    }
                    else
                    {
                        st = new StudyText();
                        st.Text = parameters.UpLabel;
                        st.Price = lowPrice != null && i < lowPrice.Count ?
                            lowPrice[i] : double.NaN;
                        st.DrawArrow = true;
                        st.Color = parameters.UpColor;
                        st.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    }
                }
                else if (tmp == -1)
                {
                    if (parameters.CheckKValueRange)
                    {
                        // Default down range is 0 to 80, so a down-cross at %K 85 gets no label.
                        if (fastST[i] > parameters.DownTrendMin && fastST[i] < parameters.DownTrendMax)
                        {
                            st = new StudyText();
                            st.Text = parameters.DownLabel;
                            st.Price = highPrice != null && i < highPrice.Count ?
                                highPrice[i] : double.NaN;
                            st.DrawArrow = true;
                            st.Color = parameters.DownColor;
                            st.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        }
                    }
                    else
                    {
                        st = new StudyText();
                        st.Text = parameters.DownLabel;
                        st.Price = highPrice != null && i < highPrice.Count ?
                            highPrice[i] : double.NaN;
                        st.DrawArrow = true;
                        st.Color = parameters.DownColor;
                        st.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    }
                }
                stoList.Add(st);
            }

            TextLine.TextArray = stoList;
            // The intermediate series are emptied once the labels are built. Each StudyText holds
            // its own price copied as a double, so the labels do not depend on these lists.
            if (fastST != null)
                fastST.Clear();
            if (fastD != null)
                fastD.Clear();
        }
    }
}
