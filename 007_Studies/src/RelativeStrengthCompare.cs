/*
 * Computes a relative-strength line for the chart symbol against a second symbol: each chart close
 * is divided by the second symbol's close at the same bar time. Calculate keeps an internal
 * time-series source (FirstTSC) watching the instrument named by BaseSymbol and keeps it in step
 * with the chart's bar width, bar window and data rules. It calls CalculateRelativeStrengthCompare
 * only on a pass where none of those needed updating and DataReady reports the extra symbol's
 * data. The cache from the latest Calculate call is kept so that ResetExtraSymbol and
 * OnDataChanged can ask it to recalculate.
 */
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
  public class RelativeStrengthCompare : StudyMultipleTSC
  {
    /// <summary>
    /// Cache from the latest Calculate call. It is assigned early in Calculate, so later in that
    /// same call it is the current cache, and it receives the recalculation requests.
    /// </summary>
    private StudyCache previousCache;

    /// <summary>
    /// Price fields requested from FirstTSC when it starts watching the second instrument.
    /// </summary>
    private static Core.API.TSC.TSCDescriptor[] Descriptors =
    {
      Core.API.TSC.TSCDescriptor.HIGH,
      Core.API.TSC.TSCDescriptor.LOW,
      Core.API.TSC.TSCDescriptor.LAST,
      Core.API.TSC.TSCDescriptor.OPEN
    };

    /// <summary>
    /// Constructor for the RelativeStrengthCompare.
    /// </summary>
    public RelativeStrengthCompare() : base()
    {
      this.Parameters = new RelativeStrengthCompareParameters();
      this.DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal5;

      // This is the only line, and RelativeStrengthCompareLine reads it as Lines[0].
      Lines.Add(new StudyLine(Studies.Properties.Resources.Rsl,
        1d, ThemeColor.StudyColor10, PlotType.Line));
    }

    /// <summary>
    /// Used to return the line value.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine RelativeStrengthCompareLine
    {
      get
      {
        return Lines[0];
      }
    }

    /// <summary>
    /// Calculates the RSL based on previous bar data
    /// </summary>
    /// <param name="cache">The current cache data.</param>
    public override void Calculate(StudyCache cache)
    {
      try
      {
        var parameter = Parameters as RelativeStrengthCompareParameters;
        // Read the prior cache's bar-back count before previousCache is replaced; on the first
        // call it is 0, which keeps reCalcTSS false.
        var previousBarBackCount = previousCache != null ? 
          previousCache.ActualBarBacks : 0;
        previousCache = cache;

        if (FirstTSC == null)
        {
          CreateInternalTSC(cache);
        }

        // Keeps Symbol equal to the chart's own instrument, which supplies the numerator of the
        // ratio.
        if (cache.Instrument != null && cache.Instrument.Symbol != parameter.Symbol)
        {
          parameter.Symbol = cache.Instrument.Symbol;
        }

        var resetFirstSymbol = false;
        // FirstInst is looked up by BaseSymbol, which the parameters class maps to ExtraSymbol.
        // When they no longer match, the old instrument stops being watched, its DB cache is
        // removed and its symbol is saved as PreviousExtraSymbol, so the lookup below runs for the
        // new symbol.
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

          // If FindInstrument returns null, FirstInst stays null and the lookup is tried again on
          // the next Calculate.
          if (symbol != null)
          {
            // Setup the 1st symbol.
            FirstInst = symbol;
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
          // previousCache already refers to cache here, so this clears the flag on the current
          // cache and its master, and the same change is not applied twice.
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
            // Example: 100 bar backs before and 150 now gives true; 100 now, or 0 now, gives
            // false.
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

        // Any update applied above leaves the line as it was on this pass. The ratio is computed
        // only when nothing changed and DataReady holds for the extra symbol.
        if (!shouldCalculate && DataReady(parameter.ExtraSymbol))
        {
          CalculateRelativeStrengthCompare(cache, parameter.ExtraSymbol);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("RS Calculcate error:{0}", ex.Message);
      }
    }

    /// <summary>
    /// Calculates the RSL based on the first price, and the second price
    /// </summary>
    /// <param name="cache">The current cache data, used to obtain the close
    /// array in Single Symbol mode.</param>
    /// <param name="extraSymbol">The 2nd symbol to calculate the rsl.</param>
    private void CalculateRelativeStrengthCompare(StudyCache cache, string extraSymbol)
    {
      try
      {
        // With EnableTSE the second series comes from the per-symbol study cache; otherwise it
        // comes from FirstInstUpdate and GetTimeArrayBySymbol.
        var studyCacheDynamic = cache.EnableTSE ? this.GetStudyCacheBySymbol(extraSymbol) : null;

        var closeArray = cache.CloseSeries;
        var extraCloseArray = !cache.EnableTSE ?
          this.FirstInstUpdate.CloseSeries :
          studyCacheDynamic.CloseSeries;
        var timeArray = cache.TimeSeries;
        var extraTimeArray = !cache.EnableTSE ? this.GetTimeArrayBySymbol(extraSymbol) :
          studyCacheDynamic.TimeSeries;

        // A null close series clears the line rather than leaving old values plotted.
        if (null == closeArray || null == extraCloseArray)
        {
          RelativeStrengthCompareLine.DataArray = null;
          return;
        }

        var rsdata = new List<double>(closeArray.Count);

        for (var i = 0; i < closeArray.Count; ++i)
        {
          var calcData = double.NaN;

          if (timeArray.Count > i)
          {
            var currentTime = timeArray[i];
            // Bars are matched by equal timestamp through a linear search, so a chart bar with no
            // bar at the same time in the other series stays NaN.
            var index = extraTimeArray.IndexOf(currentTime); // index of equal date

            if (index != -1 && closeArray.Count > i && extraCloseArray.Count > index)
            {
              var dOne = closeArray[i];
              var dExtra = extraCloseArray[index];

              if (dOne != double.NaN && dExtra != double.NaN && dExtra != 0)
              {
                // Example: closes of 50 and 25 give 2.0. A second close of 0 leaves NaN instead of
                // dividing.
                calcData = dOne / dExtra;
              }
            }
          }

          rsdata.Add(calcData);
        }

        // The result has one entry per chart close and lines up by index with the chart's bars.
        RelativeStrengthCompareLine.DataArray = rsdata;
      }
      catch(Exception ex)
      {
        Console.WriteLine("RS CalculateRelativeStrengthCompare error :{0}", ex.Message);
      }
    }

    /// <summary>
    /// Overridden Dispose Method.
    /// </summary>
    public override void Dispose()
    {
      // Watching is stopped and the DB cache removed before disposing. Setting FirstTSC to null
      // makes a second Dispose do nothing.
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
      // The cache is asked to recalculate only when the parameters report that the extra symbol
      // was reset.
      if ((this.Parameters as StudyMultipleTSCParameters).ResetExtraSymbol())
      {
        previousCache.OnCacheInsideStudyChg(this);
      }
    }

    protected override void OnDataChanged(object sender, Core.API.TSC.DataEventArgs dataEventArgs)
    {
      // Raised by the watched data; a recalculation is requested only once DataReady holds for the
      // extra symbol.
      if (DataReady((this.Parameters as StudyMultipleTSCParameters).ExtraSymbol))
      {
        previousCache.OnCacheInsideStudyChg(this);
      }
    }
  }

/// <summary>
/// Parameter Class for RelativeStrengthCompare Study
/// </summary>
  public class RelativeStrengthCompareParameters : StudyMultipleTSCParameters
  {
    private string symbol;

    /// <summary>
    /// Constructor for the RelativeStrengthCompareParameters.
    /// </summary>
    public RelativeStrengthCompareParameters() : base()
    {
      // Initial RSL symbol
      ExtraAspenSymbol = ExtraSymbol;
    }

    /// <summary>
    /// First Symbol to calculate RSL.
    /// </summary>
    [DataMember]
    public string Symbol
    {
      get
      {
        // Returns an empty string instead of null when no symbol has been set.
        if (!string.IsNullOrEmpty(symbol))
        {
          return symbol;
        }

        return "";
      }
      set
      {
        // Stored upper-cased; a null value throws from ToUpper.
        symbol = value.ToUpper();
      }
    }

    /// <summary>
    /// Second Symbol to calculte RSL.
    /// </summary>
    [DataMember]
    public string BaseSymbol
    {
      get
      {
        // BaseSymbol is an alias for ExtraSymbol, so the instrument that Calculate watches is the
        // extra symbol.
        return ExtraSymbol;
      }
      set
      {
        ExtraSymbol = value;
      }
    }

    /// <summary>
    /// First symbol for Display the RSL Symbol pair.
    /// </summary>
    [DataMember]
    public string BaseExchangeSymbol
    {
      // Alias for ExtraAspenSymbol, which the constructor seeds from ExtraSymbol;
      // GetParamValueLabel also returns it as the label text.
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
}
