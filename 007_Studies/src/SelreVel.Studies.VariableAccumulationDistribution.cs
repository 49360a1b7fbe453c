/*
 * Plots a variable accumulation/distribution line around a zero reference. For each bar it scales
 * volume by (close − open) / (high − low), or takes the raw volume when the range is zero, and
 * gives NaN if any input is NaN. A simple moving average over the period (default 10) smooths the
 * result, using the delay and gap-fill settings from PeriodParameters. The main line uses separate
 * up and down colors.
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
  public class VariableAccumulationDistribution : Study
  {
    public VariableAccumulationDistribution()
    {
      this.Parameters = (StudyParameters) new PeriodParameters(10);
      this.DefaultScale = AspenScale.AspenScaleDecimal1;
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[2]
      {
        new StudyLine(Resources.Vad, 1.0, (ThemeColor) 16, PlotType.Line),
        (StudyLine) new HorizontalLine(Resources.Zero, 0.0, (ThemeColor) 11, DashStyles.Dash)
      });
      // Lines[0] is the value line; turning on UseDownColor lets it show DownColor in place of
      // Color for some bars.
      this.Lines[0].UseDownColor = true;
      this.Lines[0].Color = (ThemeColor) 9;
      this.Lines[0].DownColor = (ThemeColor) 13;
    }

    public override void Calculate(StudyCache cache)
    {
      PeriodParameters parameters = (PeriodParameters) this.Parameters;
      this.Line.DataArray = VariableAccumulationDistribution.Calculate(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, cache.VolumeSeries, parameters.Period, parameters.Delay, parameters.GapFill);
      Function.SetDisplayColor(this.Line, true, 0);
    }

    public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> opens, IList<double> closes, IList<double> volumes, int period, int delay, bool gapFill)
    {
      if (highs == null || lows == null || (opens == null || closes == null) || volumes == null)
        return (IList<double>) null;
      // Bars beyond the shortest of the five input series are ignored.
      int num = MathEx.Min(highs.Count, lows.Count, opens.Count, closes.Count, volumes.Count);
      List<double> doubleList = new List<double>(num);
      for (int index = 0; index < num; ++index)
      {
        double num1 = highs[index];
        double num2 = lows[index];
        double num3 = opens[index];
        double num4 = closes[index];
        double num5 = volumes[index];
        double num6;
        if (!double.IsNaN(num1) && !double.IsNaN(num2) && (!double.IsNaN(num3) && !double.IsNaN(num4)) && !double.IsNaN(num5))
        {
          double num7 = num1 - num2;
          // Example: open 10, close 11, high 12, low 9, volume 300 gives (1/3) × 300 = 100. A zero
          // range, such as high = low = 10 with volume 500, yields the full 500.
          if (num7 != 0.0)
            num6 = (num4 - num3) / num7 * num5;
          else
            num6 = num5;
        }
        else
          num6 = double.NaN;
        doubleList.Add(num6);
      }
      // The integer period is converted to a double for the moving average. The average type is
      // always Simple here, whatever other settings exist.
      return MovingAverage.CalculateMovingAverage((IList<double>) doubleList, MovingAverageType.Simple, (double) period, delay, gapFill);
    }
  }
}
