/*
 * Builds Heikin Ashi candles from the cache's high, low, open and close series and hands them to
 * the inherited candle lines for drawing. Calculate checks the four source series and calls the
 * static CalculateHeikinAshiStudy, which builds four new lists in one pass. Calculate then swaps
 * those lists into High, Low, Open and Close. When ShowActualPrice is on, it also points the line
 * at index 4 at the raw close series. Each smoothed open depends on the previous smoothed bar, so
 * the whole series is rebuilt from the first bar on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// This candle study takes the provided data (open, high, low, close), 
    /// and calculates the Heikin Ashi candle results.
    /// </summary>
    [DataContract]
    public class HeikinAshiStudy : CandleStudy
    {
        /// <summary>
        /// Position of the actual-price line in Lines; ActualPrice, and through it Calculate, read
        /// the line at this index.
        /// </summary>
        private static int LAST_PRICE = 4;
        public HeikinAshiStudy()
        {
            Parameters = new HeikinAshiStudyParameters();

            // add lines
            Lines.Add(new StudyLine(Resources.PriceHighLight, 1, ThemeColor.Black, PlotType.NotDrawn));

            // Adjust colors to our colors
            ShadowColor = ThemeColor.Candle_Sm;
            UpColor = ThemeColor.Candle_Up;
            DownColor = ThemeColor.Candle_Down;                     
        }

        public StudyLine ActualPrice
        {
            // Yields null when Lines has fewer than five entries, so the ShowActualPrice branch in
            // Calculate needs that fifth line to be present.
            get { return Lines.Count > LAST_PRICE ? Lines[LAST_PRICE] : null; }
        }

        public override void Calculate(StudyCache cache)
        {
            var highArray = cache.HighSeries;
            var lowArray = cache.LowSeries;
            var openArray = cache.OpenSeries;
            var closeArray = cache.CloseSeries;

            // CalculateHeikinAshiStudy dereferences all four series without checks, so this guard
            // must stay ahead of the call; on a missing series the previous output is left as it
            // was.
            if (highArray == null || lowArray == null || 
                openArray == null || closeArray == null)
            {
                return;
            }

            IList<double> haHigh, haLow, haOpen, haClose;
            CalculateHeikinAshiStudy(cache, out haHigh, out haLow, out haOpen, out haClose);

            // Clear empties the previously assigned list objects in place, so any other holder of
            // those same lists sees them empty before the fresh lists replace them below.
            if (High.DataArray != null && High.DataArray.Count > 0)
                High.DataArray.Clear();
            if (Low.DataArray != null && Low.DataArray.Count > 0)
                Low.DataArray.Clear();
            if (Open.DataArray != null && Open.DataArray.Count > 0)
                Open.DataArray.Clear();
            if (Close.DataArray != null && Close.DataArray.Count > 0)
                Close.DataArray.Clear();
            High.DataArray = haHigh;
            Low.DataArray = haLow;
            Open.DataArray = haOpen;
            Close.DataArray = haClose;

            if (((HeikinAshiStudyParameters)Parameters).ShowActualPrice)
            {
                // The raw close list itself is assigned, so this line carries real closes beside
                // the smoothed candles.
                ActualPrice.DataArray = cache.CloseSeries;
            }            
        }

        public static void CalculateHeikinAshiStudy(StudyCache cache,
            out IList<double> highArray, out IList<double> lowArray,
            out IList<double> openArray, out IList<double> closeArray)
        {
            // Source arrays that will be used to produce CandleStudy arrays.
            var srcHighArray = cache.HighSeries;
            var srcLowArray = cache.LowSeries;
            var srcOpenArray = cache.OpenSeries;
            var srcCloseArray = cache.CloseSeries;

            // Output length is the shortest of the four source series, so extra trailing bars in a
            // longer series are ignored.
            int count = Math.Min(srcHighArray.Count, srcLowArray.Count);
            count = Math.Min(count, srcOpenArray.Count);
            count = Math.Min(count, srcCloseArray.Count);
            
            highArray = new List<double>(count);
            lowArray = new List<double>(count);
            openArray = new List<double>(count);
            closeArray = new List<double>(count);
                        
            double srcHigh, srcLow, srcOpen, srcClose;
            double haHigh = double.NaN, haLow = double.NaN, haOpen = double.NaN, haClose = double.NaN;
            double lastOpen = double.NaN, lastClose = double.NaN;
            for (int idx = 0; idx < count; idx++)
            {
                srcHigh = srcHighArray[idx];
                srcLow = srcLowArray[idx];
                srcOpen = srcOpenArray[idx];
                srcClose = srcCloseArray[idx];

                // A bar with any NaN input yields NaN in all four outputs, and because lastOpen
                // and lastClose then take those NaNs, the next valid bar restarts with its own
                // source open.
                if (double.IsNaN(srcHigh) || double.IsNaN(srcLow) ||
                    double.IsNaN(srcOpen) || double.IsNaN(srcClose))
                {
                    haHigh = double.NaN;
                    haLow = double.NaN;
                    haClose = double.NaN;
                    haOpen = double.NaN;
                }
                else
                {
                    // Example: a first bar O=10 H=12 L=9 C=11 gives close 42/4 = 10.5, open 10,
                    // high 12, low 9; a following bar O=11 H=13 L=10 C=12 gives close 11.5, open
                    // (10+10.5)/2 = 10.25, high 13, low 10.
                    haClose = (srcOpen + srcHigh + srcLow + srcClose) / 4;
                    if (double.IsNaN(lastOpen) || double.IsNaN(lastClose))
                        haOpen = srcOpen;
                    else 
                        haOpen = (lastOpen + lastClose)/2;
                    // High and low are widened to take in the smoothed open and close, so the wick
                    // spans the body.
                    haHigh = MathEx.Max(srcHigh, haOpen, haClose);
                    haLow = MathEx.Min(srcLow, haOpen, haClose);
                }
                lastClose = haClose;
                lastOpen = haOpen;
                highArray.Add(haHigh);
                lowArray.Add(haLow);
                openArray.Add(haOpen);
                closeArray.Add(haClose);
            }
        }        
    }

    public class HeikinAshiStudyParameters : StudyParameters
    {
        /// <summary>
        /// Defaults to true, so Calculate fills the actual-price line unless this is turned off.
        /// </summary>
        private bool showActualPrice = true;
        [DataMember]
        public bool ShowActualPrice
        {
            get { return showActualPrice; }
            set { showActualPrice = value; }
        }

        public override string GetParamValueLabel()
        {
            // Return empty, because we do not have any parameters in the parameters
            // link for this study.
            return "";
        }

    }
}
