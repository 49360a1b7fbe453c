using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Core.API.TSC;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Core.API;
using SelreVel.Core.API.BarCaches;



namespace SelreVel.Studies
{
    /// <summary>
    /// This class is encapsulating the Renko Study.
    /// </summary>
    [DataContractAttribute]
    [PrimitiveAttribute(true)]
    public class RenkoStudy : Study
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RenkoStudy(): base()
        {
            Parameters = new RenkoParameters();
            
            Lines.AddRange(new[]
            {
				new StudyLine(Resources.High, 1.0f, ThemeColor.Cyan, PlotType.Renko),
                new StudyLine(Resources.Low, 1.0f, ThemeColor.Magenta, PlotType.Renko),
                new DirectionLine(Resources.Direction, 1.0f, ThemeColor.Blue, PlotType.Renko),
				new StudyLine(Resources.Close, 1.0f, ThemeColor.NotApp, PlotType.NotDrawn)           
            });
        }

        /// <summary>
        /// Gets the width for this study.
        /// </summary>
        public override int BarPitch
        {
            get { return 6; }
        }

        public override StudyLine Line
        {
            get { return Low; }
        }

        /// <summary>
        /// The high line array.
        /// </summary>
        [Browsable(false)]
        public StudyLine High
        {
            get { return Lines[0]; }
        }

        /// <summary>
        /// The low line array.
        /// </summary>
        [Browsable(false)]
        public StudyLine Low
        {
            get { return Lines[1]; }
        }

        /// <summary>
        /// The UpDown line array.
        /// </summary>
        [Browsable(false)]
        public DirectionLine Direction
        {
            get { return (DirectionLine)Lines[2]; }
        }

        /// <summary>
        /// The Close line for reference.
        /// </summary>
        [Browsable(false)]
        public StudyLine Close
        {
            get { return Lines[3]; }
        }

        /// <summary>
        /// The color of the UpLine series.
        /// </summary>
        [IgnoreDataMember]
        public ThemeColor UpColor
        {
            get { return High.Color; }
            set { High.Color = value; }
        }

        /// <summary>
        /// The color of the DownLine series.
        /// </summary>
        [IgnoreDataMember]
        public ThemeColor DownColor
        {
            get { return Low.Color; }
            set { Low.Color = value; }
        }

        #region Renko Calc

        public override void Calculate(StudyCache cache)
        {
            //If this is Renko barWidth, there is no need to Calculate Renko. Use Native Data
            if (cache.BarWidth != null && cache.BarWidth.IsRenko)
            {
                High.DataArray = cache.HighSeries;
                Low.DataArray = cache.LowSeries;
                Direction.DirectionArray = cache.DirectionSeries;
                return;
            }

            bool performanceFlag = false;
            RenkoParameters param = (RenkoParameters)Parameters;
            IList<double> trueRangeInput = cache.TrueRangeSeries;
            if (trueRangeInput != null && trueRangeInput.Count > 0)
            {
                //Calculate box size based on either Close, ATR or Range
                decimal boxSize = CalculateBoxSize(trueRangeInput, param.Method, param.Period, param.BoxSize);
                if (boxSize != decimal.MinValue) 
                {
                    DateTime currentDateTime = cache.EnableTSE ? (cache as StudyCacheDynamic).RealTimeDateTime : cache.TimeSeries[cache.RefBar];
                    AspenScale scale = AspenScale.scaleFactory(cache.Instrument.InstData.Scale);
                    int instBoxSize = Math.Max(1, Function.ComputeFeedPrice(boxSize, scale));
                    int instReversal = instBoxSize * param.ReversalPercent / 100;
                    int instOpenPercent = Math.Max(1, instBoxSize * param.OpenPercent / 100);

                    List<PriceUnitBar> priceUnitBars = BuildBarsFromPlainBars(cache, 0, cache.CloseSeries.Count, instBoxSize, instReversal, instOpenPercent, scale);
                    CompleteOutput(cache, priceUnitBars, currentDateTime, instBoxSize, scale, High, Low, Direction);
                    performanceFlag = true;
                }
            }
            
            if(!performanceFlag)
            {
                High.DataArray = null;
                Low.DataArray = null;
                Direction.DirectionArray = null;
            }
        }

