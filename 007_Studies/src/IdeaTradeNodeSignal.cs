/*
 * Overlays up and down text markers on the price chart from two internal indicators. Calculate
 * runs a private RSI and a private MACD (12, 26, 9) on the chart's cache, then walks the RSI
 * output bar by bar. When both values are below their oversold thresholds it marks the bar's low
 * with the up label. When both are above their overbought thresholds it marks the bar's high with
 * the down label. The result is one TextLine entry per RSI value, null where no signal fires.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using System.Collections.Generic;
using System;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TSC;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Windows;

namespace SelreVel.Studies
{
    /// <summary>
    /// IdeaTradeNodeSignal doc
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class IdeaTradeNodeSignal : Study
    {
        /// <summary>
        /// Private indicator instances used only as calculators; this study reads their lines but
        /// doesn't plot them.
        /// </summary>
        private RelativeStrengthIndex _rsi = new RelativeStrengthIndex();
        private Macd _macd = new Macd();

        /// <summary>
        /// Initializes a new instance of the <see cref="IdeaTradeNodeSignal"/> class.
        /// </summary>
        public IdeaTradeNodeSignal()
        {
            Parameters = new IdeaTradeNodeSignalParameters();

            // MACD細項參數設定
            MacdParameters parms = (MacdParameters)MACD.Parameters;
            // Fixed MACD periods set on the internal MACD; IdeaTradeNodeSignalParameters holds
            // only thresholds, labels and colours.
            parms.Period1 = 12;
            parms.Period2 = 26;
            parms.SignalPeriod = 9;

            DefaultScale = AspenScale.AspenScaleDecimal4;

            // The single TextLine at index 0 is what the TextLine property casts.
            Lines.Add(new TextLine(Resources.IdeaTradeNodeSignal_Label));

            // The overridden getter below returns true whatever is assigned here.
            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        [Browsable(false)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale
        {
            get
            {
                // Only delegates to the base; the override carries the browsing, serialization and
                // converter attributes.
                return base.Scale;
            }

            set
            {
                base.Scale = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expert advisor.
        /// </summary>
        /// <value><c>true</c> if this instance is expert advisor; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the RSI.
        /// </summary>
        /// <value>The RSI.</value>
        private RelativeStrengthIndex Rsi
        {
            get
            {
                // Recreated on demand when null, as after DataContract deserialization, where
                // field initializers don't run.
                if (_rsi == null)
                {
                    _rsi = new RelativeStrengthIndex();
                }

                return _rsi;
            }
        }

        /// <summary>
        /// Gets the m ACD.
        /// </summary>
        /// <value>The m ACD.</value>
        private Macd MACD
        {
            get
            {
                if (_macd == null)
                {
                    _macd = new Macd();
                }

                return _macd;
            }
        }

        /// <summary>
        /// Gets the text line.
        /// </summary>
        /// <value>The text line.</value>
        [Browsable(false)]
        public TextLine TextLine
        {
            get { return (TextLine)Lines[0]; }
        }

        /// <summary>
        /// Calculates the specified cache.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public override void Calculate(StudyCache cache)
        {
            RelativeStrengthIndexParameters rsiParms = (RelativeStrengthIndexParameters)Rsi.Parameters;
            MacdParameters macdParms = (MacdParameters)MACD.Parameters;
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;
            IList<double> _cls = cache.CloseSeries;
            // The RSI runs with its own parameter object, which this study never changes; the MACD
            // uses the periods set in the constructor.
            Rsi.Calculate(cache, rsiParms);
            MACD.Calculate(cache);

            IList<double> rsiyyy = Rsi.Line.DataArray;
            IList<double> macd2zzz = MACD.MacdLine.DataArray;
            IList<DateTime> retrievedTime = cache.TimeSeries;
            // Any missing input clears all markers.
            if (rsiyyy == null || macd2zzz == null || high == null || low == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // Output length follows the RSI series; bars where either indicator is NaN get no
            // marker.
            int count = rsiyyy.Count;
            List<StudyText> studyText = new List<StudyText>(count);

            IdeaTradeNodeSignalParameters signalParms = (IdeaTradeNodeSignalParameters)Parameters;
            for (int i = 0; i < count; ++i)
            {
                StudyText studytext = null;
                if (!(double.IsNaN(rsiyyy[i])) && !double.IsNaN(macd2zzz[i]))
                {
                    // With the default thresholds, RSI 20 and MACD -2 is an up signal: "ITU" with
                    // an arrow at the bar's low, VerticalAlignment.Top, in UpColor.
                    if (rsiyyy[i] < signalParms.RSIOverSold && macd2zzz[i] < signalParms.MACDOverSold)
                    {
                        studytext = new StudyText();
                        studytext.Text = signalParms.UpLabel;
                        studytext.Price = low != null && i < low.Count ? low[i] : double.NaN;
                        studytext.DrawArrow = true;
                        studytext.Color = signalParms.UpColor;
                        studytext.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else if (rsiyyy[i] > signalParms.RSIOverBought && macd2zzz[i] > signalParms.MACDOverBought)
                    {
                        studytext = new StudyText();
                        studytext.Text = signalParms.DownLabel;
                        studytext.Price = high != null && i < high.Count ? high[i] : double.NaN;
                        studytext.DrawArrow = true;
                        studytext.Color = signalParms.DownColor;
                        studytext.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                }
                // Null entries keep the list aligned with the bars.
                studyText.Add(studytext);
            }

            TextLine.TextArray = studyText;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // Uses the study's Name when it is set, otherwise the base text.
            if (Name != null)
            {
                return Name;
            }

            return base.ToString();
        }
    }
}
