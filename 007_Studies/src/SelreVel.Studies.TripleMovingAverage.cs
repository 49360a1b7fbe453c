/*
 * Plots three moving averages of the closing price on the price chart. Each average has its own
 * type, period and shift, all read from TripleMovingAverageParameters. Calculate first picks an
 * input series for each line: the cache's close series when the shift is zero, or otherwise the
 * series GetDataSeries returns once the study's Shift has been set. It then runs each series
 * through MovingAverage.CalculateMovingAverage with one shared GapFill flag and stores the period
 * text on each line.
 */
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  [Overlay(true)]
  public class TripleMovingAverage : Study
  {
    public TripleMovingAverage()
    {
      this.Parameters = (StudyParameters) new TripleMovingAverageParameters();
      // The order of the lines fixes their indexes, and AverageLine1 to AverageLine3 read Lines[0]
      // to Lines[2], so adding, removing or reordering a line here changes which average each
      // accessor returns.
      this.Lines.AddRange((IEnumerable<StudyLine>) new StudyLine[3]
      {
        new StudyLine(Resources.Avg1, 1.0, (ThemeColor) 12, PlotType.Line),
        new StudyLine(Resources.Avg2, 1.0, (ThemeColor) 14, PlotType.Line),
        new StudyLine(Resources.Avg3, 1.0, (ThemeColor) 10, PlotType.Line)
      });
    }

    public StudyLine AverageLine1
    {
      get
      {
        return this.Lines[0];
      }
    }

    public StudyLine AverageLine2
    {
      get
      {
        return this.Lines[1];
      }
    }

    public StudyLine AverageLine3
    {
      get
      {
        return this.Lines[2];
      }
    }

    public override void Calculate(StudyCache cache)
    {
      TripleMovingAverageParameters movingAverageParameters = (TripleMovingAverageParameters) this.Parameters;
      List<IList<double>> ilistList = new List<IList<double>>();
      List<int> intList = new List<int>();
      // Shift1 to Shift3 are collected into a list so the loop below can look up the shift for
      // line index 0, 1 or 2.
      intList.Add(movingAverageParameters.Shift1);
      intList.Add(movingAverageParameters.Shift2);
      intList.Add(movingAverageParameters.Shift3);
      for (int index = 0; index < 3; ++index)
      {
        IList<double> idoubleList = cache.CloseSeries;
        // Shift is state on the study itself, and GetDataSeries is called after it is set, so it
        // is assigned again for each line. Once the loop ends it still holds Shift3.
        this.Shift = intList[index];
        // With a zero shift the loop keeps cache.CloseSeries as it is and does not call
        // GetDataSeries.
        if (this.Shift != 0)
          idoubleList = this.GetDataSeries(cache, DataSeries.Close);
        ilistList.Add(idoubleList);
      }
      // All three averages share the same GapFill flag; only the type and period differ from line
      // to line.
      this.AverageLine1.DataArray = MovingAverage.CalculateMovingAverage(ilistList[0], movingAverageParameters.AverageType1, movingAverageParameters.Period1, movingAverageParameters.GapFill);
      this.AverageLine2.DataArray = MovingAverage.CalculateMovingAverage(ilistList[1], movingAverageParameters.AverageType2, movingAverageParameters.Period2, movingAverageParameters.GapFill);
      this.AverageLine3.DataArray = MovingAverage.CalculateMovingAverage(ilistList[2], movingAverageParameters.AverageType3, movingAverageParameters.Period3, movingAverageParameters.GapFill);
      // ParmString gets the period as text, which for a whole double drops the decimals: a period
      // of 5.0 becomes "5".
      this.AverageLine1.ParmString = movingAverageParameters.Period1.ToString();
      this.AverageLine2.ParmString = movingAverageParameters.Period2.ToString();
      this.AverageLine3.ParmString = movingAverageParameters.Period3.ToString();
    }
  }
}
