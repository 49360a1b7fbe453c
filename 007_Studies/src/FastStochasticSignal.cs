/*
 * Marks crossings of a fast stochastic's K and D lines with labelled arrows, one slot per bar.
 * Calculate runs a private FastStochastic with this study's parameters and compares each bar's K
 * and D with the previous bar's values. A crossing upward emits a Top-aligned marker at the low,
 * and a crossing downward emits a Bottom-aligned marker at the high; bars without a crossing get
 * null. A separate FastStochastic is kept in ListSubStudy, and the Parameters setter copies the
 * stochastic settings into it so the two stay in step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
    [DataContract]
    [Overlay(true)]
    public class FastStochasticSignal : Study
    {
        public FastStochasticSignal()
        {
            Parameters = new FastStochasticSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.Add(new TextLine(Studies.Properties.Resources.FastStochasticSignal_Label));

            // GenerateSubStudy casts and reads Parameters, so it has to run after Parameters is
            // assigned above.
            GenerateSubStudy();

            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Builds a new FixedStochasticParameters from the five stochastic settings rather than
        /// sharing the parameters object, and replaces ListSubStudy with a one-item list.
        /// </summary>
        void GenerateSubStudy()
        {
            FastStochasticSignalParameters parameters = (FastStochasticSignalParameters)Parameters;

            FixedStochasticParameters fstPara = new FixedStochasticParameters();
            fstPara.DAveragePeriod = parameters.DAveragePeriod;
            fstPara.DAverageType = parameters.DAverageType;
            fstPara.KAveragePeriod = parameters.KAveragePeriod;
            fstPara.KAverageType = parameters.KAverageType;
            fstPara.KPeriod = parameters.KPeriod;

            FastStochastic fastSto = new FastStochastic();
            fastSto.Parameters = fstPara;
            fastSto.IsSubStudy = true;
            fastSto.IsSubPanel = true;
            fastSto.ParentStudy = this;

            ListSubStudy = new List<Study>();
            ListSubStudy.Add(fastSto);
        }

        /// <summary>
        /// Always returns true whatever is assigned; the constructor's assignment goes to the
        /// inherited setter.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor { get { return true; } }

        FastStochastic _fastSto = new FastStochastic();
        /// <summary>
        /// Recreates the instance if the field is ever null. This instance does the calculation and
        /// is not the one placed in ListSubStudy.
        /// </summary>
        FastStochastic FastSto
        {
            get
            {
                if (_fastSto == null)
                {
                    _fastSto = new FastStochastic();
                }
                return _fastSto;
            }
        }

        /// <summary>
        /// Hidden from the property grid and left out of serialization.
        /// </summary>
        [Browsable(false)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale { get { return base.Scale; } set { base.Scale = value; } }

        [Browsable(false)]
        public TextLine TextLine { get { return (TextLine)Lines[0]; } }

        public override StudyParameters Parameters
        {
            get { return base.Parameters; }
            set
            {
                base.Parameters = value;

                // If ListSubStudy is not built yet nothing is copied; once it exists, the five
                // settings are copied into its existing parameters object. A value that is not a
                // FastStochasticSignalParameters throws InvalidCastException here.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    FastStochasticSignalParameters parameters = (FastStochasticSignalParameters)value;
                    FixedStochasticParameters fstPara = (FixedStochasticParameters)ListSubStudy[0].Parameters;
                    fstPara.DAveragePeriod = parameters.DAveragePeriod;
                    fstPara.DAverageType = parameters.DAverageType;
                    fstPara.KAveragePeriod = parameters.KAveragePeriod;
                    fstPara.KAverageType = parameters.KAverageType;
                    fstPara.KPeriod = parameters.KPeriod;
                }
            }
        }

        public override void Calculate(StudyCache cache)
        {
            FastStochasticSignalParameters parameters = (FastStochasticSignalParameters)Parameters;
            IList<double> h = cache.HighSeries;
            IList<double> l = cache.LowSeries;

            FastSto.Calculate(cache, parameters);
            IList<double> kPercent = FastSto.KLine.DataArray;
            IList<double> d = FastSto.DLine.DataArray;

            var time = cache.TimeSeries;
            IList<double> c = cache.CloseSeries;

            if (kPercent == null || d == null || h == null || l == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // kPercent is indexed by the same i, so it must be at least as long as d.
            int n = d.Count;
            
            List<StudyText> list = new List<StudyText>(n);
            double temp;
            double temp2;

            // Example: previous K 40 and D 45 with current K 50 and D 48 means K crossed above D,
            // giving an up marker at this bar's low; the reverse ordering gives a down marker at
            // the high. Equality on the previous bar still counts as a crossing.
            for (int i = 0; i < n; i++)
            {
                StudyText text = null;
                temp = GetPrevData(kPercent, i - 1);
                temp2 = GetPrevData(d, i - 1);

                if (!double.IsNaN(temp)
                    && !double.IsNaN(temp2)
                    && !double.IsNaN(kPercent[i])
                    && !double.IsNaN(d[i]))
                {

                    if (kPercent[i] > d[i] && temp <= temp2)
                    {
                        text = new StudyText();
                        text.Text = parameters.UpLabel;
                        text.Price = l != null && i < l.Count ? l[i] : double.NaN;
                        text.DrawArrow = true;
                        text.Color = parameters.UpColor;
                        text.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else if (kPercent[i] < d[i] && temp >= temp2)
                    {
                        text = new StudyText();
                        text.Text = parameters.DownLabel;
                        text.Price = h != null && i < h.Count ? h[i] : double.NaN;
                        text.DrawArrow = true;
                        text.Color = parameters.DownColor;
                        text.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                }
                // Null entries are added too, so list index i always matches bar i.
                list.Add(text);
            }

            TextLine.TextArray = list;
        }
    }
}
