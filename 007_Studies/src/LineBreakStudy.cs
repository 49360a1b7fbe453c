using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using SelreVel.Logging; 


namespace SelreVel.Studies
{
    /// <summary>
    /// Line Break price bar calculation.
    /// </summary>
    [DataContract, Primitive(true)]
    public class LineBreakStudy : Study
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public LineBreakStudy()
        {
            Parameters = new LineBreakParameters();
            Lines.AddRange
                (
                    new[] {new StudyLine(Resources.High, 1, ThemeColor.Orange, PlotType.LineBreak),
                                   new StudyLine(Resources.Low, 1, ThemeColor.Red, PlotType.LineBreak),
                                   new DirectionLine(Resources.Direction, 1f, ThemeColor.LimeGreen, PlotType.LineBreak),
                                   new StudyLine(Resources.Close, 1, ThemeColor.White, PlotType.NotDrawn)}
                );
        }

        /// <summary>
        /// Bar pitch.
        /// </summary>
        public override int BarPitch
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Get the line to use to compute the right margin affected by the indicator.
        /// </summary>
        public override StudyLine Line
        {
            get
            {
                return Low;
            }
        }

        /// <summary>
        /// High line.
        /// </summary>
        [Browsable(false)]
        public StudyLine High
        {
            get
            {
                return Lines[0];
            }
        }

        /// <summary>
        /// Low line.
        /// </summary>
        [Browsable(false)]
        public StudyLine Low
        {
            get
            {
                return Lines[1];
            }
        }

        /// <summary>
        /// Direction line.
        /// </summary>
        [Browsable(false)]
        public DirectionLine Direction
        {
            get
            {
                return (DirectionLine)Lines[2];
            }
        }

        /// <summary>
        /// Close line.
        /// </summary>
        [Browsable(false)]
        public StudyLine Close
        {
            get
            {
                return Lines[3];
            }
        }

        /// <summary>
        /// Get or set the color for up bars.
        /// </summary>
        [IgnoreDataMember]
        public ThemeColor UpColor
        {
            get
            {
                return High.Color;
            }

            set
            {
                High.Color = value;
            }
        }

        /// <summary>
        /// Get or set the color for down bars.
        /// </summary>
        [IgnoreDataMember]
        public ThemeColor DownColor
        {
            get
            {
                return Low.Color;
            }

            set
            {
                Low.Color = value;
            }
        }

        /// <summary>
        /// Perform calculations.
        /// </summary>
        /// <param name="cache">StudyCache</param>
        public override void Calculate(StudyCache cache)
        {
            // The data is already in line break form, so it is passed through unchanged. Close is
            // left as is.
            if (cache.BarWidth != null && cache.BarWidth.IsLineBreak)
            {
                // this is a real Line Break chart
                High.DataArray = cache.HighSeries;
                Low.DataArray = cache.LowSeries;
                Direction.DirectionArray = cache.DirectionSeries;
            }
            else
            {
                bool recalculated = false;

                // use close because the specific rule for line break
                // this is the list of changes in the data
                if (cache.CloseSeries != null && cache.CloseSeries.Count > 0)
                {
                    DateTime tempTime = cache.EnableTSE ? ((cache as StudyCacheDynamic).RealTimeDateTime) : cache.TimeSeries[cache.RefBar];

                    LineBreakParameters parms = (LineBreakParameters)Parameters;

                    AspenScale scale = AspenScale.scaleFactory(cache.Instrument.InstData.Scale);

                    // Here reversal counts bars to look back (default 3), not a price distance.
                    int reversal = parms.Reversal;

                    // This call also resets, and may set, FillOpacityLastBar on this same
                    // parameter object.
                    List<PriceUnitBar> bars = BuildBarsFromPlainBars(cache, 0, cache.CloseSeries.Count, reversal, scale, ref parms);
                    RenkoStudy.CompleteOutput(cache, bars, tempTime, reversal, scale, High, Low, Direction);

                    recalculated = true;
                }

                if (recalculated == false)
                {
                    High.DataArray = null;
                    Low.DataArray = null;
                    Direction.DirectionArray = null;
                }
            }
        }

