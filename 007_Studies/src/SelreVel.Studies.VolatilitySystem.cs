/*
 * Plots a volatility stop-and-reverse level as dots over price. The offset is the average true
 * range over the period times the system constant. While long, the level is the highest close
 * minus the offset; while short, it is the lowest close plus the offset. The position flips when a
 * close crosses the current level. The output starts with an extra NaN, so each bar's level
 * appears one index later than the bar it was computed from.
 */
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
  [DataContract]
  [Overlay(true)]
  public class VolatilitySystem : Study
  {
    public VolatilitySystem()
    {
      this.Parameters = (StudyParameters) new VolatilitySystemParameters();
      this.Lines.Add(new StudyLine(Resources.Vls, 1.0, (ThemeColor) 12, PlotType.Dots));
    }

    public override void Calculate(StudyCache cache)
    {
      VolatilitySystemParameters parameters = (VolatilitySystemParameters) this.Parameters;
      this.Line.DataArray = VolatilitySystem.Calculate(cache.TrueRangeSeries, cache.CloseSeries, parameters.Period, parameters.SystemConstant);
    }

    public static IList<double> Calculate(IList<double> input, IList<double> closes, int period, double systemConstant)
    {
      if (input == null || closes == null)
        return (IList<double>) null;
      // The average true range is computed from the true range input. The rolling highest and
      // lowest closes over the same period set where the level is anchored.
      IList<double> avgRange = AverageTrueRange.Calculate(input, period);
      IList<double> list1 = Function.RMax(closes, period);
      IList<double> list2 = Function.RMin(closes, period);
      // The loop runs to the shorter of the averaged range and the closes. The output holds num +
      // 1 entries because of the leading NaN.
      int num = Math.Min(avgRange.Count, closes.Count);
      List<double> doubleList = new List<double>(num);
      double num1 = 0.0;
      double d = double.NaN;
      // The state starts as Null until the first usable bar picks a direction.
      VolatilitySystem.PositionState positionState = VolatilitySystem.PositionState.Null;
      doubleList.Add(double.NaN);
      for (int index = 0; index < num; ++index)
      {
        double num2 = closes[index];
        // A NaN close or NaN average range adds NaN and leaves the state, level and previous close
        // unchanged.
        if (double.IsNaN(num2) || double.IsNaN(avgRange[index]))
        {
          doubleList.Add(double.NaN);
        }
        else
        {
          double num3 = avgRange[index] * systemConstant;
          if (positionState == VolatilitySystem.PositionState.Null)
          {
            // Index 0 has no previous close to compare with, so it only adds NaN.
            if (index < 1)
            {
              doubleList.Add(double.NaN);
            }
            else
            {
              // Compared with the previous valid close, a rise starts Long and anything else
              // starts Short. That includes the case where d is still NaN because every earlier
              // bar was skipped.
              if (num2 > d)
              {
                double num4 = list1[index];
                positionState = VolatilitySystem.PositionState.Long;
                num1 = num4 - num3;
              }
              else
              {
                double num4 = list2[index];
                positionState = VolatilitySystem.PositionState.Short;
                num1 = num4 + num3;
              }
              doubleList.Add(num1);
            }
          }
          else
          {
            if (positionState == VolatilitySystem.PositionState.Long)
            {
              // Example while long at level 98: a close of 97 flips to short. With a lowest close
              // of 95 and an offset of 3, the new level is 98.
              if (num2 < num1)
              {
                num1 = list2[index] + num3;
                positionState = VolatilitySystem.PositionState.Short;
              }
              else
                num1 = list1[index] - num3;
            }
            else if (num2 > num1)
            {
              num1 = list1[index] - num3;
              positionState = VolatilitySystem.PositionState.Long;
            }
            else
              num1 = list2[index] + num3;
            doubleList.Add(num1);
          }
          // d tracks the last valid close for the first-direction test.
          d = num2;
        }
      }
      return (IList<double>) doubleList;
    }

    /// <summary>
    /// Null means no position has been taken yet and is only the starting state.
    /// </summary>
    private enum PositionState
    {
      Long,
      Short,
      Null,
    }
  }
}
