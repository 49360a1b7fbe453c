using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  /// <summary>
  /// This is an overlay with three dot lines. Each line is reset to all NaN, and only the last
  /// valid bar gets a value.
  /// </summary>
  [DataContract]
  [Overlay(true)]
  public class MovingAverageHeikinAshi : Study
  {
    private const int DIRECTION_DOWN = 1;
    private const int DIRECTION_UP = 2;
    /// <summary>
    /// SIGNAL_NONE also means "no direction yet" and "flat bar, open equals close".
    /// </summary>
    private const int SIGNAL_UP = 1;
    private const int SIGNAL_DOWN = 2;
    private const int SIGNAL_NONE = 3;
    private const bool PRINT = false;

    #region Public Properties

    /// <summary>
    /// The line that represents the Current HA Bars.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine CurrentHABars { get { return Lines[0]; } }

    /// <summary>
    /// The line that represents the Average HA Bars.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine AverageHABars { get { return Lines[1]; } }

    /// <summary>
    /// The line that represents the Signal Cross Count.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine SignalCrossCount { get { return Lines[2]; } }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor for the MovingAverageHeikinAshi.
    /// </summary>
    public MovingAverageHeikinAshi() : base()
    {
      this.DefaultScale = Core.API.Price.AspenScale.AspenScaleInteger;
      this.Parameters = new MovingAverageHeikinAshiParameters();

      Lines.AddRange(new StudyLine[]
      {
        new StudyLine(Studies.Properties.Resources.CurrentHABars,  1, Windows.Media.ThemeColor.StudyColor1, PlotType.Dots),
        new StudyLine(Studies.Properties.Resources.AverageHABars,  1, Windows.Media.ThemeColor.StudyColor5, PlotType.Dots),
        new StudyLine(Studies.Properties.Resources.SignalCrossCount, 1, Windows.Media.ThemeColor.StudyColor3, PlotType.Dots),
      });
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Abstract method used to calculate a study based on the TimeSeriesCache information.
    /// </summary>
    /// <param name="cache"></param>
    public override void Calculate(StudyCache cache)
    {
      try
      {
        var highArray = cache.HighSeries;
        var lowArray = cache.LowSeries;
        var openArray = cache.OpenSeries;
        var closeArray = cache.CloseSeries;
        var timeArray = cache.TimeSeries;
        MovingAverageHeikinAshiParameters movingAverageHeikinAshiParameters = this.Parameters as MovingAverageHeikinAshiParameters;

        // TimeFrame is set before the data check, so the label follows the bar width even when
        // there is nothing to plot.
        movingAverageHeikinAshiParameters.TimeFrame = cache.BarWidth.ToString();  

        // This returns before the lines are reset, so they keep the arrays they held before.
        if ((null == highArray) || (null == lowArray) ||
            (null == openArray) || (null == closeArray) ||
            (null == timeArray) ||
            ((highArray.Count == 0) || (lowArray.Count == 0) ||
            (openArray.Count == 0) || (closeArray.Count == 0) ||
            (timeArray.Count == 0)))
          return;

        var currentBarWidthType = cache.BarWidth.WidthType;
        var currentBarWidth = cache.BarWidth.BarWidth;

        var enableTimeRequirement = true;

        // Minute bars under 120 and range bars skip the Heikin Ashi counts. On a 60-minute chart,
        // CurrentHABars and AverageHABars stay all NaN.
        if (((currentBarWidthType == Core.API.TSC.BarWidthVal.BarWidthType.Minutes) && (currentBarWidth < 120)) ||
            (currentBarWidthType == Core.API.TSC.BarWidthVal.BarWidthType.Ranges))
        {
          enableTimeRequirement = false;
        }

        // All three lines are sized to the open series. Later index writes assume the other series
        // line up with it.
        var arrayCount = openArray.Count;

        CurrentHABars.DataArray =
          Enumerable.Repeat(double.NaN, arrayCount).ToList();
        AverageHABars.DataArray =
          Enumerable.Repeat(double.NaN, arrayCount).ToList();
        SignalCrossCount.DataArray =
          Enumerable.Repeat(double.NaN, arrayCount).ToList();

        IList<double> haHighs;
        IList<double> haLows;
        IList<double> haOpens;
        IList<double> haCloses;

        HeikinAshiStudy.CalculateHeikinAshiStudy(cache, out haHighs,
          out haLows, out haOpens, out haCloses);

        if (enableTimeRequirement)
        {
          this.CalculateHeikinAshiBars(haOpens, haCloses, timeArray,
            movingAverageHeikinAshiParameters.Months);
        }

        // The close-vs-average count runs for every bar width, using the close series that
        // GetDataSeries returns.
        this.CalculateCloseCrossMAV(GetDataSeries(cache, DataSeries.Close));

        if (haHighs != null)
        {
          haHighs.Clear();
          haHighs = null;
        }

        if (haLows != null)
        {
          haLows.Clear();
          haLows = null;
        }

        if (haOpens != null)
        {
          haOpens.Clear();
          haOpens = null;
        }

        if (haCloses != null)
        {
          haCloses.Clear();
          haCloses = null;
        }
      }
      catch (Exception ex)
      {
        // Any exception is only written to the console. The lines keep whatever was assigned
        // before the failure.
        Console.WriteLine("[MAVHA] Calculate error:{0}", ex.Message);
      }
    }

    /// <summary>
    /// Calculates the Heikin Ashi bars, based on number of months of data
    /// needed.
    /// </summary>
    /// <param name="openArray"> The HA open array.
    /// <param name="closeArray"> The HA close array.
    /// <param name="timeArray"> The array of times used in the cache.
    /// <param name="months"> The number of months to use for data. If the 
    /// user changes between months, for example 6 month HA to 1 month HA,
    /// it will recalculate the HA data, and display the data restricted to
    /// the new month time frame.
    /// </param>
    private void CalculateHeikinAshiBars(
      IList<double> openArray,
      IList<double> closeArray,
      IList<DateTime> timeArray,
      int months)
    {
      try
      {
        // Counting ends at the last bar whose HA open is a number.
        var index = openArray.Count - 1;

        while ((index > -1) && (double.IsNaN(openArray[index])))
        {
          index--;
        }

        if (index < 0) return;

        var currentDirectionCount = 0;
        var signalCrossCount = 0;
        var previousTime = timeArray[index];
        // The window starts the given number of months before that bar's time; the default is six.
        var monthTimeFrameTime = previousTime.AddMonths(-months);
        var currentIndex = index - 1;
        var indexMinus1 = currentIndex;

        // This walks back while bars are still inside the window. The bar before the last is
        // always included, even when it falls outside. A single valid bar makes currentIndex -1,
        // and nothing is written.
        while ((indexMinus1 > -1) &&
          (timeArray[indexMinus1] >= monthTimeFrameTime))
        {
          currentIndex = indexMinus1--;
        }

        if (currentIndex < 0) return;

        var currentDirection = SIGNAL_NONE;
        var upBarCountList = new List<int>();
        var downBarCountList = new List<int>();
        var currentDirectionTempCount = 0;
       
        // This scans forward and splits the bars into runs of up or down HA bodies. NaN bars are
        // skipped. Flat bars lengthen the current run, but flat bars before the first up or down
        // bar are dropped.
        for (var i = currentIndex; i <= index; i++)
        {
          if (!double.IsNaN(openArray[i]) & !double.IsNaN(closeArray[i]))
          {
            var next = SIGNAL_NONE;

            if (openArray[i] > closeArray[i])
            {
              next = SIGNAL_DOWN;
            }
            else if (openArray[i] < closeArray[i])
            {
              next = SIGNAL_UP;
            }

            if (next == SIGNAL_NONE)
            {
              currentDirectionTempCount++;
            }
            else if (next == currentDirection)
            {
              currentDirectionTempCount++;
            }
            else
            {
              // Only a finished run is recorded. The run still open at the last bar is left out of
              // the averages.
              if (currentDirection == SIGNAL_UP)
              {
                upBarCountList.Add(currentDirectionTempCount);
              }
              else if (currentDirection == SIGNAL_DOWN)
              {
                downBarCountList.Add(currentDirectionTempCount);
              }

              currentDirection = next;
              currentDirectionTempCount = 1;
            }
          }
        }

        // Example: runs up 3, down 2, up 4, and then a current down run of 5. This writes -5 and
        // an average of 2. Two finished down runs of 2 and 3 would give ceiling(2.5) = 3.
        currentDirectionCount = currentDirectionTempCount;

        if (currentDirection == SIGNAL_DOWN)
        {
          currentDirectionCount *= (-1);

          if (downBarCountList.Count > 0)
          {
            signalCrossCount =
               (int)Math.Ceiling(downBarCountList.Average());
          }
        }
        else if ((currentDirection == SIGNAL_UP) &&
                (upBarCountList.Count > 0))
        {
          signalCrossCount =
            (int)Math.Ceiling(upBarCountList.Average());
        }

        // Only the last valid bar gets a value. This assumes the HA series has the same length as
        // the cache.
        this.CurrentHABars.DataArray[index] = currentDirectionCount;
        this.AverageHABars.DataArray[index] = signalCrossCount;

        if (upBarCountList != null)
        {
          upBarCountList.Clear();
          upBarCountList = null;
        }

        if (downBarCountList != null)
        {
          downBarCountList.Clear();
          downBarCountList = null;
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("[MAVHA] ProcessHeikinAshiBodyColor error:{0}",
          ex.Message);
      }
    }

    /// <summary>
    /// Calculates the cross of the moving average, using close MAV
    /// and the close.
    /// </summary>
    /// <param name="closeArray"> The close array.</param>
    private void CalculateCloseCrossMAV(IList<double> closeArray)
    {
      try
      {
        var index = closeArray.Count - 1;

        while ((index > -1) && (double.IsNaN(closeArray[index])))
        {
          index--;
        }

        if (index < 0) return;
        
        // The comparison is always against a 20-period simple average, whatever the parameters
        // say.
        var movingAverageArray =
          MovingAverage.CalculateMovingAverage(closeArray,
          MovingAverageType.Simple, 20, false);

        var currentCloseCrossCount = 0;
        var currentCloseCrossDirection = SIGNAL_NONE;

        // This walks back from the last valid close and counts bars on the same side of the
        // average. It stops at the first NaN, including the average's warm-up, or at the first bar
        // on the other side. A close equal to the average adds to the count without setting a
        // side.
        for (var i = index; i >= 0; i--)
        {
          if (double.IsNaN(closeArray[i]) ||
            double.IsNaN(movingAverageArray[i]))
          {
            break;
          }

          var nextDirection = SIGNAL_NONE;

          if (closeArray[i] > movingAverageArray[i])
          {
            nextDirection = SIGNAL_UP;
          }
          else if (closeArray[i] < movingAverageArray[i])
          {
            nextDirection = SIGNAL_DOWN;
          }

          if (nextDirection == SIGNAL_NONE)
          {
            currentCloseCrossCount++;
          }
          else if (currentCloseCrossDirection == SIGNAL_NONE)
          {
            currentCloseCrossDirection = nextDirection;
            currentCloseCrossCount++;
          }
          else if (currentCloseCrossDirection != nextDirection)
          {
            break;
          }
          else
          {
            currentCloseCrossCount++; ;
          }
        }

        // Example: the last 4 closes are above the average and the fifth is below, which gives 4.
        // If they were below, it would give -4.
        if (currentCloseCrossDirection == SIGNAL_DOWN)
        {
          currentCloseCrossCount *= (-1);
        }

        SignalCrossCount.DataArray[index] = currentCloseCrossCount;

        if (movingAverageArray != null)
        {
          movingAverageArray.Clear();
          movingAverageArray = null;
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("[MAVHA] CalculateCloseCrossMAV error:{0}",
          ex.Message);
      }
    }

    #endregion
  }

  #region Parameters Class Implementation

  /// <summary>
  /// Parameters for the MovingAverageHeikinAshi
  /// </summary>
  public class MovingAverageHeikinAshiParameters : StudyParameters
  {
    #region Private Variables

    private int months = 6;
    /// <summary>
    /// This stays null until Calculate first runs, so the label is null before then.
    /// </summary>
    private string timeFrame;

    #endregion

    #region Public Properties

    /// <summary>
    /// The number of months for timeframe evaluation.
    /// </summary>
    [DataMember]
    public int Months
    {
      get
      {
        return this.months;
      }

      set
      {
        this.months = value;
      }
    }

    /// <summary>
    /// Returns the current timeframe for calculation. This information
    /// is for display of the current timeframe of calculation. The
    /// image of the studies parameters, useful information to 
    /// show the user in the study's information bar.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public string TimeFrame
    {
      get
      {
        return this.timeFrame;
      }

      set
      {
        this.timeFrame = value;
      }
    }

    /// <summary>
    /// The constructor for the parameters class.
    /// </summary>
    public MovingAverageHeikinAshiParameters() : base()
    {
    }

    #endregion

    /// <summary>
    /// Gets the param value label string. Used to add/modify the 
    /// appearance of the studies parameter image.
    /// </summary>
    /// <returns> A string that will be appended to the studies label. </returns>
    public override string GetParamValueLabel()
    {
      // The label is only the bar-width text that Calculate stores, not Months.
      return this.timeFrame;
    }
  }
  #endregion
}