        private List<PriceUnitBar> BuildBarsFromPlainBars(StudyCache cache, int firstIndex, int countClose, int reversal, AspenScale scale, ref LineBreakParameters parms)
        {
            IList<double> closes = GetDataSeries(cache, DataSeries.Close);
            IList<DateTime> timeSeries = cache.TimeSeries;

            List<PriceUnitBar> bars = new List<PriceUnitBar>();

            PriceUnitBar currentBar = null;
            // A prevPrice of 0 marks "not started": the first valid close only seeds prevPrice and
            // the range, and adds no bar. A close whose feed price is 0 cannot be told apart from
            // that marker.
            int prevPrice = 0;
            int tempMinReversal = 0;
            int tempMaxReversal = 0;
            int lastBar = 0;

            for (int j = firstIndex; j < countClose; j++)
            {
                if (!double.IsNaN(closes[j]))
                {
                    int close = Function.ComputeFeedPrice((decimal)closes[j], scale);
                    DateTime time = timeSeries[j];

                    //
                    // add or update bars
                    if (prevPrice == 0)
                    {
                        // inizialization
                        prevPrice = close;
                        tempMinReversal = tempMaxReversal = close;
                    }
                    else
                    {
                        // With no current bar, this call always creates one spanning prevPrice to
                        // close.
                        ChangedVals changed = AddOrUpdatePlainBar(ref currentBar, close, time, prevPrice, j, tempMinReversal, tempMaxReversal);

                        if (changed == ChangedVals.NEW_BAR_ADDED)
                        {
                            bars.Add(currentBar);

                            int lastIndex = bars.Count - 1;
                            // The range for the next break is the highest high and lowest low of
                            // the last reversal bars, counting the new one; fewer bars are used
                            // when not enough exist. Example with reversal 3 and bars 100-104,
                            // 104-107 and 107-110: the next bar needs a close above 110 or below
                            // 100.
                            tempMinReversal = tempMaxReversal = close;

                            // check in the past to know if bar is a new barer
                            for (int j2 = 0; j2 < reversal; j2++)
                            {
                                int pos = lastIndex - j2;

                                if (pos < 0)
                                    break;

                                PriceUnitBar close2 = bars[pos];
                                tempMaxReversal = close2.High(1) > tempMaxReversal ? close2.High(1) : tempMaxReversal;
                                tempMinReversal = close2.Low(1) < tempMinReversal ? close2.Low(1) : tempMinReversal;
                            }

                            // prevPrice changes only when a bar is added, so it is always the
                            // close that created the last bar.
                            prevPrice = close;
                        }
                        else if (changed == ChangedVals.ERROR)
                            break;
                    }

                    // Index of the last non-NaN close, used by the final pass.
                    lastBar = j;
                }
            }

            // handle last bar
            
             parms.FillOpacityLastBar = false;

            

            if (bars.Count > 0)
            {
                int lastIndex2 = bars.Count - 1;
                PriceUnitBar lastBar2 = bars[lastIndex2];

                if (lastBar2.Time != timeSeries[lastBar]) // this logic prevents adding the last bar twice to the bars list due to the function AddOrUpdateBar adding a new bar...and then adding the same bar again for the last one.
                {
                    int close = Function.ComputeFeedPrice((decimal)closes[lastBar], scale);
                    // When a bar is added, lastBar2 is replaced rather than changed, so the entry
                    // already in the list stays intact.
                    ChangedVals changed = AddOrUpdatePlainBar(ref lastBar2, close, timeSeries[lastBar], prevPrice, lastBar, tempMinReversal, tempMaxReversal, true);

                    if (changed == ChangedVals.NEW_BAR_ADDED)
                    {
                        bars.Add(lastBar2);
                        parms.FillOpacityLastBar = true;
                    }
                }
            }
            

            return bars;
        }

