/*
 * Serializable settings for UltimateOscillator: three integer periods that default to 7, 14 and
 * 28, stored without checks. The label lists them, for example "7,14,28".
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class UltimateOscillatorParameters : StudyParameters
  {
    /// <summary>
    /// In UltimateOscillator the ratio for period1 is weighted 4, period2 is weighted 2 and period3
    /// is weighted 1.
    /// </summary>
    private int period1 = 7;
    private int period2 = 14;
    private int period3 = 28;

    [DataMember]
    public int Period1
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
    public int Period2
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

    [DataMember]
    public int Period3
    {
      get
      {
        return this.period3;
      }
      set
      {
        this.period3 = value;
      }
    }

    public override string GetParamValueLabel()
    {
      return string.Format("{0},{1},{2}", (object) this.Period1.ToString(), (object) this.Period2.ToString(), (object) this.Period3.ToString());
    }
  }
}
