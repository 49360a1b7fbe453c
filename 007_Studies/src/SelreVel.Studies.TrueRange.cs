/*
 * Works out, for each bar, the true range, true high and true low from the close, high and low
 * series. The instance Calculate passes the cache's series to the static Calculate. The returned
 * true range goes on the main Line, and the two out lists go on TrueHigh (Lines[1]) and TrueLow
 * (Lines[2]). The static method keeps the last valid close as it walks forward, and every bar is
 * measured against that prior close.
 */
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [Overlay(true)]
  [DataContract]
  public class TrueRange : Study
  {
    public TrueRange()
    {
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[3]
      {
        new StudyLine(Resources.TrueRange, 1.0, (ThemeColor) 16, PlotType.Line),
        new StudyLine(Resources.TrueHigh, 1.0, (ThemeColor) 16, PlotType.Line),
        new StudyLine(Resources.TrueLow, 1.0, (ThemeColor) 16, PlotType.Line)
      });
    }

    public StudyLine TrueHigh
    {
      get
      {
        return this.Lines[1];
      }
    }

    public StudyLine TrueLow
    {
      get
      {
        return this.Lines[2];
      }
    }

    public override void Calculate(StudyCache cache)
    {
      List<double> trueHighOutput;
      List<double> trueLowOutput;
      // The static method returns the true range; its two out lists come back filled only when all
      // three inputs are non-null.
      this.Line.DataArray = TrueRange.Calculate(cache.CloseSeries, cache.HighSeries, cache.LowSeries, out trueHighOutput, out trueLowOutput);
      this.TrueHigh.DataArray = trueHighOutput;
      this.TrueLow.DataArray = trueLowOutput;
    }

    public static List<double> Calculate(IList<double> closeInput, IList<double> highInput, IList<double> lowInput, out List<double> trueHighOutput, out List<double> trueLowOutput)
    {
      // Both out parameters are set to null first, so the early return below still leaves them
      // assigned.
      trueHighOutput = (List<double>) null;
      trueLowOutput = (List<double>) null;
      if (highInput == null || lowInput == null || closeInput == null)
        return (List<double>) null;
      // The loop runs only as far as the shortest input, so extra bars on a longer series are
      // ignored.
      int num = MathEx.Min(highInput.Count, lowInput.Count, closeInput.Count);
      List<double> doubleList1 = new List<double>(num);
      List<double> doubleList2 = new List<double>(num);
      List<double> doubleList3 = new List<double>(num);
      // d1 holds the most recent non-NaN close from an earlier bar. It stays NaN until the first
      // valid close has been seen.
      double d1 = double.NaN;
      for (int index = 0; index < num; ++index)
      {
        double num1 = closeInput[index];
        double num2 = highInput[index];
        double num3 = lowInput[index];
        double num4;
        if (double.IsNaN(num2) || double.IsNaN(num3))
        {
          num4 = double.NaN;
        }
        else
        {
          double num5 = num2 - num3;
          // Before any prior close exists, both gaps are NaN and are set to 0, so the true range
          // is just high minus low. Example: high 10, low 8, prior close 11 gives max(2, 1, 3) =
          // 3.
          double d2 = Math.Abs(num2 - d1);
          double d3 = Math.Abs(num3 - d1);
          if (double.IsNaN(d2))
            d2 = 0.0;
          if (double.IsNaN(d3))
            d3 = 0.0;
          num4 = MathEx.Max(num5, d2, d3);
        }
        // The true high is the larger of this high and the prior close, or the high alone when
        // there is no prior close yet. The true low uses the smaller value in the same way.
        doubleList2.Add(double.IsNaN(d1) ? num2 : Math.Max(num2, d1));
        doubleList3.Add(double.IsNaN(d1) ? num3 : Math.Min(num3, d1));
        doubleList1.Add(num4);
        // A NaN close does not replace d1, so the last valid close carries forward across gaps.
        if (!double.IsNaN(num1))
          d1 = num1;
      }
      trueHighOutput = doubleList2;
      trueLowOutput = doubleList3;
      return doubleList1;
    }
  }
}
