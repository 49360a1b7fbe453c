/*
 * Plots an ultimate-oscillator line with reference lines at 70 and 30. For each bar, the buying
 * pressure is the close minus the true low. Over each of three periods, the buying pressure is
 * summed by range and divided by the true range summed the same way. The three ratios are weighted
 * 4, 2 and 1, averaged, and scaled by 100.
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
  public class UltimateOscillator : Study
  {
    public UltimateOscillator()
    {
      this.Parameters = (StudyParameters) new UltimateOscillatorParameters();
      this.DefaultScale = AspenScale.AspenScaleDecimal2;
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[3]
      {
        new StudyLine(Resources.UO, 1.0, (ThemeColor) 16, PlotType.Line),
        (StudyLine) new HorizontalLine(Resources.UpperLimit, 70.0, (ThemeColor) 11, DashStyles.Dash),
        (StudyLine) new HorizontalLine(Resources.LowerLimit, 30.0, (ThemeColor) 11, DashStyles.Dash)
      });
    }

    public override void Calculate(StudyCache cache)
    {
      IList<double> trueLowSeries = cache.TrueLowSeries;
      IList<double> closeSeries = cache.CloseSeries;
      IList<double> trueRangeSeries = cache.TrueRangeSeries;
      // If any of the three cached series is missing, the line is cleared to null.
      if (closeSeries == null || trueLowSeries == null || trueRangeSeries == null)
      {
        this.Line.DataArray = (IList<double>) null;
      }
      else
      {
        UltimateOscillatorParameters oscillatorParameters = (UltimateOscillatorParameters) this.Parameters;
        // The count comes only from the true low and close series; the true range series length
        // does not limit this loop.
        int count = Math.Min(trueLowSeries.Count, closeSeries.Count);
        List<double> doubleList1 = new List<double>(count);
        for (int index = 0; index < count; ++index)
        {
          // A NaN in either input makes that bar's buying pressure NaN.
          if (double.IsNaN(trueLowSeries[index]) || double.IsNaN(closeSeries[index]))
            doubleList1.Add(double.NaN);
          else
            doubleList1.Add(closeSeries[index] - trueLowSeries[index]);
        }
        // Although named denominator1 to denominator3, these hold the ratios for Period1, Period2
        // and Period3.
        IList<double> denominator1 = (IList<double>) Function.Divide((IList<double>) Function.RangeSum((IList<double>) doubleList1, oscillatorParameters.Period1), (IList<double>) Function.RangeSum(trueRangeSeries, oscillatorParameters.Period1));
        IList<double> denominator2 = (IList<double>) Function.Divide((IList<double>) Function.RangeSum((IList<double>) doubleList1, oscillatorParameters.Period2), (IList<double>) Function.RangeSum(trueRangeSeries, oscillatorParameters.Period2));
        IList<double> denominator3 = (IList<double>) Function.Divide((IList<double>) Function.RangeSum((IList<double>) doubleList1, oscillatorParameters.Period3), (IList<double>) Function.RangeSum(trueRangeSeries, oscillatorParameters.Period3));
        // This computes 4 × ratio1 + 2 × ratio2 + ratio3, so the shortest period carries the most
        // weight.
        IList<double> numerator = Function.Add((IList<double>) Function.Add((IList<double>) Function.Multiply((IList<double>) denominator1, 4.0), (IList<double>) Function.Multiply(denominator2, 2.0)), denominator3);
        // Dividing by 7, the sum of the weights, keeps the result between the ratios. If all three
        // ratios are 0.5, then (2 + 1 + 0.5) / 7 × 100 = 50.
        this.Line.DataArray = Function.Multiply((IList<double>) Function.Divide(numerator, 7.0), 100.0);
      }
    }
  }
}
