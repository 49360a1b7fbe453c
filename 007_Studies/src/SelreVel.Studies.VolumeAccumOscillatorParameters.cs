/*
 * Serializable settings for VolumeAccumulationOscillator: two average types and two periods
 * (defaults 3 and 10), with setters that store any value. Delay is the larger of the two averages'
 * delays, and the label lists both periods, as in "3,10".
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class VolumeAccumOscillatorParameters : StudyParameters
  {
    private double period1 = 3.0;
    private double period2 = 10.0;
    /// <summary>
    /// Both average types start at the enum's zero value.
    /// </summary>
    private MovingAverageType averageType1;
    private MovingAverageType averageType2;

    [DataMember]
    public MovingAverageType AverageType1
    {
      get
      {
        return this.averageType1;
      }
      set
      {
        this.averageType1 = value;
      }
    }

    [DataMember]
    public MovingAverageType AverageType2
    {
      get
      {
        return this.averageType2;
      }
      set
      {
        this.averageType2 = value;
      }
    }

    [DataMember]
    public double Period1
    {
      get
      {
        return this.period1;
      }
      set
      {
        this.period1 = value;
      }
    }

    [DataMember]
    public double Period2
    {
      get
      {
        return this.period2;
      }
      set
      {
        this.period2 = value;
      }
    }

    /// <summary>
    /// VolumeAccumulationOscillator passes this one combined delay to both moving averages, so the
    /// faster average uses the slower one's delay as well.
    /// </summary>
    public override int Delay
    {
      get
      {
        return System.Math.Max(MovingAverage.CalculateDelay(this.averageType1, this.period1), MovingAverage.CalculateDelay(this.averageType2, this.period2));
      }
    }

    /// <summary>
    /// Only the periods appear in the label; the average types are left out.
    /// </summary>
    public override string GetParamValueLabel()
    {
      return string.Format("{0},{1}", (object) this.Period1.ToString(), (object) this.Period2.ToString());
    }
  }
}
