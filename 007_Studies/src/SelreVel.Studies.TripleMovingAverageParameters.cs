/*
 * Serializable settings for TripleMovingAverage. Each of the three averages has a period (defaults
 * 5, 10 and 25), an average type and a bar shift. The setters store every value without any check.
 * Delay takes the largest delay among the three averages, and the label lists the three periods.
 */
using SelreVel.ComponentModel;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [LocalizationResourceType(typeof (TripleMovingAverage))]
  [DataContract]
  public class TripleMovingAverageParameters : StudyParameters
  {
    /// <summary>
    /// Periods are stored as doubles because they go straight into
    /// MovingAverage.CalculateMovingAverage and MovingAverage.CalculateDelay as doubles.
    /// </summary>
    private double period1 = 5.0;
    private double period2 = 10.0;
    private double period3 = 25.0;
    /// <summary>
    /// The average types are not initialized, so each starts at the enum's zero value until a
    /// setter or deserialization changes it.
    /// </summary>
    private MovingAverageType averageType1;
    private MovingAverageType averageType2;
    private MovingAverageType averageType3;
    /// <summary>
    /// Shifts default to 0, which makes TripleMovingAverage average the raw close series for every
    /// line.
    /// </summary>
    private int shift1;
    private int shift2;
    private int shift3;

    [DataMember]
    public double Period1
    {
      get
      {
        return this.period1;
      }
      // The setter has no range check, so a zero or negative period reaches MovingAverage
      // unchanged.
      set
      {
        this.period1 = value;
      }
    }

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
    public int Shift1
    {
      get
      {
        return this.shift1;
      }
      set
      {
        this.shift1 = value;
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
    public int Shift2
    {
      get
      {
        return this.shift2;
      }
      set
      {
        this.shift2 = value;
      }
    }

    [DataMember]
    public double Period3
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

    [DataMember]
    public MovingAverageType AverageType3
    {
      get
      {
        return this.averageType3;
      }
      set
      {
        this.averageType3 = value;
      }
    }

    [DataMember]
    public int Shift3
    {
      get
      {
        return this.shift3;
      }
      set
      {
        this.shift3 = value;
      }
    }

    /// <summary>
    /// Each average contributes its own CalculateDelay result, and the study reports the largest of
    /// the three, so the slowest average sets how many bars are needed.
    /// </summary>
    public override int Delay
    {
      get
      {
        return MathEx.Max(MovingAverage.CalculateDelay(this.averageType1, this.period1), MovingAverage.CalculateDelay(this.averageType2, this.period2), MovingAverage.CalculateDelay(this.averageType3, this.period3));
      }
    }

    /// <summary>
    /// With the defaults the label reads "5,10,25". Only the periods appear here; the types and
    /// shifts are left out.
    /// </summary>
    public override string GetParamValueLabel()
    {
      return string.Format("{0},{1},{2}", (object) this.Period1.ToString(), (object) this.Period2.ToString(), (object) this.Period3.ToString());
    }
  }
}
