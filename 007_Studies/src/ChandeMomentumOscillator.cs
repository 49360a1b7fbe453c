/*
 * Computes the Chande momentum oscillator from a chosen price series. Gains and losses between
 * consecutive valid prices are summed over SumPeriod, and their balance is scaled to the range
 * -100 to 100. A moving average of the result forms a second line, and dashed lines mark 50, 0 and
 * -50.
 */
namespace SelreVel.Studies
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies.Properties;
	using SelreVel.Windows.Media;

	[DataContract]
	public class ChandeMomentumOscillator : Study
	{
		public ChandeMomentumOscillator()
		{
			Parameters = new ChandeMomentumOscillatorParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Cmo, 1, ThemeColor.Line1, PlotType.Line), new StudyLine(SelreVel.Studies.Properties.Resources.Avg, 1, ThemeColor.Line3, PlotType.Line), new HorizontalLine(SelreVel.Studies.Properties.Resources.Top, 50, ThemeColor.Line8, DashStyles.Dash), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash), new HorizontalLine(SelreVel.Studies.Properties.Resources.Btm, -50, ThemeColor.Line8, DashStyles.Dash), });
			Lines[0].UseDownColor = true;
			// Up and down colours are the same, so the line shows one colour even though
			// UseDownColor is set.
			Lines[0].Color = ThemeColor.Line1;
			Lines[0].DownColor = ThemeColor.Line1;
		}

		[Browsable(false)]
		public StudyLine AverageLine
		{
			get
			{
				return Lines[1];
			}
		}

		public override void Calculate(StudyCache cache)
		{
			ChandeMomentumOscillatorParameters parms = (ChandeMomentumOscillatorParameters)Parameters;
			IList<double> input = cache.GetDataSeries(this, parms.Price);
			if (input == null)
			{
				Line.DataArray = AverageLine.DataArray = null;
				return;
			}
			int count = input.Count;
			Summation sumUp = new Summation(parms.SumPeriod);
			Summation sumDown = new Summation(parms.SumPeriod);
			List<double> result = new List<double>(count);
			// prev is the last valid price and is not reset on a NaN bar, so a change is measured
			// across gaps. The first valid price yields NaN.
			double prev = double.NaN;
			for (int n = 0; n < count; n++)
			{
				double value = input[n];
				double cmoValue;
				if (!double.IsNaN(value))
				{
					if (!double.IsNaN(prev))
					{
						double upValue;
						double downValue;
						if (value > prev)
						{
							upValue = value - prev;
							downValue = 0;
						}
						else if (value < prev)
						{
							upValue = 0;
							downValue = prev - value;
						}
						else
						{
							upValue = 0;
							downValue = 0;
						}
						// The return value of Add is used as the current window sum.
						double sumUpValue = sumUp.Add(upValue);
						double sumDownValue = sumDown.Add(downValue);
						if (sumUp.HasValue)
						{
							// Example: gains of 6 and losses of 2 give (6 - 2) / 8 * 100 = 50. A
							// flat window makes both sums 0, and the 0/0 division gives NaN.
							cmoValue = (sumUpValue - sumDownValue) / (sumUpValue + sumDownValue) * 100;
						}
						else
						{
							cmoValue = double.NaN;
						}
					}
					else
					{
						cmoValue = double.NaN;
					}
					prev = value;
				}
				else
				{
					cmoValue = double.NaN;
				}
				result.Add(cmoValue);
			}
			Line.DataArray = result;
			Function.SetDisplayColor(Line, true);
			AverageLine.DataArray = MovingAverage.CalculateMovingAverage(result, parms.AverageType, parms.AveragePeriod, parms.GapFill);
		}
	}
}
