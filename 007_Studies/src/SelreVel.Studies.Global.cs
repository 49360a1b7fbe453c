/*
 * Holds a serializable minimum tick value that defaults to 0.01. It reports a Delay of one bar
 * whatever that value is, and its label is the tick value as text.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class TradeVolumeParameters : StudyParameters
  {
    private double minimumTickValue = 0.01;

    [DataMember]
    public double MinimumTickValue
    {
      get
      {
        return this.minimumTickValue;
      }
      set
      {
        this.minimumTickValue = value;
      }
    }

    public override int Delay
    {
      get
      {
        return 1;
      }
    }

    public override string GetParamValueLabel()
    {
      return this.MinimumTickValue.ToString();
    }
  }
}
