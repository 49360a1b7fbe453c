/*
 * Marks crossings of the MACD line over its signal line as labelled arrows on the price chart, and
 * counts bars since the last accepted crossing. Calculate reuses Macd.Calculate with its own
 * parameters and passes both series to Function.Cross. For each bar it treats a direction of 1 or
 * -1 as a crossing, optionally filtered by which side of zero the MACD value lies on. A child
 * MacdAndMacdOscillator, built in the constructors and held in ListSubStudy, shows the MACD in its
 * own panel. The Parameters setter copies the averaging types and periods to that child whenever
 * parameters are replaced.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using SelreVel.Utilities;
using System.Windows;
using SelreVel.Logging;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    [DataContract, Overlay(true)]
    public class MacdCross : Study
    {
        /// <summary>
        /// Scale is hidden from the property grid and left out of serialization; it only forwards
        /// to the base.
        /// </summary>
        [Browsable(false), IgnoreDataMember, TypeConverter(typeof(StudyScaleConverter))]
        public override AspenScale Scale { get => base.Scale; set => base.Scale = value; }
                
        public override StudyParameters Parameters
        {
            get { return base.Parameters; }
            set
            {
                base.Parameters = value;

                // The copy runs only once a child study exists. The new value must be a
                // MacdCrossParameters and the child's a MacdParameters, or the casts throw.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    MacdCrossParameters parms = (MacdCrossParameters)value;

                    // Only the averaging types and periods reach the child; Price1, Price2 and
                    // GapFill are not copied.
                    MacdParameters studyParm = (MacdParameters)ListSubStudy[0].Parameters;
                    studyParm.AverageType1 = parms.AverageType1;
                    studyParm.AverageType2 = parms.AverageType2;
                    studyParm.SignalAverageType = parms.SignalAverageType;
                    studyParm.Period1 = parms.Period1;
                    studyParm.Period2 = parms.Period2;
                    studyParm.SignalPeriod = parms.SignalPeriod;
                }
            }
        }
        
        public MacdCross()
        {
            Parameters = new MacdCrossParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;

            Lines.Add(new TextLine(Resources.MacdCross_Label));
            Lines.Add(new StudyLine(Resources.BarsCount, 1f, ThemeColor.LimeGreen, PlotType.NotDrawn));

            // GenerateSubStudy reads Parameters, so it must run after the assignment above.
            GenerateSubStudy();

            //We have to set this property at the end of study because this sets the AEEngine.. 
            //this will allow the AE to paint the user interface like: BreakEven, TakeProfit, StopLoss
            IsExpertAdvisor = true;
        }

        /// <summary>
        /// Builds the study with the given periods and exponential averages for all three lines,
        /// then creates the child as the default constructor does.
        /// </summary>
        public MacdCross(double period1, double period2, double signalPeriod)
        {
            MacdCrossParameters parms = new MacdCrossParameters();
            parms.Period1 = period1;
            parms.Period2 = period2;
            parms.SignalPeriod = signalPeriod;
            parms.AverageType1 = MovingAverageType.Exponential;
            parms.AverageType2 = MovingAverageType.Exponential;
            parms.SignalAverageType = MovingAverageType.Exponential;

            Parameters = parms;

            DefaultScale = AspenScale.AspenScaleDecimal4;

            Lines.Add(new TextLine(Resources.MacdCross_Label));
            Lines.Add(new StudyLine(Resources.BarsCount, 1f, ThemeColor.LimeGreen, PlotType.NotDrawn));

            GenerateSubStudy();

            //We have to set this property at the end of study because this sets the AEEngine.. 
            //this will allow the AE to paint the user interface like: BreakEven, TakeProfit, StopLoss
            IsExpertAdvisor = true;
        }

        private void GenerateSubStudy()
        {
            MacdCrossParameters parms = (MacdCrossParameters)Parameters;

            // The child receives only the three periods. Its average types stay at the
            // MacdParameters defaults, which are exponential, until the Parameters setter copies
            // them.
            MacdParameters subParams = new MacdParameters();
            subParams.Period1 = parms.Period1;
            subParams.Period2 = parms.Period2;
            subParams.SignalPeriod = parms.SignalPeriod;

            MacdAndMacdOscillator study = new MacdAndMacdOscillator();
            study.Parameters = subParams;
            study.IsSubStudy = true;
            study.IsSubPanel = true;
            study.ParentStudy = this;
            // A fresh list replaces any existing one, so only this single child is held.
            ListSubStudy = new List<Study>();
            ListSubStudy.Add(study);
        }

        /// <summary>
        /// Always true; the getter ignores any stored value.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor { get => true; }

        [Browsable(false)]
        public StudyLine BCLine
        {
            get
            {
                return Lines[1];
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
        public override void Calculate(StudyCache cache)
        {
            MacdCrossParameters parms = (MacdCrossParameters)Parameters;

            IList<double> signal;
            IList<double> high = cache.HighSeries;
            IList<double> low = cache.LowSeries;
            IList<double> close = cache.CloseSeries;

            // The MACD and signal are computed here directly with this study's parameters,
            // separately from the child study.
            IList<double> data = Macd.Calculate(GetDataSeries(cache, parms.Price1), GetDataSeries(cache, parms.Price2), parms, out signal);

            // Without MACD or signal the labels are cleared, while the bar-count line keeps
            // whatever it held before.
            if (data == null || signal == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // Each direction value is compared with 1 and -1 below; any other value, including
            // NaN, counts as no crossing.
            IList<double> direction = Function.Cross(data, signal);

            int directionCount = direction.Count;
            List<StudyText> textList = new List<StudyText>(directionCount);
            List<double> listBC = new List<double>(directionCount);

            // Signed bar count: 0 until the first accepted crossing, then 1 or -1 at a crossing,
            // moving one step further from zero on each later bar with a real close. For example,
            // an up crossing followed by two quiet bars gives 1, 2, 3.
            double prevStateValue = 0.0d;
            for (int i = 0; i < directionCount; ++i)
            {
                StudyText txt = null;
                double trendValue = direction[i];
                if (trendValue == 1.0)
                {
                    // Above accepts an upward crossing only while MACD is above zero, Below only
                    // while it is under zero, and NA always. A rejected crossing adds no text and
                    // leaves the count unchanged.
                    if (parms.UpTrendZeroLine == HorizontalLineComparer.NA ||
                        (parms.UpTrendZeroLine == HorizontalLineComparer.Above && data[i] > 0) ||
                        (parms.UpTrendZeroLine == HorizontalLineComparer.Below && data[i] < 0))
                    {
                        txt = new StudyText();
                        txt.Text = parms.UpLabel;
                        // Up arrows sit at the bar's low and down arrows at its high; a missing
                        // series or a list that is too short gives NaN.
                        txt.Price = low != null && i < low.Count ? low[i] : double.NaN;
                        txt.DrawArrow = true;
                        txt.Color = parms.UpColor;
                        txt.VerticalAlignment = VerticalAlignment.Top;
                        prevStateValue = 1;
                    }
                }
                else if (trendValue == -1.0)
                {
                    if (parms.DownTrendZeroLine == HorizontalLineComparer.NA ||
                        (parms.DownTrendZeroLine == HorizontalLineComparer.Below && data[i] < 0) ||
                        (parms.DownTrendZeroLine == HorizontalLineComparer.Above && data[i] > 0))
                    {
                        txt = new StudyText();
                        txt.Text = parms.DownLabel;
                        txt.Price = high != null && i < high.Count ? high[i] : double.NaN;
                        txt.DrawArrow = true;
                        txt.Color = parms.DownColor;
                        txt.VerticalAlignment = VerticalAlignment.Bottom;
                        prevStateValue = -1;
                    }
                }
                else
                {
                    //HACK: tells EA that flat state is processing...
                    if (!double.IsNaN(close[i]))
                    {
                        if (prevStateValue > 0)
                            prevStateValue++;
                        else if (prevStateValue < 0)
                            prevStateValue--;
                    }
                }
                // Both lists get one entry per direction value, with null text on bars without a
                // label, so they stay index-aligned with the bars.
                listBC.Add(prevStateValue);
                textList.Add(txt);
            }

            TextLine.TextArray = textList;
            BCLine.DataArray = listBC;
        }
    }


    [DataContract]
    public class MacdCrossParameters : MacdParameters
    {
        /// <summary>
        /// NA for both sides accepts crossings on either side of zero.
        /// </summary>
        HorizontalLineComparer upTrendZeroLine = HorizontalLineComparer.NA;
        HorizontalLineComparer downTrendZeroLine = HorizontalLineComparer.NA;
        ThemeColor downColor = ThemeColor.DarkRed;
        ThemeColor upColor = ThemeColor.BabyBlue;
        /// <summary>
        /// Both labels default to the same text, so up and down arrows differ only by color and
        /// placement until a label is changed.
        /// </summary>
        string downLabel = "MACD";
        string upLabel = "MACD";

        /// <summary>
        /// GapFill is hidden from the property grid here but is still serialized.
        /// </summary>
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

        [DataMember]
        public ThemeColor DownColor
        {
            get
            {
                return downColor;
            }
            set
            {
                downColor = value;
            }
        }

        [DataMember]
        public ThemeColor UpColor
        {
            get
            {
                return upColor;
            }
            set
            {
                upColor = value;
            }
        }

        /// <summary>
        /// The colors are also exposed as hex strings; setting a string converts it and overwrites
        /// the matching ThemeColor.
        /// </summary>
        [DataMember]
        public string DownColorStr
        {
            get
            {
                return DownColor.ToHexColor();
            }
            set
            {
                DownColor = value.ToThemeColor();
            }
        }

        [DataMember]
        public string UpColorStr
        {
            get
            {
                return UpColor.ToHexColor();
            }
            set
            {
                UpColor = value.ToThemeColor();
            }
        }

        [DataMember]
        public string DownLabel
        {
            get
            {
                return downLabel;
            }
            set
            {
                downLabel = value;
            }
        }

        [DataMember]
        public string UpLabel
        {
            get
            {
                return upLabel;
            }
            set
            {
                upLabel = value;
            }
        }

        [DataMember]
        public HorizontalLineComparer UpTrendZeroLine
        {
            get
            {
                return upTrendZeroLine;
            }
            set
            {
                upTrendZeroLine = value;
            }
        }

        [DataMember]
        public HorizontalLineComparer DownTrendZeroLine
        {
            get
            {
                return downTrendZeroLine;
            }
            set
            {
                downTrendZeroLine = value;
            }
        }
    }
}