        #region Build Range BarWidth Bars
        /// <summary>
        /// Builds Renko bars from the plain bars of the cache.
        /// </summary>
        private List<PriceUnitBar> BuildBarsFromPlainBars(StudyCache cache, int firstIndex, int lastIndex, int boxSize, int reversal, int openPercent, AspenScale scale)
        {
            IList<double> open = GetDataSeries(cache, DataSeries.Open);
            IList<double> close = GetDataSeries(cache, DataSeries.Close);
            IList<DateTime> time = cache.TimeSeries;

            List<PriceUnitBar> priceUnitBars = new List<PriceUnitBar>();
            PriceUnitBar latestBar = null;

            for (int i = firstIndex; i < lastIndex; i++)
            {
                if (!Double.IsNaN(open[i]))
                {
                    int openItf = Function.ComputeFeedPrice((decimal)open[i], scale);
                    int closeItf = Function.ComputeFeedPrice((decimal)close[i], scale);
                    DateTime dateTime = time[i];

                    ChangedVals barStatus;
                    do
                    {
                        barStatus = this.AddOrUpdatePlainBar(ref latestBar, openItf, closeItf, dateTime, boxSize, reversal, openPercent, i);
                        //if barStatus == NEW_BAR_ADDED, barStatus = this.AddOrUpdatePlainBar() will be executed once more
                        if (barStatus == ChangedVals.NEW_BAR_ADDED)
                        {
                            priceUnitBars.Add(latestBar);
                        }
                        if (barStatus == ChangedVals.ERROR)
                        {
                            break;
                        }
                    } while (barStatus != ChangedVals.NO_CHANGE);
                    if (barStatus == ChangedVals.ERROR)
                    {
                        break;
                    }
                }
            }

            return priceUnitBars;
        }

        /// <summary>
        /// Add plain unit bar to a list.
        /// </summary>
        private ChangedVals AddOrUpdatePlainBar(ref PriceUnitBar bar, int open, int close, DateTime time, int boxSize, int reversal,
                                                      int openAmt, int index)
        {
            if (bar == null)
            {
                int normalizedLowBox = close / boxSize * boxSize;
                int normalizedHighBox = (close + boxSize) / boxSize * boxSize;
                bar = new PriceUnitBar(time, normalizedHighBox, normalizedLowBox, (open > close) ? DirectionField.Direction.Decreasing : DirectionField.Direction.Increasing, open, close, index);
                return ChangedVals.NEW_BAR_ADDED;
            }
            int upLevel;
            int downLevel;
            if (bar.Dir == DirectionField.Direction.Increasing)
            {
                upLevel = bar.HighBox + openAmt;
                downLevel = bar.LowBox - reversal;
            }
            else
            {
                upLevel = bar.HighBox + reversal;
                downLevel = bar.LowBox - openAmt;
            }

            if (close >= upLevel)
            {
                if (time.Date == bar.Time.Date)
                {
                    time = bar.Time.AddMinutes(1);
                }
                bar = new PriceUnitBar(time, upLevel, upLevel - boxSize, DirectionField.Direction.Increasing, open, close, index);
                return ChangedVals.NEW_BAR_ADDED;
            }

            if (close < downLevel)
            {
                if (time.Date == bar.Time.Date)
                {
                    time = bar.Time.AddMinutes(1);
                }
                bar = new PriceUnitBar(time, downLevel + boxSize, downLevel, DirectionField.Direction.Decreasing, open, close, index);
                return ChangedVals.NEW_BAR_ADDED;
            }
            
            return ChangedVals.NO_CHANGE;
        }

        #endregion

