/*
 * Marks crossings between the RSI and its moving average as arrows on the price chart. The
 * constructor builds a display tree: an RSI sub-study in its own panel that holds a moving-average
 * sub-study. The Parameters setter keeps that tree in step with the signal's settings. Calculate
 * does not read the tree. It runs a private RSI instance, averages its output and compares each
 * bar with the one before. It then places an up arrow under the low or a down arrow over the high,
 * and emits one text entry per bar, null where nothing fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.ServiceModel;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using SelreVel.Utilities;


namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for RsiAndMavSignal.
	/// </summary>
	[DataContract,Overlay(true)]
	public class RsiAndMavSignal : Study
	{
        /// <summary>
        /// Scale is hidden from the property grid and left out of serialization. Reads and writes
        /// pass straight to the base.
        /// </summary>
        [Browsable(false), IgnoreDataMember, TypeConverter(typeof(StudyScaleConverter))]
        public override SelreVel.Core.API.Price.AspenScale Scale
        {
            get { return base.Scale; }
            set { base.Scale = value; }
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

                // Sub-study parameters are edited in place. The null and count checks let this
                // setter run before GenerateSubStudy has built the tree.
                if (ListSubStudy != null && ListSubStudy.Count > 0)
                {
                    // Here the value must be an RsiAndMavSignalParameters. Any other type throws
                    // InvalidCastException.
                    RsiAndMavSignalParameters parms = (RsiAndMavSignalParameters)value;

                    RelativeStrengthIndexParameters rsiParam = (RelativeStrengthIndexParameters)ListSubStudy[0].Parameters;
                    rsiParam.Period = parms.Period;
                    rsiParam.Price = parms.Price;

                    //update MAV parameters
                    if (ListSubStudy[0].ListSubStudy != null && ListSubStudy[0].ListSubStudy.Count > 0)
                    {
                        // Expects the RSI sub-study's first child to be the moving average that
                        // GenerateSubStudy added.
                        MovingAverageParameters mavParam = (MovingAverageParameters)ListSubStudy[0].ListSubStudy[0].Parameters;
                        mavParam.AverageType = parms.AverageType;
                        mavParam.Period = parms.MAVPeriod;
                    }
                }
            }
        }


        /// <summary>
        /// A private RSI used only for the signal calculation. It is separate from the RSI
        /// sub-study shown in the panel.
        /// </summary>
        private RelativeStrengthIndex _rsi = new RelativeStrengthIndex();
		public RsiAndMavSignal()
		{
			// Parameters is assigned before GenerateSubStudy because that method reads period,
			// price, average type and MAV period from it.
			Parameters = new RsiAndMavSignalParameters();
			
			DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal4;
			Lines.Add(new TextLine(Studies.Properties.Resources.RsiAndMavSignal_Label));

            GenerateSubStudy();
            IsExpertAdvisor = true;
		}


        /// <summary>
        /// Create the sub study which is the RSI study.  RSI sub study needs to contain a MAV sub study
        /// to do the RSI overlay signal.  
        /// </summary>
        void GenerateSubStudy()
        {
            // Both sub-studies get new parameter objects filled from the current settings. Later
            // changes reach them only through the Parameters setter.
            RsiAndMavSignalParameters parameters = (RsiAndMavSignalParameters)Parameters;

            //create MAV sub study
            MovingAverageParameters mavParam = new MovingAverageParameters();
            mavParam.AverageType = parameters.AverageType;
            mavParam.Period = parameters.MAVPeriod;
            MovingAverage mavSubStudy = new MovingAverage();
            mavSubStudy.IsSubStudy = true;
            mavSubStudy.Parameters = mavParam;
 
            //create RSI sub study
            RelativeStrengthIndexParameters rsiParam = new RelativeStrengthIndexParameters();
            rsiParam.Period = parameters.Period;
            rsiParam.Price = parameters.Price;
            RelativeStrengthIndex rsiSubStudy = new RelativeStrengthIndex();
            rsiSubStudy.Parameters = rsiParam;
            rsiSubStudy.IsSubStudy = true;
            rsiSubStudy.IsSubPanel = true;

            // Parent links run upward, from the moving average to the RSI to this study.
            // ListSubStudy lists run downward.
            rsiSubStudy.ParentStudy = this;

            //add MAV sub study to rsi
            mavSubStudy.ParentStudy = rsiSubStudy;
            rsiSubStudy.ListSubStudy = new List<Study>();
            rsiSubStudy.ListSubStudy.Add(mavSubStudy);

            //add rsi to ribbon study
            ListSubStudy = new List<Study>();
            ListSubStudy.Add(rsiSubStudy);
        }

        /// <summary>
        /// Always returns true, whatever the constructor assigns.
        /// </summary>
        [Browsable(false)]
        public override bool IsExpertAdvisor
        {
            get { return true; }
        }


        private RelativeStrengthIndex Rsi
        {
            get
            {
                // Recreates the helper when the field is null. That happens after
                // DataContractSerializer deserialization, which runs neither constructors nor
                // field initializers.
                if (_rsi == null)
                {
                    _rsi = new RelativeStrengthIndex();
                }
                return _rsi;
            }
        }

        [Browsable(false)]
        public TextLine TextLine
        {
            // Lines[0] is the TextLine added in the constructor.
            get { return (TextLine)Lines[0]; }
        }



        public override void Calculate(StudyCache cache)
		{
			RsiAndMavSignalParameters param = (RsiAndMavSignalParameters)Parameters;

			IList<double> dataHighs = cache.HighSeries;
		    IList<double> dataLows = cache.LowSeries;

			// RsiAndMavSignalParameters derives from RelativeStrengthIndexParameters, so the same
			// object drives the helper RSI through its Period and Price.
			Rsi.Calculate(cache, param);

			IList<double> rsis = Rsi.Line.DataArray;
			// The moving average is taken over the RSI line itself, using the signal's average
			// type, MAV period and gap-fill setting.
			IList<double> mavs = MovingAverage.CalculateMovingAverage(Rsi.Line.DataArray, param.AverageType, param.MAVPeriod, param.GapFill);

			// If any input is missing, the text array is set to null rather than left holding
			// arrows from an earlier run.
			if (rsis == null || mavs == null || dataHighs == null || dataLows == null)
			{
				TextLine.TextArray = null;
				return;
			}

			// Bars are counted from the RSI line, so the arrow list has one entry per RSI value.
			int count = rsis.Count;
			var arrowArray = new List<StudyText>(count);

			for (int i = 0; i < count; ++i)
			{
				StudyText arrow = null;


                // mav and rsi hold what GetPrevData returns for index i - 1, the bar before the
                // current one.
                double mav = GetPrevData(mavs, i - 1);
                double rsi = GetPrevData(rsis, i - 1);

                // A signal needs numeric values on both bars and an earlier bar to exist, so bar 0
                // never gets an arrow.
                if (!double.IsNaN(mav) && !double.IsNaN(rsi) && !double.IsNaN(rsis[i]) && !double.IsNaN(mavs[i]) && i - 1 >= 0)
                {
                    // Upward cross: the RSI goes from at or below its average to above it. For
                    // example, previous RSI 48 with average 50, then current RSI 52 with average
                    // 50, qualifies.
                    if ((rsis[i] > mavs[i]) && (rsi <= mav))
                    {
                        // With CheckRSIRange on, the current RSI must lie strictly between
                        // UpTrendMin and UpTrendMax (30 and 100 by default). So 52 passes and 25
                        // does not.
                        if (!param.CheckRSIRange || (rsis[i] > param.UpTrendMin && rsis[i] < param.UpTrendMax))
                        {
                            arrow = new StudyText();
                            arrow.Text = param.UpLabel;
                            // The up arrow is anchored at the bar's low and aligned to the top. It
                            // falls back to NaN when the low series has no entry for this bar.
                            arrow.Price = dataLows != null && i < dataLows.Count ? dataLows[i] : Double.NaN;
                            arrow.DrawArrow = true;
                            arrow.Color = param.UpColor;
                            arrow.VerticalAlignment = VerticalAlignment.Top;
                        }

                    }
                    else
                    {
                        // Downward cross is the mirror case. Equality on the previous bar still
                        // counts, as in the upward test.
                        if (rsis[i] < mavs[i] && rsi >= mav)
                        {
                            // The range gate here uses DownTrendMin and DownTrendMax, 0 and 70 by
                            // default.
                            if (!param.CheckRSIRange || (rsis[i] > param.DownTrendMin && rsis[i] < param.DownTrendMax))
                            {
                                arrow = new StudyText();
                                arrow.Text = param.DownLabel;
                                arrow.Price = dataHighs != null && i < dataHighs.Count ? dataHighs[i] : Double.NaN;
                                arrow.DrawArrow = true;
                                arrow.Color = param.DownColor;
                                arrow.VerticalAlignment = VerticalAlignment.Bottom;
                            }
                        }
                    }

                }
    			// Null entries are added too, so arrow index i stays aligned with bar i.
    			arrowArray.Add(arrow);
			}
			TextLine.TextArray = arrowArray;
        }

        public override string ToString()
        {
            if (Name != null)
            {
                return Name;
            }
            return base.ToString();
        }
    }


    /// <summary>
    /// Adds to the RSI period and price the moving-average settings, the arrow labels and colours,
    /// and the optional RSI ranges that gate each direction's signals.
    /// </summary>
    [DataContract]
    public class RsiAndMavSignalParameters : RelativeStrengthIndexParameters
    {
        private string downLabel = "RSI";
        private string upLabel = "RSI";
        private MovingAverageType averageType;
        private int mAVPeriod = 9;
        private bool checkRSIRange;
        private double upTrendMin = 30;
        private double upTrendMax = 100;
        private double downTrendMin = 0;
        private double downTrendMax = 70;
        private ThemeColor downColor = ThemeColor.Dark_Red;
        private ThemeColor upColor = ThemeColor.Green;


        /// <summary>
        /// Gap fill stays serialized but is hidden from the property grid. Calculate passes it to
        /// the moving average.
        /// </summary>
        [Browsable(false), DataMember]
        public override bool GapFill
        {
            get { return base.GapFill; }
            set { base.GapFill = value; }
        }

        [DataMember]
        public MovingAverageType AverageType
        {
            get { return averageType; }
            set { averageType = value; }
        }

        [DataMember]
        public int MAVPeriod
        {
            get { return mAVPeriod; }
            // The setter stores any value, zero or negative included, with no check.
            set { mAVPeriod = value; }
        }


        [DataMember]
        public ThemeColor DownColor
        {
            get { return downColor; }
            set { downColor = value; }
        }

        [DataMember]
        public ThemeColor UpColor
        {
            get { return upColor; }
            set { upColor = value; }
        }

        [DataMember]
        public String DownColorStr
        {
            // The string forms read and write the same fields as DownColor and UpColor, so the hex
            // string and the ThemeColor always agree.
            get { return downColor.ToHexColor(); }
            set { downColor = value.ToThemeColor(); }
        }

        [DataMember]
        public String UpColorStr
        {
            get { return upColor.ToHexColor(); }
            set { upColor = value.ToThemeColor(); }
        }
    

        [DataMember]
        public string DownLabel
        {
            get { return downLabel; }
            set { downLabel = value; }
        }

        [DataMember]
        public string UpLabel
        {
            get { return upLabel; }
            set { upLabel = value; }
        }


        public override string ToString()
        {
            // Returns an empty string rather than the period.
            return "";
        }


        [DataMember]
        public bool CheckRSIRange
        {
            get { return checkRSIRange; }
            set { checkRSIRange = value; }
        }

        [DataMember]
        public double UpTrendMin
        {
            get { return upTrendMin; }
            set { upTrendMin = value; }
        }

        [DataMember]
        public double UpTrendMax
        {
            get { return upTrendMax; }
            set { upTrendMax = value; }
        }

        [DataMember]
        public double DownTrendMin
        {
            get { return downTrendMin; }
            set { downTrendMin = value; }
        }

        [DataMember]
        public double DownTrendMax
        {
            get { return downTrendMax; }
            set { downTrendMax = value; }
        }

    }
}
