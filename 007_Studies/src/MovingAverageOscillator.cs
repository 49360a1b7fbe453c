/*
 * Computes an oscillator as the difference between two moving averages, each taken over its own
 * price series with its own type and period. The instance Calculate pulls both series from the
 * cache and hands them, with the parameters, to the static Calculate. It stores the output on the
 * first line, and a dashed zero line is plotted beside it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Logging;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class MovingAverageOscillator : Study
	{
		public MovingAverageOscillator()
		{
			DefaultScale = AspenScale.AspenScaleDecimal3;
			Parameters = new MovingAverageOscillatorParameters();
			Lines.AddRange(new StudyLine[] {
				new StudyLine(Studies.Properties.Resources.Osc, 1, ThemeColor.ApenDarkRed, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.BlueViolet, DashStyles.Dash)
			});
			// The oscillator line switches to up/down colouring, green and red, replacing the
			// colour given in its constructor.
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Green;
			Lines[0].DownColor = ThemeColor.Red;

		}

		public override void Calculate(StudyCache cache)
		{
			MovingAverageOscillatorParameters p = (MovingAverageOscillatorParameters)Parameters;
			Line.DataArray = Calculate(GetDataSeries(cache, p.Price1),
				GetDataSeries(cache, p.Price2),
				p.AverageType1, p.AverageType2,
				p.Period1, p.Period2,
				p.Delay, p.GapFill);
			Function.SetDisplayColor(Line, true);
			
		}

		public static IList<double> Calculate(IList<double> input1, IList<double> input2,
			MovingAverageType averageType1, MovingAverageType averageType2,
			double period1, double period2, int delay, bool gapFill)
		{
		    if (input1 == null || input2 == null)
		    {
                return null;
		    }
			IList<double> ma1 = MovingAverage.CalculateMovingAverage(input1,
				averageType1, period1, delay, gapFill),
				ma2 = MovingAverage.CalculateMovingAverage(input2,
				averageType2, period2, delay, gapFill);
			if (ma1 == null || ma2 == null)
			{
				return null;
			}
			// Both periods are normalized as Simple whatever the chosen types are. The series with
			// the larger normalized period is passed second to Subtract, and on a tie ma1 goes
			// first.
			double p = MovingAverage.NormalizePeriod(MovingAverageType.Simple,
				period1), pp = MovingAverage.NormalizePeriod(MovingAverageType.Simple,
				period2);
			List<double> result = (p > pp) ? Function.Subtract(ma2, ma1) :
				Function.Subtract(ma1, ma2);
			// The intermediate averages are emptied only after Subtract has returned.
			if (ma1 != null)
			{
				ma1.Clear();
				ma1 = null;
			}
			if (ma2 != null)
			{
				ma2.Clear();
				ma2 = null;
			}
			return result;
		}
	}
}
