/*
 * Turns the chart's open, high, low and close series into per-bar text markers for candlestick
 * patterns. Calculate copies the four series and drops bars whose close is NaN. It passes the
 * compacted series to CalculatePattern, then puts NaN bars and null signals back at the dropped
 * positions so the output lines up bar for bar with the input. CalculatePattern builds candles,
 * gets a trend per bar through GetTrends, and packs the parameters into a
 * CandlestickPatternSetting whose enabled-pattern bitmasks come from the three Get*Flag methods.
 * Each signal becomes a StudyText whose arrow, colour and anchor price depend on its direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using SelreVel.Core.API;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    [Overlay(true)]
    [DataContract]
    public class CandleSignal : Study
    {
        /// <summary>
        /// Hidden from the property grid and left out of data-contract serialization; reads and
        /// writes go straight to the base Scale.
        /// </summary>
        [TypeConverter(typeof(StudyScaleConverter))]
        [IgnoreDataMember]
        [Browsable(false)]
        public override AspenScale Scale
        {
            get { return base.Scale; }
            set { base.Scale = value; }
        }

        /// <summary>
        /// Sets up the parameter object and a single TextLine at Lines[0], which the TextLine
        /// property and Calculate depend on.
        /// </summary>
        public CandleSignal()
        {
            Parameters = new CandleSignalParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.Add(new TextLine(Resources.CandleSignal_Label));
            IsExpertAdvisor = true;
        }

        /// <summary>
        /// The getter returns true whatever was assigned, so the study always reports itself as an
        /// expert advisor.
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
        /// The cast only holds while the TextLine added by the constructor stays at index 0 of
        /// Lines.
        /// </summary>
        [Browsable(false)]
        public TextLine TextLine
        {
            get
            {
                return ((TextLine)Lines[0]);
            }
        }

        /// <summary>
        /// Stores one StudyText or null per input bar in TextLine.TextArray. TextArray is set to
        /// null instead when pattern calculation returns no list, for example on an empty series.
        /// </summary>
        public override void Calculate(StudyCache cache)
        { 
            CandleSignalParameters parm = (CandleSignalParameters)Parameters;

            // Copy to IList series for further calculation process
            IList<double> openSeries = cache.OpenSeries.ToList();
            IList<double> highSeries = cache.HighSeries.ToList();
            IList<double> lowSeries = cache.LowSeries.ToList();
            IList<double> closeSeries = cache.CloseSeries.ToList();

            if (openSeries == null || highSeries == null || lowSeries == null || closeSeries == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // if NaN exsits, we need to remove those data
            int nanCount = closeSeries.Where(item => Double.IsNaN(item)).Count();

            // Removal runs only when some but not all closes are NaN; with none or all NaN the
            // series pass through unchanged. Walking from the end keeps lower indexes valid while
            // removing, and it leaves indexList in descending order: NaNs at 2 and 5 give [5, 2].
            IList<int> indexList = null;
            if (nanCount != closeSeries.Count && nanCount > 0)
            {
                indexList = new List<int>();
                for (int i = closeSeries.Count - 1; i >= 0; i--)
                {
                    if (Double.IsNaN(closeSeries[i]))
                    {
                        openSeries.RemoveAt(i);
                        highSeries.RemoveAt(i);
                        lowSeries.RemoveAt(i);
                        closeSeries.RemoveAt(i);

                        indexList.Add(i);
                    }
                }
            }

            IList<OneCandleSignal> signalList;
            signalList = CalculatePattern(openSeries, highSeries, lowSeries, closeSeries);
            if (signalList == null)
            {
                TextLine.TextArray = null;
                return;
            }

            // Reading indexList backwards reinserts in ascending order, which restores each bar to
            // its original slot. With [5, 2], inserting at 2 first shifts the later items, so
            // inserting at 5 lands where the second NaN was. The signal list gets a null at each
            // spot so it stays aligned with the bars.
            if (indexList != null && indexList.Count > 0)
            {
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    openSeries.Insert(indexList[i], Double.NaN);
                    highSeries.Insert(indexList[i], Double.NaN);
                    lowSeries.Insert(indexList[i], Double.NaN);
                    closeSeries.Insert(indexList[i], Double.NaN);

                    signalList.Insert(indexList[i], null);
                }

                indexList.Clear();
                indexList = null;
            }

            // The signal list now has the same length as the restored series, so index i maps onto
            // bar i.
            int cnt = signalList.Count;
            List<StudyText> textList = new List<StudyText>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                StudyText text = null;
                if (signalList[i] != null)
                {
                    // Signal codes are 1 for bullish, -1 for bearish and 0 for neutral; any other
                    // value leaves the bar without text.
                    int signal = signalList[i].Signal;
                    if (signal == 1)
                    {
                        text = new StudyText();
                        text.Text = CandlestickPattern.EnumValue(signalList[i].BuyPattern);
                        text.Sentiment = SentimentFlag.Bullish;
                        // Bullish labels are anchored at the bar's low with Top alignment, while
                        // bearish and neutral labels sit at the high. NaN is used if the index
                        // falls outside the series.
                        text.Price = (lowSeries == null || i >= lowSeries.Count) ? Double.NaN : lowSeries[i];
                        text.DrawArrow = true;
                        text.Color = parm.UpColor;
                        text.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else if (signal == -1)
                    {
                        text = new StudyText();
                        text.Text = CandlestickPattern.EnumValue(signalList[i].SellPattern);
                        text.Sentiment = SentimentFlag.Bearish;
                        text.Price = (highSeries == null || i >= highSeries.Count) ? Double.NaN : highSeries[i];
                        text.DrawArrow = true;
                        text.Color = parm.DownColor;
                        text.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                    else if (signal == 0)
                    {
                        text = new StudyText();
                        text.Text = CandlestickPattern.EnumValue(signalList[i].NeutralPattern);
                        text.Sentiment = SentimentFlag.Neutral;
                        text.Price = (highSeries == null || i >= highSeries.Count) ? Double.NaN : highSeries[i];
                        // Neutral patterns get only a label in the neutral colour, with no arrow.
                        text.DrawArrow = false;
                        text.Color = parm.NeutralColor;
                        text.VerticalAlignment = VerticalAlignment.Center;
                    }
                }

                // A null is added for bars without a signal so TextArray keeps one entry per bar.
                textList.Add(text);
            }

            TextLine.TextArray = textList;

            // Empties the local copies once the text list is built; TextArray refers to textList,
            // which is not cleared.
            if (signalList != null) signalList.Clear();
            openSeries.Clear();
            openSeries = null;
            highSeries.Clear();
            highSeries = null;
            lowSeries.Clear();
            lowSeries = null;
            closeSeries.Clear();
            closeSeries = null;
        }

        /// <summary>
        /// Builds a bitmask of enabled bullish patterns by OR-ing one bit per parameter toggle;
        /// with Hammer and MorningStar on, the result is 1 | 16 = 17.
        /// </summary>
        private CandlestickPattern.BuySignalPattern GetBullishFlag(CandleSignalParameters parm)
        {
            CandlestickPattern.BuySignalPattern flag = CandlestickPattern.BuySignalPattern.None;

            if (parm.BullishEngulfing)
            {
                flag |= CandlestickPattern.BuySignalPattern.BullishEngulfing;
            }

            if (parm.Hammer)
            {
                flag |= CandlestickPattern.BuySignalPattern.Hammer;
            }

            if (parm.InvertedHammer)
            {
                flag |= CandlestickPattern.BuySignalPattern.InvertedHammer;
            }

            if (parm.MorningStar)
            {
                flag |= CandlestickPattern.BuySignalPattern.MorningStar;
            }

            if (parm.PiercingLine)
            {
                flag |= CandlestickPattern.BuySignalPattern.PiercingLine;
            }

            if (parm.ThreeWhiteSoldiers)
            {
                flag |= CandlestickPattern.BuySignalPattern.ThreeWhiteSoldiers;
            }

            return flag;
        }

        /// <summary>
        /// Uses the same scheme for bearish patterns; the HangingMan toggle maps to the Hangman
        /// bit.
        /// </summary>
        private CandlestickPattern.SellSignalPattern GetBearishFlag(CandleSignalParameters parm)
        {
            CandlestickPattern.SellSignalPattern flag = CandlestickPattern.SellSignalPattern.None;

            if (parm.BearishEngulfing)
            {
                flag |= CandlestickPattern.SellSignalPattern.BearishEngulfing;
            }

            if (parm.ShootingStar)
            {
                flag |= CandlestickPattern.SellSignalPattern.ShootingStar;
            }

            if (parm.HangingMan)
            {
                flag |= CandlestickPattern.SellSignalPattern.Hangman;
            }

            if (parm.EveningStar)
            {
                flag |= CandlestickPattern.SellSignalPattern.EveningStar;
            }

            if (parm.DarkCloudCover)
            {
                flag |= CandlestickPattern.SellSignalPattern.DarkCloudCover;
            }

            if (parm.ThreeBlackCrows)
            {
                flag |= CandlestickPattern.SellSignalPattern.ThreeBlackCrows;
            }

            return flag;
        }

        /// <summary>
        /// Doji is bit value 1 and SpinningTop bit value 2, so enabling both gives a mask of 3.
        /// </summary>
        private CandlestickPattern.NeutralSignalPattern GetNeutralFlag(CandleSignalParameters parm)
        {
            CandlestickPattern.NeutralSignalPattern flag = CandlestickPattern.NeutralSignalPattern.None;
            if (parm.Doji)
            {
                flag |= CandlestickPattern.NeutralSignalPattern.Doji;
            }

            if (parm.SpinningTop)
            {
                flag |= CandlestickPattern.NeutralSignalPattern.SpinningTop;
            }

            return flag;
        }

        /// <summary>
        /// Copies the shape thresholds from the parameters and attaches the three enabled-pattern
        /// masks; CandlestickPattern takes its thresholds and masks from this object.
        /// </summary>
        private CandlestickPatternSetting GetCandlestickPatternSetting()
        {
            CandleSignalParameters parm = (CandleSignalParameters)Parameters;

            CandlestickPatternSetting setting = new CandlestickPatternSetting();

            setting.LongCandlePriceRatio = parm.LongCandlePriceRatio;
            setting.LongCandleLengthRatio = parm.LongCandleLengthRatio;
            setting.HammerRatio = parm.HammerRatio;
            setting.ShortShadowRatio = parm.ShortShadowRatio;
            setting.StarRatio = parm.StarRatio;
            setting.SpinningRatio = parm.SpinningRatio;
            setting.SpinningUpperLowerShadowRatio = parm.SpinningUpperLowerShadowRatio;

            setting.BullishFlag = GetBullishFlag(parm);
            setting.BearishFlag = GetBearishFlag(parm);
            setting.NeutralFlag = GetNeutralFlag(parm);

            return setting;
        }

        /// <summary>
        /// Returns the trend list that MAVTrendDetection computes from the given prices and the
        /// study parameters.
        /// </summary>
        private IList<TrendDetection.Trend> GetTrends(IList<double> priceList)
        {
            CandleSignalParameters parm = (CandleSignalParameters)Parameters;

            var trendMethod = parm.TrendMethod;

            // we currently only use moving average
            TrendDetection trend = new MAVTrendDetection(priceList, (CandleSignalParameters)Parameters);

            return trend.GetTrends();

        }

        /// <summary>
        /// Returns null for an empty series so Calculate clears the text. Otherwise it wraps each
        /// bar in a OneCandleStick, pairs the candles with trends computed from the close prices,
        /// and returns the detector's per-bar signals.
        /// </summary>
        private IList<OneCandleSignal> CalculatePattern(
            IList<double> open,
            IList<double> high,
            IList<double> low,
            IList<double> close)
        {
            int cnt = close.Count;
            if (cnt == 0)
            {
                return null;
            }

            IList<OneCandleStick> candleList = new List<OneCandleStick>();
            for (int i = 0; i < cnt; i++)
            {
                candleList.Add(new OneCandleStick(open[i], high[i], low[i], close[i]));
            }

            CandlestickPattern pattern = new CandlestickPattern(
                candleList, GetTrends(close), GetCandlestickPatternSetting());

            return pattern.GetSignal();
        }

    }
}
