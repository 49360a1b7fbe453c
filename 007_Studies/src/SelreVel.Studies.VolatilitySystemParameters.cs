/*
 * Serializable settings for VolatilitySystem: a period that defaults to 7 and a system constant
 * that defaults to 2.8. The reported Delay is one bar more than the period, and the label joins
 * the period and the constant, as in "7,2.8".
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class VolatilitySystemParameters : StudyParameters
  {
    /// <summary>
    /// VolatilitySystem multiplies the average true range by this constant to set how far the level
    /// sits from the highest or lowest close.
    /// </summary>
    private double systemConstant = 2.8;
    private int period = 7;

    [DataMember]
    public int Period
    {
      get
      {
        return this.period;
      }
      set
      {
        this.period = value;
      }
    }

    [DataMember]
    public double SystemConstant
    {
      get
      {
        return this.systemConstant;
      }
      set
      {
        this.systemConstant = value;
      }
    }

    public override int Delay
    {
      get
      {
        return this.period + 1;
      }
    }

    public override string GetParamValueLabel()
    {
      return string.Format("{0},{1}", (object) this.Period.ToString(), (object) this.SystemConstant.ToString());
    }
  }
}
