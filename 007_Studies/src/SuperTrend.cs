/*
 * Computes a SuperTrend overlay: an ATR-based band around each bar's midpoint that trails price
 * and switches sides when the close crosses it. Calculate walks the bars once, carrying the
 * previous final bands and the trend between iterations. It writes the band on the active side
 * into one of two lines, UpLine for an uptrend and DownLine for a downtrend, and leaves the other
 * line NaN. SuperTrendParameters adds the band multiplier to the period inherited from
 * PeriodParameters.
 */
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
    [DataContract]
    [Overlay(true)]
    public class SuperTrend : Study
    {
        public SuperTrend()
        {
            Parameters = new SuperTrendParameters();
            Lines.AddRange(new[] {
                new StudyLine(Studies.Properties.Resources.Up, 1.0, ThemeColor.Teal, PlotType.Line),
                new StudyLine(Studies.Properties.Resources.Down, 1.0, ThemeColor.Red, PlotType.Line)
            });
        }

        /// <summary>
        /// UpLine and DownLine depend on the order in which the constructor adds the two lines.
        /// </summary>
        [Browsable(false)]
        public StudyLine UpLine
        {
            get
            {
                return Lines[0];
            }
        }

        [Browsable(false)]
        public StudyLine DownLine
        {
            get
            {
                return Lines[1];
            }
        }

        public override void Calculate(StudyCache cache)
        {
            SuperTrendParameters p = (SuperTrendParameters)Parameters;
            var highs = cache.HighSeries;
            var lows = cache.LowSeries;
            var closes = cache.CloseSeries;
            var atr = AverageTrueRange.Calculate(cache.TrueRangeSeries, p.Period);

            // Missing inputs clear both lines rather than leaving stale values.
            if(atr == null || highs == null || lows == null || closes == null)
            {
                UpLine.DataArray = null;
                DownLine.DataArray = null;
                return;
            }

            // Series of different lengths are cut to the shortest.
            int length = MathEx.Min(highs.Count, lows.Count, closes.Count, atr.Count);
            var up = new System.Collections.Generic.List<double>(length);
            var down = new System.Collections.Generic.List<double>(length);
            double multiplier = p.Multiplier;
            double previousFinalLowerBand = double.NaN;
            double previousFinalUpperBand = double.NaN;
            // The trend starts up, so the first valid bar plots its basic lower band on UpLine.
            int trend = 1;

            for(int i = 0; i < length; i++)
            {
                double high = highs[i];
                double low = lows[i];
                double close = closes[i];
                double a = atr[i];

                // A bar with any NaN input plots nothing and leaves the carried bands and trend
                // untouched, so the next valid bar compares against the last valid one.
                if(double.IsNaN(high) || double.IsNaN(low) || double.IsNaN(close) || double.IsNaN(a))
                {
                    up.Add(double.NaN);
                    down.Add(double.NaN);
                    continue;
                }

                // With high 11, low 9, ATR 1 and multiplier 3, this gives a mid of 10, a basic
                // upper band of 13 and a basic lower band of 7.
                double mid = (high + low) / 2.0;
                double basicUpperBand = mid + multiplier * a;
                double basicLowerBand = mid - multiplier * a;
                int currentTrend;

                // The close is tested against the previous bar's final bands; while it stays
                // between them, the trend carries over.
                if(!double.IsNaN(previousFinalUpperBand) && close > previousFinalUpperBand)
                {
                    currentTrend = 1;
                }
                else if(!double.IsNaN(previousFinalLowerBand) && close < previousFinalLowerBand)
                {
                    currentTrend = -1;
                }
                else
                {
                    currentTrend = trend;
                }

                bool flippedDown = currentTrend < 0 && trend > 0;
                bool flippedUp = currentTrend > 0 && trend < 0;
                double finalUpperBand = basicUpperBand;
                double finalLowerBand = basicLowerBand;

                // Ratchet: in an uptrend the lower band may only rise, so a previous 7.5 holds
                // against a new 7; in a downtrend the upper band may only fall.
                if(currentTrend > 0 && !double.IsNaN(previousFinalLowerBand) && finalLowerBand < previousFinalLowerBand)
                {
                    finalLowerBand = previousFinalLowerBand;
                }

                if(currentTrend < 0 && !double.IsNaN(previousFinalUpperBand) && finalUpperBand > previousFinalUpperBand)
                {
                    finalUpperBand = previousFinalUpperBand;
                }

                // On the bar where the trend flips, the band that becomes active restarts from its
                // basic value instead of the ratcheted one.
                if(flippedDown)
                {
                    finalUpperBand = mid + multiplier * a;
                }

                if(flippedUp)
                {
                    finalLowerBand = mid - multiplier * a;
                }

                if(currentTrend == 1)
                {
                    up.Add(finalLowerBand);
                    down.Add(double.NaN);
                }
                else
                {
                    up.Add(double.NaN);
                    down.Add(finalUpperBand);
                }

                // The side that is not plotted keeps its basic value, which is the level a later
                // close must cross to flip the trend.
                previousFinalUpperBand = finalUpperBand;
                previousFinalLowerBand = finalLowerBand;
                trend = currentTrend;
            }

            UpLine.DataArray = up;
            DownLine.DataArray = down;
        }
    }

    [DataContract]
    public class SuperTrendParameters : PeriodParameters
    {
        private double multiplier = 3.0;

        /// <summary>
        /// Defaults to a period of 10 and a multiplier of 3.
        /// </summary>
        public SuperTrendParameters() : base(10) { }

        public SuperTrendParameters(int period, double multiplier) : base(period)
        {
            this.multiplier = multiplier;
        }

        [DataMember]
        public double Multiplier
        {
            get
            {
                return multiplier;
            }
            set
            {
                multiplier = value;
            }
        }

        public override string GetParamValueLabel()
        {
            // The defaults give "3,10", with the multiplier first.
            return string.Format("{0},{1}", Multiplier.ToString(), Period.ToString());
        }
    }
}
