/*
 * Expert-advisor overlay that places buy and sell text markers on bars where +DI and -DI cross.
 * Each Calculate runs a private DirectionalMovementIndex with this study's parameters. When
 * CheckADXRange is set, it also runs a private AverageDirectionalMovementIndex, copying the
 * average type and period into it, and keeps only crossings whose ADX falls inside a configured
 * range. An AdxAndDirectionalIndicator sub-study is attached in a sub-panel, and the Parameters
 * setter keeps that sub-study's average type and period matched to this study's. Markers are
 * stored one per bar in the TextLine, with null where there is no signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Windows;

using SelreVel.Core.API.Price;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    [Overlay(true)]
    public class DirectionalIndicatorSignal : Study
    {
        /// <summary>
        /// Scale is hidden from the property grid and excluded from serialization.
        /// </summary>
        [Browsable(false)]
        [TypeConverter(typeof(StudyScaleConverter))]
        [IgnoreDataMember]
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
        /// The sub-study is updated only when one exists. The constructor assigns Parameters before
        /// GenerateSubStudy runs, and GenerateSubStudy copies the same two values itself, so the
        /// sub-study matches either way. When a sub-study exists, the value must be
        /// DirectionalIndicatorSignalParameters or the cast throws.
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
                if (ListSubStudy != null && ListSubStudy.Count>0)
                {
                    var parameters = (DirectionalIndicatorSignalParameters)value;
                    var dirParameters = (DirectionalMovementParameters) this.ListSubStudy[0].Parameters;
                    dirParameters.AverageType = parameters.AverageType;
                    dirParameters.Period = parameters.Period;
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

        /// <summary>
        /// DI recreates its instance when this field is null, as it is after DataContract
        /// deserialization skips field initializers.
        /// </summary>
        private DirectionalMovementIndex _di = new DirectionalMovementIndex();
        private AverageDirectionalMovementIndex _adx = new AverageDirectionalMovementIndex();

        public DirectionalIndicatorSignal()         
        {
            this.Parameters = new DirectionalIndicatorSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.Add(new TextLine(Studies.Properties.Resources.DirectionalIndicatorSignal_Label));
            GenerateSubStudy();
            this.IsExpertAdvisor = true;
        }

        /// <summary>
        /// Builds the sub-panel ADX/DI study with the current average type and period, marks it as
        /// a sub-study with this study as parent, and makes it the only entry in ListSubStudy.
        /// </summary>
        private void GenerateSubStudy()
        {

            var adxDi = new AdxAndDirectionalIndicator();
            var parameters = (DirectionalIndicatorSignalParameters)this.Parameters;
            var diParameters =(DirectionalMovementParameters)adxDi.Parameters;
            diParameters.AverageType = parameters.AverageType;
            diParameters.Period = parameters.Period;
            adxDi.IsSubStudy = true;
            adxDi.IsSubPanel = true;
            adxDi.ParentStudy = this;
            // A fresh list replaces any previous one, so repeated calls never accumulate
            // sub-studies.
            this.ListSubStudy = new List<Study>();
            this.ListSubStudy.Add(adxDi);
        }

        private DirectionalMovementIndex DI
        {
            get
            {
                if (_di == null)
                {
                    _di = new DirectionalMovementIndex();
                }
                return _di;
            }
        }

        private AverageDirectionalMovementIndex ADX
        {
            get
            {
                return _adx;
            }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            get
            {
                return (TextLine)this.Lines[0];
            }
        }

        public override void Calculate(StudyCache cache)
        {
            var config = (DirectionalIndicatorSignalParameters)this.Parameters;
         
            var highSeries = cache.HighSeries;
            var lowSeries = cache.LowSeries;
        
            // The DI lines are recalculated every run with the current config, and +DI and -DI are
            // then read from its Positive and Negative lines.
            DI.Calculate(cache, config);
            var diPos = DI.Positive.DataArray;
            var diNeg = DI.Negative.DataArray;
            var adxArray = default(IList<double>);
           
            // ADX is computed only when the range check is on. Otherwise adxArray stays null, and
            // the signal conditions never index it because !CheckADXRange short-circuits first.
            if (config.CheckADXRange)
            {
                var adxParameters = (DirectionalMovementParameters)ADX.Parameters;
                adxParameters.AverageType = config.AverageType;
                adxParameters.Period = config.Period;
                ADX.Calculate(cache);
                

                adxArray = ADX.Line.DataArray;
            }
           
            var timeSeries = cache.TimeSeries;
            var closeSeries = cache.CloseSeries;
            // Missing DI or price data clears all markers.
            if (diPos == null || diNeg == null || highSeries == null || lowSeries == null)
            {
                TextLine.TextArray = null;
                return;
            }

            int count = diPos.Count;
            var buysell = new List<StudyText>(count);

            for (int j = 0; j < count; j++)
            {
                StudyText studyText = null;

                // Previous values come from GetPrevData with index j - 1, which is -1 on the first
                // bar. A signal needs the previous and current values of both lines to be non-NaN.
                double lastdataPos = this.GetPrevData(diPos, j - 1);
                double lastdataNeg = this.GetPrevData(diNeg, j - 1);
                if (!double.IsNaN(lastdataPos) && !double.IsNaN(lastdataNeg) &&
                    !double.IsNaN(diNeg[j]) && !double.IsNaN(diPos[j]))
                {
                    // An up cross is +DI above -DI now and at or below it on the previous bar. For
                    // example, 18/20 followed by 22/19 places a buy marker at the bar's low,
                    // aligned to the top.
                    if ((diPos[j] > diNeg[j]) && (lastdataPos <= lastdataNeg))
                    {
                        // The ADX bounds are exclusive: with defaults 20 and 50, an ADX of exactly
                        // 20 is rejected and 35 passes. This requires the ADX series to be at
                        // least as long as +DI.
                        if ((!config.CheckADXRange) || (adxArray[j] > config.UpTrendMin && adxArray[j] < config.UpTrendMax))
                        {
                            studyText = new StudyText();
                            studyText.Text = config.UpLabel;
                            // If the low series is shorter than the DI series, the marker's price
                            // is NaN.
                            studyText.Price = (lowSeries != null) && (j < lowSeries.Count) ? lowSeries[j] : double.NaN;
                            studyText.DrawArrow = true;
                            studyText.Color = config.UpColor;
                            studyText.VerticalAlignment = VerticalAlignment.Top;
                        }
                    }
                    else if ((diPos[j] < diNeg[j]) && (lastdataPos >= lastdataNeg))
                    {
                        // Down crosses apply the same exclusive test with their own DownTrendMin
                        // and DownTrendMax bounds.
                        if ((!config.CheckADXRange) || (adxArray[j] > config.DownTrendMin && adxArray[j] < config.DownTrendMax))
                        {
                            studyText = new StudyText();
                            studyText.Text = config.DownLabel;
                            // Sell markers sit at the bar's high, aligned to the bottom. As with
                            // the low, a short high series gives NaN.
                            studyText.Price = (highSeries != null) && (j < highSeries.Count) ? highSeries[j] : double.NaN;
                            studyText.DrawArrow = true;
                            studyText.Color = config.DownColor;
                            studyText.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                    }
                }
                // A null is added for bars without a signal, so TextArray indices match the DI bar
                // indices.
                buysell.Add(studyText);
            }
            this.TextLine.TextArray = buysell;         
        }
    }

    [DataContract]
    public class DirectionalIndicatorSignalParameters : DirectionalMovementParameters
    {
        /// <summary>
        /// GapFill is hidden from the property grid but still serialized.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }

        private ThemeColor downColor = ThemeColor.ProfitTakerRed;
        private ThemeColor upColor = ThemeColor.ProfitTakerGreen;
        [DataMember]
        public SelreVel.Windows.Media.ThemeColor DownColor
        {
            get { return this.downColor; }
            set
            {
                this.downColor = value;
            }
        }
        [DataMember]
        public SelreVel.Windows.Media.ThemeColor UpColor
        {
            get { return this.upColor; }
            set
            {
                this.upColor = value;
            }
        }
        /// <summary>
        /// Hex-string form of DownColor, serialized alongside the ThemeColor value. Setting it
        /// replaces DownColor.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get { return DownColor.ToHexColor(); }
            set
            {
                DownColor = value.ToThemeColor();
            }
        }
        /// <summary>
        /// Hex-string form of UpColor. Setting it converts the string back into UpColor.
        /// </summary>
        [DataMember]
        public string UpColorStr
        {
            get { return UpColor.ToHexColor(); }
            set
            {
                UpColor = value.ToThemeColor();
            }
        }
        /// <summary>
        /// Both labels default to the same text, so buy and sell markers are told apart by color,
        /// position and alignment.
        /// </summary>
        private string downLabel = "DI";
        private string upLabel = "DI";
        [DataMember]
        public string DownLabel
        {
            get
            {
                return this.downLabel;
            }
            set
            {
                this.downLabel = value;
            }
        }
        [DataMember]
        public string UpLabel
        {
            get
            {
                return this.upLabel;
            }
            set
            {
                this.upLabel = value;
            }
        }
        /// <summary>
        /// Defaults to false, so by default the ADX is not computed and every crossing produces a
        /// marker.
        /// </summary>
        bool checkADXRange;
        [DataMember]
        public bool CheckADXRange
        {
            get { return checkADXRange; }
            set { checkADXRange = value; }
        }
        /// <summary>
        /// This and the next three thresholds are exclusive bounds on ADX and are used only when
        /// CheckADXRange is true.
        /// </summary>
        double upTrendMin = 20;
        [DataMember]
        public double UpTrendMin
        {
            get { return upTrendMin; }
            set { upTrendMin = value; }
        }
        double upTrendMax = 50;
        [DataMember]
        public double UpTrendMax
        {
            get { return upTrendMax; }
            set { upTrendMax = value; }
        }
        double downTrendMin = 20;
        [DataMember]
        public double DownTrendMin
        {
            get { return downTrendMin; }
            set { downTrendMin = value; }
        }
        double downTrendMax = 50;
        [DataMember]
        public double DownTrendMax
        {
            get { return downTrendMax; }
            set { downTrendMax = value; }
        }

    }


}
