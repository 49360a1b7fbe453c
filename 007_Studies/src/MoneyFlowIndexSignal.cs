/*
 * Marks money-flow crossings on the price chart as arrow labels, and also shows a full Money Flow
 * Index as a sub-study in its own panel. Calculate runs a private MoneyFlowIndex instance with
 * this study's parameters. It then scans the result for upward crossings of the oversold level and
 * downward crossings of the overbought level, and adds one label entry per bar. The sub-study in
 * ListSubStudy is a separate MoneyFlowIndex instance. The Parameters setter keeps its period and
 * reference lines in step with the signal parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Utilities;
using SelreVel.Logging;
using System.ComponentModel;
using System.Windows;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [OverlayAttribute(true)]
    [DataContract]
    public class MoneyFlowIndexSignal : Study
    {
        /// <summary>
        /// This private instance does the calculation for the signal labels; it is not the
        /// MoneyFlowIndex placed in ListSubStudy.
        /// </summary>
        private MoneyFlowIndex mfi = new MoneyFlowIndex();

        #region Constructor
        public MoneyFlowIndexSignal()
            : base()
        {
            // At this point ListSubStudy is still null, so the Parameters setter skips its
            // sub-study sync. GenerateSubStudy then applies the same values.
            Parameters = new MoneyFlowIndexSignalParameters();
            DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal4;

            Lines.Add(new TextLine(Studies.Properties.Resources.MoneyFlowIndexSignal_Label));
            GenerateSubStudy();

            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Builds the sub-panel MoneyFlowIndex with the signal's period. It moves the sub-study's
        /// dashed reference lines to the overbought and oversold levels, finding each line by
        /// matching its label against the resource strings.
        /// </summary>
        void GenerateSubStudy()
        {
            MoneyFlowIndexSignalParameters par = (MoneyFlowIndexSignalParameters)Parameters;
            PeriodParameters mfIndexPar = new PeriodParameters();
            mfIndexPar.Period = par.Period;

            MoneyFlowIndex mf = new MoneyFlowIndex();
            mf.Parameters = mfIndexPar;
            mf.IsSubStudy = true;
            mf.IsSubPanel = true;
            mf.ParentStudy = this;

            foreach (StudyLine i in mf.Lines)
            {
                if (i is HorizontalLine)
                {
                    if (i.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                    {
                        ((HorizontalLine)i).Model.Value = par.OverboughtLevel;
                    }
                    else if (i.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                    {
                        ((HorizontalLine)i).Model.Value = par.OversoldLevel;
                    }
                }
            }

            ListSubStudy = new List<Study>();
            ListSubStudy.Add(mf);
        }

        #endregion

        #region Properties
        [Browsable(false)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public override Core.API.Price.AspenScale Scale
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
        /// After a new parameter set is assigned, this copies its period and levels into the
        /// existing sub-study. The value must be MoneyFlowIndexSignalParameters.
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
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    MoneyFlowIndexSignalParameters par = (MoneyFlowIndexSignalParameters)value;
                    MoneyFlowIndex mf = (MoneyFlowIndex)ListSubStudy[0];
                    ((PeriodParameters)ListSubStudy[0].Parameters).Period = par.Period;

                    foreach (StudyLine i in mf.Lines)
                    {
                        if (i is HorizontalLine)
                        {
                            if (i.DataModel.Label == Studies.Properties.Resources.UpperLimit)
                            {
                                ((HorizontalLine)i).Model.Value = par.OverboughtLevel;
                            }
                            else if (i.DataModel.Label == Studies.Properties.Resources.LowerLimit)
                            {
                                ((HorizontalLine)i).Model.Value = par.OversoldLevel;
                            }
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get
            {
                return true;
            }
        }

        private MoneyFlowIndex MFI
        {
            get {
                if (mfi == null)
                {
                    mfi = new MoneyFlowIndex();
                }

                return mfi;
            }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            get
            {
                return (TextLine)Lines[0];
            }
        }

        #endregion

        #region Method

        public override void Calculate(StudyCache cache)
        {
            MoneyFlowIndexSignalParameters par = (MoneyFlowIndexSignalParameters)Parameters;
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;
            IList<double> close = cache.CloseSeries;
            var dtimeSeries = cache.TimeSeries;

            // Passing the signal parameters works because MoneyFlowIndexSignalParameters derives
            // from PeriodParameters, the type MoneyFlowIndex reads its period from.
            MFI.Calculate(cache, par);
            IList<double> CMOArray = MFI.Line.DataArray;

            if (MFI == null || CMOArray == null || high == null || low == null)
            {
                TextLine.TextArray = null;
                return;
            }

            StudyText sTxt;
            int cnt = CMOArray.Count;
            List<StudyText> listText = new List<StudyText>(cnt);

            double preCMO;
            // One entry is added per bar, null where there is no signal, so the text array stays
            // index-aligned with the MFI values.
            for (int i = 0; i < cnt; ++i)
            {
                sTxt = null;
                preCMO = GetPrevData(CMOArray, i - 1);
                // A crossing needs a valid previous value, so bar 0 never gets a signal.
                if (!double.IsNaN(preCMO) && !double.IsNaN(CMOArray[i]) && (i - 1) >= 0)
                {
                    // An upward crossing of oversold is placed at the bar's low, for example a
                    // previous value of 18 and a current value of 22 with oversold at 20.
                    if (CMOArray[i] >= par.OversoldLevel && preCMO < par.OversoldLevel)
                    {

                        sTxt = new StudyText();
                        sTxt.Text = "MFI > " + par.OversoldLevel.ToString();
                        sTxt.Price = (low != null && i < low.Count) ? low[i] : double.NaN;
                        sTxt.DrawArrow = true;
                        sTxt.Color = par.UpColor;
                        sTxt.VerticalAlignment = VerticalAlignment.Top;


                    }
                    else if (CMOArray[i] <= par.OverboughtLevel && preCMO > par.OverboughtLevel)
                    {
                        sTxt = new StudyText();
                        sTxt.Text = "MFI < " + par.OverboughtLevel.ToString();
                        sTxt.Price = (high != null && i < high.Count) ? high[i] : double.NaN;
                        sTxt.DrawArrow = true;
                        sTxt.Color = par.DownColor;
                        sTxt.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                }
                listText.Add(sTxt);
            }

            this.TextLine.TextArray = listText;
        }
        #endregion
    }

    /// <summary>
    /// Adds the overbought and oversold levels and the two arrow colors to the period setting. The
    /// string color properties let the colors be saved as hex text.
    /// </summary>
    [DataContract]
    public class MoneyFlowIndexSignalParameters : PeriodParameters
    {
        private int _overboughtLevel = 80;
        private int _overSoldLevel = 20;
        private ThemeColor downColor = ThemeColor.Dark23;
        private ThemeColor upColor = ThemeColor.Dark11;

        /// <summary>
        /// GapFill is hidden from the property grid here while still being serialized.
        /// </summary>
        [Browsable(false)]
        [DataMember]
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

        [DataMember]
        public int OverboughtLevel
        {
            get
            {
                return _overboughtLevel;
            }
            set
            {
                _overboughtLevel = value;
            }
        }

        [DataMember]
        public int OversoldLevel
        {
            get
            {
                return _overSoldLevel;
            }
            set
            {
                _overSoldLevel = value;
            }
        }

        [DataMember]
        public ThemeColor DownColor
        {
            get
            {
                return this.downColor;
            }
            set
            {
                this.downColor = value;
            }
        }

        [DataMember]
        public ThemeColor UpColor
        {
            get
            {
                return this.upColor;
            }
            set
            {
                this.upColor = value;
            }
        }

        /// <summary>
        /// Reads and writes DownColor through a hex string, so either property changes the same
        /// stored color.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get
            {
                return this.DownColor.ToHexColor();
            }
            set
            {
                this.DownColor = value.ToThemeColor();
            }
        }

        [DataMember]
        public string UpColorStr
        {
            get
            {
                return this.UpColor.ToHexColor();
            }
            set
            {
                this.UpColor = value.ToThemeColor();
            }
        }
    }
}