        /// <summary>
        /// Calculates box size based on specified price.
        /// </summary>
        /// <param name="trueRangeInput">The price series.</param>
        /// <param name="method">The method specified.</param>
        /// <param name="period">The period in days.</param>
        /// <param name="boxSize">size of box specified.</param>
        /// <returns>The calculated box size.</returns>
        public static decimal CalculateBoxSize(IList<double> trueRangeInput, BarWidthVal.PointAndFigureMethod method, int period, decimal boxSize)
        {
            decimal calculatedboxSize = decimal.MinValue;

            switch (method)
            {
                case BarWidthVal.PointAndFigureMethod.Close:
                case BarWidthVal.PointAndFigureMethod.ATR:

                    calculatedboxSize = (decimal)AverageTrueRange.Calculate(trueRangeInput, period).Where(item => !Double.IsNaN(item)).LastOrDefault();
                    //Make sure we always have a box size. Use box size specified by user when there is no data in close price
                    if (calculatedboxSize == 0.0m)
                        calculatedboxSize = boxSize;

                    break;

                case BarWidthVal.PointAndFigureMethod.Bar_Range:
                default:
                    //Bar Range Method
                    calculatedboxSize = boxSize;
                    break;
            }

            return calculatedboxSize;
        }

        //Complete the study Renko output, do boundary adjustment, so that all series will have the same time series
        public static void CompleteOutput(StudyCache cache, List<PriceUnitBar> priceUnitBars, DateTime currentDateTime, int instBoxSize,
                                          AspenScale scale, StudyLine high, StudyLine low, DirectionLine direction)
        {
            high.DataArray = new List<double>();
            low.DataArray = new List<double>();
            direction.DirectionArray = new List<DirectionField>();
            List<DateTime> timeBars = new List<DateTime>();
            IList<double> openBars = new List<double>();
            IList<double> highBars = new List<double>();
            IList<double> lowBars = new List<double>();
            IList<double> closeBars = new List<double>();
            IList<double> volumeBars = new List<double>();
            IList<double> openInterestBars = new List<double>();
            IList<double> valueBars = new List<double>();
            bool initValue = (cache.ValueSeries == null || (cache.ValueSeries.Count == 0));

            foreach (PriceUnitBar unit in priceUnitBars)
            {
                AspenPrice highPrice = new AspenPrice(unit.HighBox, scale);
                AspenPrice lowPrice = new AspenPrice(unit.LowBox, scale);
                high.DataArray.Add(highPrice.DoubleValue);
                low.DataArray.Add(lowPrice.DoubleValue);
                direction.DirectionArray.Add(new DirectionField(unit.Dir));
                timeBars.Add(unit.Time);
                openBars.Add(cache.OpenSeries[unit.Index]);
                highBars.Add(cache.HighSeries[unit.Index]);
                lowBars.Add(cache.LowSeries[unit.Index]);
                closeBars.Add(cache.CloseSeries[unit.Index]);
                volumeBars.Add(cache.VolumeSeries[unit.Index]);
                openInterestBars.Add(cache.OpenInterestSeries[unit.Index]);
                valueBars.Add(initValue ? double.NaN : cache.ValueSeries[unit.Index]);  
            }
            var emptyDirField = new DirectionField(DirectionField.Direction.Empty);
            if (!timeBars.Contains(currentDateTime))
            {
                timeBars.Add(currentDateTime);
                direction.DirectionArray.Add(emptyDirField);
                openBars.Add(double.NaN);
                highBars.Add(double.NaN);
                lowBars.Add(double.NaN);
                volumeBars.Add(double.NaN);
                openInterestBars.Add(double.NaN);
                valueBars.Add(double.NaN);
                closeBars.Add(double.NaN);
                high.DataArray.Add(double.NaN);
                low.DataArray.Add(double.NaN);
            }
            int actualBarBacks = cache.EnableTSE ? cache.ActualBarBacks : Math.Max(cache.BarWindow.BarsBack, cache.CloseSeries.Count - cache.BarWindow.BarsForward);
            if (timeBars.Count < actualBarBacks)
            {
                //fill previous gap, use previous working days
                int offset = (int)(actualBarBacks - timeBars.Count());
                DateTime firstDate = timeBars.First();
                for (int i = 1; i <= offset; i++)
                {
                    firstDate = firstDate.AddDays(-1);
                    timeBars.Insert(0, firstDate);
                    openBars.Insert(0, double.NaN);
                    highBars.Insert(0, double.NaN);
                    lowBars.Insert(0, double.NaN);
                    closeBars.Insert(0, double.NaN);
                    volumeBars.Insert(0, double.NaN);
                    openInterestBars.Insert(0, double.NaN);
                    valueBars.Insert(0, double.NaN);
                    high.DataArray.Insert(0, double.NaN);
                    low.DataArray.Insert(0, double.NaN);
                    direction.DirectionArray.Insert(0, emptyDirField);
                }
            }
 
            int indexOfCurrentTime = cache.TimeSeries.IndexOf(currentDateTime);

            //fill in empty dates from market close to market open
            for (int i = indexOfCurrentTime + 1; i < cache.TimeSeries.Count; i++)
            {
                timeBars.Add(cache.TimeSeries[i]);
                openBars.Add(double.NaN);
                highBars.Add(double.NaN);
                lowBars.Add(double.NaN);
                closeBars.Add(double.NaN);
                volumeBars.Add(double.NaN);
                openInterestBars.Add(double.NaN);
                valueBars.Add(double.NaN);
                high.DataArray.Add(double.NaN);
                low.DataArray.Add(double.NaN);
                direction.DirectionArray.Add(emptyDirField);
            }
            cache.SetTimeSeries(timeBars);
            cache.SetOpenSeries(openBars);
            cache.SetHighSeries(highBars);
            cache.SetLowSeries(lowBars);
            cache.SetCloseSeries(closeBars);
            cache.SetVolumeSeries(volumeBars);
            cache.SetOpenInterestSeries(openInterestBars);
            cache.SetValueSeries(valueBars);
        }

