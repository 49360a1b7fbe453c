/*
 * Serializable settings for UlcerIndex: a lookback period that defaults to 14 and a price series
 * that defaults to FirstStudy. The period doubles as the Delay, the ToString result and the label.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  public class UlcerIndexParameters : StudyParameters
  {
    private int period = 14;
    private DataSeries price = DataSeries.FirstStudy;

    [DataMember]
    public int Period
    {
      get
      {
        return this.period;
      }
      set
      {
        // Zero and negative periods are ignored and the previous value is kept, so the divisor in
        // UlcerIndex stays positive through this setter.
        if (value <= 0)
          return;
        this.period = value;
      }
    }

    [DataMember]
    public DataSeries Price
    {
      get
      {
        return this.price;
      }
      set
      {
        this.price = value;
      }
    }

    public override int Delay
    {
      get
      {
        return this.period;
      }
    }

    public override string ToString()
    {
      return this.period.ToString();
    }

    public override string GetParamValueLabel()
    {
      return this.Period.ToString();
    }
  }
}
