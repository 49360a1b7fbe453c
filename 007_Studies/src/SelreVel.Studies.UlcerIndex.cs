/*
 * Computes an ulcer-index style line from the price series chosen in UlcerIndexParameters. For
 * each bar it walks back over a window of period+1 bars, tracking the highest value met so far in
 * the walk. It sums the squared percentage drop of each bar below that running peak, divides by
 * the period and takes the square root.
 */
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class UlcerIndex : Study
  {
    public UlcerIndex()
    {
      this.Parameters = (StudyParameters) new UlcerIndexParameters();
      this.DefaultScale = AspenScale.AspenScaleDecimal2;
      this.Lines.Add(new StudyLine(Resources.UI, 1.0, (ThemeColor) 16, PlotType.Line));
    }

    public override void Calculate(StudyCache cache)
    {
      UlcerIndexParameters ulcerIndexParameters = (UlcerIndexParameters) this.Parameters;
      // The Price setting picks the series. If the cache has no such series, the line is cleared
      // to null.
      IList<double> dataSeries = cache.GetDataSeries((Study) this, ulcerIndexParameters.Price);
      if (dataSeries == null)
      {
        this.Line.DataArray = (IList<double>) null;
      }
      else
      {
        int period = ulcerIndexParameters.Period;
        double num1 = (double) period;
        int count = dataSeries.Count;
        List<double> doubleList = new List<double>(count);
        for (int index1 = 0; index1 < count; ++index1)
        {
          double num2 = dataSeries[index1];
          double num3 = 0.0;
          double num4 = num2;
          int num5 = 0;
          // A NaN bar always produces NaN and skips the window walk.
          if (double.IsNaN(num2))
          {
            doubleList.Add(double.NaN);
          }
          else
          {
            // The walk starts at the current bar and steps back. It covers period+1 bars, extends
            // by one more bar for each NaN it skips, and stops at index 0.
            for (int index2 = index1; index2 >= 0 && index2 >= index1 - (period + num5); --index2)
            {
              num2 = dataSeries[index2];
              if (double.IsNaN(num2))
              {
                ++num5;
              }
              else
              {
                // The peak is the highest value between this bar and the current bar. A bar at or
                // below the peak adds its squared percent drop; the current bar itself adds 0.
                // Example with period 1, closes 8 then 10: the current bar 10 adds 0, then 8 adds
                // ((10-8)/10*100)^2 = 400, giving sqrt(400/1) = 20.
                if (num2 > num4 && num2 != 0.0)
                  num4 = num2;
                else
                  num3 += Math.Pow((num4 - num2) / num4 * 100.0, 2.0);
              }
            }
            // The sum is divided by the period, not by the number of terms added.
            doubleList.Add(Math.Sqrt(num3 / num1));
          }
        }
        this.Line.DataArray = (IList<double>) doubleList;
      }
    }
  }
}
