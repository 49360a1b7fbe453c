/*
 * Computes a rainbow oscillator by passing the chosen price series through ten moving averages in
 * a chain, where each average smooths the one before it. On every bar it compares price with the
 * mean of those ten averages and scales the gap by a price range. It writes three series: the
 * oscillator histogram, an upper envelope and a mirrored lower envelope. The dashed zero line is
 * static.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Rainbow Oscillator, an oscillator in the range of 100.
	/// </summary>
	[DataContract]
	public class RainbowOscillator:Study
	{
		/// <summary>
		/// Rainbow Oscillator
		/// </summary>
		public RainbowOscillator()
		{
			Parameters = new RainbowParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			// TopLine and BottomLine read Lines[1] and Lines[2], so the order here decides where
			// each Calculate result lands. The dashed zero line gets no data from Calculate.
			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Rbo, 1, ThemeColor.StudyCandleLine0, PlotType.Histogram),
				new StudyLine(Resources.Top, 1, ThemeColor.StudyGridLineStrong, PlotType.Line),
				new StudyLine(Resources.Btm, 1, ThemeColor.StudyGridLineStrong, PlotType.Line),
				new HorizontalLine(Resources.Zero, 0, ThemeColor.StudyGridLine, DashStyles.Dash)
			});
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.StudyLine0;
			Lines[0].DownColor = ThemeColor.StudyLine3;

		}

		/// <summary>
		/// The top limit line.
		/// </summary>
		[Browsable(false)]
		public StudyLine TopLine
		{
			get { return Lines[1]; }
		}


		/// <summary>
		/// The bottom limit line.
		/// </summary>
		[Browsable(false)]
		public StudyLine BottomLine
		{
			get { return Lines[2]; }
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			RainbowParameters parms = (RainbowParameters) Parameters;

			IList<double> priceData = GetDataSeries(cache, parms.Price);
			// With no price series, all three computed lines are cleared and only the zero line
			// remains.
			if (priceData == null)
			{
				Line.DataArray = TopLine.DataArray = BottomLine.DataArray = null;
				return;
			}

			double period = parms.Period;
			MovingAverageType averageType = parms.AverageType;
			int delay = parms.Delay;
			bool gapFill = parms.GapFill;

			// Each average smooths the list before it, so L10 is price smoothed ten times over,
			// each time with the same type, period, delay and gap fill.
			IList<double> L1 = MovingAverage.CalculateMovingAverage(priceData, averageType, period, delay, gapFill);
			IList<double> L2 = MovingAverage.CalculateMovingAverage(L1, averageType, period, delay, gapFill);
			IList<double> L3 = MovingAverage.CalculateMovingAverage(L2, averageType, period, delay, gapFill);
			IList<double> L4 = MovingAverage.CalculateMovingAverage(L3, averageType, period, delay, gapFill);
			IList<double> L5 = MovingAverage.CalculateMovingAverage(L4, averageType, period, delay, gapFill);
			IList<double> L6 = MovingAverage.CalculateMovingAverage(L5, averageType, period, delay, gapFill);
			IList<double> L7 = MovingAverage.CalculateMovingAverage(L6, averageType, period, delay, gapFill);
			IList<double> L8 = MovingAverage.CalculateMovingAverage(L7, averageType, period, delay, gapFill);
			IList<double> L9 = MovingAverage.CalculateMovingAverage(L8, averageType, period, delay, gapFill);
			IList<double> L10 = MovingAverage.CalculateMovingAverage(L9, averageType, period, delay, gapFill);




			int count = priceData.Count;
			List<double> a = new List<double>(count);
			List<double> b = new List<double>(count);
			List<double> c = new List<double>(count);

			for (int i = 0; i < count; i++)
			{
				double po = priceData[i];
				double l1 = L1[i];
				double l2 = L2[i];
				double l3 = L3[i];
				double l4 = L4[i];
				double l5 = L5[i];
				double l6 = L6[i];
				double l7 = L7[i];
				double l8 = L8[i];
				double l9 = L9[i];
				double l10 = L10[i];

				double avg = MathEx.Avg(l1, l2, l3, l4, l5, l6, l7, l8, l9, l10);
				double max = MathEx.FindMax(priceData, i, 10);
				double min = MathEx.FindMin(priceData, i, 10);

				// diff is the spread between MathEx.FindMax and MathEx.FindMin on priceData at bar
				// i with a span of 10, and it is the divisor for every output. For example, price
				// 105, average 100 and diff 20 give an oscillator value of 25.
				double diff = max - min;
				if (diff != 0)
				{
					double PCT = (po - avg) / diff * 100;
					a.Add(PCT);
					// The band width is the spread of price and all ten averages, divided by diff.
					// A spread of 6 with diff 20 gives 30 on the top line and -30 on the bottom
					// line.
					double newmax = MathEx.Max(po, l1, l2, l3, l4, l5, l6, l7, l8, l9, l10);
					double newmin = MathEx.Min(po, l1, l2, l3, l4, l5, l6, l7, l8, l9, l10);
					double topvalue = (newmax - newmin)/diff*100;
					b.Add(topvalue);
					c.Add(-topvalue);
				}
				else
				{
					// A zero spread would divide by zero, so the bar gets NaN on all three lines,
					// which keeps them aligned by index with priceData.
					a.Add(double.NaN);
					b.Add(double.NaN);
					c.Add(double.NaN);
				}
			}
			Line.DataArray = a;
			Function.SetDisplayColor(Line, true, 0);

			TopLine.DataArray = b;
			BottomLine.DataArray = c;
		}
	}
}