        #endregion

    }

    /// <summary>
    /// The parameters for Renko bars on the chart.
    /// </summary>
    [DataContractAttribute]
    public class RenkoParameters : StudyParameters
    {
        private decimal boxSize = 1;
        private int period = 14;
        private int reversalPercent = 100;
        private int openPercent = 100;
        private BarWidthVal.PointAndFigureMethod method;

        /// <summary>
        ///  Size of each box.
        /// </summary>
        [DataMember]
        public decimal BoxSize
        {
            get { return boxSize; }
            set
            {
                if (value > 0) boxSize = value;
            }
        }

        /// <summary>
        /// Number of periods to be used for the box calculation in case of ATR or price method.
        /// </summary>
        [DataMember]
        public int Period
        {
            get { return period; }
            set { period = value; }
        }

        /// <summary>
        /// Percentage of (box size) by which price has to move opposite to the current box to trigger a reversal.
        /// </summary>
        [DataMember]
        public int ReversalPercent
        {
            get { return reversalPercent; }
            set
            {
                if (value > 0) reversalPercent = value;
            }
        }

        /// <summary>
        /// Percentage of (box size) by which price has to extend the current box before opening new box of the same direction.
        /// </summary>
        [DataMember]
        public int OpenPercent
        {
            get { return openPercent; }
            set
            {
                if (value > 0) openPercent = value;
            }
        }

        /// <summary>
        /// Gets or sets method used to calculate box size. Possible values:
        /// Fix: Calculation is based on box size.
        /// Close: Calculation is based on closing price
        /// ATR: Calculation is based on Average True Range
        /// </summary>
        [DataMember]
        public BarWidthVal.PointAndFigureMethod Method
        {
            get { return method; }
            set { method = value; }
        }

        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
