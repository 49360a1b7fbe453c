/*
 * Plots a volume accumulation oscillator around a zero reference. For each bar it scales volume by
 * where the close sits within the high-low range, ((close − low) − (high − close)) / (high − low).
 * It smooths that series with two moving averages taken from VolumeAccumOscillatorParameters and
 * outputs the first average minus the second. The main line uses separate up and down colors.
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
  public class VolumeAccumulationOscillator : Study
  {
    public VolumeAccumulationOscillator()
    {
      this.Parameters = (StudyParameters) new VolumeAccumOscillatorParameters();
      this.DefaultScale = AspenScale.AspenScaleDecimal1;
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[2]
      {
        new StudyLine(Resources.Vao, 1.0, (ThemeColor) 16, PlotType.Line),
        (StudyLine) new HorizontalLine(Resources.Zero, 0.0, (ThemeColor) 11, DashStyles.Dash)
      });
      this.Lines[0].UseDownColor = true;
      this.Lines[0].Color = (ThemeColor) 9;
      this.Lines[0].DownColor = (ThemeColor) 13;
    }

    public override void Calculate(StudyCache cache)
    {
      this.Line.DataArray = VolumeAccumulationOscillator.Calculate(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, cache.VolumeSeries, (VolumeAccumOscillatorParameters) this.Parameters);
      Function.SetDisplayColor(this.Line, true, 0);
    }

    public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, IList<double> volumes, VolumeAccumOscillatorParameters parms)
    {
      // If any of the five inputs is missing, the result is null.
      if (highs == null || lows == null || (opens == null || closes == null) || volumes == null)
        return (IList<double>) null;
      // Processing stops at the shortest input series.
      int num1 = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count, volumes.Count);
      List<double> doubleList1 = new List<double>(num1);
      List<double> doubleList2 = new List<double>(num1);
      for (int index = 0; index < num1; ++index)
      {
        double num2 = highs[index];
        double num3 = lows[index];
        double num4 = opens[index];
        double num5 = closes[index];
        double num6 = volumes[index];
        double num7;
        if (!double.IsNaN(num2) && !double.IsNaN(num3) && (!double.IsNaN(num4) && !double.IsNaN(num5)) && !double.IsNaN(num6))
        {
          double num8 = num2 - num3;
          // Example: high 12, low 8, close 11, volume 100 gives (3 − 1) / 4 × 100 = 50. A zero
          // range yields 0 here.
          if (num8 != 0.0)
            num7 = (num5 - num3 - (num2 - num5)) / num8 * num6;
          else
            num7 = 0.0;
        }
        else
          num7 = double.NaN;
        doubleList1.Add(num7);
      }
      // Both averages use the same Delay, the larger of the two averages' delays.
      int delay = parms.Delay;
      IList<double> idoubleList1 = MovingAverage.CalculateMovingAverage((IList<double>) doubleList1, parms.AverageType1, parms.Period1, delay, parms.GapFill);
      IList<double> idoubleList2 = MovingAverage.CalculateMovingAverage((IList<double>) doubleList1, parms.AverageType2, parms.Period2, delay, parms.GapFill);
      // This loop reads index num1 − 1 from both averaged lists, so each must hold at least num1
      // entries.
      for (int index = 0; index < num1; ++index)
      {
        double num2 = idoubleList1[index];
        double num3 = idoubleList2[index];
        // A bar is NaN when either average is NaN; otherwise it gets the first average minus the
        // second.
        if (!double.IsNaN(num2) && !double.IsNaN(num3))
          doubleList2.Add(num2 - num3);
        else
          doubleList2.Add(double.NaN);
      }
      return (IList<double>) doubleList2;
    }
  }
}
