/*
 * Computes the Market Facilitation Index for each bar as the bar's high-low range divided by its
 * volume, scaled by 10,000,000, and plots it as a histogram. The output length is that of the
 * shortest of the three input series. A bar whose inputs are NaN, or whose volume is zero, yields
 * NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Utilities;
using SelreVel.Logging;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class MarketFacilitationIndex : Study
    {
        public MarketFacilitationIndex()
            : base()
        {
            DefaultScale = AspenScale.AspenScaleDecimal8;
            Lines.Add(new StudyLine(Studies.Properties.Resources.MktFI, 1, ThemeColor.Dark4, PlotType.Histogram));
        }

        public override void Calculate(StudyCache cache)
        {
            IList<double> high    = cache.HighSeries;
            IList<double> low     = cache.LowSeries;
            IList<double> volume  = cache.VolumeSeries;

            // If any input series is missing, the line is cleared rather than left with stale
            // values.
            if (high == null || low == null || volume == null)
            {
                Line.DataArray = null;
                return;
            }

            int minCnt = MathEx.Min(high.Count, low.Count, volume.Count);
            List<double> mfi = new List<double>(minCnt);
            for (int i = 0; i < minCnt; ++i)
            {
                double hi = high[i];
                double lo = low[i];
                double v = volume[i];

                double ans;
                if (!double.IsNaN(hi) && !double.IsNaN(lo) && !double.IsNaN(v) && v != 0)
                {
                    // For example, high 10.5, low 10.0 and volume 1,000,000 give 0.5 / 1,000,000 ×
                    // 10,000,000 = 5.
                    ans = (hi - lo) / v * 10000000;
                }
                else
                {
                    ans = double.NaN;
                }

                mfi.Add(ans);
            }

            Line.DataArray = mfi;
        }
    }
}
