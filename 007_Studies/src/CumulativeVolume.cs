/*
 * Builds a running total in which each bar adds its close change multiplied by its volume. The
 * total is plotted on one integer-scaled line with a one-bar delay.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class CumulativeVolume : Study
    {
        public CumulativeVolume()
        {
            this.DefaultScale = AspenScale.AspenScaleInteger;
            this.Lines.Add(new StudyLine(Studies.Properties.Resources.Cvl, 1, (ThemeColor)16, PlotType.Line));
        }

        public override int Delay
        {
            get { return 1; }
        }

        #region Calculation


        public override void Calculate(StudyCache cache)
        {
            this.Line.DataArray = Calculate(cache.CloseSeries, cache.VolumeSeries);
          
        }


        public static IList<double> Calculate(IList<double> closes, IList<double> volumes)
        {
            if (closes == null || volumes == null)
            {
                return null;
            }

            int count = closes.Count;
            var cvl = new List<double>(count);
            // previousClose starts at 0, so the first valid bar adds its whole close times volume:
            // close 10 with volume 500 adds 5000.
            double previousClose = 0;
            double cumulativeVolume = 0;
            // The loop length comes from closes alone, so volumes must have at least as many
            // entries.
            for (int index = 0; index < count; index++)
            {
                double close = closes[index];
                double volume = volumes[index];
                // A NaN bar outputs NaN but leaves both the running total and previousClose
                // unchanged. The next valid bar is therefore measured against the last valid
                // close.
                if (!double.IsNaN(close) && !double.IsNaN(volume))
                {
                    cumulativeVolume += (close - previousClose) * volume;
                    previousClose = close;
                    cvl.Add(cumulativeVolume);
                }
                else
                {
                    cvl.Add(double.NaN);
                }
            }
            return cvl;
        }
        #endregion Calculation
    }
}
