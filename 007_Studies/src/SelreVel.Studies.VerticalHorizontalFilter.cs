/*
 * Computes a vertical-horizontal filter over the close series with a default period of 28. The
 * numerator is the rolling highest close minus the rolling lowest close. The denominator is the
 * range sum of absolute close-to-close changes over the same period, built by comparing the closes
 * with a copy shifted back by one bar.
 */
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class VerticalHorizontalFilter : Study
  {
    public VerticalHorizontalFilter()
    {
      this.Parameters = (StudyParameters) new PeriodParameters(28);
      this.DefaultScale = AspenScale.AspenScaleDecimal2;
      this.Lines.Add(new StudyLine(Resources.Vhf, 1.0, (ThemeColor) 16, PlotType.Line));
    }

    public override void Calculate(StudyCache cache)
    {
      IList<double> closeSeries = cache.CloseSeries;
      // Without a close series, the line is cleared to null.
      if (closeSeries == null)
      {
        this.Line.DataArray = (IList<double>) null;
      }
      else
      {
        int period = ((PeriodParameters) this.Parameters).Period;
        int count = closeSeries.Count;
        List<double> source = Function.RMax(closeSeries, period);
        IList<double> rcol = Function.RMin(closeSeries, period);
        List<double> doubleList = new List<double>(count);
        IList<double> denominator1 = Function.Subtract((IList<double>) source, rcol);
        // The shifted copy begins with NaN because the first bar has no earlier close. Each later
        // slot holds the previous bar's close.
        doubleList.Add(double.NaN);
        for (int index = 1; index < count; ++index)
          doubleList.Add(closeSeries[index - 1]);
        // Since the first change is NaN, the per-bar changes start at the second bar.
        IList<double> denominator2 = Function.RangeSum(Function.Abs(Function.Subtract(closeSeries, (IList<double>) doubleList)), period);
        // Here denominator1 is the high-minus-low span, used as the numerator, and denominator2 is
        // the summed movement.
        IList<double> dataArray = Function.Divide(denominator1, denominator2);
        this.Line.DataArray = dataArray;
      }
    }
  }
}