        /// <summary>
        /// A close above prevPrice adds an up bar only if it is past the range high; otherwise a
        /// close below the range low adds a down bar. With lastBar set, a close beyond the current
        /// bar's own High(1) or Low(1), against its direction, also adds a bar.
        /// </summary>
        private ChangedVals AddOrUpdatePlainBar(ref PriceUnitBar bar, int close, DateTime time, int prevPrice, int index, int minReversal, int maxReversal, bool lastBar = false)
        {
            int feedConversion = close;

            if (bar == null)
            {
                // A first close equal to prevPrice gives a down bar.
                if (feedConversion > prevPrice)
                {
                    // bullish first bar
                    bar = new PriceUnitBar(time, feedConversion, prevPrice, DirectionField.Direction.Up, prevPrice, feedConversion, index);
                }
                else
                {
                    // bearish first bar
                    bar = new PriceUnitBar(time, prevPrice, feedConversion, DirectionField.Direction.Down, prevPrice, feedConversion, index);
                }

                return ChangedVals.NEW_BAR_ADDED;
            }

            //
            // lastprice can have several values but never below previous close except at the end, so we
            // need to check both open and close...

            if (feedConversion > prevPrice)                       // we have a new high, can be analyzed only at the end
            {
                // A close above prevPrice that is not past the range high adds nothing and is not
                // tested against the range low.
                if (feedConversion > maxReversal)
                {
                    // push a new bar with a higher value
                    bar = new PriceUnitBar(time, feedConversion, bar.High(1), DirectionField.Direction.Up, bar.High(1), feedConversion, index);
                    return ChangedVals.NEW_BAR_ADDED;
                }
            }
            else if (feedConversion < minReversal)
            {
                // push a new bar with a lower value
                bar = new PriceUnitBar(time, bar.Low(1), feedConversion, DirectionField.Direction.Down, bar.Low(1), feedConversion, index);
                return ChangedVals.NEW_BAR_ADDED;
            }

            // check for last bar only, allow detecting new bars also from the past to future
            if (lastBar)
            {
                if (bar.Dir == DirectionField.Direction.Up)
                {
                    // update the open value up
                    if (feedConversion < bar.Low(1))
                    {
                        // push a new bar with a lower value
                        bar = new PriceUnitBar(time, bar.Low(1), feedConversion, DirectionField.Direction.Down, bar.Low(1), feedConversion, index);
                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
                else
                {
                    // update the open value down
                    if (feedConversion > bar.High(1))
                    {
                        // push a new bar with a higher value
                        bar = new PriceUnitBar(time, feedConversion, bar.High(1), DirectionField.Direction.Up, bar.High(1), feedConversion, index);
                        return ChangedVals.NEW_BAR_ADDED;
                    }
                }
            }

            return ChangedVals.NO_CHANGE;
        }
    }

    /// <summary>
    /// Line Break indicator parameters.
    /// </summary>
    [DataContract]
    public class LineBreakParameters : StudyParameters
    {
        private int reversal = 3;
        private BarWidthVal.PointAndFigureMethod method = BarWidthVal.PointAndFigureMethod.Close_PriceUnit;
        private bool fillOpacityLastBar = false;

        /// <summary>
        /// Reversal.
        /// </summary>
        [DataMember]
        public int Reversal
        {
            get
            {
                return reversal;
            }
            set
            {
                // Zero or negative values are ignored, keeping the previous count.
                if (value > 0)
                    reversal = value;
            }
        }

        /// <summary>
        /// Method.
        /// </summary>
        [DataMember]
        public BarWidthVal.PointAndFigureMethod Method
        {
            get
            {
                return method;
            }

            set
            {
                method = value;
            }
        }

        /// <summary>
        /// Written by Calculate rather than set as an input, yet still serialized.
        /// </summary>
        [DataMember]
        public bool FillOpacityLastBar
        {
            get
            {
                return fillOpacityLastBar;
            }

            set
            {
                fillOpacityLastBar = value;
            }
        }


        /// <summary>
        /// Gets the param value label.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
