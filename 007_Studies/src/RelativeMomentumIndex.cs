/*
 * Computes a relative momentum index. Momentum over MomentumPeriod is split into up and down
 * moves, each is smoothed by the chosen moving average, and their ratio is mapped onto 0 to 100.
 * The static Calculate works on any series. The instance Calculate feeds it the selected price
 * series and stores the result on the line.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Momentum Index.
	/// </summary>
	[DataContract]
	public class RelativeMomentumIndex:Study
	{
		/// <summary>
		/// Relative Momentum Index
		/// </summary>
		public RelativeMomentumIndex()
		{
			Parameters = new RelativeMomentumIndexParameters();
			DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new[]
				{
					new StudyLine(Resources.Rmi, 1, ThemeColor.StudyCandleLine0, PlotType.Line),
					new HorizontalLine(Resources.UpperLimit, 70, ThemeColor.StudyGridLine, DashStyles.Dash),
					new HorizontalLine(Resources.LowerLimit, 30, ThemeColor.StudyGridLine, DashStyles.Dash)
				});
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			RelativeMomentumIndexParameters parms = (RelativeMomentumIndexParameters) Parameters;
			IList<double> priceData = cache.GetDataSeries(this, parms.Price);

			Line.DataArray = Calculate(priceData, parms);
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="parms">The parms.</param>
		/// <returns></returns>
		public static List<double> Calculate(IList<double> input, RelativeMomentumIndexParameters parms)
		{
			// A null series returns null, and the instance Calculate writes that null to the line.
			if (input == null)
			{
				return null;
			}

			int count = input.Count;

			IList<double> momentumData = Momentum.Calculate(input, parms.MomentumPeriod);

			List<double> upMove    = new List<double>(count);
			List<double> downMove  = new List<double>(count);
			for (int i = 0; i < count; i++)
			{
				double value = momentumData[i];
				if (!double.IsNaN(value))
				{
					// Zero momentum falls to the else branch and adds 0 to both lists.
					if (value > 0)
					{
						upMove.Add(value);
						downMove.Add(0);
					}
					else
					{
						upMove.Add(0);
						downMove.Add(Math.Abs(value));
					}
				}
				else
				{
					upMove.Add(double.NaN);
					downMove.Add(double.NaN);
				}
			}

			MovingAverageType ma = parms.AverageType;
			double avgLen = parms.AveragePeriod;
			int moveDelay = parms.Delay;
			bool gapFill = parms.GapFill;

			IList<double> upMA = MovingAverage.CalculateMovingAverage(upMove, ma, avgLen, moveDelay, gapFill);
			IList<double> downMA = MovingAverage.CalculateMovingAverage(downMove, ma, avgLen, moveDelay, gapFill);

			List<double> result = new List<double>(count);
			for (int i = 0; i < count; i++)
			{
				double up = upMA [i];
				double down = downMA[i];
				if (!double.IsNaN(up) && !double.IsNaN(down))
				{
					// rs/(rs+1)*100 equals up/(up+down)*100, so up 3 and down 1 give 75. A zero
					// down average makes rs infinite or NaN, and the output for that bar is then
					// NaN.
					double rs = up / down;
					double rsi = (rs / (rs + 1)) * 100;
					result.Add(rsi);
				}
				else
				{
					result.Add(double.NaN);
				}
			}

			// The intermediate lists are emptied once result is built. result holds its own
			// numbers and is unaffected.
			momentumData?.Clear();
			upMove.Clear();
			downMove.Clear();
			upMA?.Clear();
			downMA?.Clear();

			return result;
		}
	}
}
