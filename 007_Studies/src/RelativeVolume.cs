using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  /// <summary>
  /// Relative volume: each bar's volume divided by a simple moving average of volume, plotted as a
  /// histogram.
  /// </summary>
  [DataContract]
  public class RelativeVolume : Study
  {
    #region Public properties

    /// <summary>
    /// The vlalue for the RVOL Line.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public StudyLine RVOLLine
    {
      get
      {
        return Lines[0];
      }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor for the RelativeVolume.
    /// </summary>
    public RelativeVolume() : base()
    {
      Parameters = new RelativeVolumeParameters();
      Lines.Add(new StudyLine(Studies.Properties.Resources.Rvol,
        1.0, Windows.Media.ThemeColor.StudyColor16, PlotType.Histogram));
      // Up and down colours split the histogram around the level passed to SetDisplayColor in
      // Calculate.
      Lines[0].UseDownColor = true;
      Lines[0].Color = Windows.Media.ThemeColor.GainLossColor1;
      Lines[0].DownColor = Windows.Media.ThemeColor.GainLossColor2;
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Calculates the relative volume.
    /// </summary>
    /// <param name="cache">The cache.</param>
    public override void Calculate(StudyCache cache)
    {
      var volumeArray = cache.VolumeSeries;
      var parameter = Parameters as RelativeVolumeParameters;

      // Shift is copied onto the study before GetDataSeries, which is passed the same shift for
      // the volume input.
      Shift = parameter.Shift;

      var dataArray =
        MovingAverage.CalculateMovingAverage(GetDataSeries(cache, DataSeries.Volume, Shift),
        MovingAverageType.Simple, parameter.Period, parameter.Delay, parameter.GapFill);
      // The output always has one entry per volume bar, so it lines up with the cache even if the
      // average series is shorter.
      var length = volumeArray.Count;
      var array2Size = dataArray.Count;
      IList<double> rvol = new List<double>(length);
      var data = double.NaN;

      for (var i = 0; i < length; i++)
      {
        data = double.NaN;

        if (!double.IsNaN(volumeArray[i]))
        {
          // A missing, NaN or zero average gives NaN rather than a division by zero.
          if ((i < array2Size) && (!double.IsNaN(dataArray[i])) && dataArray[i] != 0)
          {
            // Example: volume 1500 over an average of 1000 gives 1.5, or 150 with Percentage set.
            data = volumeArray[i] / dataArray[i];

            if (parameter.Percentage)
              data = data * 100;
          }
        }

        rvol.Add(data);
      }

      RVOLLine.DataArray = rvol;

      // The colour split level matches the output scale: 100 in percent mode, otherwise 1.
      if (parameter.Percentage)
      {
        Function.SetDisplayColor(Line, true, 100);
      }
      else
      {
        Function.SetDisplayColor(Line, true, 1);
      }
    }
    #endregion

  }

  #region Parameteres Class Implementation

  [DataContract]
  [ComponentModel.LocalizationResourceType(typeof(RelativeVolume))]
  public class RelativeVolumeParameters : StudyParameters
  {
    #region private members
    private double period = 5;
    private int shift = 0;
    private bool percentage = false;
    #endregion

    #region public properties

    /// <summary>
    /// Gets/sets the Period.
    /// </summary>
    [DataMember]
    public double Period
    {
      get
      {
        return period;
      }

      set
      {
        period = value;
      }
    }

    /// <summary>
    /// Gets/sets the Shift.
    /// </summary>
    [DataMember]
    public int Shift
    {
      get
      {
        return shift;
      }

      set
      {
        shift = value;
      }
    }

    /// <summary>
    /// Gets/sets the Percentage.
    /// </summary>
    [DataMember]
    public bool Percentage
    {
      get
      {
        return percentage;
      }

      set
      {
        percentage = value;
      }
    }

    #endregion

    /// <summary>
    /// Gets the param value label string. Used to add/modify the 
    /// appearance of the studies parameter image.
    /// </summary>
    /// <returns> A string that will be appended to the studies label. </returns>
    public override string GetParamValueLabel()
    {
      // Only Period is shown in the study label.
      return Period.ToString();
    }
  }


  #endregion

}
