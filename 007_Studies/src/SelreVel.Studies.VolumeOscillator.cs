/*
 * Plots the ratio of two moving averages of volume, with types and periods taken from
 * VolumeOscillatorParameters. Each bar divides the first average by the second and gives NaN when
 * either average is NaN or the second is zero. The dashed reference line sits at 1.0, the ratio
 * reached when both averages are equal.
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
  public class VolumeOscillator : Study
  {
    public VolumeOscillator()
    {
      this.Parameters = (StudyParameters) new VolumeOscillatorParameters();
      this.DefaultScale = AspenScale.AspenScaleDecimal2;
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[2]
      {
        new StudyLine(Resources.VolOsc, 1.0, (ThemeColor) 16, PlotType.Line),
        (StudyLine) new HorizontalLine(Resources.Zero, 1.0, (ThemeColor) 11, DashStyles.Dash)
      });
    }

    public override void Calculate(StudyCache cache)
    {
      IList<double> volumeSeries = cache.VolumeSeries;
      // Without volume data, the line is cleared to null.
      if (volumeSeries == null)
      {
        this.Line.DataArray = (IList<double>) null;
      }
      else
      {
        VolumeOscillatorParameters oscillatorParameters = (VolumeOscillatorParameters) this.Parameters;
        // Both averages share the parameters' Delay and GapFill; only their types and periods can
        // differ.
        IList<double> movingAverage1 = MovingAverage.CalculateMovingAverage(volumeSeries, oscillatorParameters.AverageType1, oscillatorParameters.Period1, oscillatorParameters.Delay, oscillatorParameters.GapFill);
        IList<double> movingAverage2 = MovingAverage.CalculateMovingAverage(volumeSeries, oscillatorParameters.AverageType2, oscillatorParameters.Period2, oscillatorParameters.Delay, oscillatorParameters.GapFill);
        // The output length is the shorter of the two averaged series.
        int num = Math.Min(movingAverage1.Count, movingAverage2.Count);
        List<double> doubleList = new List<double>(num);
        for (int index = 0; index < num; ++index)
        {
          double num1 = movingAverage1[index];
          double d = movingAverage2[index];
          // Example: a first average of 1500 and a second of 1000 give 1.5. A second average of 0
          // gives NaN, not an infinite value.
          if (!double.IsNaN(num1) && !double.IsNaN(d) && d != 0.0)
            doubleList.Add(num1 / d);
          else
            doubleList.Add(double.NaN);
        }
        this.Line.DataArray = (IList<double>) doubleList;
      }
    }
  }
}
