/*
 * Plots the spread between the chart symbol and a second symbol: at each bar, the chart close
 * minus the second symbol's close at the same time, optionally expressed as a percentage of the
 * second close. Calculate first keeps the internal time-series source (FirstTSC) watching the
 * instrument named by BaseSymbol. It then copies over any change in data rules, bar width or bar
 * window. Only when nothing had to change, and DataReady holds for the extra symbol, does it call
 * CalculateSpread and set the line colors. The cache seen last is kept as the target for the
 * recalculation requests made by ResetExtraSymbol and OnDataChanged.
 */
using SelreVel.Logging;
using System;
using System.Collections.Generic;

using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
  public class Spread : StudyMultipleTSC
  {
    /// <summary>
    /// Assigned at the start of each Calculate. From that point on it is the current cache, and
    /// later it is the one notified through OnCacheInsideStudyChg.
    /// </summary>
    private StudyCache previousCache;

    /// <summary>
    /// Price fields FirstTSC is asked to supply for the watched second instrument.
    /// </summary>
    private static Core.API.TSC.TSCDescriptor[] Descriptors =
    {
      Core.API.TSC.TSCDescriptor.HIGH,
      Core.API.TSC.TSCDescriptor.LOW,
      Core.API.TSC.TSCDescriptor.LAST,
      Core.API.TSC.TSCDescriptor.OPEN
    };

    /// <summary>
    /// Constructor for the SPREAD.
    /// </summary>
    public Spread()
      : base()
    {
      this.Parameters = new SpreadParameters();

      // Lines[0] is the spread, which SpreadLine returns. Lines[1] is a fixed dashed line at 0.0.
      Lines.AddRange(new StudyLine[]
      {
        new StudyLine(Studies.Properties.Resources.Sprd, 1.0, ThemeColor.StudyColor10,
          PlotType.Line),
        new HorizontalLine(Studies.Properties.Resources.Zero, 0.0,
          ThemeColor.StudyColor11, DashStyles.Dash)
      });

      // Gain and loss colors let values on either side of zero plot in different colors.
      Lines[0].UseDownColor = true;
      Lines[0].Color = ThemeColor.GainLossColor1;
      Lines[0].DownColor = ThemeColor.GainLossColor2;
    }

    /// <summary>
    /// Gets the calculated result.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine SpreadLine { get { return Lines[0]; } }

    /// <summary>
    /// Calculates the Spread based on previous bar data
    /// </summary>
    /// <param name="cache">The current cache data.</param>
    public override void Calculate(StudyCache cache)
    {
      try
      {
        var parameter = Parameters as SpreadParameters;
        // Captured before previousCache is overwritten; it is 0 on the first call, so no bar-back
        // recalculation happens then.
        var previousBarBackCount = previousCache != null ? 
          previousCache.ActualBarBacks : 0;
        previousCache = cache;

        if (FirstTSC == null)
        {
          CreateInternalTSC(cache);
        }

        // Symbol follows the chart's own instrument, the side the second close is subtracted from.
        if (cache.Instrument != null && cache.Instrument.Symbol != parameter.Symbol)
        {
          parameter.Symbol = cache.Instrument.Symbol;
        }

        var resetFirstSymbol = false;

        // A missing instrument, or one whose symbol differs from BaseSymbol (that is,
        // ExtraSymbol), triggers a fresh lookup. The old one is unwatched and its DB cache removed
        // first, and its symbol is kept in PreviousExtraSymbol.
        if (FirstInst == null)
        {
          resetFirstSymbol = true;
        }
        else if (FirstInst.Symbol != parameter.BaseSymbol)
        {
          if (FirstTSC != null)
          {
            FirstTSC.EndWatching(FirstInst);

            RemoveDbCache(FirstInst.Symbol);
          }

          parameter.PreviousExtraSymbol = FirstInst.Symbol;
          FirstInst = null;

          resetFirstSymbol = true;
        }

        if (resetFirstSymbol)
        {
          var symbol = cache.InstHandler.FindInstrument(parameter.BaseSymbol);

          // On a failed lookup FirstInst stays null, so the next Calculate tries again.
          if (symbol != null)
          {
            // Setup the 1st symbol.
            FirstInst = symbol;
            // Under EnableTSE, the extra symbol's DB cache and its data request are restored right
            // after watching begins, as the existing comment says for a study loaded from file.
            FirstTSC.StartWatching(FirstInst, Descriptors);

            // Restore the Extra Symbol here, when it Loading from file.
            if (cache.EnableTSE)
            {
              InitialAddDBCacheExtraSymbol(parameter.ExtraSymbol);
              RequetTSSExtraSymbolOnPropertyChanged(cache, parameter.ExtraSymbol);
            }
          }
        }

        var shouldCalculate = false;

        if (cache.DataRulesChanged)
        {
          FirstTSC.TSCDataRules = cache.DataRules;
          // previousCache and cache are the same object at this point, so the current cache's flag
          // (and its master's) is cleared once the rules are applied.
          previousCache.DataRulesChanged = false;
          shouldCalculate = true;

          if (previousCache.MasterCache != null)
          {
            previousCache.MasterCache.DataRulesChanged = false;
          }

        }
        
        var reCalcTSS = false;

        if (cache.EnableTSE)
        {
          if (previousBarBackCount > 0)
          {
            // True only when both counts are positive and different. Example: 200 then 250 gives
            // true; 200 then 200 gives false.
            reCalcTSS = (cache.ActualBarBacks > 0) &&
              !(cache.ActualBarBacks == previousBarBackCount);
          }
        }

        if (!FirstTSC.BarWidth.Equals(cache.BarWidth))
        {
          FirstTSC.BarWidth = cache.BarWidth;
          if (cache.EnableTSE)
          {
            RequetTSSExtraSymbolOnPropertyChanged(cache, parameter.ExtraSymbol);
          }

          shouldCalculate = true;
        }

        // A bar-window change, or a bar-back change under EnableTSE, resets FirstTSC's window. It
        // also clears the flag on the current cache and its master.
        if (cache.BarWindowChanged || (cache.EnableTSE & reCalcTSS))
        {
          if (cache.EnableTSE & reCalcTSS)
          {
            RequetTSSExtraSymbolOnPropertyChanged(cache, parameter.ExtraSymbol);
          }

          SetBarWindow(FirstTSC, cache);
          previousCache.BarWindowChanged = false;
          shouldCalculate = true;
          if (previousCache.MasterCache != null)
          {
            previousCache.MasterCache.BarWindowChanged = false;
          }
        }

        // If anything above was updated, this pass leaves the line untouched.
        if (!shouldCalculate && DataReady(parameter.ExtraSymbol))
        {
          CalculateSpread(cache, parameter.ExtraSymbol, parameter.Percentage);
          // Called after the line is filled, with 0, the same level as the horizontal line.
          Function.SetDisplayColor(Line, true, 0);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("SPRD Calculcate error:{0}", ex.Message);
      }
    }

    /// <summary>
    /// Calculates the Spread based on the first price, and the second price
    /// </summary>
    /// <param name="cache">The current cache data, used to obtain the close
    /// array in Single Symbol mode.</param>
    /// <param name="extraSymbol">The 2nd symbol to calculate the rsl.</param>
    /// <param name="calculatePercentage">Is this a percentage.</param>
    private void CalculateSpread(StudyCache cache, string extraSymbol,  bool calculatePercentage)
    {
      try
      {
        // studyCacheDynamic is fetched only under EnableTSE; otherwise it stays null and the
        // second series comes from FirstInstUpdate.
        var studyCacheDynamic = cache.EnableTSE ? this.GetStudyCacheBySymbol(extraSymbol) : null;

        var closeArray = cache.CloseSeries;
        var extraCloseArray = !cache.EnableTSE ?
          this.FirstInstUpdate.CloseSeries :
          studyCacheDynamic.CloseSeries;
        var timeArray = cache.TimeSeries;
        var extraTimeArray = !cache.EnableTSE ? this.GetTimeArrayBySymbol(extraSymbol) :
          studyCacheDynamic.TimeSeries;

        // If either close series is null, the line is cleared and nothing is computed.
        if (null == closeArray || null == extraCloseArray)
        {
          SpreadLine.DataArray = null;
          return;
        }

        var sprdataArray = new List<double>(closeArray.Count);

        for (var i = 0; i < closeArray.Count; ++i)
        {
          var calcData = double.NaN;

          if (timeArray.Count > i)
          {
            var currentTime = timeArray[i];
            // Exact-time match through a linear search; a bar with no same-time partner stays NaN.
            var index = extraTimeArray.IndexOf(currentTime); // index of equal date

            if (index != -1 && closeArray.Count > i && extraCloseArray.Count > index)
            {
              var dOne = closeArray[i];
              var dExtra = extraCloseArray[index];

              if (dOne != double.NaN && dExtra != double.NaN)
              {
                // Example: closes of 55 and 50 give 5. In percentage mode this becomes 5 / 50 *
                // 100 = 10.
                calcData = dOne - dExtra;

                if (calculatePercentage)
                {
                  if (dExtra != 0)
                  {
                    calcData = (calcData / dExtra) * 100;
                  }
                  else
                  {
                    // A zero second close gives NaN only in percentage mode; the plain difference
                    // is still plotted.
                    calcData = double.NaN;
                  }
                }

              }
            }
          }

          sprdataArray.Add(calcData);
        }

        // One value per chart close, aligned by index with the chart's bars.
        SpreadLine.DataArray = sprdataArray;
      }
      catch (Exception ex)
      {
        Console.WriteLine("SPRD Calculate Spread error :{0}", ex.Message);
      }
    }

    /// <summary>
    /// Overridden Dispose Method.
    /// </summary>
    public override void Dispose()
    {
      // Stops watching and removes the DB cache, then disposes FirstTSC. Setting it to null makes
      // repeated calls a no-op.
      if (FirstTSC != null)
      {
        if (FirstInst != null)
        {
          FirstTSC.EndWatching(FirstInst);
          RemoveDbCache(FirstInst.Symbol);
        }

        FirstTSC.Dispose();
        FirstTSC = null;
      }
    }

    public override void ResetExtraSymbol()
    {
      // A recalculation is requested only if the parameters report that the extra symbol was
      // actually reset.
      if ((this.Parameters as StudyMultipleTSCParameters).ResetExtraSymbol())
      {
        previousCache.OnCacheInsideStudyChg(this);
      }
    }

    protected override void OnDataChanged(object sender, Core.API.TSC.DataEventArgs dataEventArgs)
    {
      // Data changes from the watched source trigger a recalculation only when DataReady holds for
      // the extra symbol.
      if (DataReady((this.Parameters as StudyMultipleTSCParameters).ExtraSymbol))
      {
        previousCache.OnCacheInsideStudyChg(this);
      }
    }
  }

  #region Parameteres Class Implementation
  /// <summary>
  /// Parameter Class forSpread Study
  /// </summary>
  public class SpreadParameters : StudyMultipleTSCParameters
  {
    /// <summary>
    /// Private var.
    /// </summary>
    private string symbol;
    /// <summary>
    /// Selects percentage mode in CalculateSpread; it defaults to false.
    /// </summary>
    private bool percentage;

    /// <summary>
    /// Constructor for the SpreadParameters.
    /// </summary>
    public SpreadParameters()
      : base()
    {
      // Initial SPREAD symbol
      ExtraAspenSymbol = ExtraSymbol;
    }

    /// <summary>
    /// First Symbol to calculate Spread.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string Symbol
    {
      get
      {
        // An unset or empty symbol is reported as an empty string.
        if (!string.IsNullOrEmpty(symbol))
        {
          return symbol;
        }

        return "";
      }
      set
      {
        // Upper-cased on assignment; a null value throws from ToUpper.
        symbol = value.ToUpper();
      }
    }

    /// <summary>
    /// Second Symbol to calculte Spread.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string BaseSymbol
    {
      get
      {
        // Reads and writes ExtraSymbol, so the base symbol and the extra symbol are one value.
        return ExtraSymbol;
      }
      set
      {
        ExtraSymbol = value;
      }
    }

    /// <summary>
    /// Whether the spread is calculated as a percentage.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public bool Percentage
    {
      get { return percentage; }
      set { percentage = value; }
    }

    /// <summary>
    /// First symbol for Display the Spread Symbol pair.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string BaseExchangeSymbol
    {
      // Alias for ExtraAspenSymbol, first set from ExtraSymbol in the constructor and returned as
      // the study's label.
      get { return ExtraAspenSymbol; }
      set { ExtraAspenSymbol = value; }
    }

    /// <summary>
    /// Gets the param value label string. Used to add/modify the 
    /// appearance of the studies parameter image.
    /// </summary>
    /// <returns> A string that will be appended to the studies label. </returns>
    public override string GetParamValueLabel()
    {
      return BaseExchangeSymbol;
    }
  }
  #endregion
}
