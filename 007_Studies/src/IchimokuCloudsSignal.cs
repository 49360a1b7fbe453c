/*
 * Marks bars where the Tenkan line crosses the Kijun line, using Ichimoku lines computed by a
 * private IchimokuClouds instance from this study's own parameters. Upward crosses become buy
 * markers at the bar's low, and downward crosses become sell markers at its high. Each marker is
 * graded strong, plain or weak by where Tenkan sits against both Senkou spans. A second
 * IchimokuClouds is kept in ListSubStudy as a child, and the Parameters setter copies the three
 * periods into it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    [Overlay(true)]
    public class IchimokuCloudsSignal : Study
    {

        /// <summary>
        /// Scale is hidden from the property grid and left out of serialization; reads and writes
        /// pass straight to the base.
        /// </summary>
        [Browsable(false), IgnoreDataMember, TypeConverter(typeof (StudyScaleConverter))]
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
                // This check guards the sync for the case where no sub-study exists yet.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    // Both casts must succeed, or InvalidCastException is thrown. The periods are
                    // copied, not shared, so later edits to the same parameter object reach the
                    // sub-study only when Parameters is assigned again.
                    var signalParams = (IchimokuCloudsSignalParameters)value;
                    var subParams = (IchimokuParameters)ListSubStudy[0].Parameters;
                    subParams.Period1 = signalParams.Period1;
                    subParams.Period2 = signalParams.Period2;
                    subParams.Period3 = signalParams.Period3;
                }
            }
        }

        /// <summary>
        /// This is the calculation instance, separate from the sub-study in ListSubStudy; Calculate
        /// feeds it this study's parameters on every run.
        /// </summary>
        private IchimokuClouds _ich = new IchimokuClouds();
        public IchimokuCloudsSignal()
        {
            // Parameters must be set before GenerateSubStudy runs, because that method reads its
            // periods.
            Parameters = new IchimokuCloudsSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            // The single TextLine at Lines[0] is what the TextLine property casts back.
            Lines.Add(new TextLine(Resources.IchimokuCloudsSignal_Label));
            GenerateSubStudy();
            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Builds a fresh IchimokuClouds child holding its own IchimokuParameters copy of the
        /// current periods, links it back through ParentStudy, and replaces ListSubStudy with a
        /// one-item list containing it.
        /// </summary>
        void GenerateSubStudy()
        {
            var ichSimpleParams = (IchimokuCloudsSignalParameters)Parameters;
            var ich = new IchimokuParameters();
            ich.Period1 = ichSimpleParams.Period1;
            ich.Period2 = ichSimpleParams.Period2;
            ich.Period3 = ichSimpleParams.Period3;
            var ichStudy = new IchimokuClouds();
            ichStudy.Parameters = ich;
            ichStudy.IsSubStudy = true;
            ichStudy.ParentStudy = this;

            ListSubStudy = new List<Study>();
            ListSubStudy.Add(ichStudy);
        }

        /// <summary>
        /// Always reports true, whatever was assigned through the base setter.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Recreates the calculation instance when the field is null, as after data-contract
        /// deserialization, which skips field initializers.
        /// </summary>
        IchimokuClouds Ich
        {
            get
            {
                if (_ich == null)
                {
                    _ich = new IchimokuClouds();
                }
                return _ich;
            }
        }

        /// <summary>
        /// Throws InvalidCastException if Lines[0] holds anything other than a TextLine.
        /// </summary>
        [Browsable(false)]
        public TextLine TextLine
        {
            get
            {
                return ((TextLine) Lines[0]);
            }
        }

        public override void Calculate(StudyCache cache)
        {
            var parms = (IchimokuCloudsSignalParameters)Parameters;
            // Passing the signal parameters works because they derive from IchimokuParameters; Ich
            // then holds this same object as its Parameters, so its lines follow the current
            // periods.
            Ich.Calculate(cache, parms);
            IList<double> tSen = Ich.TenkanSen.DataArray;
            IList<double> kSen = Ich.KijunSen.DataArray;
            IList<double> sSpA = Ich.SenkouSpanA.DataArray;
            IList<double> sSpB = Ich.SenkouSpanB.DataArray;
            IList<double> highs = cache.HighSeries;
            IList<double> lows = cache.LowSeries;
            // Without Tenkan, Kijun or Senkou A data, or without highs or lows, the markers are
            // cleared.
            if (tSen == null || kSen == null || sSpA == null || highs == null || lows == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // There is one entry per Tenkan bar; kSen, sSpA and sSpB are indexed by the same i, so
            // each must be at least as long as tSen.
            int count = tSen.Count;
            var textArray = new List<StudyText>(count);
            var crosses = new List<StudyText>(count);
            var times = cache.TimeSeries;
            IList<double> close = cache.CloseSeries;
            for (int i = 0; i < count; i++)
            {
                StudyText text = null;

                // The values for i - 1 come from GetPrevData, so each cross is judged against the
                // bar before.
                double tSenPrev = GetPrevData(tSen, i - 1); ;
                double kSenPrev = GetPrevData(kSen, i - 1);

                if (
						!double.IsNaN(kSenPrev) &&
						!double.IsNaN(tSenPrev) &&
                        !double.IsNaN(tSen[i]) &&
                        !double.IsNaN(kSen[i]) &&
                        !double.IsNaN(sSpA[i])
                        )
                {
                    // An upward cross needs Tenkan strictly above Kijun now and at or below it on
                    // the previous bar, so equal values now give no marker. Example: previous 10
                    // against 10.5, then now 11 against 10.8, is an upward cross.
                    if (tSen[i] > kSen[i] &&
                        tSen[i] > kSen[i] &&
                        tSenPrev <= kSenPrev)
                    {
                        // buy
                        if (tSen[i] > sSpA[i] && tSen[i] > sSpB[i])
                        {
                            // strong buy
                            text = new StudyText();
                            // Graded strong here because Tenkan is above both spans. Tenkan below
                            // both gives weak. Anything else, including a NaN Senkou B, which
                            // fails every comparison, gives plain.
                            text.Text = parms.StrongUpLabel;
                            // Buy markers sit at the bar's low with Top alignment and sell markers
                            // at its high with Bottom alignment; an index beyond the series gives
                            // a NaN price.
                            text.Price = lows != null && i < lows.Count ? lows[i] : double.NaN;
                            text.DrawArrow = true;
                            // The colour is read from Parameters, which is the same object as
                            // parms.
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).StrongUpColor;
                            text.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if (tSen[i] < sSpA[i] && tSen[i] < sSpB[i])
                        {
                            // weak buy
                            text = new StudyText();
                            text.Text = parms.WeakUpLabel;
                            text.Price = lows != null && i < lows.Count ? lows[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).WeakUpColor;
                            text.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else
                        {
                            // buy
                            text = new StudyText();
                            text.Text = parms.UpLabel;
                            text.Price = lows != null && i < lows.Count ? lows[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).UpColor;
                            text.VerticalAlignment = VerticalAlignment.Top;
                        }
                    }
                    else if (tSen[i] < kSen[i] &&
                             tSen[i] < kSen[i] &&
                             tSenPrev >= kSenPrev)
                    {
                        // sell
                        if (tSen[i] < sSpA[i] && tSen[i] < sSpB[i])
                        {
                            // strong sell
                            text = new StudyText();
                            // Downward crosses mirror the grading: strong below both spans, weak
                            // above both, plain otherwise.
                            text.Text = parms.StrongDownLabel;
                            text.Price = highs != null && i < highs.Count ? highs[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).StrongDownColor;
                            text.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        else if (tSen[i] > sSpA[i] && tSen[i] > sSpB[i])
                        {
                            // weak sell
                            text = new StudyText();
                            text.Text = parms.WeakDownLabel;
                            text.Price = highs != null && i < highs.Count ? highs[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).WeakDownColor;
                            text.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        else
                        {
                            // sell
                            text = new StudyText();
                            text.Text = parms.DownLabel;
                            text.Price = highs != null && i < highs.Count ? highs[i] : double.NaN;
                            text.DrawArrow = true;
                            text.Color = ((IchimokuCloudsSignalParameters)Parameters).DownColor;
                            text.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                    }
                }

                // Bars without a signal add null, which keeps the list aligned one-to-one with the
                // bars.
                textArray.Add(text);
            }
            TextLine.TextArray = textArray;
        }

    }

    /// <summary>
    /// Adds to the Ichimoku periods a label and a colour for buy, sell and their strong and weak
    /// forms; GapFill is hidden from the property grid but still serialized.
    /// </summary>
    [DataContract]
    public class IchimokuCloudsSignalParameters : IchimokuParameters
    {

        [Browsable(false), DataMember]
        public override bool GapFill
        {
            get
            {
                return base.GapFill;
            }
            set
            {
                base.GapFill = value;
            }
        }

        /// <summary>
        /// The default plain colours match the strong defaults below, so those two grades look
        /// alike until one is changed.
        /// </summary>
        ThemeColor _downColor = ThemeColor.ColorBrush14;
        ThemeColor _upColor = ThemeColor.ColorBrush10;
        string _downLabel = "Sell";
        string _upLabel = "Buy";
        [DataMember]
        public ThemeColor DownColor
        {
            get
            {
                return _downColor;
            }
            set
            {
                _downColor = value;
            }
        }

        [DataMember]
        public ThemeColor UpColor
        {
            get
            {
                return _upColor;
            }
            set
            {
                _upColor = value;
            }
        }

        /// <summary>
        /// Each Str property reads and writes the same field through hex conversion, so every
        /// colour is serialized twice and both forms agree.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get { return _downColor.ToHexColor(); }
            set { _downColor = value.ToThemeColor(); }
        }

        [DataMember]
        public string UpColorStr
        {
            get { return _upColor.ToHexColor(); }
            set { _upColor = value.ToThemeColor(); }
        }
        
        [DataMember]
        public string DownLabel
        {
            get
            {
                return _downLabel;
            }
            set
            {
                _downLabel = value;
            }
        }

        [DataMember]
        public string UpLabel
        {
            get
            {
                return _upLabel;
            }
            set
            {
                _upLabel = value;
            }
        }

        ThemeColor _strongdownColor = ThemeColor.ColorBrush14;
        ThemeColor _strongupColor = ThemeColor.ColorBrush10;
        string _strongDownLabel = "Strong Sell";
        string _strongUpLabel = "Strong Buy";
        [DataMember]
        public ThemeColor StrongDownColor
        {
            get
            {
                return _strongdownColor;
            }
            set
            {
                _strongdownColor = value;
            }
        }

        [DataMember]
        public ThemeColor StrongUpColor
        {
            get
            {
                return _strongupColor;
            }
            set
            {
                _strongupColor = value;
            }
        }

        [DataMember]
        public string StrongDownColorStr
        {
            get { return _strongdownColor.ToHexColor(); }
            set { _strongdownColor = value.ToThemeColor(); }
        }

        [DataMember]
        public string StrongUpColorStr
        {
            get { return _strongupColor.ToHexColor(); }
            set { _strongupColor = value.ToThemeColor(); }
        }
        
        [DataMember]
        public string StrongDownLabel
        {
            get
            {
                return _strongDownLabel;
            }
            set
            {
                _strongDownLabel = value;
            }
        }

        [DataMember]
        public string StrongUpLabel
        {
            get
            {
                return _strongUpLabel;
            }
            set
            {
                _strongUpLabel = value;
            }
        }

        /// <summary>
        /// The weak grades default to their own brushes, unlike the plain and strong grades.
        /// </summary>
        ThemeColor _weakdownColor = ThemeColor.ColorBrush22;
        ThemeColor _weakupColor = ThemeColor.ColorBrush18;
        string _weakDownLabel = "Weak Sell";
        string _weakUpLabel = "Weak Buy";
        [DataMember]
        public ThemeColor WeakDownColor
        {
            get
            {
                return _weakdownColor;
            }
            set
            {
                _weakdownColor = value;
            }
        }

        [DataMember]
        public ThemeColor WeakUpColor
        {
            get
            {
                return _weakupColor;
            }
            set
            {
                _weakupColor = value;
            }
        }

        [DataMember]
        public string WeakDownColorStr
        {
            get { return _weakdownColor.ToHexColor(); }
            set { _weakdownColor = value.ToThemeColor(); }
        }

        [DataMember]
        public string WeakUpColorStr
        {
            get { return _weakupColor.ToHexColor(); }
            set { _weakupColor = value.ToThemeColor(); }
        }
        
        [DataMember]
        public string WeakDownLabel
        {
            get
            {
                return _weakDownLabel;
            }
            set
            {
                _weakDownLabel = value;
            }
        }

        [DataMember]
        public string WeakUpLabel
        {
            get
            {
                return _weakUpLabel;
            }
            set
            {
                _weakUpLabel = value;
            }
        }

    }
}
