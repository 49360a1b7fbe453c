using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// The Positive Volume Index is designed to illustrate the impact of higher volume days on prices. 
    /// PVI assumes that on days with increases in volume, the "crowd" is active and prices are more likely to be influenced.
    /// </summary>
    [DataContract]
    public class PositiveVolumeIndex : Study
    {
        public PositiveVolumeIndex()
        {
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Resources.Pvi, 1, ThemeColor.Black, PlotType.Line));
        }

        public override int Delay { get { return 1; } }

        public override void Calculate(StudyCache cache)
        {
            var volumeSeries = cache.VolumeSeries;
            var closeSeries = cache.CloseSeries;

            if (volumeSeries == null || closeSeries == null)
            {
                Line.DataArray = null;
                return;
            }

            // Only bars present in both series are used; extra entries in the longer series are
            // dropped.
            int count = Math.Min(volumeSeries.Count, closeSeries.Count);
            List<double> pvi = new List<double>(count);
            double prevVolume = 0;     // volume[t-1]
            double prevClose = double.NaN;      // close[t-1]
            // The first valid bar has no previous close, so the index starts at 1.
            double currValue = 1;       // 1, First value in PVI calculation
            double prevValue = double.NaN;     // current pvi - calculated in loop

            for (int ii = 0; ii < count; ii++)
            {
                double currVolume = volumeSeries[ii];    // volume[t]
                double currClose = closeSeries[ii];      // close[t]

                // Bars with a NaN volume or close give NaN and leave the previous values
                // unchanged. The next valid bar is then compared with the last valid one.
                if (!double.IsNaN(currVolume) && !double.IsNaN(currClose))
                {
                    // The index moves only when volume rises and otherwise carries forward. For
                    // example, 1.0 with close 100 to 102 gives 1.02.
                    if (currVolume > prevVolume && !double.IsNaN(prevClose))
                        currValue = prevValue + ((currClose - prevClose) / prevClose) * prevValue;

                    prevClose = currClose;
                    prevVolume = currVolume;
                    prevValue = currValue;

                    pvi.Add(currValue);
                }
                else
                    pvi.Add(double.NaN);
            }
            Line.DataArray = pvi;
        }
    }
}
