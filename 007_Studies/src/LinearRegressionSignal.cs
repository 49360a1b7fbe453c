/*
 * Marks bars where the close crosses out of the LinearRegression band. A close that falls below
 * the lower band after being at or above it gets the up label at the bar's low. One that rises
 * above the upper band after being at or below it gets the down label at the bar's high. Calculate
 * runs a private LinearRegression instance with this study's own parameters, which inherit every
 * regression setting, then scans the bands bar by bar. A second LinearRegression is kept as a
 * sub-study, and the Parameters setter copies regression settings into it.
 */
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// This study provides the Buy and Sell points derived from the linear regression algorithm. 
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class LinearRegressionSignal : Study
    {
        #region Constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public LinearRegressionSignal()
            : base()
        {
            // GenerateSubStudy reads these parameters, so it must run after this assignment.
            this.Parameters = new LinearRegressionSignalParameters();
            this.DefaultScale = AspenScale.AspenScaleDecimal4;
            this.Lines.Add(new TextLine(Resources.LinearRegressionSignal_Label));
            GenerateSubStudy();
            IsExpertAdvisor = true;
        }

        private void GenerateSubStudy()
        {
            LinearRegressionSignalParameters rs = (LinearRegressionSignalParameters)this.Parameters;
            // The sub-study gets its own parameter object set from the six regression settings;
            // colors and labels stay on this study.
            LinearRegressionParameters parameters = new LinearRegressionParameters();
            parameters.Confidence = rs.Confidence;
            parameters.Method = rs.Method;
            parameters.Period = rs.Period;
            parameters.Price = rs.Price;
            parameters.ExtendLeft = rs.ExtendLeft;
            parameters.ExtendRight = rs.ExtendRight;

            LinearRegression linearRegression = new LinearRegression();
            linearRegression.Parameters = parameters;
            linearRegression.IsSubStudy = true;
            linearRegression.ParentStudy = this;
            
            // Replaces any earlier sub-study list with one holding only this regression.
            this.ListSubStudy = new List<Study>();
            this.ListSubStudy.Add(linearRegression);
        }

        #endregion

        #region Properties
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get { return true; }
        }
        /// <summary>
        /// Linear Regression study used for the calculation
        /// </summary>
        LinearRegression _lr = new LinearRegression();
        /// <summary>
        /// Created again if the field is null. Calculate uses this instance, not the sub-study.
        /// </summary>
        private LinearRegression LR
        {
            get {
                if (this._lr == null)
                    this._lr = new LinearRegression();
                return this._lr;
            }
        }
        [TypeConverter(typeof(StudyScaleConverter))]
        [Browsable(false)]
        [IgnoreDataMember]
        public override AspenScale Scale 
        { 
            get { return base.Scale; }
            set { base.Scale = value; }
        }
        /// <summary>
        /// Text lines to be plotted
        /// </summary>
        [Browsable(false)]
        public TextLine TextLine => (TextLine)this.Lines[0];

        public override StudyParameters Parameters
        {
            get => base.Parameters;
            set
            {
                base.Parameters = value;
                // Later changes are pushed into the sub-study's parameters. The new value must be
                // a LinearRegressionSignalParameters and the sub-study's a
                // LinearRegressionParameters, or the casts throw.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    LinearRegressionSignalParameters rs = (LinearRegressionSignalParameters)value;
                    LinearRegressionParameters parameters = (LinearRegressionParameters)ListSubStudy[0].Parameters;
                    parameters.Confidence = rs.Confidence;
                    parameters.Method = rs.Method;
                    parameters.Period = rs.Period;
                    parameters.Price = rs.Price;
                    parameters.ExtendLeft = rs.ExtendLeft;
                    parameters.ExtendRight = rs.ExtendRight;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Calculate
        /// </summary>
        /// <param name="cache"></param>
        public override void Calculate(StudyCache cache)
        {
            LinearRegressionSignalParameters parameters = (LinearRegressionSignalParameters)this.Parameters;

            IList<double> highLine = cache.HighSeries;
            IList<double> lowLine = cache.LowSeries;

            // Must run before the band arrays are read, and its bands follow the same Method,
            // Period, Confidence and extent flags as this study.
            LR.Calculate(cache, parameters);
            IList<double> bottom = LR.BottomLine.DataArray;
            IList<double> top = LR.TopLine.DataArray;
            IList<double> closes = cache.CloseSeries;
            IList<DateTime> dateTimes = cache.TimeSeries;

            // continue only when all data is ready
            if (bottom == null || top == null || closes == null || highLine == null || lowLine == null)
            {
                // Missing input clears the text line instead of keeping marks from an earlier run.
                this.TextLine.TextArray = null;
                return;
            }

            // the cross-over check
            int count = MathEx.Min(closes.Count, bottom.Count, top.Count);
            // One entry per bar up to the shortest of close, lower band and upper band. Bars
            // without a crossing hold null, which keeps entries aligned with bar indexes.
            var signals = new List<StudyText>(count);
            double tempBottom, tempTop, tempPrice;

            for (var idx = 0; idx < count; idx++)
            {
                StudyText studyText = null;
                // Previous-bar values come from GetPrevData at idx − 1. A NaN in any of the six
                // values used skips the bar, which covers trimmed band ends and bands switched off
                // by a Confidence below 50.
                tempBottom = GetPrevData(bottom, idx - 1);
                tempTop = GetPrevData(top, idx - 1);
                tempPrice = GetPrevData(closes, idx - 1);

                // crossover only when data available, otherwise return null
                if (!double.IsNaN(tempTop) && !double.IsNaN(tempPrice) &&
                    !double.IsNaN(closes[idx]) && !double.IsNaN(bottom[idx]) && !double.IsNaN(top[idx]) && !double.IsNaN(tempBottom))
                {
                    // the crossover situation should not have this previous day bottom line bigger than previous close
                    if (closes[idx] < bottom[idx] && tempPrice >= tempBottom)
                    {
                        // crossed from above to below
                        studyText = new StudyText();
                        // Example: a previous close of 101 over a lower band of 100, then a close
                        // of 98 under a band of 99, marks this bar with UpLabel.
                        studyText.Text = parameters.UpLabel;
                        // Falls back to NaN when the low series is shorter than the closes.
                        studyText.Price = (lowLine != null && idx < lowLine.Count) ? lowLine[idx] : double.NaN;
                        studyText.DrawArrow = true;
                        studyText.Color = parameters.UpColor;
                        studyText.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    }
                    // the up-crossover could not happen when the previous day price is lower than the higher line's previous day          
                    else if (closes[idx] > top[idx] && tempPrice <= tempTop)
                    {
                        // Crossed from below to above
                        studyText = new StudyText();
                        studyText.Text = parameters.DownLabel;
                        // Likewise falls back to NaN when the high series is too short.
                        studyText.Price = (highLine != null && idx < highLine.Count) ? highLine[idx] : double.NaN;
                        studyText.DrawArrow = true;
                        studyText.Color = parameters.DownColor;
                        studyText.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    }
                }
                signals.Add(studyText);
            }
            this.TextLine.TextArray = signals;
        }

        #endregion
    }//Class
}//Namespace
